using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// The window an IProgress shows while its job runs.
  /// </summary>
  public interface IProgressForm {
    void Show();

    void Update(ProgressStatus status);

    void Close();
  }
}
