// Stand-in for WindowsAPICodePack's common file dialog (Dialogs, Dialogs.Controls): a save dialog that
// hands on to the WinForms SaveFileDialog. The added controls keep their values; the WinForms dialog
// cannot show them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = new Collection<string>(extensionList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().TrimStart('*').TrimStart('.')).ToList());
        }

        public string DisplayName { get; set; }

        public Collection<string> Extensions { get; private set; }

        internal string ToFilterString()
        {
            var patterns = string.Join(";", Extensions.Select(x => "*." + x));
            return DisplayName + " (" + patterns + ")|" + patterns;
        }
    }

    public class CommonFileDialogControlCollection<T> : Collection<T> where T : CommonFileDialogControl
    {
        public T this[string name]
        {
            get
            {
                foreach (T control in Items)
                {
                    if (control.Name == name)
                        return control;
                    var group = control as CommonFileDialogGroupBox;
                    if (group != null)
                    {
                        var inner = group.Items.FirstOrDefault(x => x.Name == name);
                        if (inner != null)
                            return inner as T;
                    }
                }
                return null;
            }
        }
    }

    public class CommonSaveFileDialog : IDisposable
    {
        private readonly CommonFileDialogControlCollection<CommonFileDialogControl> controls = new CommonFileDialogControlCollection<CommonFileDialogControl>();
        private readonly Collection<CommonFileDialogFilter> filters = new Collection<CommonFileDialogFilter>();

        public CommonSaveFileDialog()
        {
        }

        public CommonSaveFileDialog(string name)
        {
            Title = name;
        }

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public bool OverwritePrompt { get; set; }
        public string FileName { get; private set; }
        public int SelectedFileTypeIndex { get; private set; }

        public CommonFileDialogControlCollection<CommonFileDialogControl> Controls
        {
            get { return controls; }
        }

        public Collection<CommonFileDialogFilter> Filters
        {
            get { return filters; }
        }

        public event EventHandler FileTypeChanged;

        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            using (var dlg = new SaveFileDialog())
            {
                dlg.Title = Title;
                dlg.InitialDirectory = InitialDirectory;
                dlg.OverwritePrompt = OverwritePrompt;
                dlg.Filter = string.Join("|", filters.Select(x => x.ToFilterString()));
                dlg.FilterIndex = 1;
                var owner = ownerWindowHandle == IntPtr.Zero ? null : Control.FromHandle(ownerWindowHandle);
                var result = owner == null ? dlg.ShowDialog() : dlg.ShowDialog(owner);
                if (result != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dlg.FileName;
                SelectedFileTypeIndex = dlg.FilterIndex;
                var handler = FileTypeChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                return CommonFileDialogResult.Ok;
            }
        }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Dialogs.Controls
{
    public abstract class CommonFileDialogControl
    {
        protected CommonFileDialogControl(string name, string text)
        {
            Name = name;
            Text = text;
            Visible = true;
        }

        public string Name { get; private set; }
        public virtual string Text { get; set; }
        public bool Visible { get; set; }
        public bool IsProminent { get; set; }
    }

    public class CommonFileDialogLabel : CommonFileDialogControl
    {
        public CommonFileDialogLabel(string name, string text) : base(name, text)
        {
        }
    }

    public class CommonFileDialogTextBox : CommonFileDialogControl
    {
        public CommonFileDialogTextBox(string name, string text) : base(name, text)
        {
        }
    }

    public class CommonFileDialogCheckBox : CommonFileDialogControl
    {
        public CommonFileDialogCheckBox(string name, string text, bool isChecked) : base(name, text)
        {
            IsChecked = isChecked;
        }

        public bool IsChecked { get; set; }
    }

    public class CommonFileDialogGroupBox : CommonFileDialogControl
    {
        private readonly Collection<CommonFileDialogControl> items = new Collection<CommonFileDialogControl>();

        public CommonFileDialogGroupBox(string name, string text) : base(name, text)
        {
        }

        public Collection<CommonFileDialogControl> Items
        {
            get { return items; }
        }
    }
}
