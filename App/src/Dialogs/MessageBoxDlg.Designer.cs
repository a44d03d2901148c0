using App.CustomControls;

namespace App.Dialogs
{
    partial class MessageBoxDlg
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxDlg));
            this.iButton2 = new App.CustomControls.SuperRoundedButton();
            this.iButton1 = new App.CustomControls.SuperRoundedButton();
            this.iCrossButtonCtrl = new System.Windows.Forms.Button();
            this.iButton4 = new App.CustomControls.SuperRoundedButton();
            this.iButton3 = new App.CustomControls.SuperRoundedButton();
            this.iTableCtrl = new App.CustomControls.BufferedTableLayoutPanel(this.components);
            this.iTextLabelCtrl = new System.Windows.Forms.Label();
            this.iIconCtrl = new System.Windows.Forms.PictureBox();
            this.iTitleLabelCtrl = new System.Windows.Forms.Label();
            this.iTableCtrl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iIconCtrl)).BeginInit();
            this.SuspendLayout();
            // 
            // iButton2
            // 
            this.iButton2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.iButton2.BackColor = System.Drawing.Color.Transparent;
            this.iButton2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iButton2.CurrentState = false;
            this.iButton2.DisableTickboxEffects = false;
            this.iButton2.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iButton2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iButton2.ForeColor = System.Drawing.Color.White;
            this.iButton2.GreyOnDisabed = false;
            this.iButton2.Image = null;
            this.iButton2.ImageAlign = 0;
            this.iButton2.ImageLeftMargin = 0;
            this.iButton2.IsTickbox = false;
            this.iButton2.Location = new System.Drawing.Point(534, 146);
            this.iButton2.Name = "iButton2";
            this.iButton2.OffFillColor = System.Drawing.Color.Empty;
            this.iButton2.OffForeColor = System.Drawing.Color.Empty;
            this.iButton2.OffImage = null;
            this.iButton2.Radius = 20;
            this.iButton2.Size = new System.Drawing.Size(159, 45);
            this.iButton2.SpecialRendering = false;
            this.iButton2.StrokeColor = System.Drawing.Color.Black;
            this.iButton2.StrokeWidth = 1;
            this.iButton2.TabIndex = 2;
            this.iButton2.Text = "Cancel";
            this.iButton2.TextHorAlign = 0;
            this.iButton2.TextLeftMargin = 0;
            this.iButton2.TextVertAlign = 0;
            this.iButton2.UseOffColour = false;
            this.iButton2.Click += new System.EventHandler(this.iButton2_Click);
            // 
            // iButton1
            // 
            this.iButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.iButton1.BackColor = System.Drawing.Color.Transparent;
            this.iButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iButton1.CurrentState = false;
            this.iButton1.DisableTickboxEffects = false;
            this.iButton1.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iButton1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iButton1.ForeColor = System.Drawing.Color.White;
            this.iButton1.GreyOnDisabed = false;
            this.iButton1.Image = null;
            this.iButton1.ImageAlign = 0;
            this.iButton1.ImageLeftMargin = 0;
            this.iButton1.IsTickbox = false;
            this.iButton1.Location = new System.Drawing.Point(360, 146);
            this.iButton1.Name = "iButton1";
            this.iButton1.OffFillColor = System.Drawing.Color.Empty;
            this.iButton1.OffForeColor = System.Drawing.Color.Empty;
            this.iButton1.OffImage = null;
            this.iButton1.Radius = 20;
            this.iButton1.Size = new System.Drawing.Size(159, 45);
            this.iButton1.SpecialRendering = false;
            this.iButton1.StrokeColor = System.Drawing.Color.Black;
            this.iButton1.StrokeWidth = 1;
            this.iButton1.TabIndex = 0;
            this.iButton1.Text = "OK";
            this.iButton1.TextHorAlign = 0;
            this.iButton1.TextLeftMargin = 0;
            this.iButton1.TextVertAlign = 0;
            this.iButton1.UseOffColour = false;
            this.iButton1.Click += new System.EventHandler(this.iButton1_Click);
            // 
            // iCrossButtonCtrl
            // 
            this.iCrossButtonCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.iCrossButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iCrossButtonCtrl.FlatAppearance.BorderSize = 0;
            this.iCrossButtonCtrl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.iCrossButtonCtrl.Location = new System.Drawing.Point(663, 8);
            this.iCrossButtonCtrl.Name = "iCrossButtonCtrl";
            this.iCrossButtonCtrl.Size = new System.Drawing.Size(37, 27);
            this.iCrossButtonCtrl.TabIndex = 5;
            this.iCrossButtonCtrl.UseVisualStyleBackColor = true;
            this.iCrossButtonCtrl.Click += new System.EventHandler(this.iCrossButton_Click);
            // 
            // iButton4
            // 
            this.iButton4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.iButton4.BackColor = System.Drawing.Color.Transparent;
            this.iButton4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iButton4.CurrentState = false;
            this.iButton4.DisableTickboxEffects = false;
            this.iButton4.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iButton4.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iButton4.ForeColor = System.Drawing.Color.White;
            this.iButton4.GreyOnDisabed = false;
            this.iButton4.Image = null;
            this.iButton4.ImageAlign = 0;
            this.iButton4.ImageLeftMargin = 0;
            this.iButton4.IsTickbox = false;
            this.iButton4.Location = new System.Drawing.Point(186, 146);
            this.iButton4.Name = "iButton4";
            this.iButton4.OffFillColor = System.Drawing.Color.Empty;
            this.iButton4.OffForeColor = System.Drawing.Color.Empty;
            this.iButton4.OffImage = null;
            this.iButton4.Radius = 20;
            this.iButton4.Size = new System.Drawing.Size(159, 45);
            this.iButton4.SpecialRendering = false;
            this.iButton4.StrokeColor = System.Drawing.Color.Black;
            this.iButton4.StrokeWidth = 1;
            this.iButton4.TabIndex = 4;
            this.iButton4.Text = "No";
            this.iButton4.TextHorAlign = 0;
            this.iButton4.TextLeftMargin = 0;
            this.iButton4.TextVertAlign = 0;
            this.iButton4.UseOffColour = false;
            this.iButton4.Click += new System.EventHandler(this.iButton4_Click);
            // 
            // iButton3
            // 
            this.iButton3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.iButton3.BackColor = System.Drawing.Color.Transparent;
            this.iButton3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iButton3.CurrentState = false;
            this.iButton3.DisableTickboxEffects = false;
            this.iButton3.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iButton3.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iButton3.ForeColor = System.Drawing.Color.White;
            this.iButton3.GreyOnDisabed = false;
            this.iButton3.Image = null;
            this.iButton3.ImageAlign = 0;
            this.iButton3.ImageLeftMargin = 0;
            this.iButton3.IsTickbox = false;
            this.iButton3.Location = new System.Drawing.Point(12, 146);
            this.iButton3.Name = "iButton3";
            this.iButton3.OffFillColor = System.Drawing.Color.Empty;
            this.iButton3.OffForeColor = System.Drawing.Color.Empty;
            this.iButton3.OffImage = null;
            this.iButton3.Radius = 20;
            this.iButton3.Size = new System.Drawing.Size(159, 45);
            this.iButton3.SpecialRendering = false;
            this.iButton3.StrokeColor = System.Drawing.Color.Black;
            this.iButton3.StrokeWidth = 1;
            this.iButton3.TabIndex = 3;
            this.iButton3.Text = "Yes";
            this.iButton3.TextHorAlign = 0;
            this.iButton3.TextLeftMargin = 0;
            this.iButton3.TextVertAlign = 0;
            this.iButton3.UseOffColour = false;
            this.iButton3.Click += new System.EventHandler(this.iButton3_Click);
            // 
            // iTableCtrl
            // 
            this.iTableCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iTableCtrl.ColumnCount = 2;
            this.iTableCtrl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.iTableCtrl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.iTableCtrl.Controls.Add(this.iTextLabelCtrl, 1, 0);
            this.iTableCtrl.Controls.Add(this.iIconCtrl, 0, 0);
            this.iTableCtrl.Location = new System.Drawing.Point(12, 49);
            this.iTableCtrl.Margin = new System.Windows.Forms.Padding(0);
            this.iTableCtrl.Name = "iTableCtrl";
            this.iTableCtrl.RowCount = 1;
            this.iTableCtrl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.iTableCtrl.Size = new System.Drawing.Size(681, 94);
            this.iTableCtrl.TabIndex = 21;
            // 
            // iTextLabelCtrl
            // 
            this.iTextLabelCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.iTextLabelCtrl.Font = new System.Drawing.Font("Arial", 13F);
            this.iTextLabelCtrl.Location = new System.Drawing.Point(68, 0);
            this.iTextLabelCtrl.Margin = new System.Windows.Forms.Padding(0);
            this.iTextLabelCtrl.Name = "iTextLabelCtrl";
            this.iTextLabelCtrl.Size = new System.Drawing.Size(613, 94);
            this.iTextLabelCtrl.TabIndex = 99;
            this.iTextLabelCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iIconCtrl
            // 
            this.iIconCtrl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.iIconCtrl.Location = new System.Drawing.Point(10, 23);
            this.iIconCtrl.Margin = new System.Windows.Forms.Padding(10);
            this.iIconCtrl.Name = "iIconCtrl";
            this.iIconCtrl.Size = new System.Drawing.Size(48, 48);
            this.iIconCtrl.TabIndex = 20;
            this.iIconCtrl.TabStop = false;
            // 
            // iTitleLabelCtrl
            // 
            this.iTitleLabelCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iTitleLabelCtrl.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.iTitleLabelCtrl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iTitleLabelCtrl.Location = new System.Drawing.Point(66, 4);
            this.iTitleLabelCtrl.Name = "iTitleLabelCtrl";
            this.iTitleLabelCtrl.Size = new System.Drawing.Size(579, 42);
            this.iTitleLabelCtrl.TabIndex = 99;
            this.iTitleLabelCtrl.Text = "Title";
            this.iTitleLabelCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MessageBoxDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(707, 203);
            this.Controls.Add(this.iButton2);
            this.Controls.Add(this.iButton1);
            this.Controls.Add(this.iCrossButtonCtrl);
            this.Controls.Add(this.iButton4);
            this.Controls.Add(this.iButton3);
            this.Controls.Add(this.iTableCtrl);
            this.Controls.Add(this.iTitleLabelCtrl);
            this.Name = "MessageBoxDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.iTableCtrl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.iIconCtrl)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label iTitleLabelCtrl;
        private System.Windows.Forms.Label iTextLabelCtrl;
        private SuperRoundedButton iButton2;
        private SuperRoundedButton iButton1;
        private System.Windows.Forms.PictureBox iIconCtrl;
        private BufferedTableLayoutPanel iTableCtrl;
        private SuperRoundedButton iButton3;
        private SuperRoundedButton iButton4;
        private System.Windows.Forms.Button iCrossButtonCtrl;
    }
}
