using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.CustomControls;

namespace App
{
	public partial class StatusDlg
	{
		private IContainer components;
		private TableLayoutPanel iTableCtrl;
		private TextBox iTextCtrl;
		private TreeView iTreeCtrl;
		private SuperRoundedButton iMoreInfoButtonCtrl;
		private Label iErrorTitleCtrl;
		private SuperRoundedButton iSupportButtonCtrl;
		private SuperRoundedButton iOkButtonCtrl;
		private BufferedTableLayoutPanel bufferedTableLayoutPanel1;
		private SuperRoundedButton iCopyClipboardCtrl;
		private TextBox iHowToFixCtrl;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.iTableCtrl = new TableLayoutPanel();
			this.iMoreInfoButtonCtrl = new SuperRoundedButton();
			this.iTextCtrl = new TextBox();
			this.iTreeCtrl = new TreeView();
			this.bufferedTableLayoutPanel1 = new BufferedTableLayoutPanel(this.components);
			this.iErrorTitleCtrl = new Label();
			this.iHowToFixCtrl = new TextBox();
			this.iSupportButtonCtrl = new SuperRoundedButton();
			this.iOkButtonCtrl = new SuperRoundedButton();
			this.iCopyClipboardCtrl = new SuperRoundedButton();
			this.iTableCtrl.SuspendLayout();
			this.bufferedTableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			//
			// iTableCtrl
			//
			this.iTableCtrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.iTableCtrl.ColumnCount = 4;
			this.iTableCtrl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.iTableCtrl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 166F));
			this.iTableCtrl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 144F));
			this.iTableCtrl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 155F));
			this.iTableCtrl.Controls.Add(this.iMoreInfoButtonCtrl, 0, 3);
			this.iTableCtrl.Controls.Add(this.iTextCtrl, 0, 2);
			this.iTableCtrl.Controls.Add(this.iTreeCtrl, 0, 1);
			this.iTableCtrl.Controls.Add(this.bufferedTableLayoutPanel1, 0, 0);
			this.iTableCtrl.Controls.Add(this.iSupportButtonCtrl, 2, 3);
			this.iTableCtrl.Controls.Add(this.iOkButtonCtrl, 3, 3);
			this.iTableCtrl.Controls.Add(this.iCopyClipboardCtrl, 1, 3);
			this.iTableCtrl.Location = new Point(12, 12);
			this.iTableCtrl.Name = "iTableCtrl";
			this.iTableCtrl.RowCount = 4;
			this.iTableCtrl.RowStyles.Add(new RowStyle(SizeType.Absolute, 300F));
			this.iTableCtrl.RowStyles.Add(new RowStyle(SizeType.Absolute, 1F));
			this.iTableCtrl.RowStyles.Add(new RowStyle(SizeType.Absolute, 1F));
			this.iTableCtrl.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));
			this.iTableCtrl.Size = new Size(630, 357);
			this.iTableCtrl.TabIndex = 0;
			//
			// iMoreInfoButtonCtrl
			//
			this.iMoreInfoButtonCtrl.Anchor = AnchorStyles.None;
			this.iMoreInfoButtonCtrl.BackColor = Color.Transparent;
			this.iMoreInfoButtonCtrl.BackgroundImageLayout = ImageLayout.Zoom;
			this.iMoreInfoButtonCtrl.CurrentState = false;
			this.iMoreInfoButtonCtrl.DisableTickboxEffects = false;
			this.iMoreInfoButtonCtrl.FillColor = Color.FromArgb(42, 110, 187);
			this.iMoreInfoButtonCtrl.Font = new Font("Arial", 12F, FontStyle.Bold);
			this.iMoreInfoButtonCtrl.ForeColor = Color.White;
			this.iMoreInfoButtonCtrl.GreyOnDisabed = false;
			this.iMoreInfoButtonCtrl.Image = null;
			this.iMoreInfoButtonCtrl.ImageLeftMargin = 0;
			this.iMoreInfoButtonCtrl.IsTickbox = false;
			this.iMoreInfoButtonCtrl.Location = new Point(3, 307);
			this.iMoreInfoButtonCtrl.Name = "iMoreInfoButtonCtrl";
			this.iMoreInfoButtonCtrl.OffFillColor = Color.Empty;
			this.iMoreInfoButtonCtrl.OffForeColor = Color.Empty;
			this.iMoreInfoButtonCtrl.OffImage = null;
			this.iMoreInfoButtonCtrl.Radius = 20;
			this.iMoreInfoButtonCtrl.Size = new Size(159, 45);
			this.iMoreInfoButtonCtrl.SpecialRendering = false;
			this.iMoreInfoButtonCtrl.StrokeColor = Color.Black;
			this.iMoreInfoButtonCtrl.StrokeWidth = 1;
			this.iMoreInfoButtonCtrl.TabIndex = 15;
			this.iMoreInfoButtonCtrl.Text = "More Info";
			this.iMoreInfoButtonCtrl.TextLeftMargin = 0;
			this.iMoreInfoButtonCtrl.UseOffColour = false;
			this.iMoreInfoButtonCtrl.Click += new EventHandler(this.iMoreInfoButtonCtrl_Click);
			//
			// iTextCtrl
			//
			this.iTextCtrl.BackColor = Color.White;
			this.iTableCtrl.SetColumnSpan(this.iTextCtrl, 4);
			this.iTextCtrl.Dock = DockStyle.Fill;
			this.iTextCtrl.Location = new Point(3, 304);
			this.iTextCtrl.Multiline = true;
			this.iTextCtrl.Name = "iTextCtrl";
			this.iTextCtrl.Size = new Size(624, 1);
			this.iTextCtrl.TabIndex = 0;
			//
			// iTreeCtrl
			//
			this.iTreeCtrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.iTableCtrl.SetColumnSpan(this.iTreeCtrl, 4);
			this.iTreeCtrl.Font = new Font("Arial", 13F);
			this.iTreeCtrl.Location = new Point(3, 303);
			this.iTreeCtrl.Name = "iTreeCtrl";
			this.iTreeCtrl.Size = new Size(624, 1);
			this.iTreeCtrl.TabIndex = 1;
			this.iTreeCtrl.AfterSelect += new TreeViewEventHandler(this.iTreeCtrl_AfterSelect);
			//
			// bufferedTableLayoutPanel1
			//
			this.bufferedTableLayoutPanel1.ColumnCount = 1;
			this.iTableCtrl.SetColumnSpan(this.bufferedTableLayoutPanel1, 4);
			this.bufferedTableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.bufferedTableLayoutPanel1.Controls.Add(this.iErrorTitleCtrl, 0, 0);
			this.bufferedTableLayoutPanel1.Controls.Add(this.iHowToFixCtrl, 0, 1);
			this.bufferedTableLayoutPanel1.Dock = DockStyle.Fill;
			this.bufferedTableLayoutPanel1.Location = new Point(3, 3);
			this.bufferedTableLayoutPanel1.Name = "bufferedTableLayoutPanel1";
			this.bufferedTableLayoutPanel1.RowCount = 2;
			this.bufferedTableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 40F));
			this.bufferedTableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 60F));
			this.bufferedTableLayoutPanel1.Size = new Size(624, 294);
			this.bufferedTableLayoutPanel1.TabIndex = 12;
			//
			// iErrorTitleCtrl
			//
			this.iErrorTitleCtrl.Dock = DockStyle.Fill;
			this.iErrorTitleCtrl.Font = new Font("Arial", 14F, FontStyle.Bold);
			this.iErrorTitleCtrl.Location = new Point(3, 0);
			this.iErrorTitleCtrl.Name = "iErrorTitleCtrl";
			this.iErrorTitleCtrl.Size = new Size(618, 117);
			this.iErrorTitleCtrl.TabIndex = 13;
			this.iErrorTitleCtrl.Text = "Title";
			this.iErrorTitleCtrl.TextAlign = ContentAlignment.MiddleCenter;
			//
			// iHowToFixCtrl
			//
			this.iHowToFixCtrl.Dock = DockStyle.Fill;
			this.iHowToFixCtrl.Font = new Font("Arial", 14F, FontStyle.Bold);
			this.iHowToFixCtrl.Location = new Point(3, 120);
			this.iHowToFixCtrl.Multiline = true;
			this.iHowToFixCtrl.Name = "iHowToFixCtrl";
			this.iHowToFixCtrl.ReadOnly = true;
			this.iHowToFixCtrl.ScrollBars = ScrollBars.Vertical;
			this.iHowToFixCtrl.Size = new Size(618, 171);
			this.iHowToFixCtrl.TabIndex = 14;
			this.iHowToFixCtrl.TextAlign = HorizontalAlignment.Center;
			//
			// iSupportButtonCtrl
			//
			this.iSupportButtonCtrl.Anchor = AnchorStyles.None;
			this.iSupportButtonCtrl.BackColor = Color.Transparent;
			this.iSupportButtonCtrl.BackgroundImageLayout = ImageLayout.Zoom;
			this.iSupportButtonCtrl.CurrentState = false;
			this.iSupportButtonCtrl.DisableTickboxEffects = false;
			this.iSupportButtonCtrl.FillColor = Color.FromArgb(42, 110, 187);
			this.iSupportButtonCtrl.Font = new Font("Arial", 12F, FontStyle.Bold);
			this.iSupportButtonCtrl.ForeColor = Color.White;
			this.iSupportButtonCtrl.GreyOnDisabed = false;
			this.iSupportButtonCtrl.Image = null;
			this.iSupportButtonCtrl.ImageLeftMargin = 0;
			this.iSupportButtonCtrl.IsTickbox = false;
			this.iSupportButtonCtrl.Location = new Point(334, 307);
			this.iSupportButtonCtrl.Name = "iSupportButtonCtrl";
			this.iSupportButtonCtrl.OffFillColor = Color.Empty;
			this.iSupportButtonCtrl.OffForeColor = Color.Empty;
			this.iSupportButtonCtrl.OffImage = null;
			this.iSupportButtonCtrl.Radius = 20;
			this.iSupportButtonCtrl.Size = new Size(138, 45);
			this.iSupportButtonCtrl.SpecialRendering = false;
			this.iSupportButtonCtrl.StrokeColor = Color.Black;
			this.iSupportButtonCtrl.StrokeWidth = 1;
			this.iSupportButtonCtrl.TabIndex = 14;
			this.iSupportButtonCtrl.Text = "Support";
			this.iSupportButtonCtrl.TextLeftMargin = 0;
			this.iSupportButtonCtrl.UseOffColour = false;
			this.iSupportButtonCtrl.Click += new EventHandler(this.iSupportButtonCtrl_Click);
			//
			// iOkButtonCtrl
			//
			this.iOkButtonCtrl.Anchor = AnchorStyles.None;
			this.iOkButtonCtrl.BackColor = Color.Transparent;
			this.iOkButtonCtrl.BackgroundImageLayout = ImageLayout.Zoom;
			this.iOkButtonCtrl.CurrentState = false;
			this.iOkButtonCtrl.DisableTickboxEffects = false;
			this.iOkButtonCtrl.FillColor = Color.FromArgb(42, 110, 187);
			this.iOkButtonCtrl.Font = new Font("Arial", 12F, FontStyle.Bold);
			this.iOkButtonCtrl.ForeColor = Color.White;
			this.iOkButtonCtrl.GreyOnDisabed = false;
			this.iOkButtonCtrl.Image = null;
			this.iOkButtonCtrl.ImageLeftMargin = 0;
			this.iOkButtonCtrl.IsTickbox = false;
			this.iOkButtonCtrl.Location = new Point(478, 307);
			this.iOkButtonCtrl.Name = "iOkButtonCtrl";
			this.iOkButtonCtrl.OffFillColor = Color.Empty;
			this.iOkButtonCtrl.OffForeColor = Color.Empty;
			this.iOkButtonCtrl.OffImage = null;
			this.iOkButtonCtrl.Radius = 20;
			this.iOkButtonCtrl.Size = new Size(149, 45);
			this.iOkButtonCtrl.SpecialRendering = false;
			this.iOkButtonCtrl.StrokeColor = Color.Black;
			this.iOkButtonCtrl.StrokeWidth = 1;
			this.iOkButtonCtrl.TabIndex = 13;
			this.iOkButtonCtrl.Text = "OK";
			this.iOkButtonCtrl.TextLeftMargin = 0;
			this.iOkButtonCtrl.UseOffColour = false;
			this.iOkButtonCtrl.Click += new EventHandler(this.iOkButtonCtrl_Click);
			//
			// iCopyClipboardCtrl
			//
			this.iCopyClipboardCtrl.Anchor = AnchorStyles.None;
			this.iCopyClipboardCtrl.BackColor = Color.Transparent;
			this.iCopyClipboardCtrl.BackgroundImageLayout = ImageLayout.Zoom;
			this.iCopyClipboardCtrl.CurrentState = false;
			this.iCopyClipboardCtrl.DisableTickboxEffects = false;
			this.iCopyClipboardCtrl.FillColor = Color.FromArgb(42, 110, 187);
			this.iCopyClipboardCtrl.Font = new Font("Arial", 12F, FontStyle.Bold);
			this.iCopyClipboardCtrl.ForeColor = Color.White;
			this.iCopyClipboardCtrl.GreyOnDisabed = false;
			this.iCopyClipboardCtrl.Image = null;
			this.iCopyClipboardCtrl.ImageLeftMargin = 0;
			this.iCopyClipboardCtrl.IsTickbox = false;
			this.iCopyClipboardCtrl.Location = new Point(168, 307);
			this.iCopyClipboardCtrl.Name = "iCopyClipboardCtrl";
			this.iCopyClipboardCtrl.OffFillColor = Color.Empty;
			this.iCopyClipboardCtrl.OffForeColor = Color.Empty;
			this.iCopyClipboardCtrl.OffImage = null;
			this.iCopyClipboardCtrl.Radius = 20;
			this.iCopyClipboardCtrl.Size = new Size(159, 45);
			this.iCopyClipboardCtrl.SpecialRendering = false;
			this.iCopyClipboardCtrl.StrokeColor = Color.Black;
			this.iCopyClipboardCtrl.StrokeWidth = 1;
			this.iCopyClipboardCtrl.TabIndex = 16;
			this.iCopyClipboardCtrl.Text = "Copy";
			this.iCopyClipboardCtrl.TextLeftMargin = 0;
			this.iCopyClipboardCtrl.UseOffColour = false;
			this.iCopyClipboardCtrl.Click += new EventHandler(this.iCopyClipboardCtrl_Click);
			//
			// StatusDlg
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.ClientSize = new Size(654, 381);
			this.Controls.Add(this.iTableCtrl);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StatusDlg";
			this.ShowInTaskbar = false;
			this.Text = "Error Report";
			this.Load += new EventHandler(this.StatusDlg_Load);
			this.iTableCtrl.ResumeLayout(false);
			this.iTableCtrl.PerformLayout();
			this.bufferedTableLayoutPanel1.ResumeLayout(false);
			this.bufferedTableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
