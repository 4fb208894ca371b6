/*
 * Checks how Progress drives a progress form. A factory receives the model and returns the form,
 * which is shown on construction, receives each status as an update and is closed on dispose. The
 * cancellation token comes from the model's TokenSource, and FakeForm records each call as text so
 * one ordered comparison checks them all.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using Xunit;

namespace Novapoint.Service.TaskConnector.Tests
{
  public class ProgressTests
  {
    private class FakeForm : IProgressForm
    {
      public readonly List<string> Calls = new List<string>();
      public void Show() => Calls.Add("Show");
      /// <summary>
      /// Records the message, step and counts in one string, so the final list checks both order
      /// and content.
      /// </summary>
      public void Update(ProgressStatus status) => Calls.Add($"{status.Message} {status.Step} {status.Current}/{status.Total}");
      public void Close() => Calls.Add("Close");
    }

    [Fact]
    public void ProgressShowsItsFormForwardsStatusAndCancelsThroughTheModel()
    {
      var form = new FakeForm();
      var model = new ProgressModel { Cancellable = true, Title = "Send", TokenSource = new CancellationTokenSource() };
      ProgressModel given = null;
      // The factory captures the model it is handed, so the test can check that Progress passes
      // its own model through.
      using (IProgress progress = new Progress(m => { given = m; return form; }, model))
      {
        // A two-argument status: the expected text shows the step as Idle and both counts as 0.
        progress.Update(new ProgressStatus("Idle", 0));
        progress.Update(new ProgressStatus("Sending", ProgressStep.ProcessingEntities, 1, 2));
        // Before cancellation the token does not throw.
        progress.Token.ThrowIfCancellationRequested();
        // The form's Cancel cancels the model's source; the job sees it on its next check.
        model.TokenSource.Cancel();
        Assert.Throws<OperationCanceledException>(() => progress.Token.ThrowIfCancellationRequested());
      }
      Assert.Same(model, given);
      // Show comes before the first update, and Close is recorded when the using block disposes
      // the progress.
      Assert.Equal(new[] { "Show", "Idle Idle 0/0", "Sending ProcessingEntities 1/2", "Close" }, form.Calls);
    }
  }
}
