/*
 * Shows a styled modal message dialog with a title, a message, an optional system icon and up to
 * four buttons, as a replacement for the system message box. One constructor takes a standard
 * MessageBoxButtons value and gives each visible button a fixed DialogResult. The other takes a
 * list of ButtonData whose entries, in order, drive the four buttons, their results and their
 * callbacks. Each constructor records its mode in _mode, which the click handlers read to decide
 * where the result comes from. The static Show overloads build the dialog, show it modally over
 * the given form, and fall back to the system MessageBox when construction rejects the arguments.
 */
using App.CustomControls;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace App.Dialogs
{
	public partial class MessageBoxDlg : TintedForm
	{
		/// <summary>
		/// Selects how click handlers produce a result: Default gives each button a fixed OK,
		/// Cancel, Yes or No, while CustomActions reads the matching _buttonData entry.
		/// </summary>
		private enum Mode
		{
			Default,
			CustomActions
		}

		/// <summary>
		/// Describes one caller-defined button: Name becomes its text, a white BackgroundColor
		/// keeps the designer fill, Result becomes the dialog result on click, and Callback, if
		/// set, runs in the same click. Result defaults to DialogResult.None, which does not close
		/// a modal form, so a button left at that default keeps the dialog open.
		/// </summary>
		public class ButtonData
		{
			public ButtonData()
			{
			}

			public string Name = "";
			public Color BackgroundColor = Color.White;
			public DialogResult Result;
			public Action Callback;
		}

		public MessageBoxDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// AutoSize lets a long name widen the button, so the width-matching steps that follow
		/// compare the resized widths.
		/// </summary>
		private static void SetupButton(SuperRoundedButton b, ButtonData data)
		{
			b.Text = data.Name;
			if (data.BackgroundColor != Color.White)
			{
				b.FillColor = data.BackgroundColor;
			}
			b.Visible = true;
			b.AutoSize = true;
		}

		Mode _mode;
		/// <summary>
		/// Kept by reference; button n, for n from 1 to 4, reads index n-1 when clicked.
		/// </summary>
		List<ButtonData> _buttonData;
		/// <summary>
		/// One entry is centred and two are equalised and spread out. Three or four entries use the
		/// designer positions, and entries past the fourth get no button. An empty list matches no
		/// branch, so the designer buttons stay as laid out and their clicks set nothing. A null
		/// list fails at the first Count read.
		/// </summary>
		public MessageBoxDlg(string aTitle, string aMessage, List<ButtonData> aButtons, MessageBoxIcon aIcon) : this()
		{
			this._mode = Mode.CustomActions;
			this.iTitleLabelCtrl.Text = aTitle;
			this.iTextLabelCtrl.Text = aMessage;

			this._buttonData = aButtons;
			if (aButtons.Count == 1)
			{
				this.iCrossButtonCtrl.Visible = false;
				SetupButton(this.iButton1, aButtons[0]);
				// With a form Width of 707 and a button width of 159, the left edge is 353 - 79 =
				// 274.
				this.iButton1.Location = new Point(this.Width / 2 - this.iButton1.Width / 2, this.iButton1.Location.Y);
				this.iButton2.Visible = false;
				this.iButton3.Visible = false;
				this.iButton4.Visible = false;
				this.AllowEscapeClose = false;
			}
			else if (aButtons.Count == 2)
			{
				this.iCrossButtonCtrl.Visible = true;
				SetupButton(this.iButton1, aButtons[0]);
				SetupButton(this.iButton2, aButtons[1]);

				// Both buttons take the larger of the two auto-sized widths before they are
				// placed.
				if (iButton1.Width > iButton2.Width)
				{
					this.iButton2.Width = this.iButton1.Width;
				}
				else
				{
					this.iButton1.Width = this.iButton2.Width;
				}

				// Centres each button on a quarter point: for Width 707 and width 159, iButton1
				// goes to 176 - 79 = 97 and iButton2 to 528 - 79 = 449. Both use iButton1's Y, so
				// the row stays level.
				int fWidthDiv4 = this.Width / 4;
				int fButtonWidthDiv2 = this.iButton1.Width / 2;
				this.iButton1.Location = new Point(fWidthDiv4 - fButtonWidthDiv2, this.iButton1.Location.Y);
				this.iButton2.Location = new Point(fWidthDiv4 * 3 - fButtonWidthDiv2, this.iButton1.Location.Y);

				this.iButton3.Visible = false;
				this.iButton4.Visible = false;
				this.AllowEscapeClose = true;
			}
			else if (aButtons.Count == 3)
			{
				this.iCrossButtonCtrl.Visible = true;
				// These buttons keep their designer locations, so the third entry appears at the
				// far left, where iButton3 sits.
				SetupButton(this.iButton1, aButtons[0]);
				SetupButton(this.iButton2, aButtons[1]);
				SetupButton(this.iButton3, aButtons[2]);
				this.iButton4.Visible = false;
				this.AllowEscapeClose = true;
			}
			else if (aButtons.Count >= 4)
			{
				this.iCrossButtonCtrl.Visible = true;
				SetupButton(this.iButton1, aButtons[0]);
				SetupButton(this.iButton2, aButtons[1]);
				SetupButton(this.iButton3, aButtons[2]);
				SetupButton(this.iButton4, aButtons[3]);
				this.AllowEscapeClose = true;
			}

			// Asterisk and Question pass through without an image, and any other value is only
			// logged, so this constructor never throws over the icon.
			if (aIcon == MessageBoxIcon.None)
			{
				this.iIconCtrl.Visible = false;
				this.iTextLabelCtrl.Location = new Point(this.Width / 2 - this.iTextLabelCtrl.Width / 2, this.iTextLabelCtrl.Height);
			}
			else if (aIcon == MessageBoxIcon.Hand)
			{
				this.iIconCtrl.Image = SystemIcons.Error.ToBitmap();
			}
			else if (aIcon == MessageBoxIcon.Exclamation)
			{
				this.iIconCtrl.Image = SystemIcons.Exclamation.ToBitmap();
			}
			else if (aIcon != MessageBoxIcon.Asterisk && aIcon != MessageBoxIcon.Question)
			{
				RLog.Debug("Unsupported MessageBoxIcon value");
			}
		}

		/// <summary>
		/// iButton1 (OK) and iButton2 (Cancel) serve OK and OKCancel, while iButton3 (Yes) and
		/// iButton4 (No) serve YesNo and YesNoCancel. With YesNoCancel, only the cross button
		/// yields Cancel. Any other set throws ArgumentException, which Show turns into a system
		/// MessageBox.
		/// </summary>
		public MessageBoxDlg(string aTitle, string aMessage, MessageBoxButtons aButtons, MessageBoxIcon aIcon) : this()
		{
			this._mode = Mode.Default;
			this.iTitleLabelCtrl.Text = aTitle;
			this.iTextLabelCtrl.Text = aMessage;
			if (aButtons == MessageBoxButtons.OK)
			{
				this.iCrossButtonCtrl.Visible = false;
				this.iButton1.Visible = true;
				int fWidthDiv2 = this.Width / 2;
				int fButtonWidthDiv2 = this.iButton1.Width / 2;
				this.iButton1.Location = new Point(fWidthDiv2 - fButtonWidthDiv2, this.iButton1.Location.Y);
				this.iButton2.Visible = false;
				this.iButton3.Visible = false;
				this.iButton4.Visible = false;
				this.AllowEscapeClose = false;
			}
			else if (aButtons == MessageBoxButtons.OKCancel)
			{
				this.iCrossButtonCtrl.Visible = true;
				this.iButton1.Visible = true;
				this.iButton2.Visible = true;

				if (this.iButton1.Width > this.iButton2.Width)
				{
					this.iButton2.Width = this.iButton1.Width;
				}
				else
				{
					this.iButton1.Width = this.iButton2.Width;
				}

				int fWidthDiv4 = this.Width / 4;
				int fButtonWidthDiv2 = this.iButton1.Width / 2;
				this.iButton1.Location = new Point(fWidthDiv4 - fButtonWidthDiv2, this.iButton1.Location.Y);
				this.iButton2.Location = new Point(fWidthDiv4 * 3 - fButtonWidthDiv2, this.iButton1.Location.Y);
				this.iButton3.Visible = false;
				this.iButton4.Visible = false;
				this.AllowEscapeClose = true;
			}
			else if (aButtons == MessageBoxButtons.YesNo)
			{
				this.iCrossButtonCtrl.Visible = false;
				this.iButton1.Visible = false;
				this.iButton2.Visible = false;
				this.iButton3.Visible = true;
				this.iButton4.Visible = true;

				if (iButton3.Width > iButton4.Width)
				{
					this.iButton4.Width = this.iButton3.Width;
				}
				else
				{
					this.iButton3.Width = this.iButton4.Width;
				}

				// For YesNo, No takes the left quarter point and Yes the right; YesNoCancel below
				// places them the other way round.
				int fWidthDiv4 = this.Width / 4;
				int fButtonWidthDiv2 = this.iButton3.Width / 2;
				this.iButton4.Location = new Point(fWidthDiv4 - fButtonWidthDiv2, this.iButton3.Location.Y);
				this.iButton3.Location = new Point(fWidthDiv4 * 3 - fButtonWidthDiv2, this.iButton3.Location.Y);
				this.AllowEscapeClose = false;
			}
			else if (aButtons == MessageBoxButtons.YesNoCancel)
			{
				if (this.iButton3.Width > this.iButton4.Width)
				{
					this.iButton4.Width = this.iButton3.Width;
				}
				else
				{
					this.iButton3.Width = this.iButton4.Width;
				}
				int fWidthDiv4 = this.Width / 4;
				int fButtonWidthDiv2 = this.iButton3.Width / 2;
				this.iButton3.Location = new Point(fWidthDiv4 - fButtonWidthDiv2, this.iButton3.Location.Y);
				this.iButton4.Location = new Point(fWidthDiv4 * 3 - fButtonWidthDiv2, this.iButton3.Location.Y);

				this.iCrossButtonCtrl.Visible = true;
				this.iButton1.Visible = false;
				this.iButton2.Visible = false;
				this.iButton3.Visible = true;
				this.iButton4.Visible = true;
				this.AllowEscapeClose = false;
			}
			else
			{
				throw new ArgumentException("Unsupported MessageBoxButtons value");
			}

			// Unlike the list constructor, an unsupported icon throws here, which sends Show to
			// the system MessageBox.
			if (aIcon == MessageBoxIcon.None)
			{
				this.iIconCtrl.Visible = false;
			}
			else if (aIcon == MessageBoxIcon.Hand)
			{
				this.iIconCtrl.Image = SystemIcons.Error.ToBitmap();
			}
			else if (aIcon == MessageBoxIcon.Exclamation)
			{
				this.iIconCtrl.Image = SystemIcons.Exclamation.ToBitmap();
			}
			else if (aIcon != MessageBoxIcon.Asterisk && aIcon != MessageBoxIcon.Question)
			{
				throw new ArgumentException("Unsupported MessageBoxIcon value");
			}
		}

		/// <summary>
		/// An ArgumentException falls back to a system MessageBox with only the message and title.
		/// Any other failure, including a null aButtonData reaching Count, returns No without
		/// showing the dialog.
		/// </summary>
		public static DialogResult Show(Form aForm, string aMessage, string aTitle = "", List<ButtonData> aButtonData = null, MessageBoxIcon aIcon = MessageBoxIcon.None, bool aUnfade = true)
		{
			try
			{
				var fDialogBox = new MessageBoxDlg(aTitle, aMessage, aButtonData, aIcon);
				fDialogBox.Unfade = aUnfade ? true : false;

				Form fAuthForm = aForm;

				return fDialogBox.ShowDialog(fAuthForm);
			}
			catch (ArgumentException)
			{
				return MessageBox.Show(aForm, aMessage, aTitle);
			}
			catch (Exception)
			{
				return DialogResult.No;
			}
		}

		/// <summary>
		/// The dialog grows by extraHeight pixels before it is shown. An ArgumentException from the
		/// constructor is replaced by the system MessageBox with the same arguments; other
		/// exceptions propagate.
		/// </summary>
		public static DialogResult Show(Form aForm, string aMessage, string aTitle = "", MessageBoxButtons aButtons = MessageBoxButtons.OK, MessageBoxIcon aIcon = MessageBoxIcon.None, bool aUnfade = true, int extraHeight = 0)
		{
			try
			{
				MessageBoxDlg fDialogBox = new MessageBoxDlg(aTitle, aMessage, aButtons, aIcon);
				fDialogBox.Height += extraHeight;
				fDialogBox.Unfade = aUnfade ? true : false;

				Form fAuthForm = aForm;

				try
				{
					// ShowDialog blocks this thread, so a one-shot 500 ms timer is started first.
					// Its Elapsed handler runs on a pool thread and, if the dialog is not
					// disposed, marshals through MainWindow's dispatcher to bring it forward and
					// activate it. A failure here is ignored and the dialog still shows.
					var fTimer = new System.Timers.Timer { AutoReset = false, Interval = 500 };
					fTimer.Elapsed += new System.Timers.ElapsedEventHandler((a, b) =>
					{
						if (fDialogBox != null && !fDialogBox.Disposing && !fDialogBox.IsDisposed)
						{
							MainWindow.Instance.Dispatcher.Invoke(new Action(() => { fDialogBox.BringToFront(); fDialogBox.Activate(); }));
						}
					});
					fTimer.Start();
				}
				catch { }

				return fDialogBox.ShowDialog(fAuthForm);
			}
			catch (ArgumentException)
			{
				return MessageBox.Show(aForm, aMessage, aTitle, aButtons, aIcon);
			}
		}

		/// <summary>
		/// In custom mode the result is set first and the callback then runs inside the same click,
		/// before the modal loop closes the form. The Count check keeps a button without an entry
		/// from indexing past the list.
		/// </summary>
		private void iButton1_Click(object sender, EventArgs e)
		{
			if (this._mode == Mode.Default)
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				if (this._buttonData.Count >= 1)
				{
					DialogResult = this._buttonData[0].Result;
					this._buttonData[0].Callback?.Invoke();
				}
			}
		}

		private void iButton2_Click(object sender, EventArgs e)
		{
			if (this._mode == Mode.Default)
			{
				DialogResult = DialogResult.Cancel;
			}
			else
			{
				if (this._buttonData.Count >= 2)
				{
					DialogResult = this._buttonData[1].Result;
					this._buttonData[1].Callback?.Invoke();
				}
			}
		}

		/// <summary>
		/// Returns Cancel in both modes, whatever the list holds.
		/// </summary>
		private void iCrossButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void iButton3_Click(object sender, EventArgs e)
		{
			if (this._mode == Mode.Default)
			{
				DialogResult = DialogResult.Yes;
			}
			else
			{
				if (this._buttonData.Count >= 3)
				{
					DialogResult = this._buttonData[2].Result;
					this._buttonData[2].Callback?.Invoke();
				}
			}
		}

		private void iButton4_Click(object sender, EventArgs e)
		{
			if (this._mode == Mode.Default)
			{
				DialogResult = DialogResult.No;
			}
			else
			{
				if (this._buttonData.Count >= 4)
				{
					DialogResult = this._buttonData[3].Result;
					this._buttonData[3].Callback?.Invoke();
				}
			}
		}
	}
}
