/*
 * Shows a page from the configured trip server in an embedded Chromium browser and lets that page
 * pick one of the FederatedWorkingConfig entries given to the constructor. A chrome object
 * registered with the browser as main carries three of this window's delegates to the page: one
 * sets the title, one closes the window, and one selects a practice by name. Selecting sets
 * SelectedPractice and closes with DialogResult true. The close button instead sets
 * CloseWasPressed, so callers can tell the two outcomes apart.
 */
using App.CustomControls;
using CefSharp;
using CefSharp.JavascriptBinding;
using CefSharp.WinForms;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms.Integration;
using WinForms = System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Interaction logic for FederatedWindow.xaml
    /// </summary>
    public partial class FederatedWindow : Window
    {
        private List<FederatedWorkingConfig> configs;

        /// <summary>
        /// Set to true only by the close command handler, just before the window closes.
        /// </summary>
        public bool CloseWasPressed { get; set; }

        /// <summary>
        /// Stays null until SetFederatedPractice finds a config whose Name equals the name it
        /// receives.
        /// </summary>
        public FederatedWorkingConfig SelectedPractice;

        public FederatedWindow(List<FederatedWorkingConfig> configs)
        {
            InitializeComponent();

            // Commands
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            // Maximize and restore are always disabled; minimize is allowed unless ResizeMode is
            // NoResize.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            Loaded += Window_Loaded;
            Closed += UpdateWindow_Closed;
            this.configs = configs;
        }

        void UpdateWindow_Closed(object sender, EventArgs e)
        {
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
            CloseWasPressed = true;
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

        public static CefSharp.IJavascriptCallback progressCallback = null;
        public static CefSharp.IJavascriptCallback errorCallback = null;

        private void SetWindowTitle(string title)
        {
            // Invoke runs the update synchronously on the UI thread, so page callbacks arriving on
            // other threads can set the title.
            Dispatcher.Invoke(delegate ()
            {
                this.Title = title;
            });
        }

        private void SetFederatedPractice(string name)
        {
            // All work happens only when the call arrives off the UI thread; a call made on the UI
            // thread does nothing.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(delegate ()
                {
                    foreach (FederatedWorkingConfig config in configs)
                    {
                        // Names are compared exactly and the first match wins. If none matches,
                        // SelectedPractice keeps its previous value, yet DialogResult is still set
                        // to true.
                        if (config.Name == name)
                        {
                            SelectedPractice = config;
                            break;
                        }
                    }
                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog; WPF throws InvalidOperationException otherwise.
                    this.DialogResult = true;
                    this.Close();
                });
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowsFormsHost host = new WindowsFormsHost();

            // Only the title setter, the close action and SetFederatedPractice are passed as
            // delegates, with PageMode.Federated as the mode; the other arguments are null or
            // empty strings.
            EmbeddedPageChrome embeddedPageChrome = new EmbeddedPageChrome(
                "",
                null,
                null,
                null,
                null,
                EmbeddedPageChrome.PageMode.Federated,
                null,
                (Action)(() =>
                {
                    // As in SetFederatedPractice, the close request is acted on only when it
                    // arrives off the UI thread.
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.Invoke(delegate ()
                        {
                            this.Close();
                        });
                    }
                }),
                SetWindowTitle,
                null,
                null,
                SetFederatedPractice,
                "");

            

            // Falls back to an empty string when the current practice has no trip server
            // configured, which leaves serverUri as just the path.
            string talvevoServer = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "");
            string serverUri = talvevoServer + "/talvevo_homeview";
            // A server string containing zeus gets port 8060 appended instead of the homeview
            // path.
            if (talvevoServer.Contains("zeus"))
            {
                serverUri = talvevoServer + ":8060";
            }
            ChromiumWebBrowser browser = new ChromiumWebBrowser(serverUri);
            // The whitelist entry is added from the initialization-changed event, for the server
            // origin, with https as the target scheme and an empty target domain.
            browser.IsBrowserInitializedChanged += delegate (object sender2, EventArgs args)
            {
                Cef.AddCrossOriginWhitelistEntry(talvevoServer, "https", "", false);
            };
            browser.JavascriptObjectRepository.NameConverter = new Utility.Helpers.LegacyNameConverter();
            // Registered asynchronously under the name main after the name converter is set, so
            // page script reaches the chrome object's methods through promises.
            browser.JavascriptObjectRepository.Register("main", embeddedPageChrome, true, BindingOptions.DefaultBinder);
            
            browser.Margin = new WinForms.Padding(0, 0, 0, 0);
            browser.Location = new System.Drawing.Point(0, 0);
            browser.Dock = WinForms.DockStyle.Fill;

            host.Child = browser;

            this.MainGrid.Children.Add(host);
        }
    }
}
