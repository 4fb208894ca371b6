/*
 * Dialog for picking a task from either a design tree or a connector tree, each flattened into a
 * combo box with a radio button that chooses which list counts. On load both lists are filled from
 * their roots, limited to tasks matching the open drawing when a file name is set, and the task
 * with the previous GUID is preselected. OK reports the chosen task through SelectedTask and
 * IsLegacyTask; refresh and the reserved-first check box rebuild or reset the selections.
 */
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cyvovo.Novapoint.Service;

namespace Civil3DConnect.UI
{
    public partial class SelectTaskForm : Form
    {
        public Task Civil3dConnectorTaskRoot;
        public Task DesignTaskRoot;
        public Task SelectedTask { get; private set; }
        public bool IsLegacyTask { get; private set; }
        /// <summary>
        /// Set by AddTaskToComboBox when the previous task's GUID is met and read by InitTaskList;
        /// -1 means no match.
        /// </summary>
        private int m_defaultSelectedIndex = -1;
        public Guid m_prevSelectedTaskGuid = Guid.Empty;
        public string m_dwgFileName;


        public SelectTaskForm()
        {
            InitializeComponent();
        }

        protected void InitTaskList(string path, Task taskRoot, ComboBox cbxTask, RadioButton rdoButton)
        {
            rdoButton.Checked = false;
            if (m_chbShowReservedTaskFirst.Checked)
            {
                ShowRevervedTaskFirstInList(taskRoot, cbxTask);
            }
            else
            {
                cbxTask.Items.Clear();
                foreach (var task1 in taskRoot.ChildTasks)
                {
                    AddTaskToComboBox(path, task1, cbxTask);
                }
            }

            // Selects the previous task if found; otherwise the first item, or nothing when the
            // list is empty.
            cbxTask.SelectedIndex = m_defaultSelectedIndex;
            if (m_defaultSelectedIndex > -1)
                rdoButton.Checked = true;
            else
            {
                cbxTask.SelectedIndex = cbxTask.Items.Count > 0 ? 0 : -1;
            }
            // Reset so the second list filled in the load handler does not inherit this list's
            // match.
            m_defaultSelectedIndex = -1;
        }

        private void AddTaskToComboBox(string path, Task task, ComboBox cbxTask)
        {
            int index = -1;
            // Folders are walked depth first and their names build the item text, e.g. Lane inside
            // Road inside Project shows as Project/Road/Lane.
            if (task.TaskType == Task.TypeOfTask.Task) // if Task is a folder => drill into all subtasks, else add the task to the ComboBox
            {
                foreach (var subtask in task.ChildTasks)
                {
                    AddTaskToComboBox(path + task.Name + "/", subtask, cbxTask);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(m_dwgFileName))
                {
                    var taskFileName = task.GetProperty("InputFileName");
                    // Substring match: an InputFileName of road.dwg lets the task through for a
                    // drawing named site_road.dwg.
                    if (!string.IsNullOrEmpty(taskFileName) && m_dwgFileName.Contains(taskFileName))
                    {
                        index = cbxTask.Items.Add(new NameValuePair(path + task.Name, task));
                    }

                }
                else
                {
                    index = cbxTask.Items.Add(new NameValuePair(path + task.Name, task));
                }
                // A matching task that was filtered out leaves index at -1, so it is not
                // preselected.
                if (task.GUID == m_prevSelectedTaskGuid)
                {
                    m_defaultSelectedIndex = index;
                }
            }
        }

        private void F5_Click(object sender, EventArgs e)
        {
            RefreshForm();
        }

        private Task GetSelectedTask(ComboBox cbxObj)
        {
            if (cbxObj.SelectedItem is NameValuePair selectedTask)
            {
                return selectedTask.Value as Task;
            }
            return null;
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            var selectedCivil3dConnectorTask = GetSelectedTask(m_cbxCivil3DConnectorTask);
            var selectedQuadriTask = GetSelectedTask(m_cbxQuadriDesignTask);

            // Any other state, including neither radio checked, returns the connector task as
            // legacy; SelectedTask is null when that combo box has no selection.
            if (m_rdoDesignTaskSelected.Checked)
            {
                SelectedTask = selectedQuadriTask;
                IsLegacyTask = false;
            }
            else
            {
                SelectedTask = selectedCivil3dConnectorTask;
                IsLegacyTask = true;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void m_chbShowReservedTaskFirst_CheckedChanged(object sender, EventArgs e)
        {
            ShowRevervedTaskFirstInList(DesignTaskRoot, m_cbxQuadriDesignTask);
            ShowRevervedTaskFirstInList(Civil3dConnectorTaskRoot, m_cbxCivil3DConnectorTask);
        }

        /// <summary>
        /// Selects each list's first item and clears the check box, which fires CheckedChanged if
        /// it was checked; then checks the design radio if the design root has children, else the
        /// connector radio.
        /// </summary>
        private void RefreshForm()
        {
            m_cbxQuadriDesignTask.SelectedIndex = m_cbxQuadriDesignTask.Items.Count > 0 ? 0 : -1;
            m_cbxCivil3DConnectorTask.SelectedIndex = m_cbxCivil3DConnectorTask.Items.Count > 0 ? 0 : -1;

            m_chbShowReservedTaskFirst.Checked = false;
            if (DesignTaskRoot.ChildTasks.Count > 0)
            {
                m_rdoDesignTaskSelected.Checked = true;
            }
            else if (Civil3dConnectorTaskRoot.ChildTasks.Count > 0)
            {
                m_rdoCivil3dConnectorTaskSelected.Checked = true;
            }
            else
            {
                m_rdoDesignTaskSelected.Checked = false;
            }
        }

        private void SelectTaskForm_Load(object sender, EventArgs e)
        {
            InitTaskList("", Civil3dConnectorTaskRoot, m_cbxCivil3DConnectorTask, m_rdoCivil3dConnectorTaskSelected);
            InitTaskList("", DesignTaskRoot, m_cbxQuadriDesignTask, m_rdoDesignTaskSelected);
            // Without a previous task the form starts from the default state instead of a match.
            if (m_prevSelectedTaskGuid == Guid.Empty)
            {
                RefreshForm();
            }
        }

        /// <summary>
        /// Only the root's direct children are split, keeping relative order: A, B (reserved), C, D
        /// (reserved) become B, D, A, C.
        /// </summary>
        private void ShowRevervedTaskFirstInList(Task tasks, ComboBox cbx)
        {
            cbx.Items.Clear();
            var orderedTasks = new List<Task>();
            var reservedTasks = new List<Task>();
            foreach (var task in tasks.ChildTasks)
            {
                if (task.Status == TaskType.ReservationStatus.Reserved)
                    reservedTasks.Add(task);
                else
                    orderedTasks.Add(task);
            }
            orderedTasks.InsertRange(0, reservedTasks);
            foreach (var task1 in orderedTasks)
            {
                AddTaskToComboBox("", task1, cbx);
            }

            // Picks the first item, not the previous task; InitTaskList overrides this afterwards.
            if (cbx.Items.Count > 0)
                cbx.SelectedIndex = 0;
        }
    }
}
