using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Brimeto.Quadri.ConnectorCommon.UI.Models {
  public class SelectTaskModel {
    public IQuadriTask SelectedTask { get; set; }
  }

  public class CreateTaskModel {
    public string Name { get; set; }

    /// <summary>
    /// The slash-separated path of the parent folder, "/" for the root.
    /// </summary>
    public string TaskPath { get; set; }
  }
}
