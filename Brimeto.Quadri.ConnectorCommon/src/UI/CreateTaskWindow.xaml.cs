using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI.Models;

namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// Asks for the new task's name and its parent folder, picked from the folder tree under the root task.
  /// </summary>
  internal partial class CreateTaskWindow : Window, ICreateTaskForm {
    public CreateTaskWindow(IQuadriTask rootTask, CreateTaskModel model) {
      Model = model;
      InitializeComponent();
      NameBox.Text = model.Name;
      var root = new TreeViewItem { Header = "/", Tag = "/", IsExpanded = true };
      FolderTree.Items.Add(root);
      root.IsSelected = model.TaskPath == "/";
      AddFolders(root, rootTask);
    }

    public CreateTaskModel Model { get; }

    /// <summary>
    /// A folder is a task of the plain type: composite and composed tasks are design tasks.
    /// </summary>
    internal static bool IsFolder(IQuadriTask task) {
      return !task.IsTaskTypeComposite() && !task.IsTaskTypeComposed();
    }

    private void AddFolders(TreeViewItem parent, IQuadriTask task) {
      foreach (var child in task.ChildTasks.Where(IsFolder)) {
        var item = new TreeViewItem { Header = child.Name, Tag = child.Path };
        parent.Items.Add(item);
        item.IsSelected = child.Path == Model.TaskPath;
        AddFolders(item, child);
      }
    }

    private void OkClick(object sender, RoutedEventArgs e) {
      if (string.IsNullOrWhiteSpace(NameBox.Text))
        return;
      Model.Name = NameBox.Text;
      Model.TaskPath = (FolderTree.SelectedItem as TreeViewItem)?.Tag as string ?? Model.TaskPath;
      DialogResult = true;
    }
  }
}
