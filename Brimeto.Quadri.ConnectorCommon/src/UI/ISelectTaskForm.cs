/*
 * A modal task picker: after ShowDialog returns true, SelectedTask holds the chosen task.
 */
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  public interface ISelectTaskForm {
    bool? ShowDialog();

    IQuadriTask SelectedTask { get; }
  }
}
