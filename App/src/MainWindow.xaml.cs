/*
 * Hosts the main application window and decides at startup whether this process runs as the main
 * instance. The constructor parses command-line flags, takes a named mutex and scans running
 * processes; a main instance then starts CEF, logging, settings checks and the update check before
 * the window appears, and any other instance hands its work on and exits. Window_Loaded finds the
 * templated title-bar buttons, hooks WndProc for messages from later instances, and hosts
 * MainDlg's Chromium browser. Page script reaches the window through the static Instance and
 * static methods, which marshal onto the UI thread, and sets the IJavascriptCallback fields that
 * the title-bar buttons fire. A background worker keeps killing older copies of iGPR.exe that run
 * from other paths.
 */
using App.CustomControls;
using App.Dialogs;
using App.Utility;
using App.WebService;
using CefSharp;
using CefSharp.WinForms;
using ExtractCore.Utility;
using iGPRWpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WpfMessageBox = System.Windows.MessageBox;

namespace App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Created in the constructor with initial ownership and kept in a field so the named mutex
        /// stays referenced while this window lives; whether this process created it decides which
        /// startup path the constructor takes.
        /// </summary>
        private Mutex _mutex;
        private MainDlg _mainDlg;
        private Button _refreshButton;
        private Button _settingsButton;
        private Button _helpButton;
        private Button _homeButton;
        private Image _windowTitleImage;
        private Button _openButton;
        private TextBlock _titleText;
        /// <summary>
        /// When true, MainWindow_Closing lets the window close without first offering the close to
        /// the embedded page; nothing in this class sets it back to false.
        /// </summary>
        private bool _skipCallbackOnNext;
        /// <summary>
        /// Page whose exit, error and engineer-prompt callbacks this window calls; Error and the
        /// key handler check it for null before use, Exit_Click does not.
        /// </summary>
        private EmbeddedPageChrome _embeddedPage;
        private ChromiumWebBrowser _browser;
        /// <summary>
        /// Filled only by MinimiseToTray, with Top stored in X and Left in Y; RestoreWindow reads
        /// them back in the same crossed order, so both places must change together.
        /// </summary>
        private Point _beforeMinimizeLocation;
        private Size _beforeMinimizeSize;

        /// <summary>
        /// Script callbacks for the title-bar buttons; each click handler at the end of the class
        /// does nothing while its callback is null or cannot execute.
        /// </summary>
        public static IJavascriptCallback RefreshCallback;
        public static IJavascriptCallback SettingsCallback;
        public static IJavascriptCallback HelpCallback;
        public static IJavascriptCallback HomeCallback;
        public static IJavascriptCallback OpenCallback;
        public static IJavascriptCallback CloseCallback;
        public static IJavascriptCallback ContextExitCallback;

        /// <summary>
        /// Set near the start of the constructor; every static method below dispatches through it,
        /// so a window must have been constructed before they are called.
        /// </summary>
        public static MainWindow Instance;



        public bool SkipCallbackOnNext
        {
            get
            {
                return this._skipCallbackOnNext;
            }
            set
            {
                this._skipCallbackOnNext = value;
            }
        }


        public EmbeddedPageChrome EmbeddedPage
        {
            get
            {
                return this._embeddedPage;
            }
            set
            {
                this._embeddedPage = value;
            }
        }

        private static bool FileIsNewer(FileVersionInfo clientFile, FileVersionInfo serverFile)
        {
            if (serverFile.FileMajorPart > clientFile.FileMajorPart)
            {
                return true;
            }
            if (serverFile.FileMajorPart < clientFile.FileMajorPart)
            {
                return false;
            }
            if (serverFile.FileMinorPart > clientFile.FileMinorPart)
            {
                return true;
            }
            if (serverFile.FileMinorPart < clientFile.FileMinorPart)
            {
                return false;
            }
            if (serverFile.FileBuildPart > clientFile.FileBuildPart)
            {
                return true;
            }
            if (serverFile.FileBuildPart < clientFile.FileBuildPart)
            {
                return false;
            }
            if (serverFile.FilePrivatePart > clientFile.FilePrivatePart)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread for the whole life of the process, since runLoop is
        /// never cleared. Each pass looks for one other iGPR.exe running from a different path with
        /// an older version, kills it, then sleeps before scanning again.
        /// </summary>
        private void StartSearchAndDestroyLegacy()
        {
            BackgroundWorker bgw = new BackgroundWorker();

            bgw.DoWork += new DoWorkEventHandler((sender, args) =>
            {
                bool runLoop = true;
                FileVersionInfo thisVersion = Process.GetCurrentProcess().MainModule.FileVersionInfo;
                int myVersion = int.Parse($"{thisVersion.FileMajorPart}{thisVersion.FileMinorPart}{thisVersion.FileBuildPart}{thisVersion.FilePrivatePart}");
                Process thisProcess = Process.GetCurrentProcess();
                bool killedOne = false;

                while (runLoop)
                {
                    foreach(Process proc in Process.GetProcesses())
                    {
                        try
                        {
                            // Reading MainModule throws for processes this one cannot inspect; the
                            // empty catch below skips those and moves on to the next process.
                            if (Path.GetFileName(proc.MainModule.FileName).Equals("iGPR.exe", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Processes started from the same executable path, this one
                                // included, are never killed here.
                                if (proc.MainModule.FileName != thisProcess.MainModule.FileName)
                                {
                                    // The running process is passed as the client and this process
                                    // as the server, so the call is true only when this process is
                                    // strictly newer; copies with an equal version are left alone.
                                    if (FileIsNewer(proc.MainModule.FileVersionInfo, thisVersion))
                                    {
                                        proc.Kill();

                                        // Waits for the killed process to exit, polling every 10
                                        // ms up to 10000 ms in total, i.e. at most about ten
                                        // seconds.
                                        uint timer = 0;
                                        while (!proc.HasExited && timer < 10000)
                                        {
                                            timer += 10;
                                            Thread.Sleep(10);
                                        }
                                        killedOne = true;
                                        // Leaving the foreach means at most one process is killed
                                        // on each pass.
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                
                    // After a kill the wait is 30000 * 10 = 300000 ms (five minutes), otherwise
                    // 30000 * 2 = 60000 ms (one minute). killedOne is never reset, so after the
                    // first kill every later pass waits five minutes.
                    if (killedOne)
                    {
                        Thread.Sleep(30000 * 10);
                    }
                    else
                    {
                        Thread.Sleep(30000 * 2);
                    }
                }
            });

            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Holds the last argument that contains ".igpr"; a main instance passes it to MainDlg as
        /// "-open" in Window_Loaded, and a later instance hands it to MainDlg.OpenFile before
        /// exiting.
        /// </summary>
        string _openFileParam = string.Empty;

        public MainWindow()
        {
            InitializeComponent();

            // Binds the system window commands so the custom title-bar buttons in the window style
            // can close, maximise, minimise and restore this window, with the can-execute checks
            // following ResizeMode.
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand,
                           OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand,
                           OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand,
                           OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand,
                           OnRestoreWindow, OnCanResizeWindow));

            this.KeyDown += MainWindow_KeyDown;
            this.Closing += MainWindow_Closing;
            this.Closed += MainWindow_Closed;
            this.SizeChanged += MainWindow_SizeChanged;
            this.LocationChanged += MainWindow_LocationChanged;
            // Activation uses the same handler as moving, so the browser host is told about a move
            // each time the window is activated as well.
            this.Activated += MainWindow_LocationChanged;

            bool lateStart = false;

            MainWindow.Instance = this;

            try
            {
                // A failure to set up the log file is ignored so that startup carries on without
                // it.
                Logger.Initialise(@"iGPR\log.txt");
            }
            catch
            {
            }

            // Flags are matched without regard to case, but the "-config=" prefix and the ".igpr"
            // test are case-sensitive.
            foreach (string arg in iGPRWpf.App.Arguments)
            {
                if (arg.Equals("-s1test", StringComparison.InvariantCultureIgnoreCase))
                {
                    Config.SystmOneTestSystem = true;
                }
                if (arg.Equals("-remotetest", StringComparison.InvariantCultureIgnoreCase))
                {
                    Config.RemoteTestSystem = true;
                }

                if (arg.Equals("-dev", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.AllowDebug();
                    MainDlg.DevMode = true;
                }
                // Only the form "-config=key,value" is applied: "-config=Foo,Bar" calls
                // SetOverride("Foo", "Bar"), while "-config=a=b,c" splits into three parts on '='
                // and "-config=Foo" has no comma, so both are ignored.
                if (arg.StartsWith("-config="))
                {
                    var parts = arg.Split('=');
                    if (parts.Length == 2)
                    {
                        var config = parts[1].Split(',');
                        if (config.Length == 2)
                        {
                            Config.SetOverride(config[0], config[1]);
                        }
                    }
                }
                else
                {
                    // This branch runs only for arguments that are not "-config=", so a config
                    // override is never taken as a file to open.
                    if (arg.Equals("-spin", StringComparison.InvariantCultureIgnoreCase))
                    {
                        WpfMessageBox.Show("Spinning...", "", MessageBoxButton.OK);
                    }
                    if (arg.Contains(".igpr"))
                    {
                        _openFileParam = arg;
                    }
                }
            }

            // Dev mode implies the SystmOne test system even when "-s1test" was not given.
            if (!Config.SystmOneTestSystem && MainDlg.DevMode)
            {
                Config.SystmOneTestSystem = true;
            }


            try
            {
                // Started before the mutex check, so the scan also runs in a process that goes on
                // to exit as a later instance.
                StartSearchAndDestroyLegacy();

                bool isNewInstance;
                // isNewInstance is true only when this call created the mutex; the "Local\" prefix
                // scopes the name to the current session.
                _mutex = new Mutex(true, MutexName, out isNewInstance);
                if (lateStart && !isNewInstance)
                {
                    _mutex = Mutex.OpenExisting(MutexName);
                    isNewInstance = true;
                }

                // Only the first instance, or one that replaced an older copy, sets up CEF,
                // logging and the update check. Any other later instance hands its work over and
                // then exits.
                StartAsMainInstance:
                if (isNewInstance)
                {
                    global::App.Language.LoadFromResource(Properties.Resources.status_english1, true);

                    CefSharpSettings.ConcurrentTaskExecution = true;

                    CefSharp.WinForms.CefSettings settings = new CefSharp.WinForms.CefSettings();
                    settings.Locale = "en-gb";

                    //Register a custom scheme using a factory
                    settings.RegisterScheme(new CefCustomScheme
                    {
                        SchemeName = "igpr",
                        SchemeHandlerFactory = EmbeddedPageChrome.SchemeHandler
                    });

                    // Cef.Initialize may run only once per process; this branch is entered at most
                    // once, since the goto below only jumps here from the later-instance branch
                    // and nothing loops back afterwards.
                    Cef.Initialize(settings);

                    // Federated mode writes the log under the roaming application data folder;
                    // otherwise the same relative path as the Logger is used.
                    if (Config.IsFederated)
                    {
                        RLog.Initialise(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Contoso\\iGPR\\", "log.txt"));
                    }
                    else
                    {
                        RLog.Initialise(@"iGPR\log.txt");
                    }

                    // Runs before the settings are first opened: the Config constructor picks the
                    // trip server by HSCNAccess.
                    CheckHSCNAccess();

                    bool shouldClose;
                    // The call can also end the process itself; shouldClose is set when the user
                    // pressed close in the practice picker.
                    CheckFederatedWorking(out shouldClose);

                    if (shouldClose)
                    {
                        Environment.Exit(0);
                        return;
                    }

                    try
                    {
                        // Deletes the log once it passes 1024 * 1024 * 2 = 2,097,152 bytes; a
                        // missing file or a failed delete throws and is ignored.
                        FileInfo finfo = new FileInfo(Logger.LogFile);
                        if (finfo.Length > 1024 * 1024 * 2)
                        {
                            finfo.Delete();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    LogSystemInfo();


                    // The update check runs only once setup has completed; a first run skips it
                    // entirely.
                    if (Config.Instance.GetBool("", ConfigKeys.SetupComplete, false))
                    {
                        // Just for the duration of the testing against test system then all bets are off
                        if (!String.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalRemoteCdb, "")))
                        {
                            // Force direct to database testing
                            Config.ForceRemote = true;
                        }

                        // Each value falls back to an empty string when the current practice lacks
                        // it; CanCheckForUpdate below decides whether those values are enough to
                        // ask the server.
                        Updater updater = new Updater(
                            Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, ""),
                            Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, ""),
                            Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, "")
                            );

                        // Cleanup any installers left in the temp dir from interrupted updates, logging on failure
                        Status rcleanup = updater.CleanupInstallers();
                        // A failed cleanup is only logged and does not stop startup.
                        if (!rcleanup.IsSuccess())
                        {
                            RLog.Log(rcleanup.ToXml());
                        }


                        if (updater.CanCheckForUpdate())
                        {
                            RLog.Log("Checking for update");
                            DateTime timeBefore = DateTime.Now;

                            Updater.VersionResponse response;
                            Status st = updater.CheckForUpdate(out response);
                            RLog.Log("Update response time (s): " + ((DateTime.Now - timeBefore).Milliseconds / 1000.0).ToString());

                            if (st.IsSuccess())
                            {
                                RLog.Log("Update response code: " + response.Code);
                                // Only an Outdated state offers the update; if the UpdateWindow
                                // dialog returns true the application exits, otherwise startup
                                // carries on with the current version.
                                if (response.CodeState == Updater.State.Outdated)
                                {
                                    UpdateWindow updateWindow = new UpdateWindow(updater, response);
                                    if (updateWindow.ShowDialog() == true)
                                    {
                                        Program.ExitApplication();
                                    }
                                }
                                else if (!String.IsNullOrEmpty(response.Error))
                                {
                                    RLog.Log("Server returned update error: " + response.Error);
                                }
                            }
                            else
                            {
                                RLog.Log("Failed to make version check request");
                                RLog.Log(st.ToXml());
                            }
                        }
                        else
                        {
                            RLog.Log("Cannot check for update, config missing values. Expected on first run.");
                        }
                    }
                }
                else
                {
                    // A later instance started with a file forwards it to MainDlg.OpenFile and
                    // exits; _closeMe is set first so that Window_Loaded shuts down if it is ever
                    // reached.
                    if (!string.IsNullOrEmpty(_openFileParam))
                    {
                        _closeMe = true;
                        MainWindow.OpenFile(_openFileParam);
                        Environment.Exit(0);
                    }
                    else
                    {
                        bool shouldContinue;
                        // When this process replaced another running copy, it takes over as the
                        // main instance by jumping back to the label; otherwise it exits here.
                        KillOtherInstancesRestoreMe(out shouldContinue);

                        if (shouldContinue)
                        {
                            isNewInstance = true;
                            goto StartAsMainInstance;
                        }

                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any startup exception is shown with its full text and logged if possible; the
                // constructor then returns normally, so the window can still load.
                WpfMessageBox.Show(ex.ToString());
                try
                {
                    RLog.Log($"FATAL CRASH: {ex.ToString()}");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Checks HSCN access by sending a request to a fixed address with HeadOnly set on the
        /// client. Any exception is logged and clears Config.HSCNAccess; success only logs. Dev
        /// mode and the SystmOne test system skip the check and leave the flag as it was.
        /// </summary>
        private static void CheckHSCNAccess()
        {
            if (MainDlg.DevMode || Config.SystmOneTestSystem)
            {
                return;
            }
            try
            {
                using (GZipWebClient wc = new GZipWebClient())
                {
                    wc.HeadOnly = true;
                    wc.DownloadString("https://lorvera.thirdparty.nhs.uk/resources/index.xml");

                    Logger.Log($"HSCN access");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("No HSCN access");
                Logger.LogError(ex.ToString());
                Config.HSCNAccess = false;
            }
        }

        /// <summary>
        /// Tells the browser host that its window has moved, but only after the browser has been
        /// initialised, since GetBrowserHost needs a live browser.
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            if (MainDlg.Browser != null && MainDlg.Browser.IsBrowserInitialized)
            {
                MainDlg.Browser.GetBrowserHost().NotifyMoveOrResizeStarted();
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Closes the settings store, then force-closes and disposes the browser, each step in its
        /// own try so that a failure in one does not stop the others.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                Config.Instance.Close();
            }
            catch
            {
            }

            GC.Collect();

            try
            {
                if (_browser != null)
                {
                    _browser.IsBrowserInitializedChanged -= _browser_IsBrowserInitializedChanged;
                    // forceClose is true, so the browser closes without the page being able to
                    // hold the close back.
                    _browser.GetBrowser().CloseBrowser(true);
                }

                _embeddedPage = null;

            }
            catch
            {
            }

            try
            {
                // Kept in its own try so disposal is still attempted when the close above threw.
                _browser.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unless SkipCallbackOnNext is set, the embedded page first gets the chance to handle the
        /// close; when its close callback reports that it ran, the close is cancelled. Any
        /// exception here is swallowed and the window closes.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (!_skipCallbackOnNext)
                {
                    if (MainDlg.Instance().EmbeddedPage.TryCallCloseCallback())
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores position and size for RestoreWindow, removes the taskbar button and hides the
        /// window so only the tray icon remains, then minimises every report window as well.
        /// </summary>
        public void MinimiseToTray()
        {
            _beforeMinimizeLocation = new Point(this.Top, this.Left);
            _beforeMinimizeSize = new Size(this.Width, this.Height);

            Instance.ShowInTaskbar = false;
            Instance.WindowState = WindowState.Minimized;
            Hide();

            EmbeddedPageChrome.MinimizeAllReportWindows();
        }

        /// <summary>
        /// Goes through the dispatcher so it can be called from any thread, including browser
        /// callback threads.
        /// </summary>
        public void ForceClose()
        {
            Instance.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
        }

        /// <summary>
        /// The page's context-exit callback gets the first say; only when it reports that it did
        /// not run is the application shut down.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (!_embeddedPage.TryCallContextExitCallback())
            {
                ForceClose();
            }
        }

        public void Error(Exception ex)
        {
            if (_embeddedPage != null)
            {
                _embeddedPage.TryCallErrorCallback(ex);
            }
        }

        /// <summary>
        /// A window that is not in the Normal state is given back the size and position stored by
        /// MinimiseToTray, then shown, activated and returned to the taskbar; a Normal window is
        /// only activated.
        /// </summary>
        public void RestoreWindow()
        {
            if (this.WindowState != WindowState.Normal)
            {
                this.Width = _beforeMinimizeSize.Width;
                this.Height = _beforeMinimizeSize.Height;
                this.Top = _beforeMinimizeLocation.X;
                this.Left = _beforeMinimizeLocation.Y;
                Show();
                Activate();
                ShowInTaskbar = true;
                WindowState = WindowState.Normal;
            }
            else
            {
                Activate();
            }
        }

        /// <summary>
        /// Used by the tray icon command: brings the main window to the front and restores all
        /// report windows.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            ForceBringToFront();
            EmbeddedPageChrome.RestoreAllWindows();
        }

        /// <summary>
        /// Last key pressed outside a Z sequence and when; the key handler uses these to spot a key
        /// pressed within two seconds of Z.
        /// </summary>
        Key _lastKey = Key.None;
        DateTime _lastKeyPress = DateTime.MinValue;

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (_lastKey == Key.Z && (DateTime.Now - _lastKeyPress) < TimeSpan.FromSeconds(2))
            {
                if (e.Key == Key.T)
                {
                    MainWindow.Instance.Dispatcher.Invoke(() =>
                    {
                        VisionDebugDlg debugWindow = new VisionDebugDlg();
                        debugWindow.Show();
                    });
                }

                if (MainDlg.Instance().CheckMAC())
                {
                    MainDlg.Instance().EnableEngineerAccess();
                    return;
                }

                if (_embeddedPage != null)
                {
                    _embeddedPage.TryCallEngineerPrompt();
                }
            }
            else
            {
                if (e.Key == Key.I && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    MainDlg.OpenDevTools();
                    return;
                }
                _lastKey = e.Key;
                _lastKeyPress = DateTime.Now;
            }
        }

        /// <summary>
        /// Reads whether local federated working is enabled; a read failure is treated as a
        /// settings cryptography error, so the user is told and the settings are reinitialised.
        /// With the feature on and at least one practice, a picker chooses the practice. The caller
        /// only uses shouldClose, not the return value.
        /// </summary>
        private static bool CheckFederatedWorking(out bool shouldClose)
        {
            bool federatedEnabled = false;
            shouldClose = false;
            try
            {
                federatedEnabled = Config.Instance.GetBool("", ConfigKeys.LocalFederatedWorkingEnabled, false);
            }
            catch (Exception ex)
            {
                // Hit a crypt key error
                Logger.LogError("Settings cryptography error. Clear appdata and start again.");
                Logger.LogError(ex.ToString());
                WpfMessageBox.Show("iGPR needs to refresh your settings - click ok and follow the steps which will appear on screen.", "iGPR", MessageBoxButton.OK);
                Config.Reinitialize();
                return false;
            }


            if (federatedEnabled)
            {
                // Feature enabled
                List<FederatedWorkingConfig> availablePractices = Config.Instance.GetFederatedPractices();
                if (availablePractices.Count > 0)
                {
                    FederatedWindow federatedWindow = new FederatedWindow(availablePractices);
                    bool? dialogResult = federatedWindow.ShowDialog();
                    if (federatedWindow.CloseWasPressed)
                    {
                        shouldClose = true;
                    }
                    if (dialogResult == true)
                    {
                        // Choosing a practice makes it current and copies its clinical system and
                        // practice id into that practice's settings, which the update check in the
                        // constructor then reads.
                        Config.IsFederated = true;
                        Config.CurrentPractice = federatedWindow.SelectedPractice.PracticeId;
                        Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, federatedWindow.SelectedPractice.System);
                        Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, federatedWindow.SelectedPractice.PracticeId);
                        return true;
                    }
                    if (dialogResult == false)
                    {
                        // Just switch it off if not configured properly - otherwise user will never be able to manually configure
                        Config.IsFederated = false;
                        return true;
                    }
                    // Reached when the dialog result is neither true nor false; the process ends
                    // without returning.
                    Environment.Exit(0);
                }
            }

            return false;
        }

        /// <summary>
        /// Shows and activates the window, lifts it out of the minimised state and back into the
        /// taskbar. Setting Topmost to true and straight back to false raises it above other
        /// windows without pinning it there.
        /// </summary>
        private void ForceBringToFront()
        {
            Show();
            Activate();
            WindowState currentState = WindowState;
            if (currentState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = currentState;
            }
            ShowInTaskbar = true;
            Topmost = true;
            Topmost = false;
            Focus();
        }

        /// <summary>
        /// Window hook added in Window_Loaded. A restore message brings the window forward; a
        /// WM_COPYDATA message carries a file path from another instance. handled is never set, so
        /// WPF still processes every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == MainDlg.WM_RESTORE_MAIN_WINDOW)
            {
                Logger.LogDebug("Woken up");
                ForceBringToFront();
            }
            else if (msg == MainDlg.WM_COPYDATA)
            {
                // lParam points to a COPYDATASTRUCT; its cbData bytes at lpData are copied into
                // managed memory before decoding.
                MainDlg.COPYDATASTRUCT info = (MainDlg.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(MainDlg.COPYDATASTRUCT));
                byte[] databuffer = new byte[info.cbData];
                Marshal.Copy(info.lpData, databuffer, 0, info.cbData);

                var receivedByte = Encoding.Unicode.GetString(databuffer, 0, info.cbData);

                // The data is decoded as UTF-16 and every NUL is removed, which also drops a
                // terminator sent with the string.
                var msgStr = receivedByte.Replace("\0", "");

                // An empty message or a path that does not name an existing file is treated as a
                // plain request to come to the front.
                if (string.IsNullOrEmpty(msgStr) || !File.Exists(msgStr))
                {
                    ForceBringToFront();
                }
                else
                {
                    // While a file is loading, further files are dropped; the flag is cleared only
                    // when a report window calls back below.
                    if (MainDlg.IsLoadingIGPRFile)
                    {
                        // Ignore multiple loads
                        return IntPtr.Zero;
                    }

                    MainDlg.IsLoadingIGPRFile = true;
                    // Loading runs on a worker task so the message hook returns at once; every
                    // window is created through the dispatcher.
                    Task.Factory.StartNew(() =>
                    {
                        // The loading and not-loading callbacks are started without waiting;
                        // exceptions thrown while starting them are ignored.
                        if (MainDlg.SetLoadingCallback != null && MainDlg.SetLoadingCallback.CanExecute)
                        {
                            try
                            {
                                MainDlg.SetLoadingCallback.ExecuteAsync();
                            }
                            catch { }
                        }

                        LoadedRequestData request;
                        bool openResult = MainDlg.TryLoadIGPR(msgStr, out request);

                        // The loaded request opens in Request mode when DCHasSpace is true, in
                        // RequestNoSpace mode when it is false, and a failed load opens the path
                        // itself in IgprFile mode with no request.
                        if (openResult && request.DCHasSpace)
                        {
                            Instance.Dispatcher.Invoke(() =>
                            {
                                ReportWindowWpf report = new ReportWindowWpf(request.Request, EmbeddedPageChrome.PageMode.Request, request.Request.Definition, request.Request.Cache, "", (reportWindow) =>
                                {
                                    // The ready callback clears the loading flag, registers the
                                    // window so the minimise and restore calls reach it, shows it
                                    // on its own dispatcher and signals the page that loading has
                                    // ended.
                                    MainDlg.IsLoadingIGPRFile = false;
                                    EmbeddedPageChrome.AddReportWindow(reportWindow);
                                    reportWindow.Dispatcher.Invoke(() =>
                                    {
                                        reportWindow.Show();
                                    });

                                    if (MainDlg.SetNotLoadingCallback != null && MainDlg.SetNotLoadingCallback.CanExecute)
                                    {
                                        try
                                        {
                                            MainDlg.SetNotLoadingCallback.ExecuteAsync();
                                        }
                                        catch { }
                                    }
                                });
                            });
                        }
                        else if (openResult && !request.DCHasSpace)
                        {
                            Instance.Dispatcher.Invoke(() =>
                            {
                                ReportWindowWpf report = new ReportWindowWpf(request.Request, EmbeddedPageChrome.PageMode.RequestNoSpace, request.Request.Definition, request.Request.Cache, "", (reportWindow) =>
                                {
                                    MainDlg.IsLoadingIGPRFile = false;
                                    EmbeddedPageChrome.AddReportWindow(reportWindow);
                                    reportWindow.Dispatcher.Invoke(() =>
                                    {
                                        reportWindow.Show();
                                    });

                                    if (MainDlg.SetNotLoadingCallback != null && MainDlg.SetNotLoadingCallback.CanExecute)
                                    {
                                        try
                                        {
                                            MainDlg.SetNotLoadingCallback.ExecuteAsync();
                                        }
                                        catch { }
                                    }
                                });
                            });
                        }
                        else
                        {
                            Instance.Dispatcher.Invoke(() =>
                            {
                                ReportWindowWpf report = new ReportWindowWpf(null, EmbeddedPageChrome.PageMode.IgprFile, null, null, msgStr, (reportWindow) =>
                                {
                                    MainDlg.IsLoadingIGPRFile = false;
                                    EmbeddedPageChrome.AddReportWindow(reportWindow);
                                    reportWindow.Dispatcher.Invoke(() =>
                                    {
                                        reportWindow.Show();
                                    });

                                    if (MainDlg.SetNotLoadingCallback != null && MainDlg.SetNotLoadingCallback.CanExecute)
                                    {
                                        try
                                        {
                                            MainDlg.SetNotLoadingCallback.ExecuteAsync();
                                        }
                                        catch { }
                                    }
                                });
                            });
                        }

                    });

                    // Brings the main window forward straight away while the file keeps loading on
                    // the task.
                    ForceBringToFront();
                }

            }
            return IntPtr.Zero;
        }

        public static void OpenFile(string filename)
        {
            MainDlg.OpenFile(filename);
        }

        /// <summary>
        /// Only the two named window styles are applied; any other type changes neither title nor
        /// style. The style is looked up in the application resources, and a missing resource sets
        /// it to null.
        /// </summary>
        public static void SetStyle(string type, string title)
        {
            if (type == "WindowStyleNoLogoText" || type == "WindowStyleLogo")
            {
                Instance.Dispatcher.Invoke(() =>
                {
                    Instance.Title = title;
                    Instance.Style = Application.Current.Resources[type] as Style;
                });
            }
        }

        /// <summary>
        /// Reports the visible title-bar items in the fixed order refresh, open, settings, home,
        /// help, logo; Hidden and Collapsed items are both left out. The fields are read without
        /// null checks, so Window_Loaded must have run. The callback runs on the UI thread.
        /// </summary>
        public static void GetButtonsVisible(Action<List<string>> callback)
        {
            Instance.Dispatcher.Invoke(() =>
            {
                List<string> visibleOptions = new List<string>();

                if (Instance._refreshButton.Visibility == Visibility.Visible)
                {
                    visibleOptions.Add("refresh");
                }
                if (Instance._openButton.Visibility == Visibility.Visible)
                {
                    visibleOptions.Add("open");
                }
                if (Instance._settingsButton.Visibility == Visibility.Visible)
                {
                    visibleOptions.Add("settings");
                }
                if (Instance._homeButton.Visibility == Visibility.Visible)
                {
                    visibleOptions.Add("home");
                }
                if (Instance._helpButton.Visibility == Visibility.Visible)
                {
                    visibleOptions.Add("help");
                }
                if (Instance._windowTitleImage.Visibility == Visibility.Visible)
                {
                    visibleOptions.Add("logo");
                }

                callback(visibleOptions);
            });
        }

        /// <summary>
        /// Does nothing until Window_Loaded has found the title text block.
        /// </summary>
        public static void SetTitle(string title)
        {
            Instance.Dispatcher.Invoke(() =>
            {
                if (Instance._titleText != null)
                {
                    Instance._titleText.Text = title;
                }
            });
        }

        /// <summary>
        /// Names are matched in lower case, so "Refresh" and "refresh" are the same; unknown names
        /// and buttons not yet found are ignored. Hiding uses Collapsed, so the button also gives
        /// up its layout space.
        /// </summary>
        public static void SetButtonVisible(string buttonName, bool visible)
        {
            Instance.Dispatcher.Invoke(() =>
            {
                switch (buttonName.ToLower())
                {
                    case "refresh":
                        if (Instance._refreshButton != null)
                        {
                            Instance._refreshButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        break;
                    case "open":
                        if (Instance._openButton != null)
                        {
                            Instance._openButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        break;
                    case "settings":
                        if (Instance._settingsButton != null)
                        {
                            Instance._settingsButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        break;
                    case "home":
                        if (Instance._homeButton != null)
                        {
                            Instance._homeButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        break;
                    case "help":
                        if (Instance._helpButton != null)
                        {
                            Instance._helpButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        break;
                    case "logo":
                        if (Instance._windowTitleImage != null)
                        {
                            Instance._windowTitleImage.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Set by a later instance that only forwards a file; Window_Loaded shuts the application
        /// down when it sees it.
        /// </summary>
        private static bool _closeMe = false;
        private const string MutexName = @"Local\iGPRApp";
        private const string LegacyMutexName = @"Local\ContosoiGPRApp";

        /// <summary>
        /// Returns true as soon as a process whose main module is iGPR.exe has the same module path
        /// as this process; processes whose module cannot be read are skipped.
        /// </summary>
        private static bool AreMultipleInstancesRunning()
        {
            Process[] processes = Process.GetProcesses();
            Process thisProcess = Process.GetCurrentProcess();

            foreach (Process proc in processes)
            {
                try
                {
                    if (Path.GetFileName(proc.MainModule.FileName).Equals("iGPR.exe", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (proc.MainModule.FileName == thisProcess.MainModule.FileName)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for the first iGPR.exe running from a different path. If that copy is newer it is
        /// left running and continueRunning stays false; if it is the same version or older it is
        /// killed and continueRunning becomes true. Only the first readable match is acted on,
        /// because both outcomes break out of the loop.
        /// </summary>
        private static void KillOtherInstancesRestoreMe(out bool continueRunning)
        {
            Process[] processes = Process.GetProcesses();
            Process thisProcess = Process.GetCurrentProcess();

            continueRunning = false;

            FileVersionInfo thisVersion = thisProcess.MainModule.FileVersionInfo;

            foreach (Process proc in processes)
            {
                try
                {
                    if (Path.GetFileName(proc.MainModule.FileName).Equals("iGPR.exe", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (proc.MainModule.FileName != thisProcess.MainModule.FileName)
                        {
                            FileVersionInfo version = proc.MainModule.FileVersionInfo;
                            // Here this process is the client, so the call is true when the other
                            // copy is strictly newer.
                            if (FileIsNewer(thisVersion, version))
                            {
                                {
                                    // Leave the other instance as-is because it is a newer version than this one
                                    continueRunning = false;
                                    break;
                                }
                            }
                            else
                            {
                                proc.Kill();

                                uint timer = 0;
                                // Waits for the killed process to exit, polling every 10 ms up to
                                // 10000 ms.
                                while (!proc.HasExited && timer < 10000)
                                {
                                    timer += 10;
                                    Thread.Sleep(10);
                                }
                                continueRunning = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // When this process does not take over, MainDlg.OpenFile is called with an empty name
            // before the caller exits.
            if (continueRunning == false)
            {
                MainDlg.OpenFile(string.Empty);
            }
        }

        [LogData("LogSystemInfo")]
        private static void LogSystemInfo()
        {
            RLog.Log("-----------------------------");

            SystemInfo sysInfo = SystemInfo.GetInstance();

            RLog.Log($"Startup: iGPR {sysInfo.AppVersion}");
            RLog.Log($"Exe location: {sysInfo.AppLocation}");
            RLog.Log($"Build: {SystemInfo.GetGitVersion()}");
            RLog.Log($"Build arch: {sysInfo.BuildArch}");
            RLog.Log($"Build date: {sysInfo.AppBuildDate.ToString()}");
            RLog.Log($"ClickOnce version: {sysInfo.ClickOnceVersion}");
            RLog.Log($"Extract assembly version: {sysInfo.SyncVersion}");
            RLog.Log($"Extract build date: {sysInfo.SyncBuildDate.ToString()}");

            RLog.Log($"Windows version: {sysInfo.WindowsVersion}");
            RLog.Log($".NET version: {sysInfo.DotNetVersion}");
            RLog.Log($"Latest .NET version: {sysInfo.LatestDotNetVersion}");
            RLog.Log($"Internet Explorer version: {sysInfo.InternetExplorerVersion}");
            RLog.Log($"64 bit OS: {sysInfo.Is64BitOS.ToString()}");
            RLog.Log($"Machine name: {sysInfo.MachineName}");
            RLog.Log($"Pimary display resolution: {sysInfo.DisplayResolutionWidth.ToString()}x{sysInfo.DisplayResolutionHeight.ToString()}");
            RLog.Log($"Total Physical Memory (MB): {sysInfo.MemoryPhysicalTotal.ToString()}");
            RLog.Log($"Free Physical Memory (MB): {sysInfo.MemoryPhysicalFree.ToString()}");
            RLog.Log($"Total Virtual Memory (MB): {sysInfo.MemoryVirtualTotal.ToString()}");
            RLog.Log($"Free Virtual Memory (MB): {sysInfo.MemoryVirtualFree.ToString()}");
        }



        /// <summary>
        /// Adds a CEF cross-origin whitelist entry with the current practice's trip server as the
        /// source origin and https as the target protocol.
        /// </summary>
        private void _browser_IsBrowserInitializedChanged(object sender, EventArgs e)
        {
            Cef.AddCrossOriginWhitelistEntry(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, ""), "https", "", false);
        }

        /// <summary>
        /// Tray icon command that calls Restore_Click; it can execute whenever it was given a
        /// window. CanExecuteChanged is never raised, so that answer is not re-queried.
        /// </summary>
        private class RestoreIGPRCommand : ICommand
        {
            MainWindow _window;

            public RestoreIGPRCommand(MainWindow window)
            {
                _window = window;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                if (_window == null)
                {
                    return false;
                }
                return true;
            }

            public void Execute(object parameter)
            {
                _window.Restore_Click(_window, new RoutedEventArgs());
            }
        }

        #region Window Styles



        /// <summary>
        /// Maximise and restore are enabled only when ResizeMode allows resizing; minimise is
        /// enabled for every mode except NoResize.
        /// </summary>
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Show();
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


        #endregion

        /// <summary>
        /// Runs once the template is applied and the window handle exists, which both the FindName
        /// lookups and the message hook need. The template must define every named part, because
        /// the click handlers are attached without null checks.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _refreshButton = (Button)Template.FindName("RefreshButton", this);
            _settingsButton = (Button)Template.FindName("SettingsButton", this);
            _helpButton = (Button)Template.FindName("HelpButton", this);
            _homeButton = (Button)Template.FindName("HomeButton", this);
            _windowTitleImage = (Image)Template.FindName("WindowTitleImage", this);
            _openButton = (Button)Template.FindName("OpenButton", this);
            _titleText = (TextBlock)Template.FindName("WindowTitleTextBlock", this);

            _refreshButton.Click += _refreshButton_Click;
            _settingsButton.Click += _settingsButton_Click;
            _helpButton.Click += _helpButton_Click;
            _homeButton.Click += _homeButton_Click;
            _openButton.Click += _openButton_Click;

            MyNotifyIcon.Icon = new System.Drawing.Icon("./Resources/igpr_icon.ico");
            MyNotifyIcon.LeftClickCommand = new RestoreIGPRCommand(this);
            MyNotifyIcon.DoubleClickCommand = new RestoreIGPRCommand(this);

            HwndSource source;
            // Hooks WndProc into this window's message loop so messages from other instances reach
            // it.
            source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);

            System.Windows.Forms.Integration.WindowsFormsHost browserControl =
                    new System.Windows.Forms.Integration.WindowsFormsHost();

            List<string> arguments = new List<string>();

            // A forwarding instance stops here, after the hooks but before MainDlg and the browser
            // are created.
            if (_closeMe)
            {
                Application.Current.Shutdown();
                return;
            }

            if (!string.IsNullOrEmpty(_openFileParam))
            {
                arguments.Add("-open");
                arguments.Add(_openFileParam);
            }

            

            // Passes the file from the command line to MainDlg as "-open" followed by the path.
            _mainDlg = new MainDlg(arguments.ToArray());
            // MainDlg is never shown (only its browser is hosted), so its Load, which starts the
            // inbox update timer, does not run: start the timer here.
            _mainDlg.ConfigureTimer();

            // The server setting switches on debug logging when its value is "true" in any case.
            IGPRConfig.TryGetRemoteSettingsValue("DebugLog", (res) =>
            {
                if (res.ToLower() == "true")
                {
                    Logger.Log("Enabled clinical logging from server setting");
                    Logger.AllowDebug();
                    Logger.SetLevel(Logger.LogLevel.Debug);
                }
            });
            // MainDlg's browser is a WinForms control, so it is hosted in a WindowsFormsHost
            // inside the main grid.
            browserControl.Child = MainDlg.Browser;
            mainGrid.Children.Add(browserControl);
            ShowInTaskbar = true;
            Activate();
        }

        private void _helpButton_Click(object sender, RoutedEventArgs e)
        {
            if (HelpCallback != null && HelpCallback.CanExecute)
            {
#pragma warning disable 4014
                HelpCallback.ExecuteAsync();
#pragma warning restore 4014
            }
        }

        private void _settingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsCallback != null && SettingsCallback.CanExecute)
            {
#pragma warning disable 4014
                SettingsCallback.ExecuteAsync();
#pragma warning restore 4014
            }
        }

        private void _refreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (RefreshCallback != null && RefreshCallback.CanExecute)
            {
#pragma warning disable 4014
                RefreshCallback.ExecuteAsync();
#pragma warning restore 4014
            }
        }

        private void _homeButton_Click(object sender, RoutedEventArgs e)
        {
            if (HomeCallback != null && HomeCallback.CanExecute)
            {
#pragma warning disable 4014
                HomeCallback.ExecuteAsync();
#pragma warning restore 4014
            }
        }

        /// <summary>
        /// Same pattern as the other buttons, firing the open callback.
        /// </summary>
        private void _openButton_Click(object sender, RoutedEventArgs e)
        {
            if (OpenCallback != null && OpenCallback.CanExecute)
            {
#pragma warning disable 4014
                OpenCallback.ExecuteAsync();
#pragma warning restore 4014
            }
        }
    }
}
