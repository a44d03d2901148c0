using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using CefSharp;

namespace App.Dialogs
{
    /// <summary>
    /// The notification window used where Windows toasts are not available (NotificationManager):
    /// shows the page's XAML content in a small window at the bottom right of the screen. A
    /// button in the content closes the window and passes its Tag (else its Name) to the page's
    /// callback, as a toast passes the argument of the action pressed.
    /// </summary>
    public class NotificationDlgWpf : Window
    {
        private readonly IJavascriptCallback iCallback;

        public NotificationDlgWpf(string aXaml, IJavascriptCallback aCallback)
        {
            iCallback = aCallback;

            Title = "Notification";
            Width = 380;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            ShowActivated = false;

            UIElement content;
            try
            {
                content = (UIElement)XamlReader.Parse(aXaml);
            }
            catch (Exception)
            {
                // Content that is not XAML is shown as text.
                content = new TextBlock { Text = aXaml, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };
            }
            Content = content;

            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Content_Click));
            Loaded += NotificationDlgWpf_Loaded;
        }

        private void NotificationDlgWpf_Loaded(object sender, RoutedEventArgs e)
        {
            var area = SystemParameters.WorkArea;
            Left = area.Right - ActualWidth - 10;
            Top = area.Bottom - ActualHeight - 10;
        }

        private void Content_Click(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as ButtonBase;
            if (button == null)
            {
                return;
            }

            var arg = button.Tag != null ? button.Tag.ToString() : button.Name;
            if (iCallback != null && iCallback.CanExecute)
            {
                iCallback.ExecuteAsync(arg);
            }
            Close();
        }
    }
}
