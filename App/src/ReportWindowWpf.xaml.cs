/*
 * Shows a report in a WPF window by hosting a CefSharp Chromium browser inside a WindowsFormsHost
 * and exposing an EmbeddedPageChrome object to page script under the name "main". The constructor
 * wires up window commands and events, then starts a background task. In Request and Send modes
 * that task prepares the redacter and attachment cache through InitReport; in other modes it goes
 * straight to CreateBrowser. Either way the browser is built on the window's dispatcher.
 * ReinitializeReport binds a request to an attachment cache, registers that cache with the scheme
 * handler and resolves the report definition. The page can call InitReport, CloseReport, SetTitle
 * and ReinitializeReport back through delegates handed to EmbeddedPageChrome. On close, the page
 * may veto unless CloseReport has set _skipCallbackOnNext, and Closed unregisters the cache, tears
 * down the browser and clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace App
{
    using App.CustomControls;
    using System.Threading.Tasks;
    using App.WebService;
    using CefSharp.WinForms;
    using CefSharp;
    using static App.Utility.Helpers;
    using ExtractCore.Utility;
    using System.Text;
    using System.Windows.Interop;
    using System.ComponentModel;
    /// <summary>
    /// Interaction logic for ReportWindowWpf.xaml
    /// </summary>
    public partial class ReportWindowWpf : Window
    {
        /// <summary>
        /// Stays null when the window is opened from a definition alone.
        /// </summary>
        private Request _request;

        private ReportDefinition _definition;

        private EmbeddedPageChrome _embeddedPage;

        private ChromiumWebBrowser _browser;

        /// <summary>
        /// Created by ReinitializeReport, so it stays null when the constructor received no
        /// request.
        /// </summary>
        private AttachmentThread _thread;

        private AttachmentCache _cache;

        /// <summary>
        /// Set by CloseReport so the next Closing event closes without asking the page again.
        /// </summary>
        private bool _skipCallbackOnNext = false;

        /// <summary>
        /// Also serves as the marker that the browser has been built; InitReport creates the
        /// browser only while this is null.
        /// </summary>
        private WindowsFormsHost _host;

        /// <summary>
        /// Invoked with this window at the end of CreateBrowser.
        /// </summary>
        private Action<ReportWindowWpf> _loadedCallback;

        private EmbeddedPageChrome.PageMode _pageMode = EmbeddedPageChrome.PageMode.Inbox;

        /// <summary>
        /// Shared by every report window; an id is added at the end of a successful InitReport and
        /// removed in Closed.
        /// </summary>
        public static HashSet<string> OpenReports = new HashSet<string>();

        /// <summary>
        /// Passed unchanged to EmbeddedPageChrome when the browser is created.
        /// </summary>
        private string _talveVoFileFilename = string.Empty;

        public Request Request
        {
            get
            {
                return _request;
            }
        }

        public ReportWindowWpf(Request request, EmbeddedPageChrome.PageMode mode, ReportDefinition definition = null, AttachmentCache cache = null, string talvevoFilename = "", Action<ReportWindowWpf> cb = null)
        {
            InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            this.Closing += ReportWindowWpf_Closing;
            this.Closed += ReportWindowWpf_Closed;
            this.KeyDown += ReportWindowWpf_KeyDown;
            this.LocationChanged += ReportWindowWpf_LocationChanged;
            this.SizeChanged += ReportWindowWpf_LocationChanged;
            this.Activated += ReportWindowWpf_LocationChanged;
            _talveVoFileFilename = talvevoFilename;

            if (cb != null)
            {
                _loadedCallback = cb;
            }

            // A request takes precedence; the definition argument is used only when request is
            // null. A supplied cache is kept, so ReinitializeReport neither borrows nor creates
            // one.
            if (request != null)
            {
                if (cache != null)
                {
                    _cache = cache;
                }

                ReinitializeReport(request);
            }
            else if (definition != null)
            {
                _definition = definition;
                if (!_definition.IsFullyLoaded())
                {
                    _definition.LoadFull();
                }
            }

            // This is assigned before the task starts because CreateBrowser passes _pageMode to
            // EmbeddedPageChrome.
            _pageMode = mode;

            // Work after InitializeComponent runs off the UI thread, so any UI work inside the
            // task goes through Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                // Only Request and Send modes set up the redacter, and only Request mode redacts.
                // Other modes, including the default Inbox, build the browser with whatever fields
                // are set at this point.
                if (mode == EmbeddedPageChrome.PageMode.Request || mode == EmbeddedPageChrome.PageMode.Send)
                {
                    InitReport(mode == EmbeddedPageChrome.PageMode.Request);
                }
                else
                {
                    Logger.LogVerbose("Deferring initialization until later");
                    this.Dispatcher.Invoke(() => { CreateBrowser(); });
                }
            });
        }

        /// <summary>
        /// Shared by LocationChanged, SizeChanged and Activated to tell Chromium that the host
        /// window moved or resized. Until the browser is initialized, the call is skipped.
        /// </summary>
        private void ReportWindowWpf_LocationChanged(object sender, EventArgs e)
        {
            if (_browser != null && _browser.IsBrowserInitialized)
            {
                _browser.GetBrowserHost().NotifyMoveOrResizeStarted();
            }
        }

        private void ReportWindowWpf_KeyDown(object sender, KeyEventArgs e)
        {
            // Opens DevTools on Ctrl+Shift+I, checking only the left-hand modifier keys.
            if (e.Key == Key.I && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                _browser.GetBrowser().ShowDevTools();
            }
        }

        public void SetTitle(string text)
        {
            this.Title = text;
        }

        public bool ReinitializeReport(Request request)
        {
            _request = request;

            // The cache is chosen in this order: an existing _cache from the constructor or an
            // earlier call, then the request's own Cache, then a new one. For example, request id
            // "42" with a random value of 1234 gives "talveVo/AttachmentCache/42_1234".
            if (_cache == null)
            {
                if (_request.Cache != null)
                {
                    _cache = _request.Cache;
                }
                else
                {
                    _cache = new AttachmentCache("talveVo/AttachmentCache/" + request.Id + "_" + new Random().Next());
                }
            }

            EmbeddedPageChrome.SchemeHandler.RegisterRequestCache(_request, _cache);
            // Each call creates a fresh AttachmentThread with no redacter; InitReport attaches one
            // later.
            _thread = new AttachmentThread(_cache, null);

            // This reads the definition before the lookups below, so _definition can stay null
            // even when a lookup later fills _request.Definition.
            _definition = _request.Definition;

            _request.Cache = _cache;

            if (_request.Definition == null)
            {
                // The lookup is by exact URL first; the fallback below takes the first definition
                // whose DefinitionXmlUrl is a substring of the request's DefinitionUrl, and
                // exceptions there are swallowed.
                _request.Definition = DefinitionManager.GetDefinitionByUrl(_request.DefinitionUrl);                
            }

            if (_request.Definition != null && !_request.Definition.IsFullyLoaded())
            {
                _request.Definition.LoadFull();
            }

            if (_request.Definition == null)
            {
                try
                {
                    var b = DefinitionManager.GetDefinitions().Where(d => _request.DefinitionUrl.Contains(d.DefinitionXmlUrl));
                    if (b.Any())
                    {
                        _request.Definition = b.First();
                    }
                }
                catch
                {

                }
            }

            // When both lookups fail, _request.Definition is still null here, and the title has
            // no report type.
            if (_request.Definition != null && !_request.Definition.IsFullyLoaded())
            {
                _request.Definition.LoadFull();
            }

            // When the page calls this method, it updates the existing page object with the new
            // thread and cache; on the constructor's call _embeddedPage is still null.
            _embeddedPage?.SetThread(_thread);
            _embeddedPage?.SetCache(_cache);
            // The title is set through the main window's dispatcher because this method can run on
            // a background task or from a page callback.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                // Override names win whenever the forename override is non-empty; the surname
                // override is then used even if it is empty.
                if (!string.IsNullOrEmpty(request.PatientForenamesOverride))
                {
                    Title = _request.Definition?.Type + " for " + request.PatientForenamesOverride + " " + request.PatientSurnameOverride;
                }
                else
                {
                    Title = _request.Definition?.Type + " for " + _request.PatientForenames + " " + _request.PatientSurname;
                }
            });
            return true;
        }

        private void ReportWindowWpf_Closed(object sender, EventArgs e)
        {
            // Teardown order: this window's id leaves OpenReports, then the cache is unregistered,
            // then the script binding is removed, and only then is the browser closed and the
            // cache cleared.
            EmbeddedPageChrome.RemoveReportWindow(this);

            if (_request != null && OpenReports.Contains(_request.Id))
            {
                OpenReports.Remove(_request.Id);
            }

            if (_request != null)
            {
                EmbeddedPageChrome.SchemeHandler.UnregisterRequestCache(_request.Id);
                // Cleared so that a later window opening the same request creates a new cache
                // instead of reusing the one cleared below.
                _request.Cache = null;
            }

            _browser?.JavascriptObjectRepository.UnRegister("main");            
            if (_embeddedPage != null)
            {
                MainDlg.ClearCallbacks(_embeddedPage);
            }

            System.GC.Collect();

            if (_browser != null)
            {
                // The handler is detached before closing so it is not raised while the browser
                // shuts down.
                _browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
                _browser.GetBrowser().CloseBrowser(true);
            }
            _embeddedPage = null;            
            _cache?.ClearCache();
            _cache = null;

            _thread = null;

            try
            {
                // Any exception from disposing the browser is swallowed.
                _browser.Dispose();
            }
            catch { }
        }

        private void ReportWindowWpf_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A true result from the page's close callback cancels this close and leaves closing
            // to the page.
            if (!_skipCallbackOnNext)
            {
                if (_embeddedPage != null && _embeddedPage.TryCallCloseCallback())
                {
                    e.Cancel = true;
                    return;
                }
            }
        }
        private void CloseReport()
        {
            try
            {
                // Failures while stopping the attachment thread are ignored so the window still
                // closes.
                _thread.StopAndCleanup();
            }
            catch
            {
            }
            // This flag must be set before the close so that Closing does not hand control back to
            // the page and cancel again.
            _skipCallbackOnNext = true;
            // The close runs on the main window's dispatcher because the page or a background task
            // can call this method.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                SystemCommands.CloseWindow(this);             
                GC.Collect();
            });
        }
        /// <summary>
        /// Runs on the constructor's background task, and the page can also call it through the
        /// delegate given to EmbeddedPageChrome.
        /// </summary>
        private void InitReport(bool redact)
        {
            try
            {
                Logger.LogDebug("Creating and populating redacter");
                Redacter redacter = new Redacter();
                _thread.SetRedacter(redacter);
                redacter.SetCurrentRequest(_request);
                redacter.SetHtmlRedact(_request.Definition.UseHtmlRedactions);
                redacter.Populate();
                // The names dictionary is skipped when DefinitionUrl contains "firearms".
                if (!_request.DefinitionUrl.Contains("firearms"))
                {
                    redacter.PopulateNamesDictionary();
                }                
                _request.SetRedacter(redacter);

                if (redact)
                {
                    // Redaction runs only when the request has an OpenCount of zero or has not
                    // been opened before.
                    if (_request.OpenCount == 0 || !_request.HasBeenOpenedBefore)
                    {
                        _request.Redact();
                    }
                }

                Logger.Log("Starting caching of existing attachments");
                var startTime = DateTime.Now;
                {
                    // Only fully downloaded or failed attachments are cached here. A failure on
                    // one attachment is logged, and the loop moves on to the next.
                    foreach (var attachment in _request.Patient.Attachments.Values.Where(a => a.DownloadStatus == AttachmentDownloadStatus.FullyDownloaded || a.DownloadStatus == AttachmentDownloadStatus.FailedDownload))
                    {
                        try
                        {
                            _cache.AddAttachmentToCache(attachment);
                            ItemExtensionMethods.InflateOcrData(attachment);
                            ItemExtensionMethods.InflateRedactionData(attachment);
                            ItemExtensionMethods.InflatePageResults(attachment);
                        }
                        catch(Exception ex)
                        {
                            // An unset date is logged as empty.
                            Logger.LogError("Exception caching attachment: " + attachment.Id + ", " + attachment.Date?.Value.ToString());
                            Logger.LogError(ex.ToString());
                        }
                    }

                    System.GC.Collect();
                }
                Logger.Log($"Finished caching, took {(DateTime.Now - startTime).Milliseconds}ms");

                Logger.LogDebug("Connecting dictionaries to redactions");
                List<IRedactionDictionary> dictionaries = new List<IRedactionDictionary>();
                foreach (var dict in redacter.RedactionDictionaries.Values)
                {
                    dictionaries.Add(dict);
                }
                // Hands every redaction dictionary the redacter holds to the patient.
                _request.Patient.ConnectDictionaries(dictionaries);

                // Because OpenReports is a HashSet, repeated calls leave a single entry for the
                // id.
                OpenReports.Add(_request.Id);
                // The browser is built only once, so later calls from the page reuse the existing
                // host.
                if (_host == null)
                {
                    this.Dispatcher.Invoke(() => { CreateBrowser(); });
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error initializing report");
                Logger.LogError(e.ToString());
                // The browser is still created after a failure so that the window shows a page,
                // but the id is not added to OpenReports.
                if (_host == null)
                {
                    this.Dispatcher.Invoke(() => { CreateBrowser(); });
                }

            }
            Logger.LogDebug("Completed initialization");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Must run on the UI thread, because it creates WPF and WinForms controls and adds them to
        /// mainGrid.
        /// </summary>
        private void CreateBrowser()
        {
            _host = new WindowsFormsHost();
            _embeddedPage = new EmbeddedPageChrome(
                                    ResourceManager.GetResourceString("reportview_root_url", ""),
                                    _request,
                                    _definition,
                                    _cache,
                                    _thread,
                                    _pageMode,
                                    InitReport,
                                    CloseReport,
                                    SetTitle,
                                    ReinitializeReport,
                                    null,
                                    null,
                                    _talveVoFileFilename);
            string startingUrl = ResourceManager.GetResourceString("reportview_root_url", "");
            // When Config.HSCNAccess is false, the browser loads Config.W3ReportUrl, while the
            // page object still receives the resource URL.
            if (!Config.HSCNAccess)
            {
                startingUrl = Config.W3ReportUrl;
            }
            _browser = new ChromiumWebBrowser(startingUrl);
            _browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;

            _browser.JavascriptObjectRepository.NameConverter = new LegacyNameConverter();
            // The third argument registers "main" for asynchronous binding, so page script calls
            // its members asynchronously.
            _browser.JavascriptObjectRepository.Register("main", _embeddedPage, true, BindingOptions.DefaultBinder);
            _browser.ConsoleMessage += _browser_ConsoleMessage;
            _host.Child = _browser;
            mainGrid.Children.Add(_host);
            _embeddedPage.Window = this;
            _loadedCallback(this);
        }

        private void _browser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // Console messages are logged on a separate task, and any logging error is ignored so
            // that it cannot disturb the browser's event thread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Logger.Log("Report", e.Message + "," + e.Line + "," + e.Source, Logger.LogLevel.Warning);
                }
                catch { }
            });
        }

        private void Browser_IsBrowserInitializedChanged(object sender, EventArgs e)
        {
            var chromiumBrowser = sender as ChromiumWebBrowser;

            if (chromiumBrowser != null)
            {
                // Focus moves to the browser once it reports being initialized.
                if (chromiumBrowser.IsBrowserInitialized)
                {
                    this.Dispatcher.Invoke(() => chromiumBrowser.Focus());
                }
            }

            // This runs on every change of the initialized state and adds the practice's
            // TripServer setting as an https cross-origin whitelist source.
            Cef.AddCrossOriginWhitelistEntry(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, ""), "https", "", false);
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Maximize and restore are enabled only when the window can resize.
            e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize is enabled for every resize mode except NoResize, so CanMinimize also
            // allows it.
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
    }
}
