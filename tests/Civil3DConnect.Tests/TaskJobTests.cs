/*
 * Exercises the task operations of IQuadriCommunication against the task store: creating a design
 * task under folders, listing and refreshing tasks, and clearing a task's features with the steps
 * Civil3dEntitiesManager.ClearTask runs. Setup and checks go straight to TaskConnectionManager,
 * DCM_NDAPI and the backing tasks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.NDAPI;
using Novapoint.Service.TaskConnector;
using Xunit;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// Create, select and clear task (MILEREX_Quadri_Create_Task, _Select_Task, _Clear_Task) below
    /// the WPF windows and message boxes of Civil3dEntitiesManager: through QuadriCommunication,
    /// the ConnectorCommon QuadriTask and the TaskConnectionManager on the Quadri stand-in.
    /// </summary>
    public class TaskJobTests : PluginFixture
    {
        private readonly IQuadriCommunication _quadri;

        public TaskJobTests()
        {
            // xUnit builds a new instance per test, so each test resolves its own.
            _quadri = Resolve<IQuadriCommunication>();
        }

        [Fact]
        public void CreateTaskMakesTheMissingFoldersAndRefusesATakenPath()
        {
            // Only Roads exists beforehand; North must be made by the create call.
            TaskConnectionManager.CreateTaskFolder("Roads", null);

            // The third argument is the folder tree read just before the call.
            var task = _quadri.CreateGeneralDesignTask("E6", "/Roads/North", _quadri.GetTaskFolders(false));

            var roads = _quadri.GetTaskFolders(false).ChildTasks.Single();
            var north = roads.ChildTasks.Single();
            var listed = north.ChildTasks.Single();
            Assert.Equal(new[] { "Roads", "North", "E6" }, new[] { roads.Name, north.Name, listed.Name });
            Assert.True(listed.IsTaskTypeComposite());
            Assert.Equal(listed, task);
            Assert.Equal("/Roads/North/E6", task.Path);
            // The same name at the same path gives null, not a second task.
            Assert.Null(_quadri.CreateGeneralDesignTask("E6", "/Roads/North", _quadri.GetTaskFolders(false)));
        }

        [Fact]
        public void SelectTaskListsTheDesignTasksAndRefreshesTheChosenOne()
        {
            var created = _quadri.CreateGeneralDesignTask("E6", "/Roads", _quadri.GetTaskFolders(false));

            var chosen = _quadri.GetGeneralDesignTasks(false).ChildTasks.Single().ChildTasks.Single();
            // UpdateTask reads the chosen task again from the store.
            var refreshed = _quadri.UpdateTask(chosen);

            Assert.Equal(created, refreshed);
            Assert.Equal(("E6", "/Roads/E6"), (refreshed.Name, refreshed.Path));
            Assert.True(refreshed.IsTaskTypeComposite());
            // Once the task is deleted in the store, refreshing it gives null.
            DCM_NDAPI.Instance.DeleteTask(DCM_NDAPI.EncodeBase64GUID(chosen.GUID.ToString()));
            Assert.Null(_quadri.UpdateTask(chosen));
        }

        [Fact]
        public void ClearTaskDeletesTheFeaturesOfTheTaskAndOfItsAlignmentTasks()
        {
            // A second task with its own alignment task shows the clearing does not reach other
            // tasks.
            var other = ((QuadriTask)_quadri.CreateGeneralDesignTask("Other", "/", _quadri.GetTaskFolders(false))).BackingTask;
            var otherAlignment = TaskConnectionManager.CreateNonReferencedAlignmentTask(other, new Alignment { Name = "B1" }, null, other.GUID);
            var created = _quadri.CreateGeneralDesignTask("Road", "/", _quadri.GetTaskFolders(false));
            var owner = ((QuadriTask)created).BackingTask;
            var alignment = TaskConnectionManager.CreateNonReferencedAlignmentTask(owner, new Alignment { Name = "A1" }, null, owner.GUID);
            var session = new Session();
            session.StartSession(owner);
            // One feature with TypeId 1 is written in a session on the owner so there is something
            // to clear.
            created.CreateFeature(session, new Feature { TypeId = 1 });
            session.EndSession();

            // Civil3dEntitiesManager.ClearTask after EnsureTaskCurrent, less its message boxes.
            var selected = _quadri.UpdateTask(created);
            // The task itself goes first; ChildTasks can hold the task itself, so that entry is
            // skipped for the children.
            selected.Delete(Task.DeleteMode.IncrediblyBrutal);
            foreach (var child in selected.ChildTasks.Where(child => child.ID != selected.ID))
            {
                child.Delete(Task.DeleteMode.DeletePropertySetDefinitions);
            }
            // The alignment sub-task is found in the alignment-task tree, and its children are
            // deleted only when its ID matches the selected task.
            var subAlignmentTask = _quadri.FindSubTaskInTask(_quadri.GetAlignmentTasks(false), selected);
            if (subAlignmentTask is not null && subAlignmentTask.ID == selected.ID)
            {
                subAlignmentTask.ChildTasks.ForEach(child => child.Delete(Task.DeleteMode.DeletePropertySetDefinitions));
            }

            // The task and its alignment task are empty, the other task's alignment keeps its
            // feature, and the task itself still exists.
            Assert.Empty(owner.GetResultFeatures());
            Assert.Empty(alignment.GetResultFeatures());
            Assert.NotEmpty(otherAlignment.GetResultFeatures());
            Assert.NotNull(_quadri.UpdateTask(created));
        }
    }
}
