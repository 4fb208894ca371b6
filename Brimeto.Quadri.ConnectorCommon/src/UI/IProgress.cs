using System;
using System.Threading;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// Reports the progress of a job and carries its cancellation; disposing it closes the progress form.
  /// </summary>
  public interface IProgress : IDisposable {
    CancellationToken Token { get; }

    void Update(ProgressStatus status);
  }
}
