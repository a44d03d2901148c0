// Stand-in for Hardcodet.NotifyIcon.Wpf's TaskbarIcon: a WPF element for the tray icon that hands on to
// the WinForms NotifyIcon (icon, tooltip, left/double-click commands, WPF context menu on right click).
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]
[assembly: XmlnsPrefix("http://www.hardcodet.net/taskbar", "tb")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Drawing.Icon icon;
        private string toolTipText;

        public System.Drawing.Icon Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                var ni = GetNotifyIcon();
                if (ni != null)
                {
                    ni.Icon = value;
                    ni.Visible = value != null;
                }
            }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                var ni = GetNotifyIcon();
                if (ni != null)
                    ni.Text = value == null || value.Length < 64 ? value : value.Substring(0, 63);
            }
        }

        public ICommand LeftClickCommand { get; set; }

        public ICommand DoubleClickCommand { get; set; }

        public bool IsDisposed { get; private set; }

        private System.Windows.Forms.NotifyIcon GetNotifyIcon()
        {
            if (IsDisposed)
                return null;
            if (notifyIcon == null)
            {
                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.MouseClick += NotifyIcon_MouseClick;
                notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;
            }
            return notifyIcon;
        }

        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Execute(LeftClickCommand);
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
            }
        }

        private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
                Execute(DoubleClickCommand);
        }

        private void Execute(ICommand command)
        {
            if (command != null && command.CanExecute(DataContext))
                command.Execute(DataContext);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }
    }
}
