using App.CustomControls;
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using WinForms = System.Windows.Forms;

namespace App
{
    /// <summary>
    /// The batch reports page (MainDlg.OpenBatchWindow): a browser on the batch view with the page
    /// object bound as "main", through which the page follows the batch queue.
    /// </summary>
    public partial class BatchWindow : Window
    {
        public BatchWindow()
        {
            InitializeComponent();

            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow));

            Loaded += Window_Loaded;
            Closed += BatchWindow_Closed;
        }

        /// <summary>
        /// Lets the main dialog drop its reference to this window once it closes.
        /// </summary>
        void BatchWindow_Closed(object sender, EventArgs e)
        {
            MainDlg.ClearBatchWindow();
        }

        private void OnCloseWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMinimizeWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var tripServer = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "");
            // As the inbox and report pages: without HSCN access the page loads from the W3 server.
            var url = ResourceManager.GetResourceString("batchview_root_url", "");
            if (!Config.HSCNAccess)
            {
                url = Config.W3TripUrl + "igpr_batchview";
            }

            var page = new EmbeddedPageChrome(url, null, null, null, null, EmbeddedPageChrome.PageMode.Inbox, null,
                () => Dispatcher.Invoke(new Action(Close)),
                (string title) => Dispatcher.Invoke(new Action(() => Title = title)),
                null, null, null, "");
            page.Window = this;

            WindowsFormsHost host = new WindowsFormsHost();
            ChromiumWebBrowser browser = new ChromiumWebBrowser(url);
            browser.IsBrowserInitializedChanged += (s, args) =>
            {
                Cef.AddCrossOriginWhitelistEntry(tripServer, "https", "", false);
            };
            browser.JavascriptObjectRepository.NameConverter = new Utility.Helpers.LegacyNameConverter();
            browser.JavascriptObjectRepository.Register("main", page, true, BindingOptions.DefaultBinder);
            browser.Margin = new WinForms.Padding(0, 0, 0, 0);
            browser.Location = new System.Drawing.Point(0, 0);
            browser.Dock = WinForms.DockStyle.Fill;

            host.Child = browser;

            this.MainGrid.Children.Add(host);
        }
    }
}
