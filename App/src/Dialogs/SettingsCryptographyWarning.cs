/*
 * Modal prompt whose Reset button returns OK and whose corner button returns Cancel; setting
 * DialogResult in either handler closes it.
 */
using App.CustomControls;
using System;
using System.Windows.Forms;

namespace App.Dialogs
{
	public partial class SettingsCryptographyWarning : TintedForm
	{
		public SettingsCryptographyWarning() : base(true)
		{
			InitializeComponent();

			BackColor = System.Drawing.Color.White;
		}

		private void iCancelButtonCtrl_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void iOkButtonCtrl_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}
	}
}
