using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Civil3DConnect.Properties;
using Civil3DConnect.UI;
using Cyvovo.Novapoint.Service;
using Novapoint.Service.TaskConnector;

namespace Civil3DConnect
{
    /// <summary>
    /// The legacy task dialog: lists the tasks under TaskRoot (client API tasks, picked as
    /// SelectedTask) or under Tasks (TaskConnector tasks, picked as SelectedTaskN), folders shown as
    /// paths, and holds the options of a legacy send or receive. An update may also pick further
    /// drawing objects to add to the task.
    /// </summary>
    public partial class SelectTask : Form
    {
        private readonly List<ObjectId> _listIdAdd = new List<ObjectId>();

        /// <summary>
        /// When null or empty, every task is listed; otherwise only tasks whose InputFileName
        /// occurs in this name, i.e. tasks sent from this drawing.
        /// </summary>
        private readonly string _dwgFileName;

        public SelectTask(bool isUpdate) : this(isUpdate, null)
        {
        }

        public SelectTask(bool isUpdate, string dwgFileName)
        {
            InitializeComponent();
            _dwgFileName = dwgFileName;
            m_btnAddObjects.Visible = isUpdate;
            m_lblAddedObjects.Visible = isUpdate;
        }

        public TaskType TaskRoot { get; set; }

        public Task Tasks { get; set; }

        public TaskType SelectedTask { get; private set; }

        public Task SelectedTaskN { get; private set; }

        public bool IsPlannedFeature => m_chbPlanned.Checked;

        public bool ImportPipeAndStructureAsSolid => m_chbImportAsSolid.Checked;

        public bool ExplodeCogoPointBlock => m_chbExplode.Checked;

        public bool EditConversionRule => m_chbConversionRule.Checked;

        public List<ObjectId> GetListIdAdd()
        {
            return _listIdAdd;
        }

        private void SelectTask_Load(object sender, EventArgs e)
        {
            if (TaskRoot != null)
            {
                foreach (var task in TaskRoot.Children)
                {
                    AddTask("", task);
                }
            }
            if (Tasks != null)
            {
                foreach (var task in Tasks.ChildTasks)
                {
                    AddTask("", task);
                }
            }
            m_lstTasks.SelectedIndex = m_lstTasks.Items.Count > 0 ? 0 : -1;
            m_lblAddedObjects.Text = string.Format(Resources.SelObjects, _listIdAdd.Count);
        }

        private void AddTask(string path, TaskType task)
        {
            if (task.Type == TaskType.TaskType_Type.TT_FOLDER)
            {
                foreach (var child in task.Children)
                {
                    AddTask(path + task.Name + "/", child);
                }
            }
            else
            {
                m_lstTasks.Items.Add(new NameValuePair(path + task.Name, task));
            }
        }

        private void AddTask(string path, Task task)
        {
            if (task.TaskType == Task.TypeOfTask.Task)
            {
                foreach (var child in task.ChildTasks)
                {
                    AddTask(path + task.Name + "/", child);
                }
            }
            else if (string.IsNullOrEmpty(_dwgFileName) || IsFromDrawing(task))
            {
                m_lstTasks.Items.Add(new NameValuePair(path + task.Name, task));
            }
        }

        private bool IsFromDrawing(Task task)
        {
            var taskFileName = task.GetProperty("InputFileName");
            return !string.IsNullOrEmpty(taskFileName) && _dwgFileName.Contains(taskFileName);
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            var value = (m_lstTasks.SelectedItem as NameValuePair)?.Value;
            SelectedTask = value as TaskType;
            SelectedTaskN = value as Task;
        }

        /// <summary>
        /// The dialog steps aside while the user picks in the drawing; each picked object is
        /// added once.
        /// </summary>
        private void m_btnAddObjects_Click(object sender, EventArgs e)
        {
            var editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (editor.StartUserInteraction(this))
            {
                var result = editor.GetSelection();
                if (result.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject obj in result.Value)
                    {
                        if (obj != null && !_listIdAdd.Contains(obj.ObjectId))
                        {
                            _listIdAdd.Add(obj.ObjectId);
                        }
                    }
                }
            }
            m_lblAddedObjects.Text = string.Format(Resources.SelObjects, _listIdAdd.Count);
        }
    }
}
