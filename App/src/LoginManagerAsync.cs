/*
 * Decides whether the user is logged in to the configured clinical system and answers callers
 * through Action<bool> callbacks, with all state held in static fields. CheckLogin and
 * CheckLoginBlockSilent queue callbacks, ask the clinical subprocess for its status through
 * TripThread, and drain the queue through ExecuteCallbacks. ExecuteCallbacks first runs CheckUser,
 * so on Vision a change of logged-in user turns the answer false. A logged-in result is cached for
 * one minute. CheckLoginBlock shows a modal login dialog, and while it is open other checks only
 * queue and are answered when it closes; CheckLoginRaw answers just its own callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ExtractCore.ClinicalSystem;
using App;
using App.Dialogs;
using ExtractCore.Patient;
using ExtractCore.Utility;
using ExtractCore.Clinical;

namespace App
{
    public class LoginManagerAsync
    {
        #region Public interface
        /// <summary>
        /// Lazily creates one shared instance; the check methods are all static and don't use it.
        /// </summary>
        public static LoginManagerAsync GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LoginManagerAsync();
                
            }
            return _instance;
        }
        #endregion

        #region Private members

        public static LoginManagerAsync _instance = null;
        private static bool _checkInProgress = false;
        private static DateTime _lastClinicalCall = DateTime.MinValue;
        private static ClientStatus _lastStatus = ClientStatus.None;
        /// <summary>
        /// Callers waiting for the next answer, drained in arrival order by ExecuteCallbacks.
        /// </summary>
        private static Queue<Action<bool>> _queuedCallbacks = new Queue<Action<bool>>();
        /// <summary>
        /// Non-null only while CheckLoginBlock's modal dialog is open; the check methods test it so
        /// they don't start a second check or dialog.
        /// </summary>
        private static ClinicalLoginDlg2 _currentLoginDlg = null;
        /// <summary>
        /// Names passed to CheckLoginBlockSilent whose callback is already queued; cleared whenever
        /// the queue is drained.
        /// </summary>
        private static HashSet<string> _callbackBlocks = new HashSet<string>();
        /// <summary>
        /// Empty until CheckUser first reads the Vision user; later reads are compared against it.
        /// </summary>
        private static string _lastLoggedInUser = "";
        #endregion

        #region Private methods
        private static void QueueCallback(Action<bool> callback)
        {
            _queuedCallbacks.Enqueue(callback);
        }

        //this should be the only place we that we perform this callback
        private static void ExecuteCallbacks(bool result)
        {
            // Queued callers get CheckUser's answer rather than the raw result, so a user switch
            // on Vision turns true into false.
            CheckUser((success) =>
            {
                while (_queuedCallbacks.Count > 0)
                {
                    _queuedCallbacks.Dequeue().Invoke(success);
                }

                // Clearing after the drain lets CheckLoginBlockSilent queue those names again.
                _callbackBlocks.Clear();
            }, result);
        }

        private static void CheckUser(Action<bool> callback, bool value)
        {

            var clinicalSystem = Config.ClinicalSystem();
            // Only Vision has a user check; every other system, PCS included, gets value passed
            // straight back.
            if (clinicalSystem != Config.ClinicalSystemType.Vision && clinicalSystem != Config.ClinicalSystemType.PCS)
            {
                //no users for encompass
                callback(value);
                return;
            }

            if(clinicalSystem == Config.ClinicalSystemType.Vision)
            {
                if (!LoginManager.SafeToCallApi())
                {
                    callback(value);
                    return;
                }
            }
            else if(clinicalSystem == Config.ClinicalSystemType.PCS)
            {
                callback(value);
                return;
            }

            // Reached only on Vision when the API is safe to call.
            ClinicalSystemAsync clinicalSystemAsync = TripThread.CreateAsyncClinicalSystem(false);

            // On the first lookup the username is recorded and the answer is true; a failed lookup
            // answers false without showing an error.
            if (string.IsNullOrEmpty(_lastLoggedInUser))
            {
                //always valid on first login
                clinicalSystemAsync.GetCurrentUser((user) =>
                {
                    _lastLoggedInUser = user.Username;
                    callback(true);
                }, (Exception e) =>
                {
                    callback(false);
                });
            }
            else
            {
                clinicalSystemAsync.GetCurrentUser((user) =>
                {
                    // Example: the first lookup records "a"; a later lookup returning "b" answers
                    // false, stores "b" and shows the user-changed status, so the next check for
                    // "b" answers true.
                    if (user.Username != _lastLoggedInUser)
                    {
                        callback(false);
                        _lastLoggedInUser = user.Username;
                        StatusDlg.Display(StatusApp.Codes.Permission_Failure_User_changed);
                    }
                    else
                    {
                        callback(true);
                    }
                }, (Exception ex) =>
                {
                    StatusDlg.Display(ex);
                    callback(false);
                });
            }
            
        }

        /// <summary>
        /// Failures matched by message text are answered false with at most a log line; any other
        /// error is also shown in the status dialog before answering false.
        /// </summary>
        private static void HandleGetCurrentStatusError(Exception e, Action<bool> callback)
        {
            if (e.Message == "Failed to connect")
            {
                //timed out waiting for response
                callback(false);
                return;
            }
            else if (e.Message.StartsWith("There was an error writing to the pipe"))
            {
                RLog.Log("Error writing to pipe, bad exception returned: [" + e.ToString() + "]");
                callback(false);
                return;
            }
            else if (e.Message.Contains("NullReference"))
            {
                RLog.Log("Null refernce, S1 or PCS?");
                callback(false);
                return;
            }

            StatusDlg.Display(e);
            callback(false);
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Answers only the given callback, never the queue. _checkInProgress is set meanwhile so
        /// CheckLogin calls arriving during the check are queued instead of starting a parallel
        /// one.
        /// </summary>
        public static void CheckLoginRaw(Action<bool> callback)
        {
            _checkInProgress = true;

            // If the last logged-in result came 45 seconds ago, 45s < 1 min and the cached flag is
            // returned without contacting the subprocess; at 65 seconds a fresh status is fetched.
            if (DateTime.Now - _lastClinicalCall < TimeSpan.FromMinutes(1))
            {
                callback(_lastStatus.HasFlag(ClientStatus.LoggedIn));
                _checkInProgress = false;

                return;
            }

            if (Config.ClinicalSystem() == Config.ClinicalSystemType.PCS)
            {
                // A locked PCS session counts as logged out.
                if (LoginManager.CheckLockedPCS())
                {
                    callback(false);
                    _checkInProgress = false;
                    return;
                }
            }
            else if (Config.ClinicalSystem() == Config.ClinicalSystemType.Vision)
            {
                if (!LoginManager.IsSafeToCallVisionApi(false))
                {
                    callback(false);
                    _checkInProgress = false;
                    return;
                }
            }

            ClinicalSystemAsync clinicalSystem = TripThread.CreateAsyncClinicalSystem(false);
            // If async initialisation fails, the fallback is activated and the status request
            // still goes ahead.
            TripThread.InitAsync((init) =>
            {
                if (!init)
                {
                    TripThread.ActivateFallback();
                }

                // A false return means the request wasn't sent, so neither handler will run and
                // the caller is answered false here.
                if (!clinicalSystem.GetCurrentStatus((status) =>
                {
                    _lastStatus = status;
                    _checkInProgress = false;
                    if (status.HasFlag(ClientStatus.LoggedIn))
                    {
                        // Only a logged-in result restarts the one-minute cache window.
                        _lastClinicalCall = DateTime.Now;
                        CheckUser(callback, true);
                    }
                    else
                    {
                        CheckUser(callback, false);
                    }
                }, (Exception e) =>
                {
                    _checkInProgress = false;
                    HandleGetCurrentStatusError(e, callback);

                }))
                {
                    CheckUser(callback, false);
                    _checkInProgress = false;
                }
               
            }, StatusDlg.Display, false);
        }

        /// <summary>
        /// The first caller starts the request and later callers join the queue, all answered
        /// together by ExecuteCallbacks.
        /// </summary>
        public static void CheckLogin(Action<bool> callback)
        {
            if (_checkInProgress)
            {
                //need to check if in progress because of possible repromt
                QueueCallback(callback);
                return;
            }

            // While the login dialog is open, the caller waits for the dialog's outcome.
            if (_currentLoginDlg != null)
            {
                QueueCallback(callback);
                return;
            }
            if (Config.ClinicalSystem() == Config.ClinicalSystemType.PCS)
            {
                if (LoginManager.CheckLockedPCS())
                {
                    // Queuing first means everyone already waiting is answered false along with
                    // this caller.
                    QueueCallback(callback);
                    ExecuteCallbacks(false);
                    _checkInProgress = false;
                    return;
                }
            }

            // Once async initialisation has succeeded, a dead subprocess needs a restart; the
            // caller is answered directly and nothing is queued.
            if (!TripThread.SubprocessRunning() && TripThread.AsyncInitialized)
            {
                callback(false);
                RLog.Log("Clinical subprocess no longer exists. Restart required.");
                return;
            }

            // The cache hit answers this caller alone; queued callers keep waiting.
            if (DateTime.Now - _lastClinicalCall < TimeSpan.FromMinutes(1))
            {
                callback(_lastStatus.HasFlag(ClientStatus.LoggedIn));

                return;
            }

            // Set before queuing so callers arriving during the request queue behind this one.
            _checkInProgress = true;

            ClinicalSystemAsync clinicalSystem = TripThread.CreateAsyncClinicalSystem(false);

            QueueCallback(callback);

            TripThread.InitAsync((initSuccess) =>
            {
                if (!initSuccess)
                {
                    TripThread.ActivateFallback();
                }

                if (!clinicalSystem.GetCurrentStatus((status) =>
                {
                    _lastStatus = status;
                    _checkInProgress = false;
                    if (status.HasFlag(ClientStatus.LoggedIn))
                    {
                        _lastClinicalCall = DateTime.Now;
                        ExecuteCallbacks(true);
                    }
                    else
                    {
                        ExecuteCallbacks(false);
                    }
                }, (e) =>
                {
                    // On error every queued caller, this one included, hears back with false.
                    _checkInProgress = false;
                    HandleGetCurrentStatusError(e, ExecuteCallbacks);
                }))
                {
                    _checkInProgress = false;
                    ExecuteCallbacks(false);
                }
            }, StatusDlg.Display, false);

        }

        /// <summary>
        /// A variant that never shows a dialog. On failure it broadcasts a lockout and leaves the
        /// callbacks queued; on success it lifts the lockout and drains the queue with true.
        /// </summary>
        public static void CheckLoginBlockSilent(Action<bool> callback, string callbackName)
        {
            //this is okay, because application launches ouside of clinical api control
            //only other concern is unlisted app callbacks from within clinical api control

            if (!_callbackBlocks.Contains(callbackName))
            {
                // A name already queued is skipped, so repeated calls from the same source between
                // drains add only one callback.
                _callbackBlocks.Add(callbackName);
                QueueCallback(callback);
            }
            

            // If the dialog is open, its close will answer the queued callback.
            if (_currentLoginDlg != null)
            {
                return;
            }
            TripThread.GetEncryptionKey();

            CheckLoginRaw((success) =>
            {
                if (!success)
                {
                    // ExecuteCallbacks isn't called here, so the callbacks stay queued until a
                    // later success or a login through the dialog.
                    MainDlg.BroadcastLockout();
                }
                else
                {

                    MainDlg.BroadcastUnlockout();
                    ExecuteCallbacks(true);
                    
                }
            });

        }

        /// <summary>
        /// Shows the login dialog and answers every queued caller with whether it closed with OK.
        /// </summary>
        public static void CheckLoginBlock(Action<bool> callback)
        {
            QueueCallback(callback);
            if (_currentLoginDlg != null)
            {
                //blocked with one dialog, ignore the rest
                return;
            }

            TripThread.GetEncryptionKey();

            // Dispatcher.Invoke runs this on the UI thread and returns only after the modal dialog
            // has closed and ExecuteCallbacks has been called.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {

                _currentLoginDlg = new ClinicalLoginDlg2(true, false);
                var loginResult = _currentLoginDlg.ShowDialog(MainDlg.Instance());
                // Cleared before the callbacks run, so callbacks that call back into these methods
                // see no open dialog.
                _currentLoginDlg = null;

                if (loginResult != System.Windows.Forms.DialogResult.OK)
                {
                    MainDlg.BroadcastLockout();
                }
                else
                {
                    MainDlg.BroadcastUnlockout();
                }
                MainDlg.RestoreBackground("OpaqueForm", false, true);
                // Every caller queued while the dialog was open hears how it closed.
                ExecuteCallbacks(loginResult == System.Windows.Forms.DialogResult.OK);
            });
        }
        #endregion

    }
}
