namespace Civil3DConnect.UI
{
    partial class SelectTaskForm
    {
        private System.ComponentModel.IContainer components;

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
            this.m_pic = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_cbxQuadriDesignTask = new System.Windows.Forms.ComboBox();
            this.m_rdoDesignTaskSelected = new System.Windows.Forms.RadioButton();
            this.m_rdoCivil3dConnectorTaskSelected = new System.Windows.Forms.RadioButton();
            this.m_cbxCivil3DConnectorTask = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_chbShowReservedTaskFirst = new System.Windows.Forms.CheckBox();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnF5 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_pic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // m_pic
            // 
            this.m_pic.Image = Civil3DConnect.Properties.Resources.AutoCADTaskProcess;
            this.m_pic.Location = new System.Drawing.Point(12, 16);
            this.m_pic.Name = "m_pic";
            this.m_pic.Size = new System.Drawing.Size(32, 32);
            this.m_pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_pic.TabIndex = 0;
            this.m_pic.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = Civil3DConnect.Properties.Resources.C3DConnectorTask;
            this.pictureBox2.Location = new System.Drawing.Point(12, 76);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(62, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(231, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = Civil3DConnect.Properties.Resources.SelectTask2021;
            // 
            // m_cbxQuadriDesignTask
            // 
            this.m_cbxQuadriDesignTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cbxQuadriDesignTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbxQuadriDesignTask.FormattingEnabled = true;
            this.m_cbxQuadriDesignTask.Location = new System.Drawing.Point(62, 27);
            this.m_cbxQuadriDesignTask.Name = "m_cbxQuadriDesignTask";
            this.m_cbxQuadriDesignTask.Size = new System.Drawing.Size(405, 21);
            this.m_cbxQuadriDesignTask.TabIndex = 3;
            // 
            // m_rdoDesignTaskSelected
            // 
            this.m_rdoDesignTaskSelected.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_rdoDesignTaskSelected.AutoSize = true;
            this.m_rdoDesignTaskSelected.Location = new System.Drawing.Point(471, 30);
            this.m_rdoDesignTaskSelected.Name = "m_rdoDesignTaskSelected";
            this.m_rdoDesignTaskSelected.Size = new System.Drawing.Size(14, 13);
            this.m_rdoDesignTaskSelected.TabIndex = 4;
            this.m_rdoDesignTaskSelected.TabStop = true;
            this.m_rdoDesignTaskSelected.UseVisualStyleBackColor = true;
            // 
            // m_rdoCivil3dConnectorTaskSelected
            // 
            this.m_rdoCivil3dConnectorTaskSelected.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_rdoCivil3dConnectorTaskSelected.AutoSize = true;
            this.m_rdoCivil3dConnectorTaskSelected.Location = new System.Drawing.Point(471, 90);
            this.m_rdoCivil3dConnectorTaskSelected.Name = "m_rdoCivil3dConnectorTaskSelected";
            this.m_rdoCivil3dConnectorTaskSelected.Size = new System.Drawing.Size(14, 13);
            this.m_rdoCivil3dConnectorTaskSelected.TabIndex = 7;
            this.m_rdoCivil3dConnectorTaskSelected.TabStop = true;
            this.m_rdoCivil3dConnectorTaskSelected.UseVisualStyleBackColor = true;
            // 
            // m_cbxCivil3DConnectorTask
            // 
            this.m_cbxCivil3DConnectorTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cbxCivil3DConnectorTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbxCivil3DConnectorTask.FormattingEnabled = true;
            this.m_cbxCivil3DConnectorTask.Location = new System.Drawing.Point(62, 87);
            this.m_cbxCivil3DConnectorTask.Name = "m_cbxCivil3DConnectorTask";
            this.m_cbxCivil3DConnectorTask.Size = new System.Drawing.Size(405, 21);
            this.m_cbxCivil3DConnectorTask.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(62, 70);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(231, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = Civil3DConnect.Properties.Resources.SelectTaskBefore2021;
            // 
            // m_chbShowReservedTaskFirst
            // 
            this.m_chbShowReservedTaskFirst.AutoSize = true;
            this.m_chbShowReservedTaskFirst.Location = new System.Drawing.Point(12, 127);
            this.m_chbShowReservedTaskFirst.Name = "m_chbShowReservedTaskFirst";
            this.m_chbShowReservedTaskFirst.Size = new System.Drawing.Size(175, 17);
            this.m_chbShowReservedTaskFirst.TabIndex = 8;
            this.m_chbShowReservedTaskFirst.Text = Civil3DConnect.Properties.Resources.ShowReservedTask;
            this.m_chbShowReservedTaskFirst.UseVisualStyleBackColor = true;
            this.m_chbShowReservedTaskFirst.CheckedChanged += new System.EventHandler(this.m_chbShowReservedTaskFirst_CheckedChanged);
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.Location = new System.Drawing.Point(250, 153);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 9;
            this.m_btnOK.Text = Civil3DConnect.Properties.Resources.Ok_Btn;
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(330, 153);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 10;
            this.m_btnCancel.Text = Civil3DConnect.Properties.Resources.Cancel;
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnF5
            // 
            this.m_btnF5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnF5.Location = new System.Drawing.Point(410, 153);
            this.m_btnF5.Name = "m_btnF5";
            this.m_btnF5.Size = new System.Drawing.Size(75, 23);
            this.m_btnF5.TabIndex = 12;
            this.m_btnF5.Text = Civil3DConnect.Properties.Resources.Refresh;
            this.m_btnF5.UseVisualStyleBackColor = true;
            this.m_btnF5.Click += new System.EventHandler(this.F5_Click);
            // 
            // SelectTaskForm
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(492, 183);
            this.Controls.Add(this.m_btnF5);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_chbShowReservedTaskFirst);
            this.Controls.Add(this.m_rdoCivil3dConnectorTaskSelected);
            this.Controls.Add(this.m_cbxCivil3DConnectorTask);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_rdoDesignTaskSelected);
            this.Controls.Add(this.m_cbxQuadriDesignTask);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.m_pic);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectTaskForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = Civil3DConnect.Properties.Resources.SelectTaskFrom_Name;
            this.Load += new System.EventHandler(this.SelectTaskForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.m_pic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox m_pic;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_cbxQuadriDesignTask;
        private System.Windows.Forms.RadioButton m_rdoDesignTaskSelected;
        private System.Windows.Forms.RadioButton m_rdoCivil3dConnectorTaskSelected;
        private System.Windows.Forms.ComboBox m_cbxCivil3DConnectorTask;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox m_chbShowReservedTaskFirst;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnF5;
    }
}
