/*
 * A borderless base form that draws a two-pixel blue rectangle around its display area in OnPaint.
 * Subclasses such as the login dialog inherit this drawing.
 */
using System.Windows.Forms;
using System.Drawing;

namespace App.Dialogs
{
	public class BorderedForm : Form
	{
		static private Pen BorderPen = new Pen(Color.FromArgb(47, 73, 153), 2);
		public bool UseCustomBorder = true;

		private System.ComponentModel.IContainer components = null;

		public BorderedForm()
		{
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Both conditions must hold. A subclass that sets any system border style loses the
			// drawn rectangle.
			if (UseCustomBorder && FormBorderStyle == FormBorderStyle.None)
			{
				e.Graphics.DrawRectangle(BorderPen, DisplayRectangle);
			}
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
			this.SuspendLayout();
			// 
			// BorderedForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "BorderedForm";
			this.ResumeLayout(false);
		}
	}
}
