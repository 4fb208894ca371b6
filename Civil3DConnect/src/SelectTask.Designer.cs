namespace Civil3DConnect
{
    partial class SelectTask
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_lstTasks = new System.Windows.Forms.ListBox();
            this.m_chbPlanned = new System.Windows.Forms.CheckBox();
            this.m_chbImportAsSolid = new System.Windows.Forms.CheckBox();
            this.m_chbExplode = new System.Windows.Forms.CheckBox();
            this.m_chbConversionRule = new System.Windows.Forms.CheckBox();
            this.m_btnAddObjects = new System.Windows.Forms.Button();
            this.m_lblAddedObjects = new System.Windows.Forms.Label();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lstTasks
            // 
            this.m_lstTasks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_lstTasks.Location = new System.Drawing.Point(12, 12);
            this.m_lstTasks.Name = "m_lstTasks";
            this.m_lstTasks.Size = new System.Drawing.Size(360, 160);
            this.m_lstTasks.TabIndex = 0;
            // 
            // m_chbPlanned
            // 
            this.m_chbPlanned.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_chbPlanned.AutoSize = true;
            this.m_chbPlanned.Location = new System.Drawing.Point(12, 182);
            this.m_chbPlanned.Name = "m_chbPlanned";
            this.m_chbPlanned.TabIndex = 1;
            this.m_chbPlanned.Text = Civil3DConnect.Properties.Resources.Planned;
            this.m_chbPlanned.UseVisualStyleBackColor = true;
            // 
            // m_chbImportAsSolid
            // 
            this.m_chbImportAsSolid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_chbImportAsSolid.AutoSize = true;
            this.m_chbImportAsSolid.Location = new System.Drawing.Point(12, 205);
            this.m_chbImportAsSolid.Name = "m_chbImportAsSolid";
            this.m_chbImportAsSolid.TabIndex = 2;
            this.m_chbImportAsSolid.Text = Civil3DConnect.Properties.Resources.ImportAsSolid;
            this.m_chbImportAsSolid.UseVisualStyleBackColor = true;
            // 
            // m_chbExplode
            // 
            this.m_chbExplode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_chbExplode.AutoSize = true;
            this.m_chbExplode.Location = new System.Drawing.Point(12, 228);
            this.m_chbExplode.Name = "m_chbExplode";
            this.m_chbExplode.TabIndex = 3;
            this.m_chbExplode.Text = Civil3DConnect.Properties.Resources.Explode;
            this.m_chbExplode.UseVisualStyleBackColor = true;
            // 
            // m_chbConversionRule
            // 
            this.m_chbConversionRule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_chbConversionRule.AutoSize = true;
            this.m_chbConversionRule.Location = new System.Drawing.Point(12, 251);
            this.m_chbConversionRule.Name = "m_chbConversionRule";
            this.m_chbConversionRule.TabIndex = 4;
            this.m_chbConversionRule.Text = Civil3DConnect.Properties.Resources.LaunchConversionRuler;
            this.m_chbConversionRule.UseVisualStyleBackColor = true;
            // 
            // m_btnAddObjects
            // 
            this.m_btnAddObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_btnAddObjects.Location = new System.Drawing.Point(12, 277);
            this.m_btnAddObjects.Name = "m_btnAddObjects";
            this.m_btnAddObjects.Size = new System.Drawing.Size(110, 23);
            this.m_btnAddObjects.TabIndex = 5;
            this.m_btnAddObjects.Text = Civil3DConnect.Properties.Resources.SelectedObjectsButtonName;
            this.m_btnAddObjects.UseVisualStyleBackColor = true;
            this.m_btnAddObjects.Click += new System.EventHandler(this.m_btnAddObjects_Click);
            // 
            // m_lblAddedObjects
            // 
            this.m_lblAddedObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_lblAddedObjects.AutoSize = true;
            this.m_lblAddedObjects.Location = new System.Drawing.Point(128, 282);
            this.m_lblAddedObjects.Name = "m_lblAddedObjects";
            this.m_lblAddedObjects.TabIndex = 6;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(216, 312);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 7;
            this.m_btnOK.Text = Civil3DConnect.Properties.Resources.Ok_Btn;
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(297, 312);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 8;
            this.m_btnCancel.Text = Civil3DConnect.Properties.Resources.Cancel;
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // SelectTask
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 347);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_lblAddedObjects);
            this.Controls.Add(this.m_btnAddObjects);
            this.Controls.Add(this.m_chbConversionRule);
            this.Controls.Add(this.m_chbExplode);
            this.Controls.Add(this.m_chbImportAsSolid);
            this.Controls.Add(this.m_chbPlanned);
            this.Controls.Add(this.m_lstTasks);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectTask";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Task";
            this.Load += new System.EventHandler(this.SelectTask_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox m_lstTasks;
        private System.Windows.Forms.CheckBox m_chbPlanned;
        private System.Windows.Forms.CheckBox m_chbImportAsSolid;
        private System.Windows.Forms.CheckBox m_chbExplode;
        private System.Windows.Forms.CheckBox m_chbConversionRule;
        private System.Windows.Forms.Button m_btnAddObjects;
        private System.Windows.Forms.Label m_lblAddedObjects;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
    }
}
