/*
 * A modal sign-in prompt that starts an asynchronous login check as soon as it loads and closes
 * with OK when the check succeeds. The constructor picks the message text: a permissions notice if
 * requested, then replaced by a multiple-instance warning when the web clinical system has more
 * than one matching process. Retry runs the same check again. Either cancel control sets Cancel
 * and records the cancellation, so a failure reported later does not re-fade the main window.
 */
using App.CustomControls;
using ExtractCore;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace App.Dialogs
{
	public class ClinicalLoginDlg2 : BorderedForm
	{
		/// <summary>
		/// The outcome of counting processes in CheckWebInstances.
		/// </summary>
		enum WebInstanceResult
		{
			OK,
			MultipleSameUser,
			MultipleDifferentUser
		}

		/// <summary>
		/// Set only by a cancel click. The login callback reads it.
		/// </summary>
		bool iHasBeenCancelled = false;
		bool iAllowRetry = true;

		private System.ComponentModel.IContainer components = null;
		private App.CustomControls.SuperRoundedButton iQuitButtonCtrl;
		private App.CustomControls.SuperRoundedButton iOkButtonCtrl;
		private System.Windows.Forms.Label iMessageCtrl;
		private System.Windows.Forms.Button iCancelButtonCtrl;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ProgressBar iRetryInProgress;

		public ClinicalLoginDlg2(bool aAllowRetry, bool aDisplayPermissionError = false)
		{
			InitializeComponent();
			// When this is false, Retry stays hidden at start and after each failed attempt.
			iAllowRetry = aAllowRetry;

			BackColor = Color.White;

			if (!aAllowRetry)
			{
				iOkButtonCtrl.Visible = false;
			}

			if (aDisplayPermissionError)
			{
				iMessageCtrl.Text = "You do not have sufficient user permissions to use talveVo.  Please contact your Practice Manager, who will be able to grant you access to use this software.";
			}

			// If this stays empty, the message chosen above is kept.
			string str = string.Empty;
			if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web)
			{
				var instanceCheckResult = CheckWebInstances();
				switch (instanceCheckResult)
				{
					case WebInstanceResult.MultipleSameUser:
						str = ResourceManager.GetResourceString("login_dlg_emis_multiple_process", "");
						break;
					case WebInstanceResult.MultipleDifferentUser:
						str = ResourceManager.GetResourceString("login_dlg_emis_multiple_user_process", "");
						break;
				}
			}

			if (!string.IsNullOrEmpty(str))
			{
				iMessageCtrl.Text = str;
			}
		}

		/// <summary>
		/// The check against the MyProcessesOnly subset comes first. For example, two own processes
		/// plus one other gives MultipleSameUser; one own plus one other gives
		/// MultipleDifferentUser; one or zero processes gives OK.
		/// </summary>
		private WebInstanceResult CheckWebInstances()
		{
			var emisWebProcesses = Process.GetProcessesByName("emisweb");
			if (emisWebProcesses.MyProcessesOnly().Count() > 1)
			{
				return WebInstanceResult.MultipleSameUser;
			}

			if (emisWebProcesses.Count() > 1)
			{
				return WebInstanceResult.MultipleDifferentUser;
			}

			return WebInstanceResult.OK;
		}

		/// <summary>
		/// This hides the base method, so a call through a Form reference skips the minimised
		/// check.
		/// </summary>
		new public DialogResult ShowDialog(IWin32Window owner)
		{
			if (!MainDlg.Instance().IsMinimised())
			{
				return base.ShowDialog(owner);
			}
			else
			{
				MainDlg.Instance().ShowClinicalDlgOnNextShow();
				// Cancel here means the dialog was never shown, not that the user cancelled.
				return DialogResult.Cancel;
			}
		}

		public void SetMessageText(string aMessage)
		{
			iMessageCtrl.Text = aMessage;
		}

		private void TryLogin()
		{
			// Hiding Retry while the check runs means the user cannot start a second overlapping
			// attempt.
			iOkButtonCtrl.Visible = false;
			iRetryInProgress.Visible = true;
			// Success closes the dialog with OK. Failure shows Retry again if allowed and re-fades the main
			// window, unless the user has already cancelled.
			LoginManagerAsync.CheckLoginRaw((bool success) =>
			{
				if (success)
				{
					DialogResult = DialogResult.OK;
					Close();
					MainDlg.RestoreBackground("ClinicalLoginDialog");
				}
				else
				{
					iOkButtonCtrl.Visible = iAllowRetry;
					iRetryInProgress.Visible = false;
					if (!iHasBeenCancelled)
					{
						MainDlg.FadeBackground("ClinicalLoginDialog", true);
						BringToFront();
					}
				}
			});
		}

		private void iOkButtonCtrl_Click(object sender, EventArgs e)
		{
			BringToFront();
			TryLogin();
		}

		private void iQuitButtonCtrl_Click(object sender, EventArgs e)
		{
			// The flag is set before closing, so a failed callback that arrives afterwards skips
			// FadeBackground and BringToFront.
			iHasBeenCancelled = true;
			DialogResult = DialogResult.Cancel;
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start(ResourceManager.GetResourceString("login_dlg_support_url"));
		}

		/// <summary>
		/// Load runs when the dialog is first shown, so a login attempt starts without any click.
		/// </summary>
		private void ClinicalLoginDlg2_Load(object sender, EventArgs e)
		{
			iRetryInProgress.Visible = true;
			iOkButtonCtrl.Visible = false;
			TryLogin();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClinicalLoginDlg2));
			this.iRetryInProgress = new System.Windows.Forms.ProgressBar();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.iCancelButtonCtrl = new System.Windows.Forms.Button();
			this.iMessageCtrl = new System.Windows.Forms.Label();
			this.iQuitButtonCtrl = new App.CustomControls.SuperRoundedButton();
			this.iOkButtonCtrl = new App.CustomControls.SuperRoundedButton();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// iRetryInProgress
			// 
			this.iRetryInProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.iRetryInProgress.Location = new System.Drawing.Point(15, 363);
			this.iRetryInProgress.Name = "iRetryInProgress";
			this.iRetryInProgress.Size = new System.Drawing.Size(220, 23);
			this.iRetryInProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.iRetryInProgress.TabIndex = 22;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(15, 29);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(220, 125);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 21;
			this.pictureBox1.TabStop = false;
			// 
			// linkLabel1
			// 
			this.linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Font = new System.Drawing.Font("Arial", 13F);
			this.linkLabel1.LinkColor = System.Drawing.Color.FromArgb(81, 163, 219);
			this.linkLabel1.Location = new System.Drawing.Point(11, 470);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(162, 21);
			this.linkLabel1.TabIndex = 20;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Trouble signing in?";
			this.linkLabel1.VisitedLinkColor = System.Drawing.Color.FromArgb(81, 163, 219);
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// iCancelButtonCtrl
			// 
			this.iCancelButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.iCancelButtonCtrl.FlatAppearance.BorderSize = 0;
			this.iCancelButtonCtrl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.iCancelButtonCtrl.Location = new System.Drawing.Point(201, 12);
			this.iCancelButtonCtrl.Name = "iCancelButtonCtrl";
			this.iCancelButtonCtrl.Size = new System.Drawing.Size(37, 27);
			this.iCancelButtonCtrl.TabIndex = 19;
			this.iCancelButtonCtrl.UseVisualStyleBackColor = true;
			this.iCancelButtonCtrl.Click += new System.EventHandler(this.iQuitButtonCtrl_Click);
			// 
			// iMessageCtrl
			// 
			this.iMessageCtrl.Font = new System.Drawing.Font("Arial", 13F);
			this.iMessageCtrl.ForeColor = System.Drawing.Color.FromArgb(81, 163, 219);
			this.iMessageCtrl.Location = new System.Drawing.Point(15, 137);
			this.iMessageCtrl.Name = "iMessageCtrl";
			this.iMessageCtrl.Size = new System.Drawing.Size(220, 210);
			this.iMessageCtrl.TabIndex = 18;
			this.iMessageCtrl.Text = "Please sign into your clinical system to gain access to talveVo.\r\n\r\nPlease note that if you select cancel, any unsaved changes will be discarded.";
			this.iMessageCtrl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// iQuitButtonCtrl
			// 
			this.iQuitButtonCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.iQuitButtonCtrl.BackColor = System.Drawing.Color.Transparent;
			this.iQuitButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.iQuitButtonCtrl.CurrentState = false;
			this.iQuitButtonCtrl.DisableTickboxEffects = false;
			this.iQuitButtonCtrl.FillColor = System.Drawing.Color.FromArgb(42, 110, 187);
			this.iQuitButtonCtrl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
			this.iQuitButtonCtrl.ForeColor = System.Drawing.Color.White;
			this.iQuitButtonCtrl.GreyOnDisabed = false;
			this.iQuitButtonCtrl.Image = null;
			this.iQuitButtonCtrl.ImageAlign = 0;
			this.iQuitButtonCtrl.ImageLeftMargin = 0;
			this.iQuitButtonCtrl.IsTickbox = false;
			this.iQuitButtonCtrl.Location = new System.Drawing.Point(15, 410);
			this.iQuitButtonCtrl.Name = "iQuitButtonCtrl";
			this.iQuitButtonCtrl.OffFillColor = System.Drawing.Color.Empty;
			this.iQuitButtonCtrl.OffForeColor = System.Drawing.Color.Empty;
			this.iQuitButtonCtrl.OffImage = null;
			this.iQuitButtonCtrl.Radius = 20;
			this.iQuitButtonCtrl.Size = new System.Drawing.Size(220, 40);
			this.iQuitButtonCtrl.SpecialRendering = false;
			this.iQuitButtonCtrl.StrokeColor = System.Drawing.Color.Black;
			this.iQuitButtonCtrl.StrokeWidth = 1;
			this.iQuitButtonCtrl.TabIndex = 15;
			this.iQuitButtonCtrl.Text = "Cancel";
			this.iQuitButtonCtrl.TextHorAlign = 0;
			this.iQuitButtonCtrl.TextLeftMargin = 0;
			this.iQuitButtonCtrl.TextVertAlign = 0;
			this.iQuitButtonCtrl.UseOffColour = false;
			this.iQuitButtonCtrl.Click += new System.EventHandler(this.iQuitButtonCtrl_Click);
			// 
			// iOkButtonCtrl
			// 
			this.iOkButtonCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.iOkButtonCtrl.BackColor = System.Drawing.Color.Transparent;
			this.iOkButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.iOkButtonCtrl.CurrentState = false;
			this.iOkButtonCtrl.DisableTickboxEffects = false;
			this.iOkButtonCtrl.FillColor = System.Drawing.Color.FromArgb(42, 110, 187);
			this.iOkButtonCtrl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
			this.iOkButtonCtrl.ForeColor = System.Drawing.Color.White;
			this.iOkButtonCtrl.GreyOnDisabed = false;
			this.iOkButtonCtrl.Image = null;
			this.iOkButtonCtrl.ImageAlign = 0;
			this.iOkButtonCtrl.ImageLeftMargin = 0;
			this.iOkButtonCtrl.IsTickbox = false;
			this.iOkButtonCtrl.Location = new System.Drawing.Point(15, 355);
			this.iOkButtonCtrl.Name = "iOkButtonCtrl";
			this.iOkButtonCtrl.OffFillColor = System.Drawing.Color.Empty;
			this.iOkButtonCtrl.OffForeColor = System.Drawing.Color.Empty;
			this.iOkButtonCtrl.OffImage = null;
			this.iOkButtonCtrl.Radius = 20;
			this.iOkButtonCtrl.Size = new System.Drawing.Size(220, 40);
			this.iOkButtonCtrl.SpecialRendering = false;
			this.iOkButtonCtrl.StrokeColor = System.Drawing.Color.Black;
			this.iOkButtonCtrl.StrokeWidth = 1;
			this.iOkButtonCtrl.TabIndex = 16;
			this.iOkButtonCtrl.Text = "Retry";
			this.iOkButtonCtrl.TextHorAlign = 0;
			this.iOkButtonCtrl.TextLeftMargin = 0;
			this.iOkButtonCtrl.TextVertAlign = 0;
			this.iOkButtonCtrl.UseOffColour = false;
			this.iOkButtonCtrl.Click += new System.EventHandler(this.iOkButtonCtrl_Click);
			// 
			// ClinicalLoginDlg2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.ClientSize = new System.Drawing.Size(250, 500);
			this.Controls.Add(this.iRetryInProgress);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.iCancelButtonCtrl);
			this.Controls.Add(this.iMessageCtrl);
			this.Controls.Add(this.iQuitButtonCtrl);
			this.Controls.Add(this.iOkButtonCtrl);
			this.Controls.Add(this.pictureBox1);
			this.Name = "ClinicalLoginDlg2";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.ClinicalLoginDlg2_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
