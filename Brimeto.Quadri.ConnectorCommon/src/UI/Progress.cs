using System;
using System.Threading;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// Shows the form made by the factory for the model until disposed. The token is the model's, so
  /// cancelling its TokenSource (the form's Cancel) cancels the job.
  /// </summary>
  internal class Progress : IProgress {
    private readonly ProgressModel _model;
    private readonly IProgressForm _form;

    public Progress(Func<ProgressModel, IProgressForm> formFactory, ProgressModel model) {
      _model = model;
      _form = formFactory(model);
      _form.Show();
    }

    public CancellationToken Token {
      get { return _model.TokenSource.Token; }
    }

    public void Update(ProgressStatus status) {
      _form.Update(status);
    }

    public void Dispose() {
      _form.Close();
    }
  }
}
