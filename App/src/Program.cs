/*
 * Starts the application. When the first argument names a helper mode, that mode runs with its own
 * log file and returns its own exit code. Otherwise the launcher may start a 64-bit copy from an
 * x64 subfolder and exit, or it runs the GUI here. RunGui holds a named local mutex, so one GUI
 * runs per session. The instance that takes it sets up logging, logs system details, checks for
 * updates and runs MainDlg. A later instance either kills a copy running from another executable
 * path and retries, or calls MainDlg.RestoreMainWindow and stops. Each log is deleted at start-up
 * once it passes a size limit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Utility;
using App.WebService;
using ExtractCore.Utility;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Newtonsoft.Json;
using App.Dialogs;
using System.Net.Security;
using App.Properties;

namespace App
{
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and owned, for as long as the GUI
        /// runs.
        /// </summary>
        private static Mutex iMutex = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int MainOld()
        {
            // GetCommandLineArgs puts the executable path at index 0, so the mode name is args[1].
            string[] args = Environment.GetCommandLineArgs();

            // Mode names match regardless of case; an unrecognised first argument falls through to
            // the normal start.
            if (args.Length > 1)
            {
                if (args[1].Equals("imgconvert", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Program.RunConvert(args);
                }
                else if (args[1].Equals("imgocr", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Program.RunOcr(args);
                }
                else if (args[1].Equals("pdfgenerate", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Program.RunPdfGenerate(args);
                }
                else if (args[1].Equals("pdfchunk", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Program.RunPdfChunk(args);
                }
                else if (args[1].Equals("extractsubprocess", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Program.RunClinicalSubsystem(args);
                }
            }

            // "-x86" anywhere in the arguments keeps this process running instead of handing off
            // to the 64-bit copy.
            bool lForce86 = false;

            if (args.Length >= 1)
            {
                foreach (string lArg in args)
                {
                    if (lArg.Equals("-x86", StringComparison.InvariantCultureIgnoreCase))
                    {
                        lForce86 = true;
                    }
                }
            }

            if (!lForce86)
            {
                SystemInfo lInfo = SystemInfo.GetInstance();

                // The x64 folder is looked up under the current directory, not under the
                // executable's location.
                string lSubPath = Path.Combine(Environment.CurrentDirectory, "x64");
                string lExePath64 = Path.Combine(lSubPath, "iGPR.exe");

                // 64 bit system
                // .NET 4.5.2 or above installed
                // we haven't been specifically told to start the 32 bit compactibility version
                // there's a 64bit version available
                if (lInfo.Is64BitOS && lInfo.Net452OrAbove 
                    && Directory.Exists(lSubPath) && File.Exists(lExePath64))
                {
                    ProcessStartInfo lStartInfo64 = new ProcessStartInfo(lExePath64);
                    lStartInfo64.WorkingDirectory = lSubPath;
                    // Passes on every argument, including this launcher's own path at index 0,
                    // joined with single spaces.
                    lStartInfo64.Arguments = String.Join(" ", args);

                    Process x64 = new Process { StartInfo = lStartInfo64 };

                    // If the child starts, this process exits with 0. If Start returns false,
                    // execution falls through and the GUI runs here.
                    if (x64.Start())
                    {
                        return 0;
                    }
                }
            }
            
            if (args.Length >= 1)
            {
                foreach (string lArg in args)
                {
                    // This flag is matched with the current culture and sets a static Config flag
                    // before the GUI starts.
                    if (lArg.Equals("-s1test", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Config.SystmOneTestSystem = true;
                    }
                }
            }

            RunGui( args );
            
            return 0;
        }

        [LogData("LogSystemInfo")]
        private static void LogSystemInfo()
        {
            RLog.Log("-----------------------------");
            SystemInfo lInfo = SystemInfo.GetInstance();
            RLog.Log("Startup: iGPR " + lInfo.AppVersion);
            RLog.Log("Exe location: " + lInfo.AppLocation);
            RLog.Log("Build: " + SystemInfo.GetGitVersion());
            RLog.Log("Build arch: " + lInfo.BuildArch);
            RLog.Log("Build date: " + lInfo.AppBuildDate.ToString());
            RLog.Log("ClickOnce version: " + lInfo.ClickOnceVersion);
            RLog.Log("Extract assembly version: " + lInfo.SyncVersion);
            RLog.Log("Extract build date: " + lInfo.SyncBuildDate.ToString());
            RLog.Log("Windows version: " + lInfo.WindowsVersion);
            RLog.Log(".NET version: " + lInfo.DotNetVersion);
            RLog.Log("Latest .NET version: " + lInfo.LatestDotNetVersion);
            RLog.Log("Internet Explorer version: " + lInfo.InternetExplorerVersion);
            RLog.Log("64 bit OS: " + lInfo.Is64BitOS.ToString());
            RLog.Log("Machine name: " + lInfo.MachineName);
            RLog.Log("Pimary display resolution: " + lInfo.DisplayResolutionWidth.ToString() + "x" + lInfo.DisplayResolutionHeight.ToString());
            RLog.Log("Total Physical Memory (MB): " + lInfo.MemoryPhysicalTotal.ToString());
            RLog.Log("Free Physical Memory (MB): " + lInfo.MemoryPhysicalFree.ToString());
            RLog.Log("Total Virtual Memory (MB): " + lInfo.MemoryVirtualTotal.ToString());
            RLog.Log("Free Virtual Memory (MB): " + lInfo.MemoryVirtualFree.ToString());
        }

        /// <summary>
        /// Kills instances running from different executable but still restores the main window
        /// </summary>
        private static void KillOtherInstancesRestoreMe(out bool continueRunning)
        {
            // Scans every process. Those whose MainModule cannot be read throw, and the empty
            // catch skips them.
            Process[] lProcessList = Process.GetProcesses();
            Process lThisProcess = Process.GetCurrentProcess();

            continueRunning = false;

            foreach (Process lProcess in lProcessList)
            {
                try
                {
                    // Matches on file name first, then compares full paths: a copy running from
                    // another folder is killed, and one from this same path is left alone.
                    if (Path.GetFileName(lProcess.MainModule.FileName).Equals("iGPR.exe", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (lProcess.MainModule.FileName != lThisProcess.MainModule.FileName)
                        {
                            lProcess.Kill();

                            // Waits up to 10 seconds, in 10 ms steps (at most 1000 checks), for
                            // the killed process to exit.
                            uint lTotalTime = 0;

                            while (!lProcess.HasExited && lTotalTime < 10000)
                            {
                                lTotalTime += 10;
                                Thread.Sleep(10);
                            }

                            // Only the first matching process is killed; continueRunning tells
                            // RunGui to retry taking the mutex.
                            continueRunning = true;

                            break;
                        }
                    }
                }
                catch
                {

                }
            }
            // When nothing was killed, the existing window is restored and RunGui goes on to end
            // this process.
            if (!continueRunning)
            {
                MainDlg.RestoreMainWindow();
            }
        }

        /// <summary>
        /// waitForMutex is true only on the retry that follows killing another copy.
        /// </summary>
        static void RunGui(string[] args, bool waitForMutex=false)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                bool lNew;
                // Requests initial ownership; lNew is false when another process already created
                // the mutex.
                iMutex = new Mutex(true, "Local\\FabrikamiGPRApp", out lNew);

                if (waitForMutex && !lNew)
                {
                    // On the retry, the existing mutex is opened without waiting for ownership and
                    // treated as new, so the GUI starts.
                    iMutex = Mutex.OpenExisting("Local\\FabrikamiGPRApp");
                    lNew = true;
                }

                if (lNew)
                {
                    // Loads the language resource before the updater and dialogs run.
                    Language.LoadFromResource(App.Properties.Resources.status_english1, true);

                    CheckFederatedWorking();

                    // Federated setups log per practice under the user's application data folder;
                    // otherwise a relative path is used.
                    if (Config.IsFederated)
                    {
                        RLog.Initialise(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fabrikam\\iGPR\\", Config.CurrentPractice + "_log.txt"));
                    }
                    else
                    {
                        RLog.Initialise("iGPR\\log.txt");
                    }

                    // In case of run away process also remove previous logs if they're too big
                    try
                    {
                        FileInfo lFile = new FileInfo(RLog.LogFile);
                        // 2097152 bytes is 2 MB; the helper modes use 1 MB.
                        if (lFile.Length > 2097152)
                        {
                            lFile.Delete();
                        }
                    }
                    catch (System.Exception)
                    {

                    }

                    LogSystemInfo();

                    // Built from the current practice's server, clinical-system and practice-id
                    // settings.
                    Updater lUpdater = new Updater( Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer), Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem), Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId) );
                    Status lStatus;

                    // A cleanup failure is only logged, and start-up continues.
                    lStatus = lUpdater.CleanupInstallers();

                    if ( !lStatus.IsSuccess() )
                    {
                        RLog.Log(lStatus.ToXml());
                    }

                    // On a first run without config values the check is skipped and a note is
                    // logged.
                    if (lUpdater.CanCheckForUpdate())
                    {
                        RLog.Log("Checking for update");
                        var lStart = DateTime.Now;

                        Updater.VersionResponse lResponse;
                        lStatus = lUpdater.CheckForUpdate(out lResponse);
                        RLog.Log("Update response time (s): " + (((DateTime.Now - lStart).Milliseconds) / 1000d).ToString());

                        if (lStatus.IsSuccess())
                        {
                            RLog.Log("Update response code: " + lResponse.Code);
                            // An outdated version shows UpdateDlg. Cancelling it returns from
                            // RunGui, so neither MainDlg nor ExitApplication is reached.
                            if (lResponse.CodeState == Updater.State.Outdated)
                            {
                                UpdateDlg lDlg = new UpdateDlg(lUpdater, lResponse);

                                if (lDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    return;
                                }
                            }
                            else if (!String.IsNullOrEmpty(lResponse.Error))
                            {
                                RLog.Log("Server returned update error: " + lResponse.Error);
                            }
                        }
                        else
                        {
                            RLog.Log("Failed to make version check request");
                            RLog.Log(lStatus.ToXml());
                        }
                    }
                    else
                    {
                        RLog.Log("Cannot check for update, config missing values. Expected on first run.");
                    }

                    try
                    {
                        // A failure here is logged and start-up continues.
                        WebBrowserHelper.FixBrowserVersion("iGPR");
                    }
                    catch(Exception e)
                    {
                        RLog.Log(e.ToString());
                    }

                    // Blocks until the main dialog closes.
                    Application.Run(new MainDlg(args));
                }
                else
                {
                    bool lContinueRunning;
                    // Reached when another process already holds the mutex.
                    KillOtherInstancesRestoreMe(out lContinueRunning);

                    if (lContinueRunning)
                    {
                        // Recurses with waitForMutex set, which opens the mutex instead of
                        // reporting it taken, so the recursion goes at most one level deep.
                        RunGui(args, waitForMutex: true);
                    }
                }
            }
            catch (Exception ex)
            {
                // To protect the user from the resultant application crash,
                // trash the attachment cache.
                try
                {
                    if (MainDlg.AttachmentCache.CacheExists())
                    {
                        MainDlg.AttachmentCache.ClearCache();
                    }
                }
                catch (Exception ex1)
                {
                }

                // (And tell the user why an application crash is about to occur.)
                MessageBox.Show(ex.ToString());

                // Logging comes last and is wrapped so a logging failure cannot escape this catch.
                try
                {
                    RLog.Log("FATAL CRASH: " + ex.ToString());
                }
                catch(Exception ex_)
                {
                }
            }
            
            // Reached after MainDlg closes, after a caught exception, or after another instance
            // was restored.
            ExitApplication();
        }

        private static void CheckFederatedWorking()
        {
        }

        /// <summary>
        /// Ends the process by killing it, rather than by letting the message loop close.
        /// </summary>
        public static void ExitApplication()
        {
            Process.GetCurrentProcess().Kill();
            Application.Exit();
        }

        /// <summary>
        /// Returns exit code 1 and does nothing else.
        /// </summary>
        private static int RunClinicalSubsystem(string[] aArgs)
        {

            return 1;
        }
        /// <summary>
        /// Arguments are args[2] state file, args[3] language, args[4] timeout in ms and args[5]
        /// confidence threshold. A missing or non-numeric value is logged and gives exit code 1.
        /// </summary>
        private static int RunOcr(string[] aArgs)
        {
            // Log app identity
            RLog.Initialise("iGPR\\imgocr.txt");

            // In case of run away process also remove previous logs if they're too big
            try
            {
                FileInfo lFile = new FileInfo(RLog.LogFile);
                // 1048576 bytes is 1 MB.
                if (lFile.Length > 1048576)
                {
                    lFile.Delete();
                }
            }
            catch (System.Exception)
            {

            }

            int lReturn = 0;

            try
            {
                string lStateFile = aArgs[2];
                var lLanguage = Int32.Parse(aArgs[3]);
                int lTimeoutMillis = Int32.Parse(aArgs[4]);
                int lConfidenceThreshold = Int32.Parse(aArgs[5]);

                RLog.Log("Starting image ocr process (" + lStateFile + ")");
            }
            catch (Exception e)
            {
                RLog.Log("Unable to parse params:");
                RLog.Log(e.ToString());
                lReturn = 1;
            }

            RLog.Log("Ending image conversion process");
            RLog.Log("-----------------------------");
            return lReturn;
        }

        /// <summary>
        /// Arguments are args[2] state file, args[3] language, args[4] width and args[5] bits per
        /// pixel. A parse failure is logged and gives exit code 1.
        /// </summary>
        private static int RunConvert(string[] aArgs)
        {
            // Log app identity
            RLog.Initialise("iGPR\\imgconvert.txt");

            // In case of run away process also remove previous logs if they're too big
            try
            {
                FileInfo lFile = new FileInfo(RLog.LogFile);
                if (lFile.Length > 1048576)
                {
                    lFile.Delete();
                }
            }
            catch (System.Exception)
            {

            }

            int lReturn = 0;

            try
            {
                string lStateFile = aArgs[2];
                var lLanguage = Int32.Parse(aArgs[3]);
                int lWidth = Int32.Parse(aArgs[4]);
                int lBitsPerPixel = Int32.Parse(aArgs[5]);

                RLog.Log("Starting image conversion process (width = " + lWidth + ", bitsPerPixel = " + lBitsPerPixel + ")");
            }
            catch (Exception e)
            {
                RLog.Log("Unable to parse params:");
                RLog.Log(e.ToString());
                lReturn = 1;
            }

            RLog.Log("Ending image conversion process");
            RLog.Log("-----------------------------");
            return lReturn;
        }

        /// <summary>
        /// Arguments are args[2] chunk start, args[3] chunk size and args[4] front page count. They
        /// are parsed without a catch, so a missing or non-numeric value throws.
        /// </summary>
        private static int RunPdfChunk(string[] aArgs)
        {
            RLog.Initialise("iGPR\\pdfchunk.txt");

            // In case of run away process also remove previous logs if they're too big
            try
            {
                FileInfo lFile = new FileInfo(RLog.LogFile);
                if (lFile.Length > 1048576)
                {
                    lFile.Delete();
                }
            }
            catch (System.Exception)
            {

            }

            int lChunkStart = Int32.Parse(aArgs[2]);
            int lChunkSize = Int32.Parse(aArgs[3]);
            int lFrontPageCount = Int32.Parse(aArgs[4]);

            RLog.Log("Starting PDF Chunk subprocess");
            // The renderer's result for this chunk becomes the process exit code.
            int lReturn = ReportRenderer.RenderSubPdf_OutOfProcessDirect(lChunkStart, lChunkSize, lFrontPageCount);
            RLog.Log("Ending PDF Chunk subprocess");

            return lReturn;
        }

        /// <summary>
        /// Arguments are args[2] page count and args[3] front page count, parsed without a catch,
        /// as in RunPdfChunk.
        /// </summary>
        private static int RunPdfGenerate(string[] aArgs)
        {
            // Log app identity
            RLog.Initialise("iGPR\\pdfgenerate.txt");

            // In case of run away process also remove previous logs if they're too big
            try
            {
                FileInfo lFile = new FileInfo(RLog.LogFile);
                if (lFile.Length > 1048576)
                {
                    lFile.Delete();
                }
            }
            catch (System.Exception)
            {

            }

            int lPageCount = Int32.Parse(aArgs[2]);
            int lFrontPageCount = Int32.Parse(aArgs[3]);

            RLog.Log("Starting PDF generation process");

            // The renderer's result becomes the process exit code.
            int lReturn = ReportRenderer.RenderToPdfAsSeperateProcess_Child(lPageCount, lFrontPageCount);

            RLog.Log("Ending PDF generation process");
            RLog.Log("-----------------------------");
            return lReturn;
        }
    }
}
