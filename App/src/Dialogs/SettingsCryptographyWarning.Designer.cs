using App.CustomControls;
using System.Windows.Forms;

namespace App.Dialogs
{
    partial class SettingsCryptographyWarning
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
            this.label1 = new System.Windows.Forms.Label();
            this.iOkButtonCtrl = new App.CustomControls.SuperRoundedButton();
            this.label2 = new System.Windows.Forms.Label();
            this.iCancelButton2Ctrl = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(110)))), ((int)(((byte)(184)))));
            this.label1.Location = new System.Drawing.Point(76, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(358, 42);
            this.label1.TabIndex = 4;
            this.label1.Text = "Information";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iOkButtonCtrl
            // 
            this.iOkButtonCtrl.BackColor = System.Drawing.Color.Transparent;
            this.iOkButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iOkButtonCtrl.CurrentState = false;
            this.iOkButtonCtrl.DisableTickboxEffects = false;
            this.iOkButtonCtrl.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(161)))), ((int)(((byte)(48)))));
            this.iOkButtonCtrl.Font = new System.Drawing.Font("Arial", 14F);
            this.iOkButtonCtrl.ForeColor = System.Drawing.Color.White;
            this.iOkButtonCtrl.GreyOnDisabed = false;
            this.iOkButtonCtrl.Image = null;
            this.iOkButtonCtrl.ImageAlign = 0;
            this.iOkButtonCtrl.ImageLeftMargin = 0;
            this.iOkButtonCtrl.IsTickbox = false;
            this.iOkButtonCtrl.Location = new System.Drawing.Point(176, 199);
            this.iOkButtonCtrl.Name = "iOkButtonCtrl";
            this.iOkButtonCtrl.OffFillColor = System.Drawing.Color.Empty;
            this.iOkButtonCtrl.OffForeColor = System.Drawing.Color.Empty;
            this.iOkButtonCtrl.OffImage = null;
            this.iOkButtonCtrl.Radius = 20;
            this.iOkButtonCtrl.Size = new System.Drawing.Size(159, 45);
            this.iOkButtonCtrl.SpecialRendering = false;
            this.iOkButtonCtrl.StrokeColor = System.Drawing.Color.Black;
            this.iOkButtonCtrl.StrokeWidth = 1;
            this.iOkButtonCtrl.TabIndex = 6;
            this.iOkButtonCtrl.Text = "Reset";
            this.iOkButtonCtrl.TextHorAlign = 0;
            this.iOkButtonCtrl.TextLeftMargin = 0;
            this.iOkButtonCtrl.TextVertAlign = 0;
            this.iOkButtonCtrl.UseOffColour = false;
            this.iOkButtonCtrl.Click += new System.EventHandler(this.iOkButtonCtrl_Click);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Arial", 13F);
            this.label2.Location = new System.Drawing.Point(73, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(365, 78);
            this.label2.TabIndex = 7;
            this.label2.Text = "A new Windows profile has been detected. talveVo will need to reset your preferences" +
    " in order to continue";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iCancelButton2Ctrl
            // 
            this.iCancelButton2Ctrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iCancelButton2Ctrl.FlatAppearance.BorderSize = 0;
            this.iCancelButton2Ctrl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.iCancelButton2Ctrl.Location = new System.Drawing.Point(460, 12);
            this.iCancelButton2Ctrl.Name = "iCancelButton2Ctrl";
            this.iCancelButton2Ctrl.Size = new System.Drawing.Size(37, 27);
            this.iCancelButton2Ctrl.TabIndex = 8;
            this.iCancelButton2Ctrl.UseVisualStyleBackColor = true;
            this.iCancelButton2Ctrl.Click += new System.EventHandler(this.iCancelButtonCtrl_Click);
            // 
            // SettingsCryptographyWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(510, 256);
            this.Controls.Add(this.iCancelButton2Ctrl);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.iOkButtonCtrl);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Arial", 9.75F);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SettingsCryptographyWarning";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }

        #endregion
        private Label label1;
        private SuperRoundedButton iOkButtonCtrl;
        private Label label2;
        private Button iCancelButton2Ctrl;
    }
}
