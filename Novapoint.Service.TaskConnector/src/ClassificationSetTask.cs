using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// ClassificationSetTask
  /// A task of the classification set category.
  /// </summary>
  public class ClassificationSetTask : Task
  {
    internal ClassificationSetTask(TaskType taskType) : base(taskType)
    {
    }
  }
}
