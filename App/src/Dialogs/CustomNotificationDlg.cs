/*
 * Shows a notification built from the event's template, which supplies the title, up to two action
 * buttons, an optional cancel button and HTML content. A click on either action button records
 * that button's action and URL in public fields and closes with OK, so the caller reads them after
 * the dialog returns. Cancel closes with Cancel and leaves them unset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Dialogs
{
    public partial class CustomNotificationDlg : TintedForm
    {
        /// <summary>
        /// Stays empty unless an action button was clicked.
        /// </summary>
        public string ButtonActionUrl = string.Empty;
        public NotificationTemplateButtonEvent ButtonAction;
        public NotificationTemplateButton Button1Data;
        public NotificationTemplateButton Button2Data;

        public CustomNotificationDlg(NotificationEvent n)
        {
            IGPRConfig.UpdateDisplayed(n);
            InitializeComponent();

            BackColor = Color.White;

            // Title
            TitleLabel.Text = n.Notification.Template.Title;

            // Button 1
            Button1Data = n.Notification.Template.Button1;
            // A button's Enabled flag controls both whether it is shown and whether it responds;
            // missing button data hides it.
            if (Button1Data != null)
            {
                Button1.Enabled = Button1Data.Enabled;
                Button1.Visible = Button1Data.Enabled;
                Button1.Text = Button1Data.Text;
                Button1.FillColor = Button1Data.BackgroundColor;
                Button1.ForeColor = Button1Data.ForegroundColor;
            }
            else
            {
                Button1.Enabled = false;
                Button1.Visible = false;
            }

            // Button 2
            Button2Data = n.Notification.Template.Button2;
            if (Button2Data != null)
            {
                Button2.Enabled = Button2Data.Enabled;
                Button2.Visible = Button2Data.Enabled;
                Button2.Text = Button2Data.Text;
                Button2.FillColor = Button2Data.BackgroundColor;
                Button2.ForeColor = Button2Data.ForegroundColor;
            }
            else
            {
                Button2.Enabled = false;
                Button2.Visible = false;
            }

            // Cancel Button
            CancelButton.Visible = n.Notification.Template.AllowCancel;
            CancelButton.Enabled = n.Notification.Template.AllowCancel;
            CancelButton.Text = n.Notification.Template.CancelText;

            // Now, Set Contents
            NotificationContent.Navigate("about:blank");
            // Content is written only after the blank page has finished loading, because the
            // browser has no document to write into before then. Placeholders are filled first:
            // with 3 matching requests and 10 in total, "{{count}} of {{total_count}}" becomes "3
            // of 10".
            NotificationContent.DocumentCompleted += (a, b) =>
            {
                NotificationContent.Document.Write(
                    n.Notification.Template.Content.Replace("{{count}}", n.MatchingRequests.Count.ToString())
                        .Replace("{{total_count}}", n.TotalRequestCount.ToString()));
            };
        }

        /// <summary>
        /// Centres this form over the owner. A 400-wide owner at X 100 and a 200-wide dialog give X
        /// = 100 + 200 - 100 = 200. A null owner leaves the location unchanged.
        /// </summary>
        public void Recenter(Form owner)
        {
            if (owner != null)
            {
                Location = new Point(
                    owner.Location.X + owner.Width/2 - Width/2,
                    owner.Location.Y + owner.Height/2 - Height/2
                );
            }
        }

        private void iOkButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void iOkButton_Load(object sender, EventArgs e)
        {

        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // Copies the clicked button's action before closing so the caller can act on it.
            ButtonAction = Button1Data.Action;
            ButtonActionUrl = Button1Data.ActionUrl;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            ButtonAction = Button2Data.Action;
            ButtonActionUrl = Button2Data.ActionUrl;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
