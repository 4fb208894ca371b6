/*
 * Holds the settings a progress form is built from, and the status snapshots that IProgress.Update
 * passes on to that form.
 */
using System.Threading;

namespace Brimeto.Quadri.ConnectorCommon.UI.Models {
  public class ProgressModel {
    public string Title { get; set; }

    /// <summary>
    /// Whether the progress form offers Cancel, which cancels TokenSource.
    /// </summary>
    public bool Cancellable { get; set; }

    /// <summary>
    /// Progress reads its Token for the job, and ProgressWindow cancels it on Cancel, so it must be
    /// set before either uses it.
    /// </summary>
    public CancellationTokenSource TokenSource { get; set; }
  }

  /// <summary>
  /// Idle makes ProgressWindow show an indeterminate bar; any other step fills the bar by Current
  /// against Total.
  /// </summary>
  public enum ProgressStep {
    Idle = 0,
    ProcessingEntities
  }

  public class ProgressStatus {
    /// <summary>
    /// Current and Total default to 0, which ProgressWindow shows as the message alone, without a
    /// count.
    /// </summary>
    public ProgressStatus(string message, ProgressStep step, int current = 0, int total = 0) {
      Message = message;
      Step = step;
      Current = current;
      Total = total;
    }

    public string Message { get; }

    public ProgressStep Step { get; }

    public int Current { get; }

    public int Total { get; }
  }
}
