namespace App.Dialogs
{
    partial class GenericProgressDlg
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.iProgressCtrl = new System.Windows.Forms.ProgressBar();
            this.iMessageCtrl = new System.Windows.Forms.Label();
            this.iTitleLabel = new System.Windows.Forms.Label();
            this.iCancelButton = new App.CustomControls.SuperRoundedButton();
            this.SuspendLayout();
            // 
            // iProgressCtrl
            // 
            this.iProgressCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iProgressCtrl.Location = new System.Drawing.Point(12, 76);
            this.iProgressCtrl.Name = "iProgressCtrl";
            this.iProgressCtrl.Size = new System.Drawing.Size(429, 17);
            this.iProgressCtrl.TabIndex = 0;
            // 
            // iMessageCtrl
            // 
            this.iMessageCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iMessageCtrl.Font = new System.Drawing.Font("Arial", 13F);
            this.iMessageCtrl.Location = new System.Drawing.Point(12, 51);
            this.iMessageCtrl.Name = "iMessageCtrl";
            this.iMessageCtrl.Size = new System.Drawing.Size(429, 22);
            this.iMessageCtrl.TabIndex = 1;
            this.iMessageCtrl.Text = "Please wait";
            this.iMessageCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iTitleLabel
            // 
            this.iTitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iTitleLabel.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.iTitleLabel.Location = new System.Drawing.Point(12, 9);
            this.iTitleLabel.Name = "iTitleLabel";
            this.iTitleLabel.Size = new System.Drawing.Size(429, 22);
            this.iTitleLabel.TabIndex = 1;
            this.iTitleLabel.Text = "Report delivery in progress...";
            this.iTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iCancelButton
            // 
            this.iCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.iCancelButton.BackColor = System.Drawing.Color.Transparent;
            this.iCancelButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iCancelButton.CurrentState = false;
            this.iCancelButton.DisableTickboxEffects = false;
            this.iCancelButton.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iCancelButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iCancelButton.ForeColor = System.Drawing.Color.White;
            this.iCancelButton.GreyOnDisabed = false;
            this.iCancelButton.Image = null;
            this.iCancelButton.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.iCancelButton.ImageLeftMargin = 0;
            this.iCancelButton.IsTickbox = false;
            this.iCancelButton.Location = new System.Drawing.Point(282, 99);
            this.iCancelButton.Name = "iCancelButton";
            this.iCancelButton.OffFillColor = System.Drawing.Color.Empty;
            this.iCancelButton.OffForeColor = System.Drawing.Color.Empty;
            this.iCancelButton.OffImage = null;
            this.iCancelButton.Radius = 20;
            this.iCancelButton.Size = new System.Drawing.Size(159, 40);
            this.iCancelButton.StrokeColor = System.Drawing.Color.White;
            this.iCancelButton.StrokeWidth = 1;
            this.iCancelButton.TabIndex = 41;
            this.iCancelButton.Text = "Cancel";
            this.iCancelButton.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.iCancelButton.TextLeftMargin = 0;
            this.iCancelButton.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.iCancelButton.UseOffColour = false;
            this.iCancelButton.Click += new System.EventHandler(this.iCancelButton_Click);
            // 
            // GenericProgressDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(453, 151);
            this.ControlBox = false;
            this.Controls.Add(this.iCancelButton);
            this.Controls.Add(this.iTitleLabel);
            this.Controls.Add(this.iMessageCtrl);
            this.Controls.Add(this.iProgressCtrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "GenericProgressDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report is being delivered";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GenericProgressDlg_FormClosing);
            this.Load += new System.EventHandler(this.SyncProgressDlg_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar iProgressCtrl;
        public int Max
        {
            get
            {
                return iProgressCtrl.Maximum;
            }
            set
            {
                iProgressCtrl.Maximum = value;
            }
        }
        public int Current
        {
            get
            {
                return iProgressCtrl.Value;
            }
            set
            {
                if (isLocked)
                    return;
                if (value > iProgressCtrl.Minimum && value < iProgressCtrl.Maximum)
                    iProgressCtrl.Value = value;
            }
        }
        private System.Windows.Forms.Label iMessageCtrl;

        private bool isLocked;
        public string Message
        {
            get
            {
                return iMessageCtrl.Text;
            }
            set
            {
                if (isLocked)
                    return;
                iMessageCtrl.Text = value;
            }
        }

        public string Title
        {
            set
            {
                iTitleLabel.Text = value;
            }
        }

        private System.Windows.Forms.Label iTitleLabel;

        private System.ComponentModel.BackgroundWorker iWorker;
        public System.ComponentModel.BackgroundWorker worker
        {
            get
            {
                return iWorker;
            }
            set
            {
                iWorker = value;
            }
        }

        private CustomControls.SuperRoundedButton iCancelButton;
        public bool AllowCancel
        {
            get
            {
                return iCancelButton.Visible;
            }
            set
            {
                iCancelButton.Visible = value;
            }
        }
    }
}
