using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  public interface ICreateTaskForm {
    bool? ShowDialog();

    /// <summary>
    /// The task name and the parent task path chosen; read it after a true result.
    /// </summary>
    CreateTaskModel Model { get; }
  }
}
