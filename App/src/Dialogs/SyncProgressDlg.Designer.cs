namespace App.Dialogs {
    partial class SyncProgressDlg {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.iPatientProgressCtrl = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.iPrimaryCountCtrl = new System.Windows.Forms.Label();
            this.iSecondaryProgressCtrl = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.iSecondaryCount = new System.Windows.Forms.Label();
            this.iLayoutPanelCtrl = new App.CustomControls.BufferedTableLayoutPanel(this.components);
            this.iLayoutPanelCtrl.SuspendLayout();
            this.SuspendLayout();
            // 
            // iPatientProgressCtrl
            // 
            this.iPatientProgressCtrl.Location = new System.Drawing.Point(110, 3);
            this.iPatientProgressCtrl.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.iPatientProgressCtrl.Name = "iPatientProgressCtrl";
            this.iPatientProgressCtrl.Size = new System.Drawing.Size(228, 19);
            this.iPatientProgressCtrl.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 25);
            this.label1.TabIndex = 1;
            this.label1.Text = "Patient:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iPrimaryCountCtrl
            // 
            this.iPrimaryCountCtrl.Location = new System.Drawing.Point(342, 0);
            this.iPrimaryCountCtrl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iPrimaryCountCtrl.Name = "iPatientCountCtrl";
            this.iPrimaryCountCtrl.Size = new System.Drawing.Size(92, 25);
            this.iPrimaryCountCtrl.TabIndex = 2;
            this.iPrimaryCountCtrl.Text = "...";
            this.iPrimaryCountCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iSecondaryProgressCtrl
            // 
            this.iSecondaryProgressCtrl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.iSecondaryProgressCtrl.Location = new System.Drawing.Point(110, 28);
            this.iSecondaryProgressCtrl.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.iSecondaryProgressCtrl.Name = "iAttachmentProgressCtrl";
            this.iSecondaryProgressCtrl.Size = new System.Drawing.Size(228, 19);
            this.iSecondaryProgressCtrl.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 25);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(95, 25);
            this.label2.TabIndex = 1;
            this.label2.Text = "Attachment:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iSecondaryCount
            // 
            this.iSecondaryCount.Location = new System.Drawing.Point(342, 25);
            this.iSecondaryCount.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iSecondaryCount.Name = "iAttachmentCountCtrl";
            this.iSecondaryCount.Size = new System.Drawing.Size(92, 25);
            this.iSecondaryCount.TabIndex = 2;
            this.iSecondaryCount.Text = "...";
            this.iSecondaryCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iLayoutPanelCtrl
            // 
            this.iLayoutPanelCtrl.ColumnCount = 3;
            this.iLayoutPanelCtrl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.iLayoutPanelCtrl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.iLayoutPanelCtrl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.iLayoutPanelCtrl.Controls.Add(this.label1, 0, 0);
            this.iLayoutPanelCtrl.Controls.Add(this.iSecondaryCount, 2, 1);
            this.iLayoutPanelCtrl.Controls.Add(this.iSecondaryProgressCtrl, 1, 1);
            this.iLayoutPanelCtrl.Controls.Add(this.label2, 0, 1);
            this.iLayoutPanelCtrl.Controls.Add(this.iPrimaryCountCtrl, 2, 0);
            this.iLayoutPanelCtrl.Controls.Add(this.iPatientProgressCtrl, 1, 0);
            this.iLayoutPanelCtrl.Location = new System.Drawing.Point(5, 6);
            this.iLayoutPanelCtrl.Name = "iLayoutPanelCtrl";
            this.iLayoutPanelCtrl.RowCount = 2;
            this.iLayoutPanelCtrl.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.iLayoutPanelCtrl.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.iLayoutPanelCtrl.Size = new System.Drawing.Size(438, 54);
            this.iLayoutPanelCtrl.TabIndex = 3;
            // 
            // SyncProgressDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 64);
            this.ControlBox = false;
            this.Controls.Add(this.iLayoutPanelCtrl);
            this.Font = new System.Drawing.Font("Arial", 10F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "SyncProgressDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Downloading patient";
            this.iLayoutPanelCtrl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar iPatientProgressCtrl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label iPrimaryCountCtrl;
        private System.Windows.Forms.ProgressBar iSecondaryProgressCtrl;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label iSecondaryCount;
        private CustomControls.BufferedTableLayoutPanel iLayoutPanelCtrl;
    }
}
