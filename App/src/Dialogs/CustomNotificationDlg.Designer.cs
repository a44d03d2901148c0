namespace App.Dialogs
{
    partial class CustomNotificationDlg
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
            this.Button1 = new App.CustomControls.SuperRoundedButton();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.NotificationContent = new System.Windows.Forms.WebBrowser();
            this.CancelButton = new App.CustomControls.SuperRoundedButton();
            this.Button2 = new App.CustomControls.SuperRoundedButton();
            this.SuspendLayout();
            // 
            // Button1
            // 
            this.Button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button1.BackColor = System.Drawing.Color.Transparent;
            this.Button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.Button1.CurrentState = false;
            this.Button1.DisableTickboxEffects = false;
            this.Button1.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.Button1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.Button1.ForeColor = System.Drawing.Color.White;
            this.Button1.GreyOnDisabed = false;
            this.Button1.Image = null;
            this.Button1.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.Button1.ImageLeftMargin = 0;
            this.Button1.IsTickbox = false;
            this.Button1.Location = new System.Drawing.Point(569, 330);
            this.Button1.Name = "Button1";
            this.Button1.OffFillColor = System.Drawing.Color.Empty;
            this.Button1.OffForeColor = System.Drawing.Color.Empty;
            this.Button1.OffImage = null;
            this.Button1.Radius = 20;
            this.Button1.Size = new System.Drawing.Size(159, 45);
            this.Button1.SpecialRendering = false;
            this.Button1.StrokeColor = System.Drawing.Color.White;
            this.Button1.StrokeWidth = 1;
            this.Button1.TabIndex = 40;
            this.Button1.Text = "Button 1";
            this.Button1.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.Button1.TextLeftMargin = 0;
            this.Button1.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.Button1.UseOffColour = false;
            this.Button1.Load += new System.EventHandler(this.iOkButton_Load);
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // TitleLabel
            // 
            this.TitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TitleLabel.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(110)))), ((int)(((byte)(184)))));
            this.TitleLabel.Location = new System.Drawing.Point(12, 9);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(716, 41);
            this.TitleLabel.TabIndex = 42;
            this.TitleLabel.Text = "For Your Information";
            this.TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // NotificationContent
            // 
            this.NotificationContent.Location = new System.Drawing.Point(12, 53);
            this.NotificationContent.MinimumSize = new System.Drawing.Size(20, 20);
            this.NotificationContent.Name = "NotificationContent";
            this.NotificationContent.Size = new System.Drawing.Size(716, 271);
            this.NotificationContent.TabIndex = 43;
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelButton.BackColor = System.Drawing.Color.Transparent;
            this.CancelButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.CancelButton.CurrentState = false;
            this.CancelButton.DisableTickboxEffects = false;
            this.CancelButton.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.CancelButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.CancelButton.ForeColor = System.Drawing.Color.White;
            this.CancelButton.GreyOnDisabed = false;
            this.CancelButton.Image = null;
            this.CancelButton.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.CancelButton.ImageLeftMargin = 0;
            this.CancelButton.IsTickbox = false;
            this.CancelButton.Location = new System.Drawing.Point(12, 330);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.OffFillColor = System.Drawing.Color.Empty;
            this.CancelButton.OffForeColor = System.Drawing.Color.Empty;
            this.CancelButton.OffImage = null;
            this.CancelButton.Radius = 20;
            this.CancelButton.Size = new System.Drawing.Size(159, 45);
            this.CancelButton.SpecialRendering = false;
            this.CancelButton.StrokeColor = System.Drawing.Color.White;
            this.CancelButton.StrokeWidth = 1;
            this.CancelButton.TabIndex = 40;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.CancelButton.TextLeftMargin = 0;
            this.CancelButton.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.CancelButton.UseOffColour = false;
            this.CancelButton.Load += new System.EventHandler(this.iOkButton_Load);
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // Button2
            // 
            this.Button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Button2.BackColor = System.Drawing.Color.Transparent;
            this.Button2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.Button2.CurrentState = false;
            this.Button2.DisableTickboxEffects = false;
            this.Button2.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.Button2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.Button2.ForeColor = System.Drawing.Color.White;
            this.Button2.GreyOnDisabed = false;
            this.Button2.Image = null;
            this.Button2.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.Button2.ImageLeftMargin = 0;
            this.Button2.IsTickbox = false;
            this.Button2.Location = new System.Drawing.Point(404, 330);
            this.Button2.Name = "Button2";
            this.Button2.OffFillColor = System.Drawing.Color.Empty;
            this.Button2.OffForeColor = System.Drawing.Color.Empty;
            this.Button2.OffImage = null;
            this.Button2.Radius = 20;
            this.Button2.Size = new System.Drawing.Size(159, 45);
            this.Button2.SpecialRendering = false;
            this.Button2.StrokeColor = System.Drawing.Color.White;
            this.Button2.StrokeWidth = 1;
            this.Button2.TabIndex = 40;
            this.Button2.Text = "Button 2";
            this.Button2.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.Button2.TextLeftMargin = 0;
            this.Button2.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.Button2.UseOffColour = false;
            this.Button2.Load += new System.EventHandler(this.iOkButton_Load);
            this.Button2.Click += new System.EventHandler(this.Button2_Click);
            // 
            // CustomNotificationDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(740, 387);
            this.Controls.Add(this.NotificationContent);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.Button2);
            this.Controls.Add(this.Button1);
            this.Font = new System.Drawing.Font("Arial", 9.75F);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "CustomNotificationDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }

        #endregion

        private CustomControls.SuperRoundedButton Button1;
        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.WebBrowser NotificationContent;
        private CustomControls.SuperRoundedButton CancelButton;
        private CustomControls.SuperRoundedButton Button2;
    }
}
