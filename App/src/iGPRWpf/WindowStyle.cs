/*
 * Click handlers for caption buttons in a custom window template. Each one finds its Window
 * through the sender's TemplatedParent, then closes it, toggles it between Normal and Maximized (a
 * minimized window goes to Normal), or minimizes it. The buttons must sit inside a Window's
 * control template for that lookup to find the window.
 */
namespace iGPRWpf
{
    using System.Windows;
    using System.Windows.Controls;

    public class WindowStyle
    {
        void CloseClick(object sender, RoutedEventArgs e)
        {
            Window win = (sender as FrameworkElement).TemplatedParent as Window;
            win.Close();
        }
        void MaximizeRestoreClick(object sender, RoutedEventArgs e)
        {
            Window win = (sender as FrameworkElement).TemplatedParent as Window;
            if (win.WindowState == WindowState.Normal)
            {
                win.WindowState = WindowState.Maximized;
            }
            else
            {
                win.WindowState = WindowState.Normal;
            }
        }
        void MinimizeClick(object sender, RoutedEventArgs e)
        {
            Window win = (sender as FrameworkElement).TemplatedParent as Window;
            win.WindowState = WindowState.Minimized;
        }
    }
}
