namespace Civil3DConnect.UI
{
    partial class AboutForm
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
            this.m_picLogo = new System.Windows.Forms.PictureBox();
            this.m_lblConnectorVersion = new System.Windows.Forms.Label();
            this.m_lblQuadriVersion = new System.Windows.Forms.Label();
            this.m_btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // m_picLogo
            // 
            this.m_picLogo.Image = Civil3DConnect.Properties.Resources.Quadri_Logo_500pix;
            this.m_picLogo.Location = new System.Drawing.Point(12, 12);
            this.m_picLogo.Name = "m_picLogo";
            this.m_picLogo.Size = new System.Drawing.Size(336, 84);
            this.m_picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_picLogo.TabIndex = 0;
            this.m_picLogo.TabStop = false;
            // 
            // m_lblConnectorVersion
            // 
            this.m_lblConnectorVersion.AutoSize = true;
            this.m_lblConnectorVersion.Location = new System.Drawing.Point(12, 108);
            this.m_lblConnectorVersion.Name = "m_lblConnectorVersion";
            this.m_lblConnectorVersion.TabIndex = 1;
            // 
            // m_lblQuadriVersion
            // 
            this.m_lblQuadriVersion.AutoSize = true;
            this.m_lblQuadriVersion.Location = new System.Drawing.Point(12, 132);
            this.m_lblQuadriVersion.Name = "m_lblQuadriVersion";
            this.m_lblQuadriVersion.TabIndex = 2;
            // 
            // m_btnClose
            // 
            this.m_btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnClose.Location = new System.Drawing.Point(273, 165);
            this.m_btnClose.Name = "m_btnClose";
            this.m_btnClose.Size = new System.Drawing.Size(75, 23);
            this.m_btnClose.TabIndex = 3;
            this.m_btnClose.Text = Civil3DConnect.Properties.Resources.Close_Btn;
            this.m_btnClose.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.m_btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnClose;
            this.ClientSize = new System.Drawing.Size(360, 200);
            this.Controls.Add(this.m_btnClose);
            this.Controls.Add(this.m_lblQuadriVersion);
            this.Controls.Add(this.m_lblConnectorVersion);
            this.Controls.Add(this.m_picLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.m_picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox m_picLogo;
        private System.Windows.Forms.Label m_lblConnectorVersion;
        private System.Windows.Forms.Label m_lblQuadriVersion;
        private System.Windows.Forms.Button m_btnClose;
    }
}
