using Civil3DConnect.Properties;
using System.Windows.Forms;

namespace Civil3DConnect.UI
{
    partial class SelectFilterC3DObjectsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.TreeView m_treeObjects;
        private System.Windows.Forms.TextBox m_txtSearchObject;
        private System.Windows.Forms.Button m_btnClose;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton m_btnSelectAll;
        private System.Windows.Forms.ToolStripButton m_btnSelectNone;
        private System.Windows.Forms.ToolStripButton m_btnInvertSelectAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton m_btnExpandAll;
        private System.Windows.Forms.ToolStripButton m_btnCollapseAll;
        private System.Windows.Forms.Button m_btnSelectedObjects;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFilterC3DObjectsForm));
            m_treeObjects = new TreeView();
            m_txtSearchObject = new TextBox();
            m_btnClose = new Button();
            toolStrip1 = new ToolStrip();
            m_btnSelectAll = new ToolStripButton();
            m_btnSelectNone = new ToolStripButton();
            m_btnInvertSelectAll = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            m_btnExpandAll = new ToolStripButton();
            m_btnCollapseAll = new ToolStripButton();
            m_btnSelectedObjects = new Button();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // m_treeObjects
            // 
            resources.ApplyResources(m_treeObjects, "m_treeObjects");
            m_treeObjects.CheckBoxes = true;
            m_treeObjects.Name = "m_treeObjects";
            m_treeObjects.AfterCheck += OnAfterCheck;
            // 
            // m_txtSearchObject
            // 
            resources.ApplyResources(m_txtSearchObject, "m_txtSearchObject");
            m_txtSearchObject.Name = "m_txtSearchObject";
            m_txtSearchObject.TextChanged += OnSearchObject_TextChanged;
            // 
            // m_btnClose
            // 
            resources.ApplyResources(m_btnClose, "m_btnClose");
            m_btnClose.Name = "m_btnClose";
            m_btnClose.Text = Resources.Close_Btn;
            m_btnClose.UseVisualStyleBackColor = true;
            m_btnClose.Click += OnClose_Click;
            // 
            // toolStrip1
            // 
            resources.ApplyResources(toolStrip1, "toolStrip1");
            toolStrip1.Items.AddRange(new ToolStripItem[] { m_btnSelectAll, m_btnSelectNone, m_btnInvertSelectAll, toolStripSeparator1, m_btnExpandAll, m_btnCollapseAll });
            toolStrip1.Name = "toolStrip1";
            // 
            // m_btnSelectAll
            // 
            m_btnSelectAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_btnSelectAll.Image = Resources.SelectAll;
            resources.ApplyResources(m_btnSelectAll, "m_btnSelectAll");
            m_btnSelectAll.Name = "m_btnSelectAll";
            m_btnSelectAll.Text = Resources.SelectAll_ToolTip;
            m_btnSelectAll.Click += OnSelectAll_Click;
            // 
            // m_btnSelectNone
            // 
            m_btnSelectNone.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_btnSelectNone.Image = Resources.SelectNone;
            resources.ApplyResources(m_btnSelectNone, "m_btnSelectNone");
            m_btnSelectNone.Name = "m_btnSelectNone";
            m_btnSelectNone.Text = Resources.SelectNone_ToolTip;
            m_btnSelectNone.Click += OnSelectNone_Click;
            // 
            // m_btnInvertSelectAll
            // 
            m_btnInvertSelectAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(m_btnInvertSelectAll, "m_btnInvertSelectAll");
            m_btnInvertSelectAll.Image = Resources.SelectInvert;
            m_btnInvertSelectAll.Name = "m_btnInvertSelectAll";
            m_btnInvertSelectAll.Click += OnInvertSelectAll_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
            // 
            // m_btnExpandAll
            // 
            m_btnExpandAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_btnExpandAll.Image = Resources.ExpandAll;
            resources.ApplyResources(m_btnExpandAll, "m_btnExpandAll");
            m_btnExpandAll.Name = "m_btnExpandAll";
            m_btnExpandAll.Text = Resources.Expand_ToolTip;
            m_btnExpandAll.Click += OnExpandAll_Click;
            // 
            // m_btnCollapseAll
            // 
            m_btnCollapseAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_btnCollapseAll.Image = Resources.CollapseAll;
            resources.ApplyResources(m_btnCollapseAll, "m_btnCollapseAll");
            m_btnCollapseAll.Name = "m_btnCollapseAll";
            m_btnCollapseAll.Text = Resources.CollapseAll_ToolTip;
            m_btnCollapseAll.Click += OnCollapseAll_Click;
            // 
            // m_btnSeletcObjects
            // 
            resources.ApplyResources(m_btnSelectedObjects, "m_btnSeletcObjects");
            m_btnSelectedObjects.Name = "m_btnSeletcObjects";
            m_btnSelectedObjects.UseVisualStyleBackColor = true;
            m_btnSelectedObjects.Click += m_btnSelectObjects_Click;
            // 
            // SelectFilterC3DObjectsForm
            // 
            AcceptButton = m_btnClose;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_btnSelectedObjects);
            Controls.Add(toolStrip1);
            Controls.Add(m_btnClose);
            Controls.Add(m_txtSearchObject);
            Controls.Add(m_treeObjects);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SelectFilterC3DObjectsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Load += SelectFilterC3DObjectsForm_Load;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
