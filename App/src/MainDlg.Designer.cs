namespace App
{
    partial class MainDlg
    {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDlg));
            this.iUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.iMainPanel = new App.CustomControls.BufferedPanel(this.components);
            this.SuspendLayout();
            // 
            // iUpdateTimer
            // 
            this.iUpdateTimer.Tick += new System.EventHandler(this.iUpdateTimer_Tick);
            // 
            // iMainPanel
            // 
            this.iMainPanel.BackColor = System.Drawing.Color.Transparent;
            this.iMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.iMainPanel.Location = new System.Drawing.Point(0, 0);
            this.iMainPanel.Margin = new System.Windows.Forms.Padding(0);
            this.iMainPanel.Name = "iMainPanel";
            this.iMainPanel.Size = new System.Drawing.Size(1134, 742);
            this.iMainPanel.TabIndex = 1;
            // 
            // MainDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(124)))), ((int)(((byte)(189)))), ((int)(((byte)(233)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(1134, 742);
            this.Controls.Add(this.iMainPanel);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(800, 650);
            this.Name = "MainDlg";
            this.Text = "iGPR";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainDlg_FormClosing);
            this.Load += new System.EventHandler(this.MainDlg_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainDlg_HelpRequested);
            this.Resize += new System.EventHandler(this.MainDlg_Resize);
            this.ResumeLayout(false);

        }

    }
}
