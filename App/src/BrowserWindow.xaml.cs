/*
 * Shows a web page in a WPF window by hosting a WinForms Chromium browser inside a
 * WindowsFormsHost, pointed at the URL passed to the constructor. The constructor only stores the
 * URL and wires window commands and events. The browser itself is built on Loaded, once the XAML's
 * MainGrid exists. Closing the window calls MainDlg.ClearBatchWindow.
 */
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using WinForms = System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// Set once by the constructor and read only when the browser is created on Loaded.
        /// </summary>
        private string _url = String.Empty;

        public BrowserWindow(string url)
        {
            InitializeComponent();

            // Commands
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            // Maximize and restore share a can-execute handler that always answers false, so both
            // commands stay disabled while close and minimize remain usable.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            Loaded += Window_Loaded;
            Closed += BatchWindow_Closed;
            _url = url;
        }

        /// <summary>
        /// Hooked to Closed, so MainDlg.ClearBatchWindow runs however the window was closed.
        /// </summary>
        void BatchWindow_Closed(object sender, EventArgs e)
        {
            MainDlg.ClearBatchWindow();
        }

        // can execute
        private void OnCanResizeWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }

        private void OnCanMinimizeWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ResizeMode != ResizeMode.NoResize);
        }

        // Methods that handle the events raised by Command objects.

        private void OnCloseWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowsFormsHost host = new WindowsFormsHost();
            // Dock Fill makes the browser track the host's size, and the zeroed margin and
            // location leave no gap around it.
            ChromiumWebBrowser browser = new ChromiumWebBrowser(_url);
            browser.Margin = new WinForms.Padding(0, 0, 0, 0);
            browser.Location = new System.Drawing.Point(0, 0);
            browser.Dock = WinForms.DockStyle.Fill;

            host.Child = browser;

            // The host is appended to MainGrid's children, so it joins whatever the XAML already
            // places in that grid.
            this.MainGrid.Children.Add(host);
        }
    }
}
