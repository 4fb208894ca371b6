using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// GeneralDesignTask
  /// A general design task, made from a registered task template.
  /// </summary>
  public class GeneralDesignTask : Task
  {
    internal GeneralDesignTask(TaskType taskType) : base(taskType)
    {
    }
  }
}
