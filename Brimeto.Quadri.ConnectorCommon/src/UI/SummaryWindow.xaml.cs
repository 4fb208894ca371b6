/*
 * A modeless window listing each result of a run by name, joined type path and status, titled by
 * the run's direction.
 */
using System.Linq;
using System.Windows;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  internal partial class SummaryWindow : Window, ISummaryForm {
    /// <summary>
    /// Set on Closed, so EnsureClosed does not close the window a second time.
    /// </summary>
    private bool _closed;

    public SummaryWindow(SummaryModel model) {
      InitializeComponent();
      Title = model.Export ? "Sent to Quadri" : "Received from Quadri";
      // ParentNodes ["Road", "Line"] shows as "Road / Line"; string.Join throws on a null
      // ParentNodes.
      ResultList.ItemsSource = model.Results
        .Select(r => new { r.Name, Type = string.Join(" / ", r.ParentNodes), r.Status })
        .ToList();
      Closed += (sender, e) => _closed = true;
    }

    public void EnsureClosed() {
      if (!_closed)
        Close();
    }

    private void CloseClick(object sender, RoutedEventArgs e) {
      Close();
    }
  }
}
