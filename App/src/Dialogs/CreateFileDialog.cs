/*
 * Lets the user create a file in the folder passed to the constructor. The name box is joined to
 * that folder with a backslash, and Save writes either the contents box or an empty file,
 * reporting success or the exception in a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace App.Dialogs
{
    public partial class CreateFileDialog : Form
    {
        private string _path = "";

        public CreateFileDialog(string path)
        {
            InitializeComponent();
            _path = path;
        }

        private void SaveBtn_Click(object sender, EventArgs e)
        {
            // An empty name stops here and the dialog stays open.
            if (string.IsNullOrEmpty(FilenameTxt.Text))
            {
                MessageBox.Show("Ensure filename is entered");
                return;
            }

            // An existing file is replaced only if the user answers Yes; any other answer leaves
            // the dialog open.
            if (File.Exists(_path + "\\" + FilenameTxt.Text) &&
                MessageBox.Show("File already exists. Overwrite?", "Confirm", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            if (string.IsNullOrEmpty(ContentsTxt.Text))
            {
                try
                {
                    // Disposing the stream that File.Create returns closes the file, leaving a
                    // zero-length file behind.
                    File.Create(_path + "\\" + FilenameTxt.Text).Dispose();
                    MessageBox.Show("Blank file created!");
                    // When the dialog is shown modally, setting DialogResult closes it; on an
                    // exception the dialog stays open for another try.
                    DialogResult = DialogResult.OK;                    
                }
                catch (Exception ee)
                {
                    MessageBox.Show("Error creating file: " + ee.ToString());                    
                }
            }
            else
            {
                try
                {
                    File.WriteAllText(_path + "\\" + FilenameTxt.Text, ContentsTxt.Text);
                    MessageBox.Show("File created with contents!");
                    DialogResult = DialogResult.OK;
                }
                catch (Exception ee)
                {
                    MessageBox.Show("Error creating file: " + ee.ToString());
                }
            }
        }
    }
}
