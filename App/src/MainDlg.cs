using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Codec.Office;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using ExtractCore.Patient.Extract;
using Microsoft.Win32;
using CefSharp;
using CefSharp.WinForms;
using App.CustomControls;
using System.Runtime.InteropServices;
using App.Reports;
using App.WebService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Security.Cryptography;
using Syncfusion.Licensing;
using App.PracticeV3;
using Request = App.WebService.Request;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace App {
    public partial class MainDlg : Form {

        private EmbeddedPageChrome _embeddedPage;

        public const int WM_COPYDATA = 0x004A;

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        [DllImport("user32")]
        public static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
        [DllImport("user32")]
        private static extern bool EnumWindows(EnumWindowsProc enumFunc, int lParam);
        [DllImport("user32")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);
        [DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);
        [DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);
        public static readonly int WM_RESTORE_MAIN_WINDOW = RegisterWindowMessage("WM_NICHE_IGPR_RESTORE_MAIN_WINDOW");
        public static readonly int WM_OPEN_IGPR_FILE = RegisterWindowMessage("WM_NICHE_IGPR_OPEN_FILE");
        private static string KHeaderText_Insurance = "iGPR Home Screen";

        private System.Windows.Forms.NotifyIcon iNotifyIcon;
        private System.Windows.Forms.Timer iUpdateTimer;
        private App.CustomControls.BufferedPanel iMainPanel;

        private static readonly String[] KDevMacs = {
                                                  "00FFA86D2D6C",
                                                  "02004C4F4F50",
                                                  "D050998448DF",
                                                  "8CEC4BA0FE44",
	                                              "8CEC4B8F5E06",
                                                  "283A4D3DB8F9",
                                                  "083A88562750",
                                                  "38B1DBFB0AC4",
                                              };

        protected static MainDlg iInstance = null;

        protected Patient iCurrentPatient = null;
        protected Request iCurrentRequest = null;
        protected InteractiveReport iCurrentInteractiveReport;
        protected PatientList iPatientList = null;
        protected DateTime iLastTripRefresh;
        protected PatientList iAppointmentList;
        private static bool iHasNotificationBeenDisplayed = false;
        private bool iShowClinicalDlgOnNextShow = false;
        private bool iEngineerAccess = false;
        private bool iStartMaximised = false;
        protected PracticeDictionary iPracticeDictionary;
        protected static bool iNotifyOpenInbox = false;
        protected static Form iFadeFormTransparent = null;
        protected static Form iFadeFormOpaque = null;
        private static int transparentRefCt = 0;
        private static int opaqueRefCt = 0;

        protected static System.Windows.Forms.Timer iLockoutTimer = null;
        protected static DateTime iLastInteractionTime = DateTime.MinValue;
        protected static bool iLoginPromptOpen = false;
        protected static Point iLastMousePosition = Point.Empty;

        private static System.Windows.Forms.Timer iVisionMemoryTime = null;
        public Size iPreviousMinimumSize;
        private bool iRescueInProgress = false;

        public static readonly bool USE_PERSISTENT_BACKEND = false;

        private static bool iDevMode = false;
        private static bool iPauseLoginChecks = false;
        
        public static bool IsLoadingIGPRFile { get; set; } = false;

        public EmbeddedPageChrome EmbeddedPage { get { return _embeddedPage; } }

        private static Dictionary<EmbeddedPageChrome, IJavascriptCallback> iEmbeddedPageCallbacks = new Dictionary<EmbeddedPageChrome, IJavascriptCallback>();
        private static Dictionary<EmbeddedPageChrome, IJavascriptCallback> iCloseCallbacks = new Dictionary<EmbeddedPageChrome, IJavascriptCallback>();
        private static Dictionary<int, int> iWaitConditions = new Dictionary<int, int>();

        private static BackgroundWorker iBatchWorker = null;
        private static IJavascriptCallback iBatchAddReportCallback = null;
        private static IJavascriptCallback iBatchReportStartedCallback = null;
        private static IJavascriptCallback iLegacyReportCallback = null;
        private static IJavascriptCallback iBatchReportFinishedCallback = null;
        private static IJavascriptCallback iBatchStartedCallback = null;
        private static IJavascriptCallback iPreconversionCallback = null;
        private static IJavascriptCallback iConversionCallback = null;
        private static IJavascriptCallback iClearReportCallback = null;
        public static IJavascriptCallback SetLoadingCallback { get; set; } = null;
        public static IJavascriptCallback SetNotLoadingCallback { get; set; } = null;
        private static IJavascriptCallback iBatchCompletedCallback = null;
        public static IJavascriptCallback ClearReportCallback => iClearReportCallback;
        public static IJavascriptCallback PreconversionCallback => iPreconversionCallback;
        public static IJavascriptCallback ConversionCallback => iConversionCallback;
        public static List<EmbeddedPageChrome.BatchReportData> QueuedBatchReports { get { return iQueuedBatchReports; } }
        private static ChromiumWebBrowser iBrowser = null;
        public static ChromiumWebBrowser Browser => iBrowser;
        public static bool SkipCallbacksOnNextClose = false;

        public class BatchReportProgress
        {
            public string BatchReportId { get; set; }
            public string RequestId { get; set; }
            public string DefinitionUrl { get; set; }
            public BatchReportProgressState Status { get; set; }
        }

        public enum BatchReportProgressState
        {
            RequestFinished,
            RequestStarted,
            DownloadFinished
        }

        private static BatchWindow iBatchWindow = null;

        private static List<EmbeddedPageChrome.BatchReportData> iBatchReports = new List<EmbeddedPageChrome.BatchReportData>();

        public static List<EmbeddedPageChrome.BatchReportData> BatchReports { get { return iBatchReports; } }

        private static List<EmbeddedPageChrome.BatchReportData> iQueuedBatchReports = new List<EmbeddedPageChrome.BatchReportData>();

        private static EmbeddedPageChrome.BatchReportData iCurrentBatchReport = null;

        public static void SkipNextCloseCallback()
        {
            SkipCallbacksOnNextClose = true;
        }

        public static void ClearCallbacks(EmbeddedPageChrome page)
        {
            if (iEmbeddedPageCallbacks.ContainsKey(page))
            {
                iEmbeddedPageCallbacks.Remove(page);
            }

            if (iCloseCallbacks.ContainsKey(page))
            {
                iCloseCallbacks.Remove(page);
            }
        }

        public static void RegisterBroadcastCallback(EmbeddedPageChrome page, IJavascriptCallback callback)
        {
            iEmbeddedPageCallbacks[page] = callback;
        }

        public static void RegisterCloseCallback(EmbeddedPageChrome page, IJavascriptCallback callback)
        {
            iCloseCallbacks[page] = callback;
        }

        public static void RegisterClearReportCallback(IJavascriptCallback callback)
        {
            iClearReportCallback = callback;
        }

        public static void AddBatchReport(EmbeddedPageChrome.BatchReportData data)
        {
            iQueuedBatchReports.Add(data);

            if (iBatchWindow == null)
            {
                OpenBatchWindow();
            }

            if (iBatchAddReportCallback?.CanExecute ?? false)
            {
                iBatchAddReportCallback?.ExecuteAsync(new EmbeddedPageChrome.JsonResult<EmbeddedPageChrome.BatchReportData>()
                {
                    ResultData = new EmbeddedPageChrome.BatchReportData()
                    {
                        Patient = data.Patient,
                        DefinitionUrl = data.DefinitionUrl,
                        TemplateData = data.TemplateData,
                        Options = data.Options,
                        Id = data.Id
                    }
                }.ToJson());
            }
        }

        public static void StartBatchProcess()
        {
            var queuedReports = iQueuedBatchReports;
            iQueuedBatchReports = new List<EmbeddedPageChrome.BatchReportData>();

            iBatchReports.AddRange(queuedReports);

            // Let embedded page know quickly that batch has started (mainly for pausing the inbox polling to avoid race conditions)
            if (iBatchStartedCallback != null && iBatchStartedCallback.CanExecute)
            {
                var payload = new EmbeddedPageChrome.JsonResult<List<EmbeddedPageChrome.BatchReportData>>() { ResultData = queuedReports }.ToJson();
                iBatchStartedCallback.ExecuteAsync(payload);
            }

            if (iBatchWorker != null)
            {
                return;
            }

            iBatchWorker = new BackgroundWorker();
            iBatchWorker.WorkerReportsProgress = true;
            iBatchWorker.WorkerSupportsCancellation = true;
            iBatchWorker.DoWork += BatchProcessDoWork;
            iBatchWorker.ProgressChanged += BatchProcessProgressChange;
            iBatchWorker.RunWorkerCompleted += BatchProcessCompleted;
            iBatchWorker.RunWorkerAsync();
        }

        private static void BatchProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            iBatchWorker = null;

            if (iBatchCompletedCallback != null)
            {
                iBatchCompletedCallback.ExecuteAsync();
            }
        }

        private static void BatchProcessProgressChange(object sender, ProgressChangedEventArgs e)
        {
            if (!(e.UserState is BatchReportProgress))
            {
                return;
            }

            var progress = (BatchReportProgress)e.UserState;

            if (progress.Status == BatchReportProgressState.RequestFinished && iBatchReportFinishedCallback != null)
            {
                iBatchReportFinishedCallback.ExecuteAsync(
                    new EmbeddedPageChrome.JsonResult<List<string>>()
                    {
                        ResultData = new List<string>() { progress.BatchReportId, progress.RequestId }
                    }.ToJson());
            }
            else if (progress.Status == BatchReportProgressState.RequestStarted && iBatchReportStartedCallback != null)
            {
                iBatchReportStartedCallback.ExecuteAsync(
                    new EmbeddedPageChrome.JsonResult<string>()
                    {
                        ResultData = progress.BatchReportId
                    }.ToJson());
            }
            else if (progress.Status == BatchReportProgressState.RequestFinished && iBatchReportFinishedCallback != null)
            {
                iBatchReportFinishedCallback.ExecuteAsync(
                    new EmbeddedPageChrome.JsonResult<List<string>>()
                    {
                        ResultData = new List<string>() { progress.BatchReportId, progress.RequestId }
                    }.ToJson());
            }
        }

        // Pausing stops the batch after the current report; StartBatchProcess goes on with the rest.
        public static void PauseBatchProcess()
        {
            iBatchWorker?.CancelAsync();
        }

        public static void CancelBatchProcess()
        {
            iBatchWorker?.CancelAsync();
            iBatchReports.RemoveAll(i => i.Status == EmbeddedPageChrome.BatchReportData.BatchReportStatus.NotStarted);
        }

        [LogData("BatchProcessDoWork")]
        static void BatchProcessDoWork(object sender, EventArgs args)
        {
            while (!iBatchWorker.CancellationPending && iBatchReports.Any(i => i.Status == EmbeddedPageChrome.BatchReportData.BatchReportStatus.NotStarted))
            {
                iCurrentBatchReport = iBatchReports.First(i => i.Status == EmbeddedPageChrome.BatchReportData.BatchReportStatus.NotStarted);
                if (iCurrentBatchReport == null)
                {
                    break;
                }

                iCurrentBatchReport.Status = EmbeddedPageChrome.BatchReportData.BatchReportStatus.Downloading;

                iBatchWorker.ReportProgress(0, new BatchReportProgress()
                {
                    BatchReportId = iCurrentBatchReport.Id,
                    Status = BatchReportProgressState.RequestStarted
                });

                if (iCurrentBatchReport.Request == null)
                {
                    iCurrentBatchReport.Request = Request.MakeAndRegisterManualRequest(iCurrentBatchReport.Patient, iCurrentBatchReport.Options, iCurrentBatchReport.DefinitionUrl, iCurrentBatchReport.Extra);
                    var continueDownload = false;
                    Status downloadStatus = null;
                    TripThread.DownloadPatient(iCurrentBatchReport.Request, true, (bool s) => { }, (Status downloadSuccess) =>
                    {
                        continueDownload = true;
                        downloadStatus = downloadSuccess;
                    });
                    while (!continueDownload)
                    {
                        Thread.Sleep(500);
                    }
                    if (!downloadStatus.IsSuccess())
                    {
                        Logger.LogError("Error during batch clinical download");
                        Logger.LogError(downloadStatus.ToString());
                        // if there is an error on the download of the request then we don't want to hold up the batch window, so just
                        // send the batch progress off so the embedded page carries on
                        iBatchWorker.ReportProgress(0, new BatchReportProgress
                        {
                            BatchReportId = iCurrentBatchReport.Id,
                            RequestId = iCurrentBatchReport.Request.Id,
                            Status = BatchReportProgressState.RequestFinished
                        });
                        iCurrentBatchReport.Status = EmbeddedPageChrome.BatchReportData.BatchReportStatus.Error;
                        continue;
                    }
                }

                var redacter = new Redacter();
                redacter.SetCurrentRequest(iCurrentBatchReport.Request);
                redacter.SetHtmlRedact(iCurrentBatchReport.Request.Definition.UseHtmlRedactions);
                redacter.Populate();

                iCurrentBatchReport.Request.SetRedacter(redacter);
                iCurrentBatchReport.Request.Redact();

                var cache = new AttachmentCache("iGPR/AttachmentCache/" + iCurrentBatchReport.Request.Id + "_" + new Random().Next());
                var atThread = new AttachmentThread(cache);
                atThread.SetRedacter(redacter);
                iCurrentBatchReport.Request.Cache = cache;

                foreach (var att in iCurrentBatchReport.Request.Patient.Attachments.Values.Where(a => a.DownloadStatus != AttachmentDownloadStatus.Downloaded && a.DownloadStatus != AttachmentDownloadStatus.NotRequired))
                {
                    att.DownloadStatus = AttachmentDownloadStatus.WAITING_TO_DOWNLOAD;
                }

                var continueToDCSave = false;
                atThread.DownloadCompletedCallback = (bool attachmentSuccess) => 
                {
                    continueToDCSave = true;
                };
                atThread.Start(iCurrentBatchReport.Request);

                while (!continueToDCSave)
                {
                    Thread.Sleep(500);
                }
                
                var dcSaveStatus = iCurrentBatchReport.Request.SaveSync();
                if (dcSaveStatus)
                {
                    iCurrentBatchReport.Status = EmbeddedPageChrome.BatchReportData.BatchReportStatus.Finished;
                }
                else
                {
                    Logger.LogError("Error during saving batch report to the datacentre");
                    Logger.LogError(dcSaveStatus.ToString());
                    iCurrentBatchReport.Status = EmbeddedPageChrome.BatchReportData.BatchReportStatus.Error;
                }

                iBatchWorker.ReportProgress(0, new BatchReportProgress()
                {
                    BatchReportId = iCurrentBatchReport.Id,
                    RequestId = iCurrentBatchReport.Request.Id,
                    Status = BatchReportProgressState.RequestFinished
                });
            }
        }

        public static void OpenBatchWindow()
        {
            MainWindow.Instance.Dispatcher.Invoke(new Action(()=> {
                if (iBatchWindow == null)
                {
                    iBatchWindow = new BatchWindow();
                    iBatchWindow.Show();
                }
            }));
        }

        public static void CloseBatchWindow()
        {
            if (iBatchWindow == null)
            {
                return;
            }

            iBatchAddReportCallback = null;

            iBatchWindow.Close();
            iBatchWindow = null;
        }

        public static void ClearBatchWindow()
        {
            iBatchWindow = null;
            iBatchAddReportCallback = null;
        }

        public static void RegisterBatchAddReportCallback(IJavascriptCallback callback)
        {
            iBatchAddReportCallback = callback;
        }

        public static void RegisterBatchStartedCallback(IJavascriptCallback callback)
        {
            iBatchStartedCallback = callback;
        }

        public static void RegisterBatchReportStartedCallback(IJavascriptCallback callback)
        {
            iBatchReportStartedCallback = callback;
        }

        public static void RegisterLegacyReportCallback(IJavascriptCallback callback)
        {
            iLegacyReportCallback = callback;
        }

        public static void RegisterConversionCallback(IJavascriptCallback callback)
        {
            iConversionCallback = callback;
        }

        public static void RegisterPrecoversionCallback(IJavascriptCallback callback)
        {
            iPreconversionCallback = callback;
        }

        public static void RegisterBatchReportFinishedCallback(IJavascriptCallback callback)
        {
            iBatchReportFinishedCallback = callback;
        }

        public static void RegisterBatchCompletedCallback(IJavascriptCallback callback)
        {
            iBatchCompletedCallback = callback;
        }

        public static void RemoveFromBatchQueue(string id, IJavascriptCallback callback)
        {
            try
            {
                var report = iQueuedBatchReports.Single(r => r.Id == id);
                iQueuedBatchReports.Remove(report);
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
            }

            callback.ExecuteAsync(new EmbeddedPageChrome.JsonResult<bool>
            {
                ResultData = true
            }.ToJson());
        }

        public static void FireCloseCallbacks()
        {
            foreach (var cl in iCloseCallbacks)
            {
                try
                {
                    cl.Value.ExecuteAsync();
                }
                catch (Exception e)
                {
                    Logger.LogError("Error calling close callback");
                    Logger.LogError(e.ToString());
                }
            }
        }

        public static void BroadcastMessage(string payload)
        {
            try
            {
                foreach (var cl in iEmbeddedPageCallbacks)
                {
                    try
                    {
                        cl.Value.ExecuteAsync(payload);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Error when broadcasting message");
                        Logger.LogError(e.ToString());
                    }
                }
            }
            catch
            {
            }
        }

        public static void PauseLoginChecks()
        {
            iPauseLoginChecks = true;
        }

        public static void ResumeLoginChecks()
        {
            iPauseLoginChecks = false;
        }

        public static void BroadcastLockout()
        {
            BroadcastMessage(new EmbeddedPageChrome.JsonResult<EmbeddedPageChrome.JsonBroadcastData>()
            {
                ResultData = new EmbeddedPageChrome.JsonBroadcastData()
                {
                    Type = "lockout",
                    Data = String.Empty
                }
            }.ToJson());
        }

        public static void BroadcastUnlockout()
        {
            BroadcastMessage(new EmbeddedPageChrome.JsonResult<EmbeddedPageChrome.JsonBroadcastData>()
            {
                ResultData = new EmbeddedPageChrome.JsonBroadcastData()
                {
                    Type = "unlockout",
                    Data = String.Empty
                }
            }.ToJson());
        }

        public bool ClinicalDlgOnNextShow
        {
            get { return iShowClinicalDlgOnNextShow; }
        }

        public static AttachmentCache AttachmentCache { get { return null; } set { } }

        public static bool updateSuccess = false;

        public static IJavascriptCallback EngineerCallback = null;

        public void SetUpdateTimerInterval(int time)
        {
            iUpdateTimer.Interval = time;
        }

        public bool EngineerAccess
        {
            get { return iEngineerAccess; }
            set { iEngineerAccess = true; }
        }

        public static bool LowSpecMode { get { return true; } set { } }
        public static bool BackgroundAttachments => true;

        public static bool DevMode
        {
            get { return iDevMode; }
            set
            {
                iDevMode = value;
            }
        }

        public static bool VisionDebug { get; set; }
        public static bool UseClinicalService { get; set; }

        private DateTime lastKeyTime = DateTime.Now;

        private string lastKey = string.Empty;

        public MainDlg()
        {
            Init();
        }

        public MainDlg(String[] args)
        {
            Init();

            if (args != null && args.Contains("visiondebug"))
            {
                VisionDebug = true;
            }

            if (args.Length < 2)
            {
                return;
            }

            foreach (var arg in args)
            {
                if (arg.Equals("startmaximised", StringComparison.InvariantCultureIgnoreCase))
                {
                    iStartMaximised = true;
                }
                else if (arg.Equals("dev", StringComparison.InvariantCultureIgnoreCase))
                {
                    DevMode = true;
                }
                else if (arg.Equals("engineer", StringComparison.InvariantCultureIgnoreCase))
                {
                    EnableEngineerAccess();
                }
                else if (arg.Equals("visiondebug", StringComparison.InvariantCultureIgnoreCase))
                {
                    VisionDebug = true;
                }
                else if (arg.Equals("lowmem", StringComparison.InvariantCultureIgnoreCase))
                {
                    LowSpecMode = true;
                }
                else if (arg.Equals("service", StringComparison.InvariantCultureIgnoreCase))
                {
                    UseClinicalService = true;
                }
                else if (arg.Equals("offline", StringComparison.InvariantCultureIgnoreCase))
                {
                    DemoPracticeService.GetService();
                }
            }

            // A .igpr file given to the first instance ("-open <path>" from MainWindow) is opened as
            // one handed over by a later instance: WM_COPYDATA to the main window, whose WndProc
            // loads it with TryLoadIGPR and opens its report window.
            var openIndex = Array.IndexOf(args, "-open");
            if (openIndex >= 0 && openIndex + 1 < args.Length)
            {
                var handle = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle;
                var filename = args[openIndex + 1];
                IntPtr ptrCopyData = Marshal.StringToHGlobalUni(filename);
                var copyData = new COPYDATASTRUCT { cbData = (filename.Length + 1) * 2, lpData = ptrCopyData, dwData = (IntPtr)WM_OPEN_IGPR_FILE };
                SendMessage(handle, WM_COPYDATA, IntPtr.Zero, ref copyData);
                Marshal.FreeHGlobal(ptrCopyData);
            }
        }

        private void RegisterFileAssociations()
        {
            try
            {
                var registeredExecutable = Application.ExecutablePath;
                var keyName = "igpr";
                var fileClassName = "Encrypted iGPR Report";
                var verb = "open";
                var verbFriendlyName = "Open iGPR Report";
                var iconPath = Path.GetDirectoryName(registeredExecutable) + "\\Resources\\igpr-file-icon.ico";

                var software = Registry.CurrentUser.OpenSubKey("Software", true);
                var classes = software.OpenSubKey("Classes", true);

                // add association for .igpr
                try
                {
                    var key = classes.CreateSubKey("." + keyName);
                    key.SetValue("", keyName + "File");

                    var defaultIcon = key.CreateSubKey("DefaultIcon");
                    defaultIcon.SetValue("", iconPath);
                }
                catch (Exception e)
                {
                    Logger.LogError(e.ToString());
                    var toChange = classes.OpenSubKey("." + keyName, true);
                    toChange.SetValue("", keyName + "File");
                    var defaultIcon = toChange.CreateSubKey("DefaultIcon");
                    defaultIcon.SetValue("", iconPath);
                }


                var baseKey = classes.CreateSubKey(keyName + "File");
                baseKey.SetValue("", fileClassName);
                baseKey.SetValue("EditFlags", 0, RegistryValueKind.DWord);
                baseKey.SetValue("BrowserFlags", 8, RegistryValueKind.DWord);
                classes.CreateSubKey(keyName + "File\\DefaultIcon").SetValue("", iconPath, RegistryValueKind.ExpandString);

                // shell\open\command setting
                classes.CreateSubKey(keyName + "File\\shell").SetValue("", verb);
                classes.CreateSubKey(keyName + "File\\shell\\" + verb).SetValue("", verbFriendlyName);
                classes.CreateSubKey(keyName + "File\\shell\\" + verb + "\\command").SetValue("", registeredExecutable + " \"%1\"");

                SHChangeNotify(HChangeNotifyEventID.SHCNE_ASSOCCHANGED, HChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        [Flags]
        private enum HChangeNotifyEventID
        {
            SHCNE_ALLEVENTS = 0x7FFFFFFF,
            SHCNE_ASSOCCHANGED = 0x08000000,
            SHCNE_ATTRIBUTES = 0x00000800,
            SHCNE_CREATE = 0x00000002,
            SHCNE_DELETE = 0x00000004,
            SHCNE_DRIVEADD = 0x00000100,
            SHCNE_DRIVEADDGUI = 0x00010000,
            SHCNE_DRIVEREMOVED = 0x00000080,
            SHCNE_EXTENDED_EVENT = 0x04000000,
            SHCNE_FREESPACE = 0x00040000,
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
            SHCNE_MKDIR = 0x00000008,
            SHCNE_NETSHARE = 0x00000200,
            SHCNE_NETUNSHARE = 0x00000400,
            SHCNE_RENAMEFOLDER = 0x00020000,
            SHCNE_RENAMEITEM = 0x00000001,
            SHCNE_RMDIR = 0x00000010,
            SHCNE_SERVERDISCONNECT = 0x00004000,
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEIMAGE = 0x00008000,
        }

        [Flags]
        public enum HChangeNotifyFlags
        {
            SHCNF_DWORD = 0x0003,
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PATHW = 0x0005,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x2000,
        }

        public enum HeaderTextType
        {
            Landing,
            Insurance,
            Inbox,
            Archive
        }

        [DllImport("shell32.dll")]
        static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        public static void StartLockoutTimer()
        {
            if (iLockoutTimer != null)
            {
                try
                {
                    iLockoutTimer.Start();
                }
                catch
                {
                    iLockoutTimer = new System.Windows.Forms.Timer();
                    iLockoutTimer.Start();
                    iLockoutTimer.Interval = 5000;
                    iLockoutTimer.Tick += Instance().iLockoutTimer_Tick;

                    iLastInteractionTime = DateTime.Now;
                    iLastMousePosition = Control.MousePosition;
                }
            }
            else
            {
                iLockoutTimer = new System.Windows.Forms.Timer();
                iLockoutTimer.Start();
                iLockoutTimer.Interval = 5000;
                iLockoutTimer.Tick += Instance().iLockoutTimer_Tick;

                iLastInteractionTime = DateTime.Now;
                iLastMousePosition = Control.MousePosition;
            }
        }

        public static void StopLockoutTimer()
        {
            iLockoutTimer.Stop();
        }

        private void Init()
        {
            BackgroundImageLayout = ImageLayout.None;
            this.BackColor = Color.FromArgb(0, 128, 191);
            iInstance = this;
            KeyPreview = true;

            InitializeComponent();
            this.TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;

            var titleString = String.Empty;
            var version = Version.Parse(Application.ProductVersion).ToString(3);

            this.Text = titleString + " " + SystemInfo.GetCleanVersion();

            if (Config.IsFederated)
            {
                this.Text = this.Text + " - Federated";
            }

            InitializeCodecs();

            RegisterFileAssociations();

            var pageMode = EmbeddedPageChrome.PageMode.Inbox;

            if (!Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.SetupComplete, false) && !Config.IsFederated)
            {
                pageMode = EmbeddedPageChrome.PageMode.Setup;
            }
            else if (Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.ClinicalSSO, false))
            {
                pageMode = EmbeddedPageChrome.PageMode.SSO;
            }
            else if (Config.UsingRemote())
            {
                pageMode = EmbeddedPageChrome.PageMode.Remote;
            }
            else if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebIm1Ods, "").Any())
            {
                pageMode = EmbeddedPageChrome.PageMode.IM1Login;
            }

            if (Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.SetupComplete, false) && pageMode != EmbeddedPageChrome.PageMode.Setup &&
                pageMode != EmbeddedPageChrome.PageMode.SSO && pageMode != EmbeddedPageChrome.PageMode.Remote &&
                pageMode != EmbeddedPageChrome.PageMode.IM1Login && !updateSuccess)
            {
                StartLockoutTimer();
                InitializeConfiguration();

                if (Config.ClinicalSystem() == Config.ClinicalSystemType.Vision)
                {
                    iVisionMemoryTime = new System.Windows.Forms.Timer();
                    iVisionMemoryTime.Interval = 5000;
                    iVisionMemoryTime.Tick += new EventHandler(iVisionMemoryTime_Tick);
                    iVisionMemoryTime.Start();
                }
            }

            ReportRenderer.Initialise();

            ResourceManager.Initialize();

            if (!Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.SetupComplete, false))
            {
                pageMode = EmbeddedPageChrome.PageMode.Setup;
            }
            else if (updateSuccess)
            {
                InitializeConfiguration();
                pageMode = EmbeddedPageChrome.PageMode.UpdateSuccess;
            }
            else if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebIm1Ods, "").Any())
            {
                pageMode = EmbeddedPageChrome.PageMode.IM1Login;
            }

            if(pageMode == EmbeddedPageChrome.PageMode.Inbox || pageMode == EmbeddedPageChrome.PageMode.UpdateSuccess)
            {
                if (Config.ClinicalSystem() == Config.ClinicalSystemType.PCS && !Config.IsFederated)
                {
                    TripThread.UpdatePCSSettings();
                }
            }

            var tripServer = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "");

            var tempUrl = ResourceManager.GetResourceString("inboxview_root_url", "");
            if (!Config.HSCNAccess)
            {
                tempUrl = Config.W3HomeUrl;
            }

            var contentUrl = tempUrl;

            var page = new EmbeddedPageChrome(contentUrl, null, null, null, null, pageMode, null, CloseCallback, (string title) =>
            {
                MainWindow.SetTitle(title);
            }, null, null, null, "");

            var browser = new ChromiumWebBrowser(tempUrl);
            browser.IsBrowserInitializedChanged += (sender, args) =>
            {
                Cef.AddCrossOriginWhitelistEntry(tripServer, "https", "", false);
            };

            browser.JavascriptObjectRepository.NameConverter = new Utility.Helpers.LegacyNameConverter();

            browser.JavascriptObjectRepository.Register("main", page, true);
            
            browser.Margin = new Padding(0, 0, 0, 0);
            browser.ConsoleMessage += Browser_ConsoleMessage;
            browser.Location = new System.Drawing.Point(0, 0);
            browser.Dock = DockStyle.Fill;

            iBrowser = browser;
            iMainPanel.Controls.Add(browser);

            _embeddedPage = page;
            MainWindow.Instance.EmbeddedPage = _embeddedPage;
        }

        private void Browser_ConsoleMessage(object sender, CefSharp.ConsoleMessageEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Logger.Log("Main", e.Message + "," + e.Line + "," + e.Source, Logger.LogLevel.Debug);
                }
                catch { }
            });
        }

        public static void OpenDevTools()
        {
            if (iBrowser.IsBrowserInitialized)
            {
                iBrowser.GetBrowser().ShowDevTools();
            }
        }

        public static void InitializeConfiguration()
        {
            if (Config.IsClinicalSystem(new[] { "SystmOne" }))
            {
                if (String.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, "")))
                {
                    TripThread.CreateAsyncClinicalSystem();
                }
            }
            PracticeConfig.Load(false);
            ResourceManager.Initialize();
            DefinitionManager.Load(false);
        }

        public static void RestartApplication()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                Arguments = "/C ping 127.0.0.1 -n 5 && \"" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName + "\"",
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            });
            Environment.Exit(0);
        }

        void iVisionMemoryTime_Tick(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.GetCurrentProcess().MaxWorkingSet = new IntPtr(15 * 1024 * 1024);
            }
            catch (Exception)
            {
                
            }
        }

        public static void LaunchSupportWebsite()
        {
            Process.Start("http://www.support-portal.example/support/");
        }

        void iLockoutTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (iPauseLoginChecks)
                {
                    return;
                }

                LoginManagerAsync.CheckLoginBlockSilent((bool success) =>
                {
                    if (!success)
                    {
                        return;
                    }
                },
                    "lockout");
            }
            catch (Exception)
            {
            }
        }

        public static void InitializeCodecs()
        {
#if !LITE
            RegisteredDecoders.Decoders.Add(new TiffDecoder() { ScaledResampleMethod = default(Atalasoft.Imaging.ImageProcessing.Document.ResampleDocumentMethod) });
            RegisteredDecoders.Decoders.Add(new OfficeDecoder() { Resolution = 150 });
            RegisteredDecoders.Decoders.Add(new BmpDecoder());
            RegisteredDecoders.Decoders.Add(new TgaDecoder());
            RegisteredDecoders.Decoders.Add(new Atalasoft.Imaging.Codec.Office.OfficeAdapterDecoder() { PreventInteractivity = true, Resolution=150 });
            RegisteredDecoders.Decoders.Add(new Atalasoft.Imaging.Codec.Pdf.PdfDecoder() { Resolution = 150 });
            RegisteredDecoders.Decoders.Add(new PngDecoder());
#endif
            SyncfusionLicenseProvider.RegisterLicense(
                "YOUR_SYNCFUSION_LICENSE_KEY");
        }
        
        public static MainDlg Instance()
        {
            return iInstance;
        }

        public static Patient CurrentPatient()
        {
            return Instance().iCurrentPatient;
        }

        public static Request CurrentRequest()
        {
            if (Instance() == null)
            {
                return null;
            }
            
            return Instance().iCurrentRequest;
        }

        public static Request CurrentServiceRequest()
        {
            if (MainDlg.Instance() == null)
            {
                return null;
            }

            if (MainDlg.Instance().iCurrentRequest != null)
            {
                return MainDlg.Instance().iCurrentRequest;
            }

            if (MainDlg.Instance().iCurrentInteractiveReport != null && !MainDlg.Instance().iCurrentInteractiveReport.WasGenerated)
            {
                return MainDlg.Instance().iCurrentInteractiveReport.ServiceRequest;
            }

            return null;
        }

        public static InteractiveReport CurrentInteractiveReport()
        {
            if (MainDlg.Instance() == null)
            {
                return null;
            }
            return MainDlg.Instance().iCurrentInteractiveReport;
        }

        public static PracticeDictionary CurrentPracticeDictionary()
        {
            if (Instance().iPracticeDictionary == null)
            {
                Instance().iPracticeDictionary = new PracticeDictionary(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, ""));
            }
            return Instance().iPracticeDictionary;
        }

        public static void UpdateStartupShortcut()
        {
            // Get the original AppRef file and copy it over to the Startup folder, indirectly adding it to the Startup
            var origAppRefPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\Inchware\App.appref-ms";
            var startupAppRefPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            try
            {
                if (!File.Exists(origAppRefPath))
                {
                    return;
                }

                Directory.CreateDirectory(startupAppRefPath);
                var destAppRefPath = startupAppRefPath + @"\App.appref-ms";
                File.Copy(origAppRefPath, destAppRefPath, overwrite: true);
            }
            catch (Exception ex)
            {
                StatusDlg.Display(new Status(ex));
            }
        }

        public void SetWaitCondition(int id, int val)
        {
            if (iWaitConditions.ContainsKey(id))
            {
                iWaitConditions[id] = val;
            }
        }

        public LoadedRequestData LoadRequestFromXml(String aXml)
        {
            Patient answer = new PatientExtract("");

            var loadedRequest = new LoadedRequestData();

            try
            {
                answer.Inflate(aXml);

                if (InteractiveReport.IsInteractiveReport(aXml))
                {
                    var interactiveReport = new InteractiveReport(answer);
                    interactiveReport.LoadFromXml(aXml);
                    interactiveReport.WasGenerated = true;

                    loadedRequest.InteractiveRequest = interactiveReport;
                    DefinitionManager.LoadFullDefinition(interactiveReport);
                }
                else
                {
                    var request = new Request(true);

                    request.TypeXml = "  <Request>\\r\\n\r\n                                        <Type>SmartReport</Type>\\r\\n\\t                                \r\n                                        <StartDate>0001-01-01</StartDate>\\r\\n\\t                                \r\n                                        <EndDate>0001-01-01</EndDate>\\r\\n\\t                                \r\n                                        <UploadAttachments>False</UploadAttachments>\\r\\n\\t                                \r\n                                        <MessageToPractice></MessageToPractice>\\r\\n                                \r\n                                        </Request>";
                    request.ParseTypeXml();

                    request.PatientForenames = answer.Firstname.Value;
                    request.PatientSurname = answer.Surname.Value;
                    request.State = "DeliveredToPractice";
                    request.PatientNhsNo = answer.NHSNumber.Value;
                    request.PatientTitle = answer.Title.Value;
                    request.Patient = answer;
                    request.PracticeBonusTimeFrame = "";
                    request.ThirdPartyId = "";
                    request.ThirdPartyKey = "";
                    request.ThirdPartyReference = "";
                    request.Id = Guid.NewGuid().ToString();
                    request.PatientDateOfBirth = answer.DOB;
                    request.WasGenerated = true;
                    request.ManualDCReport = true;
                    request.CreateReportOptions = new CreateReportOptions()
                    {
                        DictionaryCategories = new HashSet<RedactionDictionaryCategory>()
                        {
                            RedactionDictionaryCategory.Names,
                            RedactionDictionaryCategory.PracticeDictionary,
                            RedactionDictionaryCategory.PracticeManual,
                            RedactionDictionaryCategory.Sensitive,
                            RedactionDictionaryCategory.ThirdParty
                        },
                        SelectedPatient = answer,
                        TargetBitDepth = 1,
                        TargetWidth = 1200,
                        IncludeAttachments = true,
                    };
                    String sourceV3Report;
                    if (!request.LoadMetadataFromXml(aXml, true, out sourceV3Report))
                    {
                        var dummyDef = "<CustomReport>\\r\\n\r\n                                    <Type>Example report</Type>\\r\\n\\t\r\n                                    <Description></Description>\\r\\n\r\n                                    <Version>1.0</Version>\\r\\n\r\n                                    <FormatVersion>1.0</FormatVersion>\\r\\n\r\n                                    <IncludeAttachments>true</IncludeAttachments>\\r\\n\r\n                                    <Section>\\r\\n\r\n                                    <Name>Journal</Name>\\r\\n\r\n                                    <Type>Problem|Consultation|Medication|Allergy|Vaccination|Referral|TestRequest|TestResult|Attachment|Alert|Careplan|Recall|Readcode|Relationship|Unknown</Type>\\r\\n\r\n                                    </Section>\\r\\n\r\n                                    </CustomReport>";
                        if (!Instance().EngineerAccess)
                        {
                            var def = new ReportDefinition();
                            def.LoadFromXml(dummyDef);
                            request.Definition = def;
                        }
                        request.TemporaryDictionary = new RequestDictionary("RequestDictionary", false);
                        request.LocationDictionary = new RequestDictionary("LocationDictionary", true);
                        request.UserDictionary = new RequestDictionary("UserDictionary", false);

                        RLog.Debug("Failed to load request metadata, filled with SAR stub.");
                    }
                    else
                    {
                        Logger.LogDebug("Skipping upload of imported report to DC because engineer mode");

                        if (!Instance().EngineerAccess && iLegacyReportCallback.CanExecute)
                        {
                            var random = new Random().Next(10000);
                            while (iWaitConditions.ContainsKey(random))
                            {
                                random = new Random().Next(10000);
                            }
                            iWaitConditions.Add(random, 0);

                            iLegacyReportCallback.ExecuteAsync(new RequestView(request).ToJson(), random);

                            while (iWaitConditions[random] == 0)
                            {
                                System.Threading.Thread.Sleep(500);
                            }

                            var dcHasSpace = iWaitConditions[random] == 1;

                            iWaitConditions.Remove(random);

                            var manualData = "{\"options\": { \"Imported\": true }}";

                            if (!String.IsNullOrEmpty(sourceV3Report))
                            {
                                try
                                {
                                    var v3Xml = ExtractCore.Utility.Xml.ParseDocument(sourceV3Report);
                                    var companyName = ExtractCore.Utility.Xml.GetValue(v3Xml, "//ManuallyGeneratedReportDetails/InsuranceCompany");
                                    var ourRef = ExtractCore.Utility.Xml.GetValue(v3Xml, "//ManuallyGeneratedReportDetails/ReferenceNumber");
                                    var startDate = ExtractCore.Utility.Xml.GetDate(v3Xml, "//Metadata/ReportStartDate", false);
                                    var endDate = ExtractCore.Utility.Xml.GetDate(v3Xml, "//Metadata/ReportEndDate", false);
                                    var dateType = "full";
                                    if ((startDate == DateTime.MinValue && (endDate == DateTime.MinValue || endDate.Year == 9999)))
                                    {
                                        dateType = "full";
                                    }
                                    else
                                    {
                                        dateType = "partial";
                                    }
                                    var includeAttachments = ExtractCore.Utility.Xml.GetBool(v3Xml, "//Metadata/IncludeAttachments");

                                    dynamic converted = new
                                    {
                                        options = new
                                        {
                                            OK = true, // this needs to be true or iGPR file report saving will fail.
                                            StartDate = startDate.ToString("s"),
                                            EndDate = endDate.ToString("s"),
                                            DateType = dateType,
                                            Attachment = includeAttachments ? "include" : "exclude",
                                            CustomSectionData = new[] {
                                                                            new { Identifier="CompanyName", EhrKey = "Organisation", Value=companyName},
                                                                            new { Identifier="Reference", EhrKey = "Reference", Value=ourRef} }
                                        }
                                    };

                                    manualData = JsonConvert.SerializeObject(converted);
                                    request.ReportOptions = manualData;
                                }
                                catch (Exception)
                                {
                                    Logger.LogError("Error parsing manual data from iGPR file");
                                }
                            }

                            Logger.LogDebug("Registering legacy report in the DC");
                            try
                            {
                                var service = App.WebService.Service.GetService("V3");
                                var client = App.WebService.Service.GetPracticeClientV3(true, true);
                                var stringWriter = new System.Text.StringBuilder();
                                var jsonWriter = new JsonTextWriter(new System.IO.StringWriter(stringWriter));
                                request.Patient.Address.WriteJson(jsonWriter);
                                jsonWriter.Flush();
                                jsonWriter.Close();
                                var address = stringWriter.ToString().Replace("\"Address\":", "");
                                if (String.IsNullOrEmpty(request.DefinitionUrl))
                                {
                                    var definitionXmlUrl = request.Definition.DefinitionXmlUrl;
                                }
                                if (dcHasSpace)
                                {
                                    Guid tempGUID = client.GetRequestId(service.PracticeId, request.PatientForenames, request.PatientSurname, address, request.Patient.DOB, "", request.DefinitionUrl, manualData, TripThread.OrgDetails.CurrentUser.Username);
                                    request.Id = tempGUID.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("Error registering legacy report in the DC");
                                Logger.LogError(ex.ToString());
                            }

                            loadedRequest.DCHasSpace = dcHasSpace;
                        }
                    }

                    request.LoadReportDetailsFromXml(aXml);

                    var attachmentStateData = request.LoadAttachmentStateData(aXml);
                    loadedRequest.AttachmentStateData = attachmentStateData;

                    loadedRequest.Request = request;
                }
                
                return loadedRequest;
            }
            catch (ExtractException ex)
            {
                StatusDlg.Display(new Status(ex));
                return null;
            }
        }

        public static bool TryLoadIGPR(string filename, out LoadedRequestData loadedRequest, string userPassword = "")
        {
            var cache = new AttachmentCache("legacy_" + new Random().Next() + "_" + new Random().Next());
            loadedRequest = null;
            var pswd = PracticeConfig.TALVEVOKey;
            if (!String.IsNullOrEmpty(userPassword))
            {
                pswd = userPassword;
            }

            try
            {
                System.Exception e;
                loadedRequest = talveVoFormat.Load(filename, pswd, cache, null, out e);
                if (loadedRequest == null || loadedRequest.Request == null)
                {
                    return false;
                }

                loadedRequest.Request.Cache = cache;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void ConnectDictionaries(Request r)
        {
        }

        void MainDlg_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            LaunchSupportWebsite();
        }

        void MainDlg_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                Minimise();
            }
            else if (WindowState == FormWindowState.Maximized)
            {
                ShowInTaskbar = true;
            }
        }

        void Minimise()
        {
        }

        void iNotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            RestoreWindow();
        }

        void iNotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            RestoreWindow();
            if (iNotifyOpenInbox)
            {
                iNotifyOpenInbox = false;
            }
        }

        public static void ResetIcon()
        {
        }

        protected void RestoreWindow()
        {
            Activate();
            var instance = Instance();
            if (instance != null)
                instance.WindowState = FormWindowState.Normal;
        }

        private void MainDlg_Load(object sender, EventArgs e)
        {
            if (VisionDebug)
            {
                var debugWindow = new App.Dialogs.VisionDebugDlg();
                debugWindow.Show();
            }

            ConfigureTimer();
        }

        void CloseCallback()
        {
            SkipCallbacksOnNextClose = true;
            MainWindow.Instance.Dispatcher.Invoke(new Action(()=> {
                Close();
            }));
        }

        private void MainDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                return;
            }

            if (SkipCallbacksOnNextClose)
            {
                return;
            }

            e.Cancel = true;
            FireCloseCallbacks();
        }

        public void ConfigureTimer()
        {
            iLastTripRefresh = DateTime.MinValue;
            int mins = 5;
            iUpdateTimer.Interval = 60000 * mins;
            if (DevMode) iUpdateTimer.Interval = 20000;

            var timings = IGPRConfig.GetInstance("").StartupRandomizationSettings;
            var randomizeTimeStart = new TimeSpan(timings.StartHour, timings.StartMin, 0);
            var randomizeTimeEnd = new TimeSpan(timings.EndHour, timings.EndMin, 0);
            var randomizeOffset = new TimeSpan(timings.OffsetHour, timings.OffsetMin, 0);

            var currentTime = DateTime.Now.TimeOfDay;

            if (currentTime >= randomizeTimeStart && currentTime <= randomizeTimeEnd)
            {
                var diff = (int)(randomizeOffset.Subtract(currentTime).TotalMinutes);
                var delayTime = new Random().Next(mins, diff);
                iUpdateTimer.Interval = 60000 * delayTime;

                RLog.Log("During peak time, delaying auto-sync until " + DateTime.Now.AddMinutes(delayTime));
            }

            iUpdateTimer.Start();
        }

        public DateTime LastTripRefresh()
        {
            return iLastTripRefresh;
        }

        private bool ShouldUpdateTrip()
        {
            TimeSpan elapsed = DateTime.Now - iLastTripRefresh;
            var freq = Config.Instance.GetInt(Config.CurrentPractice, ConfigKeys.TripSyncFreq, 0);
            return (freq > 0 && elapsed.TotalSeconds > freq);
        }

        private bool PracticeIdExists()
        {
            return !String.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, ""));
        }

        void iUpdateTimer_Tick(object sender, EventArgs e)
        {
            RunRequestDownload(null);
        }

        public void RunRequestDownload(Action<bool> completedCallback)
        {
            if (PracticeIdExists())
            {
                var federatedCheckStatus = TripThread.CheckFederatedNACSMismatch(TripThread.CreateAsyncClinicalSystem());
                if (federatedCheckStatus.IsError())
                {
                    StatusDlg.Display(federatedCheckStatus);
                    return;
                }
            }

            if (ShouldUpdateTrip() && PracticeIdExists())
            {
                var UpdateInboxDlg = new Dialogs.AcceptSendProgressDlg();
                UpdateInboxDlg.Title = "Updating Inbox...";
                UpdateInboxDlg.Show();

                iUpdateTimer.Stop();
                TripThread.Update(false, true, false, new Action(() =>
                {
                    App.WebService.Functionality.Initalise(true);
                }), new Action(() =>
                {
                    UpdateInboxDlg.Close();
                    RunNotificationCheck(completedCallback);
                }), NotificationSourceType.Manual);

                iLastTripRefresh = DateTime.Now;
                iUpdateTimer.Start();
            }
            else
            {
                RunNotificationCheck(completedCallback);
            }
        }

        private void RunNotificationCheck(Action<bool> completedCallback = null)
        {
            // The server's notification rules, applied to the inbox the last update fetched.
            var newNotifications = IGPRConfig.GetInstance().DisplayNotifications(TripThread.RequestList);
            if (newNotifications.Any())
            {
                var notification = newNotifications.First();

                var dlg = new Dialogs.CustomNotificationDlg(notification);
                dlg.FormClosed += (object s, FormClosedEventArgs e) =>
                {
                    var doDownload = true;

                    switch (dlg.ButtonAction)
                    {
                        case NotificationTemplateButtonEvent.Inbox:
                            doDownload = false; // Inbox update has already been run above
                            break;
                        case NotificationTemplateButtonEvent.Settings:
                            doDownload = false;
                            break;
                        case NotificationTemplateButtonEvent.Url:
                            Process.Start(dlg.ButtonActionUrl);
                            break;
                        case NotificationTemplateButtonEvent.Exe:
                            Process.Start(dlg.ButtonActionUrl);
                            break;
                        case NotificationTemplateButtonEvent.None:
                            break;
                    }
                    completedCallback?.Invoke(doDownload);
                };
                dlg.Show(MainDlg.Instance());
                dlg.Recenter(MainDlg.Instance());
            }
            else
            {
                completedCallback?.Invoke(true);
            }
        }

        public static void OpenFile(string filename)
        {
            try
            {
                // Restore any currently-open iGPR window
                var matchedProcesses = Process.GetProcessesByName("iGPR")
                    .MyProcessesOnly()
                    .Where(p => !p.HasExited)
                    .Where(p => p.Id != Process.GetCurrentProcess().Id)
                    .ToArray();

                Process restoreInstance = null;

                if (matchedProcesses.Length > 0)
                {
                    restoreInstance = matchedProcesses.First();
                }

                List<IntPtr> handleMatches = new List<IntPtr>();
                EnumWindows(delegate (IntPtr hWnd, int lParam)
                {
                    int processId = -1;
                    GetWindowThreadProcessId(hWnd, out processId);
                    if (processId != restoreInstance.Id)
                    {
                        return true;
                    }

                    StringBuilder title = new StringBuilder(MainDlg.GetWindowTextLength(hWnd) * 2);
                    MainDlg.GetWindowText(hWnd, title, title.Capacity);
                    if (!title.ToString().StartsWith("iGPR"))
                    {
                        return true;
                    }

                    handleMatches.Add(hWnd);
                    return true;
                }, 0);

                var handle = handleMatches.First();

                IntPtr ptrCopyData = Marshal.StringToHGlobalUni(filename);
                COPYDATASTRUCT copyData = new COPYDATASTRUCT()
                {
                    cbData = ((filename.Length + 1) * 2),
                    lpData = ptrCopyData,
                    dwData = (IntPtr)WM_OPEN_IGPR_FILE
                };

                IntPtr ptrCopyDataStruct = Marshal.AllocHGlobal(Marshal.SizeOf(copyData));

                if(ptrCopyDataStruct != IntPtr.Zero)
                {
                    Marshal.StructureToPtr(copyData, ptrCopyDataStruct, false);
                    SendMessage(handle, WM_COPYDATA, IntPtr.Zero, ptrCopyDataStruct);
                    Marshal.FreeHGlobal(ptrCopyDataStruct);
                }

                Marshal.FreeHGlobal(ptrCopyData);
            }
            catch (System.Exception)
            {
            }
        }

        public static void RestoreMainWindow()
        {
            try
            {
                // Restore any currently-open iGPR window
                Process restoreInstance = Process.GetCurrentProcess();

                if(Instance() == null)
                {
                    var matchedProcesses = Process.GetProcessesByName("iGPR")
                    .MyProcessesOnly()
                    .Where(p => !p.HasExited)
                    .Where(p => p.Id != Process.GetCurrentProcess().Id)
                    .ToArray();

                    if (matchedProcesses.Length > 0)
                    {
                        restoreInstance = matchedProcesses.First();
                    }
                }

                List<IntPtr> handleMatches = new List<IntPtr>();
                EnumWindows(delegate (IntPtr hWnd, int lParam)
                {
                    int processId = -1;
                    GetWindowThreadProcessId(hWnd, out processId);
                    if (processId != restoreInstance.Id)
                    {
                        return true;
                    }

                    StringBuilder title = new StringBuilder(MainDlg.GetWindowTextLength(hWnd) * 2);
                    MainDlg.GetWindowText(hWnd, title, title.Capacity);
                    if (!title.ToString().StartsWith("iGPR"))
                    {
                        return true;
                    }

                    handleMatches.Add(hWnd);
                    return true;
                }, 0);

                var handle = handleMatches.First();

                SendMessage(handle, WM_RESTORE_MAIN_WINDOW, IntPtr.Zero, IntPtr.Zero);
            }
            catch (System.Exception)
            {
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
        private delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        private delegate void SetPatientsCallback(Patient aPatient);

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }

        public static void FadeBackground(string ident, bool aOpaque = false)
        {
        }

        public static void RestoreBackground(string ident, bool aTransparentOnly = false, bool clearReferences = false)
        {
        }

        public bool CheckMAC()
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                var mac = nic.GetPhysicalAddress().ToString();
                if(KDevMacs.Contains(mac))
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckEngineerCode(string code)
        {
            var hashDateTime = DateTime.Now;
            SHA256 sha256 = SHA256.Create();
            var hashString = hashDateTime.ToString("%y%M%d%H");
            var checkCodes = new string[6];
            for (int i = 0; i < 6; ++i)
            {
                var hashString2 = hashString + i.ToString();
                var checkCode = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(hashString2)));
                checkCode = checkCode.Replace("-", "");
                checkCodes[i] = checkCode.Substring(0, 6);
                if(code == checkCodes[i])
                {
                    return true;
                }
            }
            return false;
        }

        public void EnableEngineerAccess()
        {
            iEngineerAccess = true;
            RLog.AllowDebug();
            try
            {
                PracticeConfig.LogEventMeta(EventType.EngineerAccess, "Unlocked");
                if (TripThread.AsyncInitialized)
                {
                    TripThread.CreateAsyncClinicalSystem().EnableDebugLogging();
                }
                if (EngineerCallback != null && EngineerCallback.CanExecute)
                {
                    EngineerCallback.ExecuteAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        private void MainDlg_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public void ShowClinicalDlgOnNextShow()
        {
            iShowClinicalDlgOnNextShow = true;
        }

        public void DontShowClinicalDlgOnNextShow()
        {
            iShowClinicalDlgOnNextShow = false;
        }

        public bool IsMinimised()
        {
            return WindowState == FormWindowState.Minimized;
        }

        private void iHelpButtonCtrl_Click(object sender, EventArgs e)
        {
        }
        
        public bool DialogIsOpen(Type aType)
        {
            return (OwnedForms.Where(f => f.GetType() == aType).Count() == 1);
        }

        private bool IsSensitiveDataVisible()
        {
            return false;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public bool FadeFormVisible()
        {
            return iFadeFormOpaque != null || iFadeFormTransparent != null;
        }

        public static TimeSpan LastInputTimeAgo()
        {
            try
            {
                LASTINPUTINFO lii = new LASTINPUTINFO();
                lii.cbSize = (uint)Marshal.SizeOf(lii);
                MainDlg.GetLastInputInfo(ref lii);
                return DateTime.Now.Subtract(DateTime.Now.AddMilliseconds(-(Environment.TickCount - lii.dwTime)));
            }catch(Exception e)
            {
                RLog.Log("GetLastInputInfo call failed: " + e);
                return default(TimeSpan);
            }
        }
    }
}
