/*
 * Checks the select-objects job. A StandInDrawing is built in the fixture's document, and
 * IEntityCollector lists it by ParentNodeType. Pick runs the manager's private LoadSavedSelection,
 * adds handles and saves the selection for a task. The first test reloads that file through a
 * manager and handler from a child scope and shows it in SelectFilterC3DObjectsForm, reaching the
 * form's private controls by reflection. The second checks that a load follows the task it is
 * given, and saved files are deleted in finally blocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autofac;
using Autodesk.AutoCAD.DatabaseServices;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Civil3DConnect.Persistence;
using Civil3DConnect.Proxies;
using Civil3DConnect.UI;
using Civil3DConnect.Utilities;
using Xunit;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// Select filter objects (MILEREX_Quadri_Select_Filter_Objects) below its task checks: the drawing's
    /// objects listed by type, the selection saved for the task and drawing and loaded back as
    /// SelectFilterCivil3dObject loads it, and its WinForms window.
    /// </summary>
    public class SelectObjectsTests : PluginFixture
    {
        [Fact]
        public void DrawingObjectsAreListedByTypeAndTheSavedSelectionComesBackCheckedInTheForm()
        {
            var drawing = new StandInDrawing(Document.Database);
            // Saving gives the document a path in the temp folder; the task's selection file is
            // later expected in that same folder.
            Document.Database.SaveAs(Path.Combine(Path.GetTempPath(), "Road.dwg"), true, DwgVersion.Newest, null);
            var collector = Resolve<IEntityCollector>();
            // Single requires exactly one entity per type. Named objects keep the names
            // StandInDrawing gave them; the polyline and line are named by layer, underscore and
            // handle: Edge for the polyline, the default layer 0 for the line.
            Assert.Equal(new[] { "Road", "Ground", "Storm", "MH", "Edge_" + drawing.Polyline.Handle.Value, "0_" + drawing.Line.Handle.Value },
                new[] { ParentNodeType.CenterlineAlignment, ParentNodeType.Surface, ParentNodeType.PipeNetwork, ParentNodeType.CogoPoint, ParentNodeType.Polyline2d, ParentNodeType.Line }
                    .Select(type => collector.CollectEntities(type, false).Single().Name));

            var task = NewTask("Select");
            Pick(Resolve<ISelectionHandler>(), task, drawing.Line, drawing.Alignment);
            var file = task.MainProjectFile;
            try
            {
                Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(file) + Path.DirectorySeparatorChar);
                using (var scope = Scope.BeginLifetimeScope())
                {
                    // A new session of the program: the task as Quadri gives it, the handler loading its file.
                    var handler = scope.Resolve<ISelectionHandler>();
                    // The manager's constructor resolves its dependencies from the same child
                    // scope as handler, so the load fills that handler; UpdateTask gives the task
                    // as listed rather than the object Pick used.
                    new Manager(scope, Resolve<IQuadriCommunication>().UpdateTask(task)).Run("LoadSavedSelection");
                    var saved = handler.GetSelection();
                    Assert.Equal(new[] { drawing.Line, drawing.Alignment }.Select(id => id.Handle.Value), saved.SelectedObjects.OrderBy(h => h));

                    using (var form = new SelectFilterC3DObjectsForm(collector, Resolve<ICivil3DObjectFactory>(), Resolve<IApplicationProxy>(), false) { SelectedObjects = saved })
                    {
                        form.Show();
                        // Flatten walks every level; only nodes tagged with a Civil3DObject are
                        // counted.
                        var objects = Flatten(Field<TreeView>(form, "m_treeObjects").Nodes).Where(n => n.Tag is Civil3DObject).ToList();
                        // Nine is the size of StandInDrawing.All: line, polyline, 3D polyline,
                        // point, cogo point, alignment, surface, network and solid.
                        Assert.Equal(9, objects.Count);
                        Assert.Equal(saved.SelectedObjects.OrderBy(h => h), objects.Where(n => n.Checked).Select(n => ((Civil3DObject)n.Tag).Id.Handle.Value).OrderBy(h => h));
                        // A search that hides the line leaves it selected.
                        Field<TextBox>(form, "m_txtSearchObject").Text = "Road";
                        // Closing with the search still applied must return both saved handles.
                        Field<Button>(form, "m_btnClose").PerformClick();
                        Assert.Equal(DialogResult.OK, form.DialogResult);
                        Assert.Equal(2, form.SelectedObjects.Count());
                    }

                    // A different drawing path leaves the handler with an empty selection.
                    handler.UpdateActiveDocument(Path.Combine(Path.GetTempPath(), "Other.dwg"));
                    Assert.Empty(handler.GetSelection().SelectedObjects);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AfterTheTaskChangesTheNextPickLoadsThatTasksSavedSelection()
        {
            var drawing = new StandInDrawing(Document.Database);
            IQuadriTask first = NewTask("First"), second = NewTask("Second");
            var handler = Resolve<ISelectionHandler>();
            Pick(handler, second, drawing.Line);
            // Cleared between picks so each Pick starts only from what its own task's file holds.
            handler.Clear();
            Pick(handler, first, drawing.Solid);
            handler.Clear();
            try
            {
                // The last pick was for the first task and held the solid; loading for the second
                // task must give only the line saved with it.
                new Manager(Scope, second).Run("LoadSavedSelection");
                Assert.Equal(new[] { drawing.Line.Handle.Value }, handler.GetSelection().SelectedObjects);
            }
            finally
            {
                File.Delete(first.MainProjectFile);
                File.Delete(second.MainProjectFile);
            }
        }

        /// <summary>
        /// SelectFilterCivil3dObject for the task: the saved selection loaded, the objects checked, the
        /// selection kept and saved.
        /// </summary>
        private void Pick(ISelectionHandler handler, IQuadriTask task, params ObjectId[] objects)
        {
            // Loading first keeps the handles already saved for this task, and the new ones are
            // added to them.
            new Manager(Scope, task).Run("LoadSavedSelection");
            var selection = handler.GetSelection();
            foreach (var id in objects) selection.SelectObject(id.Handle.Value, true);
            // Save takes only the task, so the changed selection is handed to the handler first.
            handler.SetSelectedObjects(selection);
            handler.Save(task);
        }

        /// <summary>
        /// Reads a non-public instance field by name; a wrong name makes GetField return null and
        /// the call throw.
        /// </summary>
        private static T Field<T>(object form, string name) => (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>
        /// Depth-first, each node before its children, so all tree levels come out as one sequence.
        /// </summary>
        private static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));
    }
}
