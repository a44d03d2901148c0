/*
 * A small progress window with an animated marquee bar under a message label, shown without
 * blocking and owned by the main dialog. Callers set Title and Message, call Show, and call
 * SetFinished when the work is done, which sets DialogResult to OK.
 */
using System.Windows.Forms;

namespace App.Dialogs
{
	public class AcceptSendProgressDlg : TintedForm
	{
		public int Max;
		public int Current;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ProgressBar iProgressCtrl;
		private System.Windows.Forms.Label iMessageCtrl;

		/// <summary>
		/// This hides Form.Show rather than overriding it. It always passes MainDlg.Instance() as
		/// the owner, so the window stays above the main dialog.
		/// </summary>
		public void Show()
		{
			base.Show(MainDlg.Instance());
		}

		public string Message
		{
			get { return iMessageCtrl.Text; }
			set { iMessageCtrl.Text = value; }
		}

		public string Title
		{
			set { this.Text = value; }
		}

		public void SetFinished()
		{
			DialogResult = DialogResult.OK;
		}

		public AcceptSendProgressDlg()
		{
			InitializeComponent();
			// In marquee style the bar animates without using Value. Callers who want a measured
			// bar must change Style through ProgressCtrl.
			iProgressCtrl.Style = ProgressBarStyle.Marquee;
			iProgressCtrl.MarqueeAnimationSpeed = 50;
			AllowEscapeClose = false;;
		}

		public ProgressBar ProgressCtrl
		{
			get
			{
				return iProgressCtrl;
			}
		}

		public void UpdateDisplay()
		{
			if (string.IsNullOrEmpty(Message))
			{
				return;
			}
			iMessageCtrl.Text = Message;
		}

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
			this.iProgressCtrl = new System.Windows.Forms.ProgressBar();
			this.iMessageCtrl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// iProgressCtrl
			// 
			this.iProgressCtrl.Location = new System.Drawing.Point(12, 25);
			this.iProgressCtrl.Name = "iProgressCtrl";
			this.iProgressCtrl.Size = new System.Drawing.Size(314, 17);
			this.iProgressCtrl.TabIndex = 0;
			// 
			// iMessageCtrl
			// 
			this.iMessageCtrl.Location = new System.Drawing.Point(12, 9);
			this.iMessageCtrl.Name = "iMessageCtrl";
			this.iMessageCtrl.Size = new System.Drawing.Size(314, 13);
			this.iMessageCtrl.TabIndex = 1;
			this.iMessageCtrl.Text = "Please wait";
			this.iMessageCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// AcceptSendProgressDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(338, 54);
			this.ControlBox = false;
			this.Controls.Add(this.iMessageCtrl);
			this.Controls.Add(this.iProgressCtrl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "AcceptSendProgressDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Report is being delivered";
			this.ResumeLayout(false);
		}
	}
}
