using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using App.Utility;
using App.WebService;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace App
{
    partial class LoginManager
    {
        #region Check login methods

        /// <summary>
        /// Overload for callers that do not need to know whether a login prompt was shown.
        /// </summary>
        public static Status CheckLogin(bool aAllowRetry, bool aScheduledCheckOnly = false, bool aIgnoreUserAllowCheck = false)
        {
            bool showDialog;
            return CheckLogin(aAllowRetry, out showDialog, aScheduledCheckOnly, aIgnoreUserAllowCheck);
        }

        /// <summary>
        /// Checks that the user is signed in to the configured clinical system and is still the
        /// first user detected. aNotLoggedInOnce reports whether the user had to be prompted.
        /// </summary>
        public static Status CheckLogin(bool aAllowRetry, out bool aNotLoggedInOnce, bool aScheduledCheckOnly = false, bool aIgnoreUserAllowCheck = false)
        {
            aNotLoggedInOnce = false;

            if (iIsCheckingLogin)
            {
                //recursion protection!
                return new Status(Status.Results.Success, Status.Codes.Success);
            }
            // This flag blocks re-entry while a check is running.
            iIsCheckingLogin = true;

            if (aScheduledCheckOnly)
            {
                // Scheduled checks are skipped for ten minutes after the last completed check.
                if (DateTime.Now.Subtract(iLastLoginCheckTime) < TimeSpan.FromMinutes(10))
                {
                    //we have checked this within the last 10 minutes, no need to check
                    iIsCheckingLogin = false;
                    return new Status(Status.Results.Success, Status.Codes.Success);
                }
            }

            var clinicalSystem = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "");

            var status = Status.SuccessStatus();

            // Only Vision and Emis have a sign-in step here; other systems go straight to the user
            // check.
            if (clinicalSystem == "Vision")
            {
                status = CheckLoginVision(out aNotLoggedInOnce);
            }
            else if (clinicalSystem == "Emis")
            {
                status = CheckLoginEmis(aAllowRetry, out aNotLoggedInOnce);
            }

            if (status.IsSuccess())
            {
                try
                {
                    var trip = TripThread.CreateAsyncClinicalSystem(false);
                    var user = trip.GetCurrentUserSync();

                    //set based on detected user
                    SystemInfo.SetClinicalUser(user.Username);

                    //set last clinical user based on first detected
                    if(string.IsNullOrEmpty(iLastLoggedInUser))
                    {
                        // The first user seen stays the reference user for the rest of the
                        // process; any later different user is reported as a change.
                        iLastLoggedInUser = user.Username;
                    }
                    
                    //check for change in user from first detected
                    if (!iLastLoggedInUser.Equals(user.Username))
                    {
                        // The details hold the original user first, then the current user.
                        status = new StatusApp(Status.Results.Error, StatusApp.Codes.Permission_Failure_User_changed);
                        status.Details.Add(iLastLoggedInUser);
                        status.Details.Add(user.Username);
                    }

                    iLastLoginCheckTime = DateTime.Now;

                    MainDlg.Instance().DontShowClinicalDlgOnNextShow();
                }
                catch (ExtractException ex)
                {
                    // A failed user lookup still counts as a check, so scheduled checks are put
                    // off for the next ten minutes as well.
                    iLastLoginCheckTime = DateTime.Now;
                    MainDlg.Instance().DontShowClinicalDlgOnNextShow();
                    iIsCheckingLogin = false;
                    return new Status(ex);
                }
            }
            
            iIsCheckingLogin = false;

            return status;
        }

        #endregion

        #region PCS specific locked check

        // This is not an exhaustive check but hopefully will catch most instances of Emis being user locked.
        //
        // Specifically designed to catch an instance where we are at a Change Current User dialog for Emis Web and there are no Emis Exes loaded so
        // iScrape cleanly lets go and reactivates the tripserver...but Emis logs back on for us.
        //
        // The two checks performed are:
        // 1. Finding the change current user window when it can't be found normally.
        // 2. Finding the PCS dialog with accept,cancel and shutdown buttons added when a user is locked.
        //
        // RETURNS: true if at a lock screen
        public static bool CheckLockedPCS()
        {
            // ------------------------------------------------------------------------
            // 1. Finding the change current user window when it can't be found normally.
            // ------------------------------------------------------------------------

            // Conditions:
            // a) GenWindow does not see the change current user window
            var window = new Window("Change Current User");

            // A zero sleep keeps the IsOpen(0) probes from waiting, so this check only looks at
            // windows open right now.
            Window.SetSleepMs(0);

            if (window.IsOpen(0))
            {
                uint processId;
                GetWindowThreadProcessId(window.Handle, out processId);

                // b) Owned by an Emis process
                if (Process.GetProcessById(Convert.ToInt32(processId)).ProcessName == "Emis" && IsWindowVisible(window.Handle))
                {
                    return true;
                }
            }

            // ------------------------------------------------------------------------
            // 2. Finding the PCS dialog with accept,cancel and shutdown buttons added when a user is locked.
            // ------------------------------------------------------------------------

            // The PCS dialog appears when a user is locked using the same "PCS" caption as the change current user dialog.
            window = new Window("PCS");
            
            if (window.IsOpen(0))
            {
                uint processId;
                GetWindowThreadProcessId(window.Handle, out processId);

                // Conditions:
                // a) Owned by an Emis process
                if (Process.GetProcessById(Convert.ToInt32(processId)).ProcessName == "Emis" && IsWindowVisible(window.Handle))
                {
                    // get child windows and check for Accept button, Cancel button and Shutdown
                    var childHandles = window.GetDirectChildren();

                    bool hasAccept = false;
                    bool hasCancel = false;
                    bool hasShutdown = false;

                    // All three button captions must be seen among the direct children; they may
                    // be on different children, so the flags build up across the loop.
                    foreach(var childHandle in childHandles)
                    {
                        var lookFor = "Accept";
                        if(Window.HasWindowCaption(childHandle, lookFor))
                        {
                            hasAccept = true;
                        }

                        lookFor = "Cancel";
                        if (Window.HasWindowCaption(childHandle, lookFor))
                        {
                            hasCancel = true;
                        }

                        lookFor = "Shutdown";
                        if (Window.HasWindowCaption(childHandle, lookFor))
                        {
                            hasShutdown = true;
                        }

                        if(hasAccept && hasCancel && hasShutdown)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Only processes in the current user's scope are counted, under either process name.
        /// </summary>
        public static bool IsEmisRunning()
        {
            return (Process.GetProcessesByName("emisweb").MyProcessesOnly().Length > 0
                || Process.GetProcessesByName("Emis").MyProcessesOnly().Length > 0);
        }

        /// <summary>
        /// Returns true only when a vision32 process exists for this user, has run for at least 30
        /// seconds, and none of the login or lock windows below is open. Any failure gives false.
        /// </summary>
        public static bool IsSafeToCallVisionApi(bool showDialog = false)
        {
            //
            // Unfortunately the vision PCS does not provide any form way
            // to check for a logged in session. 
            // vision.sdk will spawn the hidden starthidden.exe and 
            // remain open until either practice main is loaded and session released (no user input)
            // or until PCS login window cancelled
            // or until PCS unlock session cancelled
            // 
            // This test (could) leave dangling instances of PCS with a locked session but will
            // typically release the session
            //

            Process visionRunningProcess = null;
            var safe = false;
            try
            {
                var procs = Process.GetProcessesByName("vision32").MyProcessesOnly();
                if (procs.Length > 0)
                {
                    visionRunningProcess = procs.First();
                    safe = true;
                }
            }
            catch (Exception ex)
            {
                RLog.Log("Failed to get Vision processes with users SessionId: " + ex.Message);
                safe = false;
            }

            if(visionRunningProcess != null)
            {
                try
                {
                    // A process younger than 30 seconds is taken as not yet fully started.
                    if ((DateTime.Now - visionRunningProcess.StartTime).TotalSeconds < 30)
                    {
                        safe = false; //means we are probably the only instance of the vision32 process. This IS actually true until we open up vision
                    }
                } catch {
                    RLog.Log("Failed to get vision start time, we might not be the exe owner");
                    safe = false;
                }

                Window.SetSleepMs(0);

                var window = new Window("Vision Login");
                if (window.IsOpen(0))
                {
                    safe = false;
                }

                window = new Window("LOGINCOM");
                if (window.IsOpen(0))
                {
                    safe = false;
                }

                window = new Window("Hide Window");
                if (window.IsOpen(0))
                {
                    safe = false;
                }

                window = new Window("Vision - Unlock Session");
                if (window.IsOpen(0))
                {
                    safe = false;
                }
            }

            if (showDialog && !safe)
            {
                var dlg = new ClinicalLoginDlg2(true, false);
                dlg.ShowDialog(MainDlg.Instance());
            }

            return safe;
        }

        /// <summary>
        /// For systems other than Vision, a configured trip practice key is enough; Vision needs
        /// the API to be both available and initialised.
        /// </summary>
        public static bool SafeToCallApi()
        {
            if(Config.ClinicalSystem() != Config.ClinicalSystemType.Vision)
            {
                return !string.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, ""));
            }

            var trip = TripThread.CreateAsyncClinicalSystem(false);
            var status = trip.GetCurrentStatusSync();

            return (status.HasFlag(ExtractCore.ClinicalSystem.ClientStatus.ApiAvailable) && status.HasFlag(ExtractCore.ClinicalSystem.ClientStatus.ApiInitialised));
        }

        /// <summary>
        /// Keeps showing the login dialog until Vision is safe to call. Only Cancel ends the loop
        /// early, with a locked failure.
        /// </summary>
        protected static Status CheckLoginVision(out bool aNotLoggedInOnce)
        {
            aNotLoggedInOnce = false;

            bool retry = false;

            while (!IsSafeToCallVisionApi())
            {
                aNotLoggedInOnce = true;

                var result = new ClinicalLoginDlg2(true, false).ShowDialog(MainDlg.Instance());
                if (result == DialogResult.Cancel)
                {
                    MainDlg.RestoreBackground("CheckLoginVision");
                    return new StatusApp(Status.Results.Failure, StatusApp.Codes.Clinical_System_Locked);
                }
                else if (result == DialogResult.Retry)
                {
                    retry = true;
                }
            }

            // The background is restored only if the user pressed Retry at least once; any other
            // result just loops again.
            if(retry)
            {
                MainDlg.RestoreBackground("CheckLoginVision");
            }
            
            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// EMIS counts as logged in when it runs for this user and is not at its locked or change
        /// user screen. Until then the login dialog is shown (with Retry when aAllowRetry); Cancel
        /// ends with a locked failure.
        /// </summary>
        protected static Status CheckLoginEmis(bool aAllowRetry, out bool aNotLoggedInOnce)
        {
            aNotLoggedInOnce = false;

            while (!IsEmisRunning() || CheckLockedPCS())
            {
                aNotLoggedInOnce = true;

                var result = new ClinicalLoginDlg2(aAllowRetry, false).ShowDialog(MainDlg.Instance());
                if (result == DialogResult.Cancel)
                {
                    MainDlg.RestoreBackground("CheckLoginEmis");
                    return new StatusApp(Status.Results.Failure, StatusApp.Codes.Clinical_System_Locked);
                }
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Returns an empty string when the value is missing or cannot be read.
        /// </summary>
        static string GetVisionUserFromRegistry()
        {
            string key = "HKEY_CURRENT_USER\\Software\\VISIONSYSTEM\\ALLVISION\\Login";
            string name = "User";

            try
            {
                return Microsoft.Win32.Registry.GetValue(key, name, "").ToString();
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Decides whether a sync may start on its own. It is false when practice config fails to
        /// load.
        /// </summary>
        public static bool ShouldAutoSync()
        {
            var configStatus = PracticeConfig.Load();
            if (!configStatus.IsSuccess())
            {
                return false;
            }

            // With no configured users, PCS syncs only for an admin who can be detected. Every
            // other system goes ahead.
            if (PracticeConfig.GetUsers().Count() == 0)
            {
                // we have no users configured....

                // New Vision Architecture ...we have a 3rd C# process/user context. We rely on user registration of current user
                // who is in the vision32.exe process. Therefore, enroling when we cant see this (it exits after getting session)
                // makes no sense.
                // Hence, we only auto sync CONFIGURED vision practices 
                if (Config.IsClinicalSystem("PCS"))
                {
                    ExtractCore.Patient.User user;
                    try
                    {
                        var trip = TripThread.CreateAsyncClinicalSystem(false);
                        user = trip.GetCurrentUserSync();
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    // no configured users, just auto setup if we are an admin
                    return user.IsAdmin;
                }
                else
                {

                    // for SystemOne preferably we trust the configured system users when enroling...
                    var clinicalSystem = Config.ClinicalSystem();
                    return true;
                }
            }
            else
            {

                // With configured users, Vision needs a user in the registry, while Web and
                // RemoteEmis go ahead. SystmOne and PCS need a detectable user, and unknown
                // systems never sync.
                if (Config.ClinicalSystem() == Config.ClinicalSystemType.Vision)
                {
                    var user = new ExtractCore.Patient.Extract.UserExtract(GetVisionUserFromRegistry());

                    // not logged in... just return
                    if (string.IsNullOrEmpty(user.Username))
                    {
                        return false;
                    }
                }
                else if (Config.ClinicalSystem() == Config.ClinicalSystemType.RemoteEmis)
                {
                    return true;
                }
                else if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web)
                {
                    // if we do not have a tripserver then we cannot do a sync so return true immediately
                    if (string.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, "")))
                    {
                        return true;
                    }

                    ExtractCore.Clinical.ClinicalSystemAsync trip;
                    ExtractCore.Patient.User user;

                    try
                    {
                        // Only the exception matters here; a failed lookup still allows the sync,
                        // because this branch returns true either way.
                        trip = TripThread.CreateAsyncClinicalSystem(false);
                        user = trip.GetCurrentUserSync();
                    }
                    catch (ExtractException)
                    {
                        // not currently logged in...just return
                        return true;
                    }
                }
                else if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne || Config.ClinicalSystem() == Config.ClinicalSystemType.PCS)
                {

                    try
                    {
                        var trip = TripThread.CreateAsyncClinicalSystem(false);
                        var user = trip.GetCurrentUserSync();
                    }
                    catch (ExtractException)
                    {
                        return false;
                    }
                }
                else
                {
                    // it is a clinical system not implemented....we do not have a user configured
                    // so simply return false to suppress enrolment
                    return false;
                }
            }

            return true;
        }

        #region Private
        
        /// <summary>
        /// State shared by all callers of CheckLogin across the process.
        /// </summary>
        static bool iIsCheckingLogin = false;
        protected static DateTime iLastLoginCheckTime = DateTime.MinValue;
        protected static string iLastLoggedInUser = "";
        
        #endregion

        #region DLL imports to determine if windows visible

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        #endregion

        #region Practice Config

        // check clinical config
        public static bool ClinicalSystemConfigured()
        {
            // Web and PCS need both their server and database or org settings; Vision and SystmOne
            // need nothing more, and any other value is false.
            if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "") == "Web")
            {
                if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebServer, "").Length > 0
                && Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebOrgId, "").Length > 0)
                {
                    return true;
                }
            }
            else if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "") == "PCS")
            {
                if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalPcsServer, "").Length > 0
                && Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalPcsDatabase, "").Length > 0)
                {
                    return true;
                }
            }
            else if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "") == "Vision" ||
                Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "") == "SystmOne")
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
