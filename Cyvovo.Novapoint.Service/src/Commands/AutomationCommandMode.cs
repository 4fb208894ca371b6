/*
 * Lists the uint modes of an automation command: run it, or apply a setting to its subtasks.
 */
namespace Cyvovo.Novapoint.Service.Commands
{
    public enum AutomationCommandMode : uint
    {
        Execute = 0,
        ApplySettingToSubTasks = 1,
    }
}
