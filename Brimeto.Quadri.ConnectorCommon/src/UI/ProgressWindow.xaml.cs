/*
 * A WPF progress window: each Update redraws the message and the bar from a ProgressStatus, and
 * the optional Cancel button cancels the model's token source.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  internal partial class ProgressWindow : Window, IProgressForm {
    private readonly ProgressModel _model;
    /// <summary>
    /// Set by the Closed event, so IProgressForm.Close does not close a window the user has already
    /// closed.
    /// </summary>
    private bool _closed;

    public ProgressWindow(ProgressModel model) {
      _model = model;
      InitializeComponent();
      Title = model.Title;
      CancelButton.Visibility = model.Cancellable ? Visibility.Visible : Visibility.Collapsed;
      Closed += (sender, e) => _closed = true;
    }

    public void Update(ProgressStatus status) {
      // Message "Sending" with Current 3 and Total 10 shows "Sending 3/10"; with Total 0 it shows
      // just "Sending".
      MessageText.Text = status.Total > 0 ? $"{status.Message} {status.Current}/{status.Total}" : status.Message;
      Bar.IsIndeterminate = status.Step == ProgressStep.Idle;
      // Kept at least 1, so a Total of 0 still gives the bar a valid range.
      Bar.Maximum = Math.Max(status.Total, 1);
      Bar.Value = status.Current;
      // The job runs on this thread, so pending rendering and input (Cancel) are let through here.
      Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
    }

    /// <summary>
    /// Explicit, so Progress.Dispose gets the guarded close, while Window.Close itself stays
    /// unguarded.
    /// </summary>
    void IProgressForm.Close() {
      if (!_closed)
        Close();
    }

    private void CancelClick(object sender, RoutedEventArgs e) {
      _model.TokenSource.Cancel();
      // Disabled after one click; the job stops only when it next checks the token.
      CancelButton.IsEnabled = false;
    }
  }
}
