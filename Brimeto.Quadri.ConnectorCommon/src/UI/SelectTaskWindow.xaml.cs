/*
 * Builds a tree of every task under the root, recursing into folders, and opens only the folders
 * on the way to the preselected task, which is matched by GUID. OK accepts only a non-folder item
 * and writes it back to the model.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// Shows the tasks under the root, folders drilled into, with the model's task preselected.
  /// </summary>
  internal partial class SelectTaskWindow : Window, ISelectTaskForm {
    /// <summary>
    /// Shared with the caller: on entry it holds the preselected task, and after OK it holds the
    /// chosen one.
    /// </summary>
    private readonly SelectTaskModel _model;

    public SelectTaskWindow(IQuadriTask rootTask, SelectTaskModel model) {
      _model = model;
      InitializeComponent();
      AddTasks(TaskTree.Items, rootTask);
    }

    public IQuadriTask SelectedTask {
      get { return _model.SelectedTask; }
    }

    /// <returns>Whether the preselected task is among those added</returns>
    private bool AddTasks(ItemCollection items, IQuadriTask task) {
      var holdsSelected = false;
      // Folders and design tasks are both listed, but only folders are recursed into.
      foreach (var child in task.ChildTasks) {
        var item = new TreeViewItem { Header = child.Name, Tag = child };
        items.Add(item);
        if (CreateTaskWindow.IsFolder(child)) {
          // A folder is expanded exactly when its subtree holds the preselected task, so the chain
          // of folders opens down to that task.
          item.IsExpanded = AddTasks(item.Items, child);
          holdsSelected |= item.IsExpanded;
        } else if (child.GUID == _model.SelectedTask?.GUID) {
          item.IsSelected = true;
          holdsSelected = true;
        }
      }
      return holdsSelected;
    }

    private void OkClick(object sender, RoutedEventArgs e) {
      // If nothing is selected, or a folder is selected, the dialog stays open and the model is
      // left unchanged.
      if ((TaskTree.SelectedItem as TreeViewItem)?.Tag is not IQuadriTask task || CreateTaskWindow.IsFolder(task))
        return;
      _model.SelectedTask = task;
      DialogResult = true;
    }
  }
}
