/*
 * Drives the app's work with a request service and a clinical system subprocess: fetching request
 * lists, matching each request to a clinical patient, downloading records, applying report
 * definitions, and reading the settings the subprocess needs. All state is static and shared. The
 * bulk Update overloads start a BackgroundWorker whose WorkerDoWork runs UpdateTrip,
 * LookupRequestPatients, DownloadRecords and GetEncryptionKey in that order, stopping once
 * iStopStatus is set, while per-patient problems collect in iWarnStatus for the completion
 * handler. CreateAsyncClinicalSystem starts the subprocess and InitAsync configures it, guarded by
 * the _asyncInitialized and _asyncInProgress flags; RestartAsyncClinicalSystem and
 * ActivateFallback kill and relaunch it, the latter switching from named pipes to TCP.
 * ApplyDefinition sets Exported flags from a definition's sections, codes and triggers, then
 * deletes every entry not exported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using App.Dialogs;
using App.Reports;
using App.WebService;
using ExtractCore;
using ExtractCore.Clinical;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Utility;
using Atalasoft.Imaging.Codec;
using System.Xml.Linq;
using System.ComponentModel;
using static ExtractCore.ClinicalSystem;

namespace App
{
    /// <summary>
    /// Every member that holds state is static, so all callers share one bulk update worker, one
    /// request list, one clinical subprocess and one set of stop and warning statuses.
    /// </summary>
    public class TripThread
    {
        /// <summary>
        /// The worker for the current bulk update. When it is non-null and busy, both list-based
        /// Update overloads return without starting another run. WorkerRunWorkerCompleted sets it
        /// back to null, and WaitToComplete polls it.
        /// </summary>
        public static BackgroundWorker iWorker = null;
        /// <summary>
        /// The first fatal status of the current run. Each stage in WorkerDoWork checks it and
        /// returns early once it is set, and the completion handler shows it in preference to the
        /// warnings. Both list-based Update overloads reset it to null before starting.
        /// </summary>
        public static Status iStopStatus = null;
        /// <summary>
        /// Non-fatal per-patient failures gathered by DownloadRecords. Index 0 is later replaced or
        /// preceded by a summary status, so its order matters.
        /// </summary>
        public static List<Status> iWarnStatus;
        /// <summary>
        /// Run once at the end of WorkerRunWorkerCompleted and then cleared, so a handler belongs
        /// to a single run.
        /// </summary>
        public static Action iCompletedHandler = null;
        /// <summary>
        /// Run on the worker thread at the start of WorkerDoWork and then cleared.
        /// </summary>
        public static Action iBeforeHandler = null;
        /// <summary>
        /// Set in WorkerDoWork: true when the caller supplied a request list or UpdateTrip
        /// succeeded. False makes the worker reset the main icon and skip the patient lookup.
        /// </summary>
        protected static bool iTripNotifyRequired = false;
        /// <summary>
        /// The options of the last run started by the archive-mode Update overload.
        /// WorkerRunWorkerCompleted falls back to it when the worker threw, because reading
        /// RunWorkerCompletedEventArgs.Result after an error throws.
        /// </summary>
        private static UpdateOptions iUpdateOptions = null;

        /// <summary>
        /// The latest looked-up request list. LookupRequestPatients and WorkerDoWork replace it
        /// with a new list object rather than merging into it.
        /// </summary>
        private static RequestList _requestList = new RequestList();

        public static RequestList RequestList
        {
            get
            {
                return _requestList;
            }
        }

        /// <summary>
        /// Builds a fresh RequestList from the "V3" service on every call, using the same states
        /// and date argument that UpdateTrip uses outside archive mode. It returns the first
        /// request whose Id matches exactly, or null when none does. The shared RequestList is
        /// neither read nor changed.
        /// </summary>
        public static Request GetRequestById(string id)
        {
            IEnumerable<Request> match = null;
            Request result = null;

            if (result == null)
            {
                Service service = Service.GetService("V3");
                RequestList requestList = new RequestList();
                requestList.Populate(service, Request.States.DeliveredToPractice, Request.States.ReadyToSign, DateTime.MinValue);

                match = requestList.Where(r => r.Id == id);
                if (!match.Any())
                {
                    return null;
                }
                else
                {
                    return match.First();
                }
            }

            return result;

        }

        public static OrganizationDetails OrgDetails
        {
            get;
            set;
        } = new OrganizationDetails();

        /// <summary>
        /// Puts a request back into an unassigned, unlooked-up state and reruns the pipeline for
        /// that request alone. The patient object is dropped, but its Id is kept in PatientId so
        /// the rerun can fetch the patient directly by Id instead of searching again.
        /// </summary>
        public static void ResetRequest(Request req)
        {
            string message = "";

            // The patient is inflated first so that there is an Id to save. If inflation fails,
            // only a log line is written and PatientId keeps its previous value.
            if(req.Patient == null)
            {
                if (!req.InflatePatient(out message).IsSuccess())
                {
                    RLog.Log("Attempted to reset request but can't re-inflate patient from TRIP.");
                }
            }

            if(req.Patient != null)
            {
                req.PatientId = req.Patient.Id;
            }

            // With Patient null, WorkerDoWork treats the request as having no existing patient. It
            // then goes through LookupRequestPatients, which takes the PatientId shortcut.
            req.Patient = null;

            RequestList requests = new RequestList();
            requests.Add(req);
            req.ResetSaveMessages();
            req.AssignedTo = "";
            // Passes no dialog and no completion handler, with aSkipStateCheck true, so the
            // request is looked up and downloaded whatever its state. If a bulk update is already
            // busy, this call does nothing.
            TripThread.Update(requests, null, null, true);
            //Hide pop ups if already and remake the background
            MainDlg.RestoreBackground("InboxView.ResetBtnCtrl");
        }

        /// <summary>
        /// Returns the current subprocess wrapper without starting one, so the result is null until
        /// CreateAsyncClinicalSystem has created it.
        /// </summary>
        public static ClinicalSystemAsync GetClinicalSystem()
        {
            return _clinicalSystemAsync;
        }

        /// <summary>
        /// The single subprocess wrapper. It is replaced with a new instance each time
        /// CreateAsyncClinicalSystem passes its guard.
        /// </summary>
        private static ClinicalSystemAsync _clinicalSystemAsync = null;
        /// <summary>
        /// True while a start-up or initialisation is under way. Together with _asyncInitialized,
        /// it stops CreateAsyncClinicalSystem and InitAsync from starting a second set-up at the
        /// same time.
        /// </summary>
        private static bool _asyncInProgress = false;
        public static bool AsyncInitialized {
            get {
                return _asyncInitialized;
            }
        }
        /// <summary>
        /// Set to true only when InitAsync receives the "true" response. It is cleared by failure
        /// responses, by RestartAsyncClinicalSystem and by ActivateFallback.
        /// </summary>
        private static bool _asyncInitialized = false;
        /// <summary>
        /// -1 means no subprocess has been started yet. SubprocessRunning returns false for it, and
        /// GetProcessById rejects it during a restart.
        /// </summary>
        private static int _asyncSubprocessId = -1;
        /// <summary>
        /// The two tags are random numbers below 100000, picked only while they are still zero. A
        /// restart therefore reuses the same named-pipe argument for the life of the process.
        /// </summary>
        private static int _asyncTag1 = 0;
        private static int _asyncTag2 = 0;
        /// <summary>
        /// Set to true by ActivateFallback and not set back to false anywhere in this class, so
        /// once the TCP fallback is on, it stays on.
        /// </summary>
        private static bool _useTcp = false;

        /// <summary>
        /// InitAsync reloads these six overrides from resources on every initialisation. When one
        /// is non-empty, GetApiKey returns it instead of the built-in key. The two SystmOne fields
        /// can also be replaced from IGPRConfig inside GetApiKey.
        /// </summary>
        private static string EmisWebTestOverride = string.Empty;
        private static string EmisWebLiveOverride = string.Empty;
        private static string EmisPcsTestOverride = string.Empty;
        private static string EmisPcsLiveOverride = string.Empty;
        private static string SystmOneTestOverride = string.Empty;
        private static string SystmOneLiveOverride = string.Empty;
        /// <summary>
        /// When non-empty, InitAsync uses this text instead of the configured clinical system name
        /// to choose the subprocess type.
        /// </summary>
        public static string TemporaryClinicalSystemOverride = string.Empty;

        /// <summary>
        /// Runs the same search and filtering as LookupRequestPatients for a single request, on the
        /// caller's thread, and stores the outcome in SearchState. Patient is set only when exactly
        /// one candidate survives IsMismatched. Search keys are tried in this order: NHS number,
        /// then the override names, then the request's original names. Unlike the lookup loop,
        /// there is no test-request or PatientId shortcut, and NHS number searches are not
        /// special-cased for SystmOne.
        /// </summary>
        public static void PopulateRequestSearchStatus(Request request)
        {
            try
            {
                ClinicalSystemAsync system = TripThread.CreateAsyncClinicalSystem();

                PatientList matches;
                if (!string.IsNullOrEmpty(request.PatientNhsNo)) {
                    RLog.Log("Trip: running search with NHS number");
                    matches = system.GetPatientListSync(new PatientSearchOptions { NHSNumber = request.PatientNhsNo });
                } else {
                    if (!string.IsNullOrEmpty(request.PatientForenamesOverride)) {
                        RLog.Log("Trip: running search with matched name");
                        // A DOB override equal to DateTime.MinValue counts as unset. In that case
                        // the overridden names are searched together with the request's own date
                        // of birth.
                        matches = system.GetPatientListSync(new PatientSearchOptions
                        {
                            Forename = request.PatientForenamesOverride,
                            Surname = request.PatientSurnameOverride,
                            DateOfBirth = request.PatientDOBOverride == DateTime.MinValue ? request.PatientDateOfBirth : request.PatientDOBOverride
                        });
                    } else {
                        RLog.Log("Trip: running search with original details");
                        matches = system.GetPatientListSync(new PatientSearchOptions {
                            Forename = request.PatientForenames,
                            Surname = request.PatientSurname,
                            DateOfBirth = request.PatientDateOfBirth
                        });
                    }
                }

                // Kept only for the log line, so a filtered-out result can be told apart from an
                // empty search.
                int preFilterMatchesCount = matches.Count;
                // Removes candidates whose demographics disagree with the request. Example: an NHS
                // number search returns two patients and only one has the request's date of birth,
                // so one candidate remains and the outcome is Found.
                matches.RemoveAll(delegate (Patient patient) { return TripThread.IsMismatched(request, patient); });

                // More than one survivor gives MultipleMatches. None gives Mismatched, which
                // covers both a fully filtered result and an empty list returned without an
                // exception. Exactly one gives Found and becomes the request's Patient.
                if (matches.Count > 1) {
                    RLog.Log("Trip: multiple matches " + matches.Count);
                    request.SearchState = Request.SearchStatuses.MultipleMatches;
                } else if (matches.Count == 0) {
                    RLog.Log("Trip: mismatch, had found " + preFilterMatchesCount);
                    request.SearchState = Request.SearchStatuses.Mismatched;
                } else {
                    RLog.Debug("Trip: success");
                    request.SearchState = Request.SearchStatuses.Found;
                    request.Patient = matches.First();
                }
            }
            catch (NoPatientsFoundException)
            {
                RLog.Log("Trip: no matches");
                request.SearchState = Request.SearchStatuses.NotFound;
            }
            catch (ExtractException)
            {
                RLog.Log("Trip: clinical failed");
                request.SearchState = Request.SearchStatuses.Failed;
            }
        }

        /// <summary>
        /// Passed to the worker through RunWorkerAsync and copied back as e.Result, so the
        /// completion handler sees the same flags. Each Update overload sets only some fields; the
        /// rest stay false or null.
        /// </summary>
        public class UpdateOptions
        {
            /// <summary>
            /// Archive mode fetches Rejected and DeliveredToThirdParty requests instead of active
            /// ones, and WorkerDoWork stops right after the fetch.
            /// </summary>
            public bool iArchiveMode;
            /// <summary>
            /// Suppresses the background fade, the login check and the status dialogs in
            /// WorkerRunWorkerCompleted.
            /// </summary>
            public bool iNoErrorDialogs;
            public bool iFullTestMode;
            /// <summary>
            /// Passed through to LookupRequestPatients and DownloadRecords.
            /// </summary>
            public bool iSkipVisualUpdate;
            /// <summary>
            /// Null means WorkerDoWork fetches requests from the service and stops after lookup. A
            /// supplied list is looked up if needed and then downloaded.
            /// </summary>
            public RequestList iRequestList;
            /// <summary>
            /// Makes lookup process every request regardless of its state, and makes the download
            /// count include every request.
            /// </summary>
            public bool iSkipStateCheck;
            public NotificationSourceType iNotificationSourceType;
        };


        /// <summary>
        /// Starts a background refresh from the service: fetch requests, look up patients, store
        /// them in RequestList, then stop. Because iRequestList stays null, no records are
        /// downloaded on this path. The method returns without doing anything if a worker is busy
        /// or no clinical system wrapper is available.
        /// </summary>
        public static void Update(bool aArchiveMode, bool aNoErrorDialogs, bool aFullTestMode, Action beforeHandler = null, Action completedHandler = null, NotificationSourceType notificationSourceType = NotificationSourceType.Manual)
        {
            if (iWorker != null && iWorker.IsBusy)
            {
                RLog.Log("Update already running, not running again");
                return;
            }

            // On first use this call also launches and initialises the clinical subprocess.
            if (TripThread.CreateAsyncClinicalSystem() == null)
            {
                System.Windows.Forms.MessageBox.Show("No clinical system configured");
                return;
            }

            // WorkerRunWorkerCompleted undoes this fade under the same iNoErrorDialogs condition.
            if (!aNoErrorDialogs)
                MainDlg.FadeBackground("TripThread.Update");

            // The handlers live in statics because the worker's DoWork and completion methods are
            // static. The IsBusy check above keeps a second run from replacing them early.
            iBeforeHandler = beforeHandler;
            iCompletedHandler = completedHandler;
            // Reset per run so that statuses from an earlier run do not show up in this one.
            TripThread.iStopStatus = null;
            TripThread.iWarnStatus = new List<Status>();

            // Create the background thread that will do the update
            iWorker = new System.ComponentModel.BackgroundWorker();
            iWorker.WorkerReportsProgress = true;
            iWorker.DoWork += new DoWorkEventHandler(WorkerDoWork);
            iWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerRunWorkerCompleted);
            iWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            // The options are also kept in iUpdateOptions so the completion handler can still read
            // them if the worker throws.
            iWorker.RunWorkerAsync(iUpdateOptions = new UpdateOptions
            {
                iArchiveMode = aArchiveMode,
                iNoErrorDialogs = aNoErrorDialogs,
                iFullTestMode = aFullTestMode,
                iNotificationSourceType = notificationSourceType,
            });
        }


        /// <summary>
        /// Fetches the report's patient again in full (demographicsOnly false) through the
        /// callback-based GetPatient, then fills Patient, CurrentPractice and GpLastSeen. On
        /// success it calls completedHandler(request, null); on failure it calls
        /// completedHandler(null, ex). It does not use iWorker, so the IsBusy guard does not apply
        /// to it.
        /// </summary>
        public static void Update(InteractiveReport request, Action<InteractiveReport, Exception> completedHandler)
        {
            var system = CreateAsyncClinicalSystem();

            system.GetPatient(
                request.Patient.Id,
                demographicsOnly: false,
                callback: p =>
                {
                    // The practice comes from the shared OrgDetails, not from this fetch.
                    var practice = TripThread.OrgDetails.Practice;
                    request.Patient = p;
                    request.CurrentPractice = practice;
                    // GpLastSeen takes the date of the first consultation in SortedList order. It
                    // is left unchanged when the patient has no consultations.
                    var consultList = request.Patient.Consultations.SortedList();
                    if (consultList.Any())
                        request.GpLastSeen = consultList[0].Date.Value;
                    completedHandler(request, null);
                },
                exceptionCallback: ex => completedHandler(null, ex)
            );

        }

        /// <summary>
        /// Checks the login silently, and only if that succeeds, downloads one request's patient on
        /// a private worker. The steps are: federated practice check, encryption key, record
        /// download, definition fetch and full load, and ApplyDefinition when applyDefinition is
        /// true. loginCheckCallback always receives the login result. downloadCompleted receives
        /// the first error status or success.
        /// </summary>
        [LogData("DownloadPatient")]
        public static void DownloadPatient(Request request, bool applyDefinition, Action<bool> loginCheckCallback, Action<Status> downloadCompleted)
        {
            // A private worker means this does not set iWorker and is not blocked by a running
            // bulk update. DownloadRecords still writes the shared iStopStatus and iWarnStatus.
            BackgroundWorker worker = new BackgroundWorker();
            if (request != null)
            {
                Logger.LogDebug("Running for " + request.Id);
            }

            LoginManagerAsync.CheckLoginBlockSilent((bool success) =>
            {
                if (success)
                {
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += (object sender, DoWorkEventArgs args) =>
                    {
                        ClinicalSystemAsync system = CreateAsyncClinicalSystem();
                        Logger.LogDebug("Created system successfully");

                        // Each check below ends the work with its error status as the result, so
                        // later steps do not run.
                        Status nacsStatus = CheckFederatedNACSMismatch(system);
                        if (nacsStatus.IsError())
                        {
                            Logger.LogDebug("Federated mismatch");
                            args.Result = nacsStatus;
                            return;
                        }
                        Logger.LogDebug("No federated mismatch detected");

                        Status encryptionStatus = GetEncryptionKey();
                        if (encryptionStatus.IsError())
                        {
                            Logger.LogDebug("Failed to get encryption key");
                            args.Result = encryptionStatus;
                            return;
                        }

                        // DownloadRecords returns an error only for a failed writeback. Extract
                        // failures for the patient go to iWarnStatus and still come back as
                        // success, so downloadCompleted can report success for a failed download.
                        Status downloadStatus = DownloadRecords(worker, new RequestList { request });
                        if (downloadStatus.IsError())
                        {
                            Logger.LogError("Failed to download records");
                            Logger.LogError(downloadStatus.ToXml());
                            args.Result = downloadStatus;
                            return;
                        }
                        Logger.LogDebug("Download was successful");

                        // A missing definition is fetched from DefinitionUrl, and a stub-only one
                        // is then loaded in full, before ApplyDefinition reads its sections.
                        if (request.Definition == null)
                        {
                            Logger.LogDebug("No definition, attempting to download");
                            request.Definition = DefinitionManager.GetDefinitionByUrl(request.DefinitionUrl);
                        }

                        // The logged value is true when the definition is still null.
                        Logger.LogDebug(string.Format("Definition status: {0}", request.Definition == null));
                        if (!request.Definition.IsFullyLoaded())
                        {
                            Logger.LogDebug("Encountered a stub-only definition, downloading from DC");
                            request.Definition.LoadFull();
                        }

                        if (applyDefinition)
                        {
                            Logger.LogDebug("Applying definition");
                            ApplyDefinition(request);
                        }

                        args.Result = Status.SuccessStatus();
                    };
                    // Maps the outcome for the caller. A thrown exception becomes a Status built
                    // from it, a Status result is passed on as it is, and a null result becomes a
                    // generic error status.
                    worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
                    {
                        if (args.Error != null)
                        {
                            downloadCompleted(new Status(args.Error));
                            return;
                        }
                        if (args.Result != null)
                        {
                            downloadCompleted(args.Result as Status);
                            return;
                        }
                        downloadCompleted(new Status(Status.Results.Error, Status.Codes.Error));
                    };
                    worker.RunWorkerAsync();
                }
                // Reached in both cases. When the login check succeeded, this comes after
                // RunWorkerAsync, so the download may already be running.
                loginCheckCallback(success);
            }, "tripthread_downloadpatient");
        }

        /// <summary>
        /// Processes a caller-supplied request list in the background: lookup where needed, then
        /// record download and the encryption key. It does not fade the background and does not
        /// attach WorkerRunWorkerCompleted, so no status dialog appears. aCompletedHandler must
        /// read iStopStatus and iWarnStatus itself.
        /// </summary>
        public static void Update(RequestList aRequestList, SyncProgressDlg aDlg, RunWorkerCompletedEventHandler aCompletedHandler, bool aSkipStateCheck = false)
        {
            if (iWorker != null && iWorker.IsBusy)
            {
                RLog.Log("Update already running, not running again");
                return;
            }

            if (TripThread.CreateAsyncClinicalSystem() == null)
            {
                System.Windows.Forms.MessageBox.Show("No clinical system configured");
                return;
            }

            TripThread.iStopStatus = null;
            TripThread.iWarnStatus = new List<Status>();

            iWorker = new System.ComponentModel.BackgroundWorker();
            iWorker.WorkerReportsProgress = true;
            iWorker.DoWork += new DoWorkEventHandler(WorkerDoWork);
            iWorker.RunWorkerCompleted += aCompletedHandler;
            iWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            // iSkipVisualUpdate is forced to true, while iArchiveMode and iNoErrorDialogs keep
            // their default of false.
            iWorker.RunWorkerAsync(new UpdateOptions
            {
                iRequestList = aRequestList,
                iSkipVisualUpdate = true,
                iSkipStateCheck = aSkipStateCheck,
            });
        }

        /// <summary>
        /// Worker body that reads e.Argument as a dictionary. Both the "dlg" and "report" keys must
        /// be present, because the indexer throws for a missing key. It replaces the report's
        /// patient with a full synchronous fetch by Id.
        /// </summary>
        protected static void WorkerDoWorkRefreshReportPatient(object sender, DoWorkEventArgs e)
        {
            // We need to get an updated full patient
            Dictionary<string, object> parameters = e.Argument as Dictionary<string, object>;
            object dlg = parameters["dlg"];

            InteractiveReport report = parameters["report"] as InteractiveReport;

            ClinicalSystemAsync system = CreateAsyncClinicalSystem();

            report.Patient = system.GetPatientSync(report.Patient.Id);
        }

        /// <summary>
        /// Worker body for both list-based Update overloads. Stages run in order, and each ends the
        /// run once iStopStatus is set: get the request list from the service or the options, wait
        /// for a silent login check, and look up patients unless the first request already has one.
        /// Only for a supplied list does it then recheck the federated practice, download records
        /// and make sure the encryption key exists.
        /// </summary>
        protected static void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs once on the worker thread and is cleared, so a later Update without a
            // before-handler does not run it again.
            iBeforeHandler?.Invoke();
            iBeforeHandler = null;

            BackgroundWorker worker = sender as BackgroundWorker;
            UpdateOptions o = (UpdateOptions)e.Argument;
            // Handing the options back as the result lets WorkerRunWorkerCompleted read
            // iNoErrorDialogs and iArchiveMode.
            e.Result = e.Argument;

            RequestList tripRequests;
            if (o.iRequestList == null)
            {
                // UpdateTrip returns false on a failed fetch or a changed federated practice, and
                // sets iStopStatus in both cases.
                iTripNotifyRequired = UpdateTrip(o.iArchiveMode, worker, out tripRequests);                
            }
            else
            {
                tripRequests = o.iRequestList;
                // A supplied list always counts as needing notification.
                iTripNotifyRequired = true;
            }

            // It's not worth waiting until we've done the other stages
            if (iTripNotifyRequired == false)
            {
                // The icon reset goes through the main window's dispatcher because this code runs
                // on the worker thread. It comes before the early return below, so it happens even
                // when nothing else follows.
                MainWindow.Instance.Dispatcher.Invoke(
                    new Action(() => MainDlg.ResetIcon())
                    );
            }

            // Archive mode stops after the fetch, and so does any stop status or a false notify
            // flag.
            if (iStopStatus != null || o.iArchiveMode || !iTripNotifyRequired)
            {
                return;
            }

            // Only the first request is checked. If it already has a Patient, lookup is skipped
            // for the whole list. Example: ResetRequest clears Patient on its one-request list, so
            // that request is looked up again.
            bool hadExistingPatient = false;
            if(o.iRequestList != null)
            {
                if(o.iRequestList.Count >= 1)
                {
                    if (o.iRequestList[0].Patient != null) hadExistingPatient = true;
                }
            }

            // Check the login status before continuing in case we need to lock it out
            bool continueTripUpdate = false;
            bool loginSuccess = false;
            // The callback may run later and on another thread. The polling loop below waits for
            // it by watching continueTripUpdate.
            LoginManagerAsync.CheckLoginBlockSilent((bool success) =>
            {
                continueTripUpdate = true;
                loginSuccess = success;
            }, "tripthread_update");
            // An empty practice key ends the run here, before waiting for the login result, with
            // no stop status set.
            if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, "") == "")
            {
                return;
            }
            // Polls every 100 ms with no timeout until the login callback has set the flag.
            while(!continueTripUpdate)
            {
                Thread.Sleep(100);
            }

            // A failed login ends the run without a stop status, so the completion handler shows
            // only the warnings.
            if (!loginSuccess)
                return;

            if (!hadExistingPatient)
            {
                ClinicalSystemAsync system = TripThread.CreateAsyncClinicalSystem();

                // Check for perspective to NACS mismatch before continuing
                Status nacsStatus = CheckFederatedNACSMismatch(system);
                if (nacsStatus.IsError())
                {
                    iStopStatus = nacsStatus;
                    return;
                }

                // Fills Patient and SearchState on the requests and stores the list as the shared
                // RequestList.
                LookupRequestPatients(worker, system, tripRequests, null, o.iSkipVisualUpdate, o.iSkipStateCheck);
                if (iStopStatus != null)
                {
                    return;
                }
                _requestList = tripRequests;
            }

            // A list fetched from the service ends here, after lookup. Records are downloaded only
            // for lists that the caller supplied.
            if (o.iRequestList == null)
            {
                return;
            }

            // The practice check is repeated, against a freshly obtained wrapper, right before any
            // record is downloaded.
            Status nacsStatus2 = CheckFederatedNACSMismatch(TripThread.CreateAsyncClinicalSystem());
            if (nacsStatus2.IsError())
            {
                iStopStatus = nacsStatus2;
                return;
            }

            // The returned status is not used here. A failing writeback sets iStopStatus itself,
            // and the check below catches it.
            DownloadRecords(worker, tripRequests, null, o.iSkipVisualUpdate, o.iSkipStateCheck);
            if (iStopStatus != null)
            {
                return;
            }

            // This makes no call to the clinical system when the practice key is already set,
            // which it must be for the run to get past the key check above, unless it was cleared
            // in the meantime.
            Status encryptionStatus = GetEncryptionKey(worker);
            if (!encryptionStatus.IsSuccess()) 
            {
                iStopStatus = encryptionStatus;
                return;
            }
        }

        /// <summary>
        /// Returns an error status with code SystmOne_Practice_Changed when the app is federated on
        /// SystmOne and the practice Id in OrgDetails differs from the stored TripPracticeId. Every
        /// other configuration passes. Any exception during the comparison is logged and treated as
        /// success, so an unreachable clinical system does not block the caller.
        /// </summary>
        public static Status CheckFederatedNACSMismatch(ClinicalSystemAsync clinicalSystem)
        {
            if (Config.IsFederated && Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne)
            {
                try
                {
                    if (OrgDetails.Practice.Id != Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, ""))
                    {
                        return new StatusApp(Status.Results.Error, StatusApp.Codes.SystmOne_Practice_Changed);
                    }                                                                           
                }
                catch (Exception e)
                {
                    RLog.Log("Error checking S1 NACS mismatch. Is the system running or locked out?");
                    RLog.Debug(e.ToString());
                }
            }

            return Status.SuccessStatus();

        }

        /// <summary>
        /// Completion handler for the archive-mode Update overload. It records a thrown exception
        /// as iStopStatus and restores the background. Unless dialogs are off or archive mode is
        /// on, it fades the background again and, inside a login check callback, shows the stop
        /// status or the warnings. Finally it clears iWorker and runs the one-shot completion
        /// handler.
        /// </summary>
        protected static void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                iStopStatus = new Status(e.Error);
            // Reading e.Result after an error throws, so the options saved in iUpdateOptions are
            // used instead.
            UpdateOptions o = e.Error == null ? (UpdateOptions)e.Result : iUpdateOptions;
            //Hide pop ups if already and remake the background
            if (!o.iNoErrorDialogs)
                MainDlg.RestoreBackground("TripThread.WorkerRunWorkerCompleted");
            if (!o.iNoErrorDialogs && !o.iArchiveMode)
            {
                MainDlg.FadeBackground("TripThread.WorkerRunWorkerCompleted");  // Fade again, because we will need it ....
                // The dialog is chosen inside the login callback. A stop status with code 25025
                // opens ClinicalLoginDlg2, any other stop status is displayed, and with no stop
                // status the collected warnings are displayed.
                LoginManagerAsync.CheckLoginBlock(delegate(bool success)
                {
                    if (iStopStatus != null)
                    {
                        if ((int)iStopStatus.Code == 25025)  // Not logged in.
                        {
                            ClinicalLoginDlg2 loginDlg = new ClinicalLoginDlg2(false, true);
                            
                            loginDlg.ShowDialog();
                        }
                        else
                            StatusDlg.Display(iStopStatus);
                    }
                    else
                        StatusDlg.Display(iWarnStatus);
                    MainDlg.RestoreBackground("TripThread.WorkerRunWorkerCompleted");
                });
            }
            GC.Collect();
            // Clearing iWorker lets the next Update start. It happens before the completion
            // handler runs.
            iWorker = null;
            iCompletedHandler?.Invoke();
            iCompletedHandler = null;
        }

        protected static void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// For each repeat medication whose Id is not also a key in Issues, it appends a note on
        /// how often it was issued to the medication's free text. The note is skipped when the same
        /// text is already present, so repeat calls with unchanged counts add nothing. It returns
        /// at once for SystmOne. An exception is logged at debug level and stops the remaining
        /// notes.
        /// </summary>
        [LogData]
        public static void AddMedicationIssueNotes(Patient aPatient)
        {
            if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne)
            {
                // Only run this for EMIS clinical systems since S1 RSGs do their own fine-grained analysis
                return;
            }

            RLog.Debug("Starting populating medication notes");
            try
            {
                foreach (Medication medication in aPatient.Medications.Dictionary().Values)
                {
                    // Only repeat medications are annotated, and only those that are not
                    // themselves keys in the Issues dictionary.
                    if (!aPatient.Issues.Dictionary().ContainsKey(medication.Id) && medication.IsRepeat)
                    {
                        int issues = medication.Issues.Count();
                        string note;
                        // A count of zero gives "No issues" and exactly one gives "Single issue
                        // only". Two or more give a count with a day span and the first and last
                        // issue dates.
                        if (issues < 1)
                        {
                            note = "No issues";
                        }
                        else if (issues == 1)
                        {
                            note = "Single issue only";
                        }
                        else
                        {
                            DateTime start = DateTime.MaxValue;
                            foreach (Medication issue in aPatient.Issues.Dictionary().Values)
                            {
                                if (issue.Date.Value < start)
                                {
                                    start = medication.Date.Value;
                                }
                            }
                            TimeSpan range = medication.LastIssueDate.Value - start;

                            note = $"{issues} issues over {range.Days} days between {medication.Date.ToNiceString(DateFormat.DateOnly)} and {medication.LastIssueDate.ToNiceString(DateFormat.DateOnly)}";
                            if (issues > 2)
                            {
                                // The average uses integer division over the gaps between issues.
                                // Example: 4 issues over 100 days gives 100 / 3 = 33 days. It is
                                // added only for three or more issues.
                                note += $" (every {range.Days / (issues - 1)} days on average)";
                            }
                        }

                        // A note whose count or dates have changed is different text, so it is
                        // appended next to the older one. A new line separates it from any
                        // existing free text.
                        if (!medication.FreeText.Value.Contains(note))
                        {
                            if (medication.FreeText.Value.Any())
                            {
                                medication.FreeText.Value += Environment.NewLine;
                            }

                            medication.FreeText.Value += note;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                RLog.Debug("Exception populating medication issues");
                RLog.Debug(e.ToString());
            }
            RLog.Debug("Done");
        }

        /// <summary>
        /// Fetches the active request list (DeliveredToPractice and ReadyToSign through "V2") and
        /// marks supported SmartReport requests. It does not run the federated practice check,
        /// report progress or set iStopStatus. A failed fetch is logged and returns false.
        /// </summary>
        [LogData]
        public static bool UpdateTripNoLookup(out RequestList requests)
        {
            requests = new RequestList();
            RLog.Debug("Trip: getting request list");
            Service service = Service.GetService("V2");
            Status status = requests.Populate(service, Request.States.DeliveredToPractice, Request.States.ReadyToSign, DateTime.MinValue);

            // The definitions are loaded before the fetch status is checked, over whatever
            // Populate added to the list.
            foreach (Request r in requests)
            {
                // Populate whether smartreport definitions are supported...
                if (r.Type == Request.Types.SmartReport)
                {
                    // UpdateSupported runs only when the definition loaded. Otherwise IsSupported
                    // keeps its earlier value.
                    if(DefinitionManager.LoadDefinition(r,true).IsSuccess())
                        UpdateSupported(r);
                }
            }
            if(status.IsSuccess())
            {
                RLog.Debug("Trip: success");
                return true;
            }
            else
            {
                Logger.LogError("Trip: failure");
                Logger.LogError(status.ToString());
                return false;
            }
        }

        /// <summary>
        /// Worker-side fetch. It first runs a federated SystmOne practice check, then loads the
        /// archive or active request list from "V2" along with the SmartReport definitions. Any
        /// failure sets iStopStatus and returns false. aRequests is always assigned, and it is
        /// empty on the practice-change exit.
        /// </summary>
        [LogData]
        protected static bool UpdateTrip(bool aArchiveMode, BackgroundWorker aWorker, out RequestList aRequests)
        {
            // Check that the user's practice ID aligns with the recorded one

            if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne && Config.IsFederated)
            {
                // The same comparison as CheckFederatedNACSMismatch but without its try. An
                // exception here leaves the worker and reaches the completion handler as e.Error.
                if (OrgDetails.Practice.Id != Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, ""))
                {
                    aRequests = new RequestList();
                    iStopStatus = new StatusApp(Status.Results.Error, StatusApp.Codes.SystmOne_Practice_Changed);
                    return false;
                }
            }
            aRequests = new RequestList();
            RLog.Debug("Trip: getting request list");
            Service service = Service.GetService("V2");
            Status status;
            if (aArchiveMode)
            {
                // Progress is reported as 0, so these calls only raise ProgressChanged without a
                // percentage.
                aWorker.ReportProgress(0);
                status = aRequests.Populate(service, Request.States.Rejected, Request.States.DeliveredToThirdParty, DateTime.MinValue);
                aWorker.ReportProgress(0);
                foreach (Request r in aRequests)
                {
                    aWorker.ReportProgress(0);
                    if(r.Type == Request.Types.SmartReport)
                    {
                        // Archive requests load their definition but are not marked as supported.
                        DefinitionManager.LoadDefinition(r, false);
                    }
                }
            }
            else
            {
                aWorker.ReportProgress(0);
                status = aRequests.Populate(service, Request.States.DeliveredToPractice, Request.States.ReadyToSign, DateTime.MinValue);
                foreach (Request r in aRequests)
                {
                    // Populate whether smartreport definitions are supported...
                    if (r.Type == Request.Types.SmartReport)
                    {
                        if (DefinitionManager.LoadDefinition(r, true).IsSuccess())
                            UpdateSupported(r);
                    }
                }
            }

            if(status.IsSuccess())
            {
                RLog.Debug("Trip: success");
                return true;
            }
            else
            {
                RLog.Log("Trip: failure");
                RLog.Log(status.ToString());
                iStopStatus = status;
                return false;
            }
        }




        /// <summary>
        /// Gives a patient and a SearchState to each DeliveredToPractice request, or to every
        /// request when aSkipStateCheck is set. Test requests get a built-in patient shifted to
        /// today's dates. Requests with a PatientId are fetched directly. The rest are searched by
        /// NHS number or by name and filtered through IsMismatched. An ExtractException during a
        /// search marks that request Failed and ends the loop, leaving later requests untouched.
        /// The list then becomes the shared RequestList.
        /// </summary>
        [LogData]
        protected static void LookupRequestPatients(System.ComponentModel.BackgroundWorker aWorker, ClinicalSystemAsync aSystem, RequestList aRequests, SyncProgressDlg aDlg = null, 
            bool aSkipVisualUpdate = false, bool aSkipStateCheck = false)
        {
            // This first pass only counts the requests that qualify, for the log line.
            int count = 0;
            for(int i = 0; i < aRequests.Count; i++)
            {
                Request request = aRequests[i];
                Request.States state = request.StateEnum;


                if (aSkipStateCheck || state == Request.States.DeliveredToPractice)
                    count++;
            }

            RLog.Log("Update: Looking up " + count + " patients out of " + aRequests.Count + " requests");
            for (int i = 0; i < aRequests.Count; i++)
            {
                Request request = aRequests[i];
                Request.States state = request.StateEnum;


                if (aSkipStateCheck || state == Request.States.DeliveredToPractice)
                {
                    aWorker.ReportProgress(0);
                    // Test requests are handled without querying the clinical system.
                    if (request.IsTestRequest)
                    {


                        // Take one of our test XMLs and adapt it to match the particular request
                        List<string[]> testPatients = new List<string[]>
                        {
                            new string[]{"anne", "brown"},
                            new string[]{"michelle", "gordon"},
                            new string[]{"linda", "foster"},
                            new string[]{"john", "test"},
                            new string[]{"jane", "test"}
                        };

                        // After the loop, j is the index of the matching name pair, or the list
                        // count when there is no match. The switch maps indexes 0 to 4 to
                        // resources in the same order as the list.
                        bool found = false;
                        int j = 0;
                        for (; j < testPatients.Count; j++)
                        {
                            string[] patientIdentifier = testPatients[j];

                            if (request.PatientForenames.Equals(patientIdentifier[0], StringComparison.InvariantCultureIgnoreCase)
                                && request.PatientSurname.Equals(patientIdentifier[1], StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;
                                break;
                            }
                        }

                        String prefab = "";
                        if (found) {
                            switch (j)
                            {
                                case 0:
                                    prefab = Properties.Resources.patient_anne_brown;
                                    break;
                                case 1:
                                    prefab = Properties.Resources.patient_michelle_gordon;
                                    break;
                                case 2:
                                    prefab = Properties.Resources.patient_linda_foster;
                                    break;
                                case 3:
                                    prefab = Properties.Resources.patient_john_test;
                                    break;
                                case 4:
                                    prefab = Properties.Resources.patient_jane_test;
                                    break;
                                default:
                                    found = false;
                                    break;
                            }

                            // Adjust the node dates to the relative days from today reletive to the journal date
                            PatientExtract tmp = new PatientExtract("");
                            tmp.Inflate(prefab);
                            ExtractCore.Patient.Item entry = tmp.Journal.SortedList().First();
                            DateTime today = DateTime.Today;
                            double dateDifference = today.Subtract(entry.Date.Value).TotalDays;

                            XmlDocument prefabDoc = new XmlDocument();
                            prefabDoc.LoadXml(prefab);
                            // The XPath selects every Date and DateEntered element at any depth in
                            // the document.
                            XmlNodeList prefabDocNodes = prefabDoc.SelectNodes("//Date|//DateEntered");

                            // Iterate through all the date fields and adjust
                            foreach (System.Xml.XmlNode prefabDocNode in prefabDocNodes)
                            {
                                // DateTime.Parse and ToString both use the current culture, so the
                                // adjusted text is written back in that culture's format.
                                DateTime currentNodeDate = DateTime.Parse(prefabDocNode.InnerText);
                                currentNodeDate = currentNodeDate.AddDays(dateDifference);
                                string currentNodeDateString = currentNodeDate.ToString();
                                prefabDocNode.InnerText = currentNodeDateString;
                            }

                            // Render the document back to a string for the patient extract
                            StringBuilder sb = new StringBuilder();
                            // The adjusted XML is written out indented and then inflated into a
                            // fresh PatientExtract on the request.
                            using (var xw = new XmlTextWriter(new StringWriter(sb)))
                            {
                                xw.Formatting = System.Xml.Formatting.Indented;
                                prefabDoc.WriteTo(xw);
                            }

                            // Populate the request with test data
                            request.Patient = new PatientExtract("");
                            request.Patient.Inflate(sb.ToString());
                            // Attachments that carry inline base64 data are treated as already
                            // downloaded and ticked. Their page count comes from the TIFF frame
                            // count, and every page is ticked.
                            TiffDecoder decoder = new TiffDecoder();
                            foreach (Attachment view in request.Patient.Attachments.Dictionary().Values)
                            {
                                if (!string.IsNullOrEmpty(view.FileData))
                                {
                                    view.DownloadStatus = AttachmentDownloadStatus.Downloaded;
                                    view.Ticked = true;
                                    view.SetPageCount(decoder.GetFrameCount(new MemoryStream(Convert.FromBase64String(view.FileData))));

                                    for (int pn = 0; pn < view.PageCount; pn++)
                                    {
                                        view.SetPageTicked(pn);
                                    }
                                }
                            }

                            request.SearchState = Request.SearchStatuses.Found;
                            continue;
                        }


                        // A test request whose names match none of the pairs ends as NotFound.
                        request.SearchState = Request.SearchStatuses.NotFound;
                        continue;
                    }

                    // Replace search by hinted id
                    if (!string.IsNullOrEmpty(request.PatientId))
                    {
                        // A known PatientId skips the search. On success SearchState is left as it
                        // was. Only PatientNotFoundException becomes NotFound; other exceptions
                        // leave the method.
                        RLog.Debug("Trip: get patient by ID: " + request.PatientId);
                        try
                        {
                            request.Patient = CreateAsyncClinicalSystem().GetPatientSync(request.PatientId);
                        }
                        catch (PatientNotFoundException)
                        {
                            request.SearchState = Request.SearchStatuses.NotFound;
                        }
                        continue;
                    }

                    try
                    {
                        PatientList matches;
                        if (!string.IsNullOrEmpty(request.PatientNhsNo)) {
                            RLog.Log("Trip: running search with NHS number");
                            if(Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne)
                            {
                                // SystmOne (Lionheart) doesn't support wildcard NHS number searching
                                matches = new PatientListExtract("");                                
                                
                                // if person is enhanced then this will throw a not found exception
                                Patient exactPatient;
                                try
                                {
                                    // The NHS number is passed as an Id with an "NHS" prefix. Any
                                    // exception leaves matches empty, which the counting below
                                    // turns into Mismatched rather than NotFound.
                                    exactPatient = aSystem.GetPatientSync("NHS" + request.PatientNhsNo, true);
                                    matches.Add(exactPatient);
                                }
                                catch
                                {
                                    // carry on with no matches
                                }                               
                               
                            }
                            else
                            {
                                matches = aSystem.GetPatientListSync(new PatientSearchOptions { NHSNumber = request.PatientNhsNo });
                            }
                        } else {
                            if (!string.IsNullOrEmpty(request.PatientForenamesOverride)) {
                                RLog.Log("Trip: running search with matched name");
                                matches = aSystem.GetPatientListSync(new PatientSearchOptions
                                {
                                    Forename = request.PatientForenamesOverride,
                                    Surname = request.PatientSurnameOverride,
                                    DateOfBirth = request.PatientDOBOverride == DateTime.MinValue ? request.PatientDateOfBirth : request.PatientDOBOverride
                                });
                            } else {
                                RLog.Log("Trip: running search with original details");
                                matches = aSystem.GetPatientListSync(new PatientSearchOptions {
                                    Forename = request.PatientForenames,
                                    Surname = request.PatientSurname,
                                    DateOfBirth = request.PatientDateOfBirth
                                });
                            }
                        }

                        // Kept only for the log line, so a filtered-out result can be told apart
                        // from an empty search.
                        int preFilterMatchesCount = matches.Count;
                        matches.RemoveAll(delegate (Patient patient) { return TripThread.IsMismatched(request, patient); });

                        if (matches.Count > 1) {
                            RLog.Log("Trip: multiple matches " + matches.Count);
                            request.SearchState = Request.SearchStatuses.MultipleMatches;
                        } else if (matches.Count == 0) {
                            RLog.Log("Trip: mismatch, had found " + preFilterMatchesCount);
                            request.SearchState = Request.SearchStatuses.Mismatched;
                        } else {
                            RLog.Debug("Trip: success");
                            request.SearchState = Request.SearchStatuses.Found;
                            request.Patient = matches.First();
                        }
                    }
                    catch (NoPatientsFoundException)
                    {
                        RLog.Log("Trip: no matches");
                        request.SearchState = Request.SearchStatuses.NotFound;
                    }
                    catch (ExtractException)
                    {
                        // Unlike PopulateRequestSearchStatus, a failed search here stops the whole
                        // loop, and later requests keep their previous SearchState.
                        RLog.Log("Trip: clinical failed");
                        request.SearchState = Request.SearchStatuses.Failed;
                        break;
                    }
                }
            }
            _requestList = aRequests;
        }

        /// <summary>
        /// Returns true when a clinical patient must not be taken as the request's patient. If the
        /// request has an NHS number and both the trimmed numbers and the birth dates match, the
        /// patient is accepted. Otherwise the birth date must match, the surname must match, and
        /// the request's space-separated forenames must equal the patient's first names and middle
        /// names in order, ignoring case.
        /// </summary>
        protected static bool IsMismatched(Request aRequest, Patient aPatient)
        {
            // An NHS number is a unique identifier, so a matching NHS number
            // together with a matching date of birth is never a mismatch.
            // Any mismatch in other demographic fields is the
            // fault of the GP practice.
            if (!String.IsNullOrEmpty(aRequest.PatientNhsNo))
            {
                var providedBirthDateYear = aRequest.PatientDateOfBirth.Year;
                var actualBirthDateYear = aPatient.DOB.Year;

                var providedBirthDateMonth = aRequest.PatientDateOfBirth.Month;
                var actualBirthDateMonth = aPatient.DOB.Month;

                var providedBirthDateDay = aRequest.PatientDateOfBirth.Day;
                var actualBirthDateDay = aPatient.DOB.Day;


                if (providedBirthDateYear == actualBirthDateYear)
                {
                    if (providedBirthDateMonth == actualBirthDateMonth)
                    {
                        if (providedBirthDateDay == actualBirthDateDay)
                        {
                            // Both numbers are trimmed, so surrounding spaces on either side do
                            // not cause a mismatch.
                            if (aRequest.PatientNhsNo.Trim() == aPatient.NHSNumber.Value.Trim())
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // continue as normal for legacy protocols
            // incase some are not returning NhsNumbers

            if (aRequest.PatientDateOfBirth.Date != aPatient.DOB.Date)
                return true;
            // A surname override is compared case-sensitively, while the original surname is
            // compared ignoring case.
            if (!string.IsNullOrEmpty(aRequest.PatientSurnameOverride))
            {
                if (!aRequest.PatientSurnameOverride.Equals(aPatient.Surname.Value))
                    return true;
            }
            else
            {
                if (!aRequest.PatientSurname.Equals(aPatient.Surname.Value, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            // The patient's first name and middle names are joined in that order. A two-word
            // request forename therefore matches a patient whose first name is the first word and
            // whose middle names begin with the second.
            string patientForename = aPatient.Firstname.Value;
            if(aPatient.Middlenames.Value.Length > 0) patientForename+= " " + aPatient.Middlenames.Value;
            string[] patientForenames;
            if (string.IsNullOrEmpty(aRequest.PatientForenamesOverride))
            {
                patientForenames = aRequest.PatientForenames.Split(' ');
            }
            else
            {
                patientForenames = aRequest.PatientForenamesOverride.Split(' ');
            }
            string[] actualPatientForenames = patientForename.Split(' ');

            // More request words than patient names is a mismatch. Example: a request for "x y"
            // against a patient named only "x" gives 2 > 1, a mismatch. A request for "x" against
            // "x y" passes, because only the request's words are compared.
            if (patientForenames.Length > actualPatientForenames.Length)
                return true;
            for (int i = 0; i < patientForenames.Length; i++)
            {
                if (!patientForenames[i].Equals(actualPatientForenames[i], StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sets IsSupported to true for SendClinicalData requests, and for SmartReport requests
        /// whose definition is supported. It never sets false, so an existing true value stays.
        /// </summary>
        static private void UpdateSupported(Request aRequest)
        {
            if (aRequest.Type == Request.Types.SendClinicalData)
                aRequest.IsSupported = true;
            if (aRequest.Type == Request.Types.SmartReport)
            {
                if (!aRequest.Definition.IsSupported)
                {
                    return;
                }
                aRequest.IsSupported = true;
            }
        }

        /// <summary>
        /// Deletes every non-exported entry from each of the patient's collections. Consultations
        /// are pruned before their child items are filtered, so only the consultations that remain
        /// are visited. The flags on the kept entries are left as they are.
        /// </summary>
        public static void FilterEntriesFromPatient(Patient p, bool linkConsults)
        {
            RemoveNonexported<Item>(p.Journal.Dictionary());
            RemoveNonexported<Alert>(p.Alerts.Dictionary());
            RemoveNonexported<Allergy>(p.Allergies.Dictionary());
            RemoveNonexported<Attachment>(p.Attachments.Dictionary());
            RemoveNonexported<CarePlan>(p.CarePlans.Dictionary());
            RemoveNonexported<Consultation>(p.Consultations.Dictionary());
            foreach(Consultation c in p.Consultations.Dictionary().Values)
            {
                RemoveNonexported<Item>(c.Items.Dictionary());
            }
            RemoveNonexported<Medication>(p.Issues.Dictionary());
            RemoveNonexported<Medication>(p.Medications.Dictionary());
            RemoveNonexported<Problem>(p.Problems.Dictionary());
            RemoveNonexported<ReadCode>(p.ReadCodes.Dictionary());
            RemoveNonexported<Recall>(p.Recalls.Dictionary());
            RemoveNonexported<Referral>(p.Referrals.Dictionary());
            RemoveNonexported<Relationship>(p.Relationships.Dictionary());
            RemoveNonexported<TestRequestHeader>(p.TestRequestHeaders.Dictionary());
            RemoveNonexported<TestResult>(p.TestResults.Dictionary());
            RemoveNonexported<Vaccination>(p.Vaccinations.Dictionary());
        }

        /// <summary>
        /// Keys are collected first and removed in a second pass, because removing from a
        /// Dictionary while enumerating it throws.
        /// </summary>
        private static void RemoveNonexported<T>(Dictionary<string,T> dict) where T : Item
        {
            List<string> toDelete = new List<string>();
            foreach(var entry in dict)
            {
                if(!entry.Value.Exported)
                {
                    toDelete.Add(entry.Key);
                }
            }
            foreach(string key in toDelete)
            {
                dict.Remove(key);
            }
        }

        /// <summary>
        /// Keeps the earliest start date for a SAR-type section trigger. Items dated only by month
        /// or year are ignored. If a trigger for the same definition has a later From, that From is
        /// moved back to aFrom. Otherwise a new trigger is added. Example: an existing From at day
        /// 10 and an item at day 5 moves it to day 5. An item at day 20 adds a second trigger from
        /// day 20, which changes nothing, because the SAR pass checks From only.
        /// </summary>
        private static void RegisterSarTrigger(List<Trigger> aTriggers, DateTime aFrom, Section aSection, Item aItem)
        {
            if (aTriggers == null)
                return;
            if (aSection == null)
                return;
            if (aSection.TriggerDefinition == null)
                return;
            if ((aItem.DateFormat == DateFormat.Month) || (aItem.DateFormat == DateFormat.Year))
                return;

            bool found = false;
            foreach(Trigger t in aTriggers)
            {
                // Matching is by object reference, so two separate but equal definition objects
                // get separate triggers.
                if(object.ReferenceEquals(t.TriggerDefinition, aSection.TriggerDefinition) && aFrom < t.From)
                {
					//  Update the from date to be earlier, because if there is an earlier trigger
					//  we also want to include the later ones up to the max range
                    t.From = aFrom;
                    found = true;
                    break;
                }
            }
            if (found)
                return;
            // To is set to today, but the SAR pass in ApplyDefinition compares item dates with
            // From only.
            aTriggers.Add(new Trigger() { TriggerDefinition = aSection.TriggerDefinition, From = aFrom, To = DateTime.Now.Date });
        }

        /// <summary>
        /// Adds a window around the item's date, from BackwardRange days before it to ForwardRange
        /// days after it. Example: an item on day 100 with ranges 7 and 14 gives days 93 to 114.
        /// Every triggering item adds its own window, and windows are not merged. Callers pass a
        /// section whose TriggerDefinition is already known to be non-null.
        /// </summary>
        private static void RegisterTwoWayTrigger(List<Trigger> aTriggers, Item aItem, Section aSection)
        {
            if (aTriggers == null)
                return;
            if (aSection == null)
                return;
            Trigger trigger = new Trigger();
            trigger.TriggerDefinition = aSection.TriggerDefinition;
            trigger.From = aItem.Date.Value.AddDays(-1 * trigger.TriggerDefinition.BackwardRange);
            trigger.To = aItem.Date.Value.AddDays(trigger.TriggerDefinition.ForwardRange);
            aTriggers.Add(trigger);
        }

        /// <summary>
        /// Adds the Id of the first consultation whose items include the triggering item's Id.
        /// Nothing is added when no consultation holds the item. The same Id can be added again by
        /// later items.
        /// </summary>
        private static void RegisterConsultationTrigger(List<string> aConsultationIdTriggers, Item aItem, ItemList<Consultation> aAllConsultations)
        {
            foreach(Consultation c in aAllConsultations.Dictionary().Values)
            {
                if (c.Items.Dictionary().ContainsKey(aItem.Id))
                {
                    RLog.Debug("Triggering consultation " + c.Id + " because of triggered item " + aItem.Term + " (" + aItem.Id + ")");
                    aConsultationIdTriggers.Add(c.Id);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the item as both Triggered and Exported. A consultation's children become Exported
        /// but not Triggered. This matters later: the uncoded-item pass looks only at Triggered
        /// items, and the ExcludeAttachmentsLandG pass removes attachments that are not Triggered.
        /// </summary>
        private static void ExportItem(Section aSection, Item aItem)
        {
            aItem.Triggered = true;
            aItem.Exported = true;
            RLog.Debug("Marking for export: " + aItem.GetType().ToString() + " (" + aItem.Id + ")");

            // If the item is a consultation, add the child items as well
            if(ReportDefinition.DataTypeFromTypeString(aItem.TypeString()) == DataType.Consultation)
            {
                RLog.Debug("Consultation found, marking all children included");
                Consultation cons = (Consultation)aItem;
                var consItems = cons.Items.SortedList();
                foreach (Item i in consItems)
                {                    
                    RLog.Debug("Marking for export (consult child): " + aItem.GetType().ToString() + " (" + aItem.Id + ")");
                    i.Exported = true;
                }
            }
        }

        /// <summary>
        /// Decides which parts of the patient record a SmartReport keeps, then deletes the rest. In
        /// order, it: clears Exported on journal items; exports matches by section data type and
        /// date, or by subsection code, while recording triggers; widens the export through SAR,
        /// two-way, consultation and uncoded-item rules; narrows it through attachment,
        /// relationship and date-range rules; copies repeat totals onto issues; deletes
        /// non-exported entries; and clears the flags on what remains. It needs a Patient and a
        /// fully loaded Definition.
        /// </summary>
        [LogData]
        public static void ApplyDefinition(Request aRequest, System.ComponentModel.BackgroundWorker worker = null, SyncProgressDlg progressDlg = null)
        {
            List<Item> allItems = aRequest.Patient.Journal.SortedList();
            double progressInterval = 100.0;
            // 100 / Count is integer division before being stored as a double. Example: 3 items
            // give 33 per step, so progress reaches 99. More than 100 items give 0, so the dialog
            // shows 0 after its initial 1.
            if (allItems.Any()) progressInterval = 100 / allItems.Count;
            if (progressDlg != null)
            {
                progressDlg.PrimaryLabel = "Progress:";
                progressDlg.PrimaryMax = 100;
                progressDlg.PrimaryCurrent = 1;
            }

            worker?.ReportProgress(1);
            // First, reset all the exported flags
            foreach (Item item in allItems)
            {
                item.Exported = false;
            }

            // Then, apply the sections and set the exported and triggered flags
            // Keep track of triggers and SAR-from dates
            List<Trigger> triggers = new List<Trigger>();
            List<string> consultationTriggers = new List<string>();
            int pos = 0;
            Logger.LogDebug(string.Format("Starting: {0} items", allItems.Count));
            foreach (Item item in allItems)
            {
                pos++;
                if(progressDlg != null) {
                    progressDlg.PrimaryCurrent = (int)(pos * progressInterval);
                }                
                worker?.ReportProgress(1);
                // This item's date becomes the start of any SAR trigger it fires.
                DateTime itemDate = item.Date.Value;
                foreach (Section section in aRequest.Definition.Sections)
                {
                    DataType dataType = section.Type;
                    int sectionRange = section.Range; // Inclusion range for all subsections of this section
                    if (sectionRange == -1) sectionRange = 0; // 0 is actually infinite for some reason
                    // A section with no subsections matches any item of its data type that passes
                    // the section's date rule. With subsections, the item must also match one of
                    // the codes.
                    if (section.Subsections.Count <= 0)
                    {
                        // No subsections specified
                        if (ReportDefinition.CheckDataType(item, dataType, aRequest.Patient))
                        {
                            // CheckDate receives null for the subsection and code here, so only
                            // section-level date rules can apply.
                            if (ReportDefinition.CheckDate(aRequest.Patient, item, section, null, null))
                            {
                                RLog.Debug(string.Format("Section include, DataType {0}={1} and Date match for {2}", dataType, item.GetType().ToString(), item.Id));
                                ExportItem(section, item);
                                // An item that matches several sections registers a trigger for
                                // each one. SAR triggers merge, while two-way windows and
                                // consultation Ids build up.
                                if(section.TriggerDefinition != null)
                                {
                                    if (section.TriggerDefinition.Type == TriggerType.SAR)
                                    {
                                        RegisterSarTrigger(triggers, itemDate, section, item);
                                    }
                                    else if (section.TriggerDefinition.Type == TriggerType.Consultation)
                                    {
                                        RegisterConsultationTrigger(consultationTriggers, item, aRequest.Patient.Consultations);
                                    }
                                    else if (section.TriggerDefinition.Type == TriggerType.TwoWay)
                                    {
                                        RegisterTwoWayTrigger(triggers, item, section);
                                    }
                                }
                            }
                        }
                    } else {
                        // Subsections specified
                        foreach (Subsection subsection in section.Subsections)
                        {
                            int subsectionRange = sectionRange;
                            if (subsection.Range != 0 && subsection.Range != -1)
                            {
                                subsectionRange = subsection.Range;
                            } else if(subsection.Range == -1) {
                                subsectionRange = 0;
                            }
                            foreach (Code code in subsection.Codes)
                            {
                                if (ReportDefinition.CheckCode(item, code))
                                {
                                    int codeRange = subsectionRange;
                                    if(code.Range != 0 && code.Range != -1)
                                    {
                                        codeRange = code.Range;
                                    } else if(code.Range == -1)
                                    {
                                        codeRange = 0;
                                    }
                                    if (ReportDefinition.CheckDate(aRequest.Patient, item, section, subsection, code))
                                    {
                                        // With a data type set, the item's own type must match it.
                                        // An item whose code matches but whose type does not is
                                        // not exported by this section.
                                        if (!ReportDefinition.IsType(dataType, DataType.NotSet) && ReportDefinition.IsType(dataType, ReportDefinition.DataTypeFromTypeString(item.TypeString())))
                                        {
                                            RLog.Debug(string.Format("Section include, DataType {0}={1} and Date match for {2}", dataType, item.GetType().ToString(), item.Id));
                                            ExportItem(section, item);
                                            // An item that matches several codes is exported again
                                            // and registers a trigger again for each match.
                                            if(section.TriggerDefinition != null)
                                            {
                                                if (section.TriggerDefinition.Type == TriggerType.SAR)
                                                {
                                                    RegisterSarTrigger(triggers, itemDate, section, item);
                                                }
                                                else if (section.TriggerDefinition.Type == TriggerType.Consultation)
                                                {
                                                    RegisterConsultationTrigger(consultationTriggers, item, aRequest.Patient.Consultations);
                                                }
                                                else if (section.TriggerDefinition.Type == TriggerType.TwoWay)
                                                {
                                                    RegisterTwoWayTrigger(triggers, item, section);
                                                }
                                            }
                                        } else {
                                            // Reached when the data type is NotSet or does not
                                            // match the item. Only NotSet exports, which lets any
                                            // item type through on a code match.
                                            if(ReportDefinition.IsType(dataType, DataType.NotSet))
                                            {
                                                ExportItem(section, item);
                                                if(section.TriggerDefinition != null)
                                                {
                                                    if (section.TriggerDefinition.Type == TriggerType.SAR)
                                                    {
                                                        RegisterSarTrigger(triggers, itemDate, section, item);
                                                    }
                                                    else if (section.TriggerDefinition.Type == TriggerType.Consultation)
                                                    {
                                                        RegisterConsultationTrigger(consultationTriggers, item, aRequest.Patient.Consultations);
                                                    }
                                                    else if (section.TriggerDefinition.Type == TriggerType.TwoWay)
                                                    {
                                                        RegisterTwoWayTrigger(triggers, item, section);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            subsectionRange = sectionRange;
                        }
                    }
                }
            }

            // Apply SAR triggers
            foreach (Item item in allItems)
            {
                // A SAR trigger exports every journal item dated on or after its From, whatever
                // the type, and ignores To. A two-way trigger exports items within From and To
                // inclusive that have the trigger's data type, or any type when that data type is
                // NotSet.
                foreach(Trigger trigger in triggers)
                {
                    if(trigger.TriggerDefinition.Type == TriggerType.SAR && item.Date.Value >= trigger.From)
                    {
                        RLog.Debug("Including " + item.GetType().ToString() + " due to SAR trigger: " + item.Term);
                        item.Exported = true;
                    } else if(trigger.TriggerDefinition.Type == TriggerType.TwoWay && item.Date.Value >= trigger.From && item.Date.Value <= trigger.To)
                    {
                        if (ReportDefinition.IsType(trigger.TriggerDefinition.DataType, ReportDefinition.DataTypeFromTypeString(item.TypeString())) || trigger.TriggerDefinition.DataType == DataType.NotSet)
                        {
                            RLog.Debug("Including " + item.GetType().ToString() + " due to TwoWay trigger: " + item.Term);
                            item.Exported = true;
                        }
                    }
                }
            }

            // Apply consultation triggers
            foreach (Consultation consult in aRequest.Patient.Consultations.Dictionary().Values)
            {
                // Every item of a triggered consultation is exported, whatever its type or date.
                // The date-range pass below can still remove them.
                if (consultationTriggers.Contains(consult.Id))
                {
                    foreach (Item item in consult.Items.Dictionary().Values)
                    {
                        RLog.Debug("Including " + item.GetType().ToString() + " due to Consultation trigger: " + item.Term);
                        item.Exported = true;
                    }
                }
            }

            // Apply IncludeUncodedItems triggers, but only for items in the same consultation as another triggered item
            if (aRequest.Definition.IncludeUncodedItems)
            {
                // An uncoded item is one with an empty code. It is exported only when it shares a
                // calendar day with a Triggered item in the same consultation. Example: a
                // triggered entry and an uncoded note on the same day in one consultation gets the
                // note exported; a note from the next day is not.
                foreach (Consultation consult in aRequest.Patient.Consultations.Dictionary().Values)
                {
                    // Figure out what dates have triggered items in them
                    List<DateTime> dates = new List<DateTime>();
                    foreach (Item item in consult.Items.Dictionary().Values)
                    {
                        if (item.Triggered)
                        {
                            dates.Add(item.Date.Value.Date);
                        }
                    }

                    // Iterate while checking the date is in the list of accepted dates
                    foreach (Item item in consult.Items.Dictionary().Values)
                    {
                        if (!item.Exported && string.IsNullOrEmpty(item.Code.Value) &&
                            dates.Contains(item.Date.Value.Date))
                        {
                            RLog.Debug("Included uncoded text: " + item.FreeText);
                            item.Exported = true;
                        }
                    }
                }
            }

            // The value counts months after birth. The cutoff is the later of the last exported
            // non-attachment item's date (last in SortedList order) and DOB plus that many months.
            // Attachments dated before the cutoff lose both flags. Example: DOB plus 24 months
            // falls before the last exported entry, so that entry's date is the cutoff. The whole
            // pass is skipped when no non-attachment item is exported.
            if (aRequest.Definition.ExcludeAttachmentsLandG > 0)
            {
                Item lastNonAttachment = aRequest.Patient.Journal.SortedList().FindLast(x => !(x is Attachment) && x.Exported);
                if (lastNonAttachment != null)
                {
                    DateTime cutoff = lastNonAttachment.Date.Value;
                    DateTime dobPlusMonths = aRequest.Patient.DOB.AddMonths(aRequest.Definition.ExcludeAttachmentsLandG);
                    DateTime cutoffOrDobPlusMonths = dobPlusMonths > cutoff ? dobPlusMonths : cutoff;
                    RLog.Debug("ExcludeAttachmentsLandG: cutoff is " + cutoffOrDobPlusMonths + ", checking " + aRequest.Patient.Attachments.Count() + " attachments");
                    foreach (Attachment attach in aRequest.Patient.Attachments.SortedList())
                    {
                        // Attachments exported only through a trigger window or a consultation
                        // were never marked Triggered, so this condition removes them too,
                        // whatever their date.
                        if (attach.Date.Value < cutoffOrDobPlusMonths || !attach.Triggered)
                        {
                            if (attach.Exported)
                            {
                                RLog.Debug($"ExcludeAttachmentsLandG: Removing ${attach.Term} with date {attach.Date.ToString()}");
                            }

                            attach.Exported = false;
                            attach.Triggered = false;
                        }
                    }
                }
            }
            

            // Only SAR and two-way triggers are stored on the definition. Consultation trigger Ids
            // are not kept.
            aRequest.Definition.AppliedTriggers = triggers;

            // Every result read code of an exported test result is exported as well.
            foreach (TestResult test in aRequest.Patient.TestResults.Dictionary().Values)
            {
                if (test.Exported)
                {
                    foreach (ReadCode readCode in test.Results.Dictionary().Values)
                    {
                        readCode.Exported = true;
                    }
                }
            }

            // With IncludeRelationships off, all relationships are dropped, whatever matched
            // above.
            if (!aRequest.Definition.IncludeRelationships)
            {
                foreach (Relationship rel in aRequest.Patient.Relationships.Dictionary().Values)
                {
                    rel.Exported = false;
                    rel.Triggered = false;
                }
            }
           

            // Treat start date and end date as inclusive -- a report on a patient that has no
            // limits by date should have a start date in very early history, and an end date
            // in the future.
            //

            foreach (Item item in allItems)
            {
                // Only the journal items gathered at the start are checked against the request's
                // date range.
                if (item.Date.Value < aRequest.StartDate)
                {
                    item.Exported = false;
                    RLog.Debug("Removing item before " + aRequest.StartDate.ToNiceString(DateFormat.DateOnly) + ": " + item.Term + ", " + item.Date.ToNiceString(DateFormat.DateOnly));
                }
                else if (item.Date.Value > aRequest.EndDate)
                {
                    item.Exported = false;
                    RLog.Debug("Removing item after " + aRequest.EndDate.ToNiceString(DateFormat.DateOnly) + ": " + item.Term + ", " + item.Date.ToNiceString(DateFormat.DateOnly));
                }
            }

            // Special rules for all repeat issues that are exported -- add in the all issues total and date
            //
            foreach (Medication issue in aRequest.Patient.Issues.Dictionary().Values)
            {
                if (issue.Exported)
                {
                    // An exported issue whose repeat medication is not exported takes over the
                    // repeat's NumberOfIssues and LastIssueDate. That way the totals survive after
                    // the repeat is deleted below.
                    if (!string.IsNullOrEmpty(issue.RepeatId) && aRequest.Patient.Medications.Dictionary().ContainsKey(issue.RepeatId))
                    {
                        Medication med = aRequest.Patient.Medications.Dictionary()[issue.RepeatId];
                        if (!med.Exported)
                        {
                            issue.NumberOfIssues = med.NumberOfIssues;
                            issue.LastIssueDate = med.LastIssueDate;
                        }
                    }
                }
            }

            //  Attachment_Import_Cutoff
            //  Apply report level rules for the serialised attachment content

            if (aRequest.Definition.AttachmentImportCutoff > 0)
            {
                // The cutoff counts whole months back from today's date at midnight. Example: a
                // value of 18 removes exported attachments dated more than 18 months before today.
                // A value of 0 or less turns the rule off.
                DateTime config_date;
                config_date = DateTime.Now;
                config_date = config_date.Date;
                DateTime attachFilterDate = config_date.AddMonths(-1 * aRequest.Definition.AttachmentImportCutoff);

                foreach (Attachment attach in aRequest.Patient.Attachments.SortedList())
                {
                    if (attach.Exported && attach.Date.Value < attachFilterDate)
                    {
                        RLog.Debug("Removing attachment with date: " + attach.Date + ", older than cutoff : " + attachFilterDate);
                        attach.Exported = false;
                        attach.Triggered = false;
                    }
                }
            }

            // Deletion must come after every flag pass, because deleted entries cannot be brought
            // back. Consultations are pruned before their child items are filtered.
            RemoveNonexported<Item>(aRequest.Patient.Journal.Dictionary());
            RemoveNonexported<Alert>(aRequest.Patient.Alerts.Dictionary());
            RemoveNonexported<Allergy>(aRequest.Patient.Allergies.Dictionary());
            RemoveNonexported<Attachment>(aRequest.Patient.Attachments.Dictionary());
            RemoveNonexported<CarePlan>(aRequest.Patient.CarePlans.Dictionary());
            RemoveNonexported<Consultation>(aRequest.Patient.Consultations.Dictionary());
            foreach (Consultation c in aRequest.Patient.Consultations.Dictionary().Values)
            {
                RemoveNonexported<Item>(c.Items.Dictionary());
            }
            RemoveNonexported<Medication>(aRequest.Patient.Issues.Dictionary());
            RemoveNonexported<Medication>(aRequest.Patient.Medications.Dictionary());
            RemoveNonexported<Problem>(aRequest.Patient.Problems.Dictionary());
            RemoveNonexported<ReadCode>(aRequest.Patient.ReadCodes.Dictionary());
            RemoveNonexported<Recall>(aRequest.Patient.Recalls.Dictionary());
            RemoveNonexported<Referral>(aRequest.Patient.Referrals.Dictionary());
            RemoveNonexported<Relationship>(aRequest.Patient.Relationships.Dictionary());
            RemoveNonexported<TestRequestHeader>(aRequest.Patient.TestRequestHeaders.Dictionary());
            RemoveNonexported<TestResult>(aRequest.Patient.TestResults.Dictionary());
            RemoveNonexported<Vaccination>(aRequest.Patient.Vaccinations.Dictionary());

            // After this, the kept set is recorded only by what remains in the collections,
            // because the flags on the surviving journal items are cleared.
            foreach (KeyValuePair<string, Item> pair in aRequest.Patient.Journal.Dictionary())
            {
                Item item = pair.Value;
                item.Exported = item.Triggered = false;
            }

            Logger.LogDebug("Finished");
        }

        /// <summary>
        /// For each request it: performs a requested writeback for generated reports; fetches the
        /// patient by PatientId when Patient is missing; downloads the full record again when
        /// needed; sets FoundAndDownloaded and the deceased flag; and for SmartReports either
        /// applies the definition or builds an InteractiveReport. A writeback failure sets
        /// iStopStatus and is returned at once. A per-request ExtractException becomes a warning.
        /// Other exceptions are rethrown.
        /// </summary>
        [LogData]
        protected static Status DownloadRecords(BackgroundWorker aWorker, RequestList aRequests, SyncProgressDlg aDlg = null, bool aSkipVisualUpdate = false, bool aSkipStateCheck = false)
        {
            int count = 0;
            foreach (Request request in aRequests)
            {
                if(!aSkipStateCheck)
                {
                    // These checks only affect the count in the log line. The main loop below
                    // processes every request.
                    if (request.SearchState != Request.SearchStatuses.Found)
                        continue;
                    if (request.StateEnum != Request.States.DeliveredToPractice)
                        continue;                    
                }
                count++;
            }
            RLog.Log("Update: Downloading " + count + " patients out of " + aRequests.Count + " requests");

            bool attachmentNotExist = false;
            bool errorDownloading = false;

            Config.ClinicalSystemType system = Config.ClinicalSystem();

            bool downloadCancelled = false;
            Logger.LogDebug(string.Format("Downloading patient data for: {0} requests", aRequests.Count));

            //  Request processing loop
            foreach (Request request in aRequests)
            {

                // Writeback runs for generated reports with DoWriteback set. A failure stops the
                // whole loop, so later requests are not processed.
                if(request.WasGenerated) {
                    if(request.CreateReportOptions != null) {
                        if(request.CreateReportOptions.DoWriteback == true) {
                            WritebackCode wb = new WritebackCode(request.CreateReportOptions.WritebackCode, request.CreateReportOptions.WritebackTerm);
                            wb.FreeText = request.CreateReportOptions.WritebackFreeText;

                            Status wbStatus = wb.WritebackToClinicalSystem(request.Patient);
                            if (!wbStatus.IsSuccess()) {
                                iStopStatus = wbStatus;
                                return wbStatus;
                            }
                        }
                    }
                }

                
                // A missing patient is fetched by Id and inflated into a new PatientExtract from
                // its XML. With no PatientId, the request is skipped apart from a debug log line.
                if (request.Patient == null)
                {
                    if (!string.IsNullOrEmpty(request.PatientId))
                    {
                        Logger.LogDebug("Patient is null, populating by patient ID");
                        request.Patient = new PatientExtract(request.PatientId);
                        Patient requestPatient = CreateAsyncClinicalSystem().GetPatientSync(request.PatientId);
                        request.Patient.Inflate(requestPatient.ToXml());
                    }
                }

                if (request.Patient != null)
                {
                    if(request.Type == Request.Types.SmartReport)
                    {
                        DefinitionManager.LoadFullDefinition(request);
                    }

                    //  Report progress (increment progress bar)
                    aWorker?.ReportProgress(1);
                    // Prepared in advance with the patient's names, so that a failure below is
                    // reported against the right patient.
                    StatusApp patientWrapStatus = new StatusApp(Status.Results.Failure, StatusApp.Codes.Patient_Failure_Inflation);
                    patientWrapStatus.Details.Add(request.Patient.Firstname.Value);
                    patientWrapStatus.Details.Add(request.Patient.Surname.Value);

                    Patient p = request.Patient;
                    try
                    {
                        // On S1 there was no mechanism originally to support downloading journal entries for the report without
                        // actually creating a report. The existing work-around was to re-download the patient record, but having
                        // since added support for returning journal entries in the interactive report downloads, we need to 
                        // make sure we're getting the raw native details from the SDK for native reports.
                        // Also when we are loading the patient for remove or interactively viewing, we need to always re-download.
                        if(!request.IsTestRequest)
                        {
                            //  Avoid needless double downloads
                            if ((p.Inflated == false && Config.ClinicalSystem() != Config.ClinicalSystemType.SystmOne) || !request.WasGenerated)
                            {
                                if (Config.ClinicalSystem() != Config.ClinicalSystemType.SystmOne || !p.Journal.Values.Any())
                                {
                                    Logger.LogDebug("Performing second patient download (Not S1 or empty journal)");
                                    p.Deflate();
                                    p.Inflate(TripThread.CreateAsyncClinicalSystem().GetPatientSync(p.Id).ToXml());
                                }
                            }
                        }

						// Set before the definition work, so an ExtractException there overwrites
						// it with Failed.
						request.SearchState = Request.SearchStatuses.FoundAndDownloaded;
                        // Computed from the full record, before ApplyDefinition removes any
                        // entries.
                        request.PatientDeceasedFromReadCode = PatientIsDeceasedFromReadCode(p);
                        Logger.LogDebug(string.Format("PatientDeceased: {0}", request.PatientDeceasedFromReadCode));

                        if (request.Type == Request.Types.SmartReport)
                        {
                            aWorker?.ReportProgress(0);
                            // A non-interactive definition without a FormDataUrl is applied
                            // directly, which deletes non-exported entries from the patient. Any
                            // other definition gets an InteractiveReport whose redaction options
                            // start with PracticeManual, followed by the definition's default
                            // categories without duplicates.
                            if (!request.Definition.IsInteractive && string.IsNullOrEmpty(request.Definition.FormDataUrl))
                            {
                                Logger.LogDebug("About to apply definition");
                                TripThread.ApplyDefinition(request, aWorker);
                            }
                            else
                            {
                                request.InteractiveReport = new InteractiveReport(request.Patient)
                                {
                                    Id = request.Id,
                                    ServiceRequest = request,
                                    Definition = request.Definition
                                };

                                request.InteractiveReport.RedactionOptions.Add(RedactionDictionaryCategory.PracticeManual);
                                foreach (var category in request.Definition.InteractiveData.DefaultRedactionCategories)
                                {
                                    if (!request.InteractiveReport.RedactionOptions.Contains(category))
                                    {
                                        request.InteractiveReport.RedactionOptions.Add(category);
                                    }
                                }
                            }
                        }

                        p.HasXxxAttachments();

                        continue;
                    }
                    catch (ExtractException ex)
                    {
                        // An extract failure marks the request Failed and adds a warning that
                        // names the patient and carries the exception as its history.
                        Logger.LogError("Error downloading clinical data");
                        Logger.LogError(ex.ToString());

                        if (!downloadCancelled)
                        {
                            request.SearchState = Request.SearchStatuses.Failed;
                            RLog.Log("Clinical: failure");
                            patientWrapStatus.History.Add(new Status(ex));
                            if (iWarnStatus == null)
                                iWarnStatus = new List<Status>();
                            iWarnStatus.Add(patientWrapStatus);
                            errorDownloading = true;
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Unknown downloading patient");
                        Logger.LogError(ex.ToString());
                        throw ex;
                    }
                }
                else
                {
                    Logger.LogDebug("request.patient is null");
                }
            }
            if (downloadCancelled)
            {
                Status status = new Status(new ExtractException("AttachmentDownloadCancelled"));
                return status;
            }
            else
            {
                if (iStopStatus == null && attachmentNotExist)
                    iWarnStatus.Insert(0, new StatusApp(Status.Results.Failure, StatusApp.Codes.Attachment_Not_Exist));
                else if (errorDownloading)
                {
                    // If the first warning's nested history starts with a duplicate-key message,
                    // an Unable_Inflate_Legacy_Map status is inserted in front. Otherwise the
                    // first warning is wrapped in Errors_Downloading_Patient. Either way the
                    // method returns success.
                    bool specificErrorFound = false;
                    if (iWarnStatus.Count > 0 && iWarnStatus[0].History.Count > 0 && iWarnStatus[0].History[0].History.Count > 0 && 
                        iWarnStatus[0].History[0].History[0].Message.Contains("An item with the same key has already been added."))
                    {
                        iWarnStatus.Insert(0, new StatusApp(Status.Results.Failure, StatusApp.Codes.Unable_Inflate_Legacy_Map));
                        specificErrorFound = true;
                    }
                    if (!specificErrorFound)
                        iWarnStatus[0] = new StatusApp(Status.Results.Failure, StatusApp.Codes.Errors_Downloading_Patient).Wrap(iWarnStatus[0]);
                }
                return Status.SuccessStatus();
            }
        }

        /// <summary>
        /// Builds the PCS database name from the "Trip.PracticeId" setting. The two values noted
        /// inline map to fixed names, and any other value is prefixed with "EMIS". Example: "12345"
        /// becomes "EMIS12345".
        /// </summary>
        [LogData]
        public static string PcsGetDatabase()
        {
            string database = Config.Instance.GetString(Config.CurrentPractice, "Trip.PracticeId", "");
            if ((database == "1") || (database == "45000"))  // Demo 45000
            {
                return "EMISBLUE";
            }
            else if (database == "45010")  // LIE 45010
            {
                return  "EMIS30251";
            }
            else
            {
                return "EMIS" + database;
            }
        }


        
        /// <summary>
        /// Reads EmisConfig.ini from the 32-bit system folder in one pass. It takes the section
        /// named by the first "Current=" line and returns the value of the first "IP=" line at or
        /// after that section's header. That header must come after the "Current=" line. An
        /// unreadable file or no such line gives an empty string.
        /// </summary>
        [LogData]
        public static string PcsGetServer()
        {
            try
            {
                string[] lines = File.ReadAllLines(Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86) + "\\EmisConfig.ini");
                string currentSection = "";
                bool inCurrentSection = false;
                foreach (string line in lines) {
                    if (currentSection == "" && line.StartsWith("Current=", StringComparison.OrdinalIgnoreCase)) {
                        currentSection = "[" + line.Split('=')[1] + "]";
                    }

                    if (currentSection != "" && line.Equals(currentSection, StringComparison.OrdinalIgnoreCase)) {
                        inCurrentSection = true;
                    }

                    if (inCurrentSection && line.StartsWith("IP=", StringComparison.OrdinalIgnoreCase)) {
                        // Split('=')[1] returns only the text between the first and second '='
                        // characters.
                        return line.Split('=')[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to read EMIS PCS server from INI file");
                Logger.LogError(ex.ToString());
            }
            
            return "";
        }

        /// <summary>
        /// Looks for Clientinfo.ini under four candidate Program Files paths, in order. It returns
        /// the value after '=' on the first line that starts with "cdbno" and has a non-empty
        /// value. Unreadable or missing files are skipped, and an empty string means nothing was
        /// found.
        /// </summary>
        [LogData]
        public static string PcsGetCdbNumber()
        {
            try
            {
                List<string> possibleConfigPaths = new List<string>();
                string pcsConfigFile = "";

                try
                {
                    const string str = "\\ESP\\Data\\Clientinfo.ini";
                    possibleConfigPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + str);
                    possibleConfigPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + str);
                    char programFilesDrive = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)[0];
                    possibleConfigPaths.Add($"{programFilesDrive}:\\Program Files{str}");
                    possibleConfigPaths.Add($"{programFilesDrive}:\\Program Files (x86){str}");
                }
                catch (Exception ee)
                {
                    Logger.LogError("Error when adding Scotland PCS INI paths: " + ee.Message);
                }

                pcsConfigFile = "cdbno";

                foreach (string filepath in possibleConfigPaths)
                {
                    string[] lines;
                    try
                    {
                        lines = File.ReadAllLines(filepath);
                    }
                    // no file at this path
                    catch (IOException)
                    {
                        continue;
                    }
                    catch (Exception ee)
                    {
                        Logger.LogError("Failure when attempting to read PCS INI file, path: " + filepath + " error: " + ee.Message);
                        continue;
                    }

                    foreach (string line in lines)
                    {
                        // Lines are matched by a case-sensitive prefix, so any line starting with
                        // these characters qualifies.
                        if (line.StartsWith(pcsConfigFile))
                        {
                            // A matching line with no '=' makes this index throw. The outer catch
                            // then logs it and the method returns an empty string.
                            string value = line.Split('=')[1];

                            if (string.IsNullOrEmpty(value) == false)
                            {
                                Console.WriteLine(filepath + ' ' + value);
                                return value;
                            }
                        }
                    }
                }
                Logger.LogError("Unable to read EMIS PCS CDB not present in INI file");
                
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to read EMIS PCS CDB number from INI file");
                Logger.LogError(ex.ToString());
            }

            return "";
        }


        /// <summary>
        /// PCS ini changes often so re-attempt to read them from the machine before starting a transaction
        /// </summary>
        [LogData]
        public static bool UpdatePCSSettings()
        {
            // A non-empty CDB number is saved as TripPracticeId even when the other reads fail.
            // The database and server are saved only when all three values are non-empty.
            // InitAsync later reads both back for the PCS system.
            string cdbNumber = PcsGetCdbNumber();
            Logger.LogDebug("Read " + cdbNumber + "(cdb) from PCS config");
            if (!string.IsNullOrEmpty(cdbNumber)) {
                Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, cdbNumber);
            }

            string database = PcsGetDatabase();
            Logger.LogDebug("Read " + database + "(database) from PCS config");
            string server = PcsGetServer();
            Logger.LogDebug("Read " + server + " from PCS config");

            if (string.IsNullOrEmpty(cdbNumber) || string.IsNullOrEmpty(database) || string.IsNullOrEmpty(server))
            {
                Logger.LogDebug("Failed to read one or more PCS settings from ini");
                return false;
            }

            Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.ClinicalPcsDatabase, database);
            Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.ClinicalPcsServer, server);
            Logger.LogDebug("Successfully set PCS database and server details");
            return true;
        }

        /// <summary>
        /// Makes sure a practice key exists. If TripPracticeKey is already set, it returns success
        /// without any clinical call. Otherwise it gets practice details from sys, or from the
        /// shared wrapper, and stores the Id as the key with braces removed and in lower case.
        /// Example: "{AB12}" becomes "ab12". Errors are returned as a Status rather than thrown.
        /// </summary>
        [LogData("TripThread.GetEncryptionKey")]
        public static Status GetEncryptionKey(BackgroundWorker aWorker = null, SyncProgressDlg aDlg = null, ClinicalSystemAsync sys = null)
        {
            Status result = new Status(Status.Results.Success, Status.Codes.Success);

            if (!string.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, "")))
            {
                return result;
            }

            try
            {
                Logger.Log("Practice key empty, populating");
                Practice details;
                if (sys != null)
                {
                    details = sys.GetPracticeDetailsSync();
                } else
                {
                    details = CreateAsyncClinicalSystem().GetPracticeDetailsSync();
                }

                Logger.Log("Got practice ID: " + details.Id);
                // SystmOne and Vision also store the Id as TripPracticeId, which the federated
                // practice checks compare against.
                if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne || Config.ClinicalSystem() == Config.ClinicalSystemType.Vision)
                {
                    Logger.Log("CS is Vision/S1, setting the practice Id");
                    Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, details.Id);
                }

                Logger.Log("Setting practice key");
                Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, details.Id.Replace("{", "").Replace("}", "").ToLowerInvariant());

                return Status.SuccessStatus();
            }
            catch (ExtractException ex)
            {
                Logger.LogError("Extract error populating encryption key");
                Logger.LogError(ex.ToString());
                return new Status(ex);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error populating encryption key");
                Logger.LogError(ex.ToString());
                return new Status(ex);
            }
        }



        /// <summary>
        /// Binds a loopback listener to port 0 so the operating system picks a free port, reads
        /// that port number, and releases the listener before returning it.
        /// </summary>
        private static int FreeTcpPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }


        /// <summary>
        /// A fallback case for WOW64 systems where the assembly needs to
        /// be switched out for a TCP mechanism instead.
        /// </summary>
        public static void ActivateFallback()
        {
            // Does its work at most once per process. The first call marks the system as not
            // initialised, switches to TCP and forces a restart. Later calls return here because
            // _useTcp stays true.
            if (_useTcp) {
                return;
            }
            RLog.Debug("CreateAsyncClinicalSystem: Error, falling back to TCP");
            _asyncInitialized = false;
            _asyncInProgress = false;
            _useTcp = true;
            TripThread.RestartAsyncClinicalSystem(true);
        }

        private void TryPopulateOrganisationDetails()
        {
        }

        /// <summary>
        /// Returns the shared wrapper. It starts and initialises a new subprocess only when the
        /// system is neither initialised nor in progress, or when skipInitCheck forces it. Start-up
        /// chooses the client executable, picks the pipe tags, launches with a named-pipe or TCP
        /// argument, waits, and then calls InitAsync up to ten times. Only a thrown exception
        /// causes a retry, and each one also triggers ActivateFallback. The wrapper is returned
        /// whether or not initialisation has finished; AsyncInitialized reports that.
        /// </summary>
        public static ClinicalSystemAsync CreateAsyncClinicalSystem(bool skipInitCheck = false)
        {
            if ((_asyncInitialized == false && _asyncInProgress == false) || skipInitCheck == true)
            {
                _asyncInProgress = true; // Prevent multiple of these

                // An empty path is used when MainDlg.UseClinicalService is set. The copy under
                // ./PCS/ is used when PCS is configured and that file exists.
                string path_to_client = "talveVoClinical.exe";
                if(MainDlg.UseClinicalService)
                {
                    path_to_client = "";
                }

                Logger.LogDebug($"Creating clinical system for first time, clinical system: {Config.ClinicalSystem()}");

                if (Config.ClinicalSystem() == Config.ClinicalSystemType.PCS) {
                    if (Directory.Exists("./PCS/") && File.Exists("./PCS/talveVoClinical.exe"))
                    {
                        path_to_client = "./PCS/talveVoClinical.exe";
                    }
                    else
                    {
                        Logger.LogError("Clinical system set to PCS but the PCS binaries are missing");
                    }
                }

                Logger.LogDebug("Using " + Path.GetFullPath(path_to_client));

                // Tags are picked only while they are zero, so a restart keeps the same pipe name
                // parts.
                Random rnd = new Random();
                if (_asyncTag1 == 0) _asyncTag1 = rnd.Next(100000);
                if (_asyncTag2 == 0) _asyncTag2 = rnd.Next(100000);

                RLog.Debug("Starting async system");
                if(_useTcp == true) {
                    // The argument holds a channel and this process's Id. The channel is a free
                    // TCP port, or pid_tag1.tag2 for pipes. Example: process 4000 with tags 123
                    // and 456 gives "console 4000_123.456 4000".
                    _clinicalSystemAsync = new ClinicalSystemAsync(path_to_client, String.Format("console tcp.{0} {1}", FreeTcpPort(), Process.GetCurrentProcess().Id));
                    RLog.Debug("Using TCP for transport mechanism");
                } else {
                    _clinicalSystemAsync = new ClinicalSystemAsync(path_to_client, String.Format("console {0}_{1}.{2} {3}", Process.GetCurrentProcess().Id, _asyncTag1, _asyncTag2, Process.GetCurrentProcess().Id));
                    RLog.Debug("Using named pipes for transport mechanism");
                }
                try
                {
                    // A failed start is only logged, and initialisation is still attempted below.
                    _asyncSubprocessId = _clinicalSystemAsync.Start(MainWindow.Instance.Error);
                    _asyncInProgress = true;
                    RLog.Debug(String.Format("Process id: {0}", _asyncSubprocessId));
                }
                catch(Exception e)
                {
                    RLog.Debug("Exception calling async.start: " + e.Message);
                }

                // Gives the new subprocess half a second before the first InitAsync attempt.
                Thread.Sleep(500);

                for(int i = 0; i < 10; i++)
                {
                    try
                    {
                        // skipInProgressCheck is true because _asyncInProgress was set above and
                        // would otherwise make InitAsync answer false at once.
                        InitAsync(delegate (bool result)
                        {
                            // A false result switches to TCP through ActivateFallback. A true
                            // result loads the organisation details into OrgDetails.
                            if (!result)
                            {
                                ActivateFallback();
                                return;
                            }

                            OrgDetails.Populate(_clinicalSystemAsync, delegate ()
                            {
                            });
                        }, 
                        delegate (Exception ex) { }, 
                        true);
                    }
                    catch (Exception e)
                    {
                        RLog.Debug("Exception initializating Async Clinical System");
                        RLog.Debug(e.ToString());
                        // The pause grows with the attempt number: 0, 50, 100 and so on up to 450
                        // ms.
                        Thread.Sleep(50 * i);
                        ActivateFallback();
                        continue;
                    }
                    break;
                }
            }
            else
            {
                RLog.Debug(String.Format("_initialized: {0}, _asyncInProgress: {1}", _asyncInitialized, _asyncInProgress));
            }

            return _clinicalSystemAsync;
        }

        /// <summary>
        /// Kills the current subprocess by its stored Id and starts a new one, but only when the
        /// system was initialised or skipInitCheck forces it. It returns whether a restart
        /// happened. During the kill the flags read in progress and not initialised, which stops
        /// other callers from starting a second system. They are cleared just before the new
        /// start-up.
        /// </summary>
        public static bool RestartAsyncClinicalSystem(bool skipInitCheck = false)
        {
            if (_asyncInitialized == true || skipInitCheck == true)
            {
                _asyncInProgress = true;
                _asyncInitialized = false;

                try
                {
                    // GetProcessById throws ArgumentException when no such process exists,
                    // including for the initial -1 Id. That case is logged and the restart carries
                    // on.
                    var pr = Process.GetProcessById(_asyncSubprocessId);
                    pr?.Kill();
                }
                catch (ArgumentException e)
                {
                    RLog.Log("ArgumentException stopping subprocess " + e.Message);
                }
                catch (InvalidOperationException e)
                {
                    RLog.Log("InvalidOperationException: " + e.Message);
                }
                catch (Exception e) {
                    RLog.Log("Exception: " + e.ToString());
                }

                // Waits one second after the kill before starting the new subprocess.
                Thread.Sleep(1000);

                _asyncInProgress = false;

                // skipInitCheck is passed on, so a forced restart also forces the new start-up
                // past its guard.
                TripThread.CreateAsyncClinicalSystem(skipInitCheck);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether a process with the stored Id currently exists. GetProcessById throws
        /// when none does, and that case returns false.
        /// </summary>
        public static bool SubprocessRunning()
        {
            if (_asyncSubprocessId == -1)
                return false;
            try
            {
                Process process = Process.GetProcessById(_asyncSubprocessId);
                return true;
            } catch(Exception e)
            {
                RLog.Log("SubprocessRunning exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Picks the API key for a clinical system type and test or live mode, preferring a
        /// non-empty override field over the built-in constant. PCS is always treated as live,
        /// whatever test says. For the "england" region, enabled IM1 keys from IGPRConfig replace
        /// the SystmOne overrides; they stay in the static fields until InitAsync reloads them. Any
        /// other type logs an error and returns an empty string.
        /// </summary>
        [LogData]
        private static string GetApiKey(Config.ClinicalSystemType type, bool test)
        {
            const string EMIS_WEB_TEST_KEY = "<EMIS_WEB_TEST_API_KEY>";
            const string EMIS_WEB_LIVE_KEY = "<EMIS_WEB_LIVE_API_KEY>";
            const string EMIS_PCS_TEST_KEY = "<EMIS_PCS_TEST_API_KEY>";
            const string EMIS_PCS_LIVE_KEY = "<EMIS_PCS_LIVE_API_KEY>";
            const string SYSTMONE_TEST_KEY = "<SYSTMONE_TEST_API_KEY>";
            const string SYSTMONE_LIVE_KEY = "<SYSTMONE_LIVE_API_KEY>";

            string region = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalRegion, "");

            Logger.LogDebug($"Region: {region}, type: {type}, test: {test}");
 
            if (type == Config.ClinicalSystemType.PCS)
            {
                test = false;
            }

            if (region == "england")
            {
                IGPRConfig igConfig = IGPRConfig.GetInstance("");
                if (igConfig.SystmOneUseIM1 && !string.IsNullOrEmpty(igConfig.SystmOneIM1TestKey))
                {
                   SystmOneTestOverride = igConfig.SystmOneIM1TestKey;
                }

                if (igConfig.SystmOneUseIM1 && !string.IsNullOrEmpty(igConfig.SystmOneIM1LiveKey))
                {
                    SystmOneLiveOverride = igConfig.SystmOneIM1LiveKey;
                }
            }

            switch (type)
            {
                case Config.ClinicalSystemType.Web:
                    if (test)
                    {
                        if (!String.IsNullOrEmpty(EmisWebTestOverride))
                        {
                            return EmisWebTestOverride;
                        }
                        return EMIS_WEB_TEST_KEY;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(EmisWebLiveOverride))
                        {
                            return EmisWebLiveOverride;
                        }
                        return EMIS_WEB_LIVE_KEY;
                    }
                case Config.ClinicalSystemType.PCS:
                    if (test)
                    {
                        if (!String.IsNullOrEmpty(EmisPcsTestOverride))
                        {
                            return EmisPcsTestOverride;
                        }
                        return EMIS_PCS_TEST_KEY;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(EmisPcsLiveOverride))
                        {
                            return EmisPcsLiveOverride;
                        }
                        return EMIS_PCS_LIVE_KEY;
                    }
                case Config.ClinicalSystemType.SystmOne:
                    if (test)
                    {
                        if (!String.IsNullOrEmpty(SystmOneTestOverride))
                        {
                            return SystmOneTestOverride;
                        }
                        return SYSTMONE_TEST_KEY;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(SystmOneLiveOverride))
                        {
                            return SystmOneLiveOverride;
                        }
                        return SYSTMONE_LIVE_KEY;
                    }
            }

            Logger.LogError("Unsupported clinical system key requested");
            return string.Empty;
        }

        /// <summary>
        /// Configures the started subprocess. If it is already initialised it calls callback(true).
        /// If a set-up is in progress and not forced it calls callback(false). Otherwise it reloads
        /// the key overrides, maps the system name to a ClinicalSystemAsync type, gathers server,
        /// org and key settings with remote overrides, and calls InitClinicalSystem. Only the
        /// response "true" marks it initialised. Both failure responses clear the flags and call
        /// callback(false), and the exception response also shows a status dialog.
        /// </summary>
        [LogData]
        public static void InitAsync(Action<bool> callback, Action<Exception> exceptionHandler, bool skipInProgressCheck = false)
        {
            if (_asyncInitialized == true)
            {
                RLog.Debug("InitAsync: Already initialized");
                callback(true);
                return;
            }

            if (_asyncInProgress == true && skipInProgressCheck == false)
            {
                RLog.Debug("InitAsync: Call already in progress");
                callback(false);
                return;
            }          

            //To enable temporary access to EMIS/S1 test/live API key customisation.
            EmisWebTestOverride = ResourceManager.GetResourceString("clinical_system_web_test_override", "");
            EmisWebLiveOverride = ResourceManager.GetResourceString("clinical_system_web_live_override", "");
            EmisPcsTestOverride = ResourceManager.GetResourceString("clinical_system_pcs_test_override", "");
            EmisPcsLiveOverride = ResourceManager.GetResourceString("clinical_system_pcs_live_override", "");
            SystmOneTestOverride = ResourceManager.GetResourceString("clinical_system_systmone_test_override", "");
            SystmOneLiveOverride = ResourceManager.GetResourceString("clinical_system_systmone_live_override", "");
            

            ClinicalSystemAsync.ClinicalSystemType system;
            string systemText = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "");
            if (!string.IsNullOrEmpty(TemporaryClinicalSystemOverride))
            {
                systemText = TemporaryClinicalSystemOverride;
            }

            string apikey = String.Empty;
            // An empty name, "Web", and any unrecognised text all select Emis.
            if (String.IsNullOrEmpty(systemText) || systemText == "Web")
            {
                system = ClinicalSystemAsync.ClinicalSystemType.Emis;
            }
            else if (systemText == "PCS")
            {
                system = ClinicalSystemAsync.ClinicalSystemType.PCS;
            }
            else if (systemText == "SystmOne")
            {
                system = ClinicalSystemAsync.ClinicalSystemType.SystmOne;
            }
            else if (systemText == "Vision")
            {
                system = ClinicalSystemAsync.ClinicalSystemType.Vision;
            }
            else if (systemText == "LocalFile")
            {
                system = ClinicalSystemAsync.ClinicalSystemType.LocalFile;
            }
            else if (systemText == "RemoteEmis")
            {
                system = ClinicalSystemAsync.ClinicalSystemType.RemoteEmis;
            }
            else
            {
                system = ClinicalSystemAsync.ClinicalSystemType.Emis;
            }

            String tripServer = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "");
            String server = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebServer, "");
            String cdbNumber = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebOrgId, "");
            // if this is an emis web we will use the CDB number that is associated with the practice because TPP and EMIS use their orgIds differently.
            if (system == ClinicalSystemAsync.ClinicalSystemType.Emis && string.IsNullOrEmpty(cdbNumber)) {
                cdbNumber = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, "");
            }
            String username = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebUsername, "");
            String password = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebPassword, "");

            // PCS replaces the org and server values with the database and server saved by
            // UpdatePCSSettings.
            if (system == ClinicalSystemAsync.ClinicalSystemType.PCS)
            {
                cdbNumber = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalPcsDatabase, "");
                server = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalPcsServer, "");
            }

            bool useIM1 = false;
            useIM1 = IGPRConfig.GetInstance("").EmisWebUseIm1;            

            // Remote settings are read only when IM1 is not already on locally. "UseIM1" can turn
            // it on, and "EmisInteropOverride" replaces the server with a trimmed, lower-cased
            // value.
            if(!useIM1)
            {
                IGPRConfig.TryGetRemoteSettingsValue("UseIM1", (string val) => {
                    useIM1 = (val.Trim().ToLower() == "true");
                });

                IGPRConfig.TryGetRemoteSettingsValue("EmisInteropOverride", (string val) => {
                    server = val.Trim().ToLower();
                });
            }

          
            // A remote "EmisPcsDatabase" value replaces the org number for every system type,
            // trimmed and lower-cased. This happens before the test-or-live choice below reads it.
            IGPRConfig.TryGetRemoteSettingsValue("EmisPcsDatabase", (string val) => {
                cdbNumber = val.Trim().ToLower();
            });

            Logger.LogDebug("CDB: " + cdbNumber);

            switch (system)
            {
                case ClinicalSystemAsync.ClinicalSystemType.Emis:
                    // These two CDB numbers select the web test key, and every other value selects
                    // live.
                    if (cdbNumber == "29392" || cdbNumber == "28824")
                    {
                        Logger.LogDebug("Using web test key");
                        apikey = GetApiKey(Config.ClinicalSystemType.Web, true);
                    }
                    else
                    {
                        Logger.LogDebug("Using web live key");
                        apikey = GetApiKey(Config.ClinicalSystemType.Web, false);
                    }
                    break;
                case ClinicalSystemAsync.ClinicalSystemType.PCS:
                    if (cdbNumber == "30251" || cdbNumber == "BLUE" || cdbNumber == "EMIS30251") // CDB 30251 is shared by all practices
                    {
                        Logger.LogDebug("Using PCS test key");
                        apikey = GetApiKey(Config.ClinicalSystemType.PCS, true);
                    }
                    else
                    {
                        Logger.LogDebug("Using PCS live key");
                        apikey = GetApiKey(Config.ClinicalSystemType.PCS, false);
                    }
                    break;
                case ClinicalSystemAsync.ClinicalSystemType.SystmOne:
                    if (Config.SystmOneTestSystem)
                    {
                        Logger.LogDebug("Using SystmOne test key");
                        apikey = GetApiKey(Config.ClinicalSystemType.SystmOne, true);
                    }
                    else
                    {
                        Logger.LogDebug("Using SystmOne live key");
                        apikey = GetApiKey(Config.ClinicalSystemType.SystmOne, false);
                    }

                    // SystmOne sends a per-install device Id in the server slot. The first start
                    // generates one from a new GUID and saves it, so later starts reuse it.
                    string deviceId = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalTppDeviceId, "");
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        deviceId = Guid.NewGuid().ToString();
                        Logger.LogVerbose("New SystmOne install - generated Device Id: " + deviceId);
                        Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.ClinicalTppDeviceId, deviceId);
                    }
                    server = deviceId;
                    break;
                case ClinicalSystemAsync.ClinicalSystemType.Vision:
                    server = ""; // we need to blank this so the gateway doesn't use the trip.server value instead.
                    break;
                case ClinicalSystemAsync.ClinicalSystemType.RemoteEmis:
                    // RemoteEmis takes its org number and server from the default service instead
                    // of the local settings.
                    var service = Service.GetService("");
                    cdbNumber = service.PracticeId;
                    server = service.Server;
                    break;
            }

            // IM1 mode replaces the type, server and key. It packs the ODS code, certificate
            // password and certificate into the org slot, joined by commas in that order.
            if (system == ClinicalSystemAsync.ClinicalSystemType.Emis && useIM1)
			{
				// use IM1 api key
				system = ClinicalSystemAsync.ClinicalSystemType.EmisIM1;

				// get the DSA and sspinopkcs12 details.
				String dspCertificate = IGPRConfig.GetInstance("").EmisWebIm1Certificate;
				String dspCertificatePassword = IGPRConfig.GetInstance("").EmisWebIm1Password;

				// get the remaining details.
				String ods = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebIm1Ods, "");
				server = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebIm1Server, "");
				cdbNumber = ods + "," + dspCertificatePassword + "," + dspCertificate;
				apikey = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebIm1User, "");
			}

            bool enableDebugLog = false;

            if(MainDlg.Instance().EngineerAccess)
            {
                enableDebugLog = MainDlg.Instance().EngineerAccess;
            }

            // CLINICAL LOGGING - If this is set in the remote settings, this is the last time we will be detecting it
            IGPRConfig.TryGetRemoteSettingsValue("ClinicalLog", (res) => {
                if(res.ToLower() == "true")
                {
                    Logger.Log("Enabled clinical logging from server setting");
                    enableDebugLog = true;
                }
            });

            _clinicalSystemAsync.InitClinicalSystem(system,
                apikey, 
                cdbNumber,
                server,
                new Action<string>(
                    delegate(string response)
                    {
                        // Only the exact text "true" counts as success; any other response,
                        // including an empty one, is treated as a failure.
                        if (response == "true")
                        {
                            Logger.LogVerbose("Response from subprocess: " + response);
                            _asyncInProgress = false;
                            _asyncInitialized = true;
                            callback(true);
                        }
                        else
                        {
                            Logger.LogError("Exception from subprocess - Likely endpointnotfound");
                            _asyncInProgress = false;
                            _asyncInitialized = false;
                            callback(false);
                        }
                    }
                ), 
                new Action<Exception>(
                    delegate(Exception ex)
                    {
                        Logger.LogError("Exception from subprocess: " + ex.ToString());
                        _asyncInProgress = false;
                        _asyncInitialized = false;
                        StatusDlg.Display(ex);
                        callback(false);
                    }
                ), 
                (MainDlg.Instance() != null && MainDlg.Instance().EngineerAccess == true)
            );
        }

        /// <summary>
        /// Blocks the calling thread, polling every aInterval milliseconds (1000 by default), until
        /// no bulk update worker is busy. It returns at once when no worker exists.
        /// </summary>
        public static void WaitToComplete(int aInterval = 1000)
        {
            while (iWorker != null && iWorker.IsBusy)
            {
                Thread.Sleep(aInterval);
            }
        }

        /// <summary>
        /// Support to detect deceased codes before the code lookup dictionaries are programmatically updated.
        /// </summary>
        private static bool IsDeceasedCode(string code)
        {
            // Compares the code with a fixed set of exact values and prefixes. Both comparisons
            // are case-sensitive.
            return (code == "8HG.." || code.StartsWith("22J") || code.StartsWith("94") || code.StartsWith("R21") || code == "R2..." || code == "XM01Y");
        }

        /// <summary>
        /// A configured term ending in % matches item terms that start with the rest of it,
        /// case-sensitively; every % is stripped, not only the last one. Any other term must match
        /// the whole item term, ignoring case. Example: "abc%" matches "abcdef" but not "ABCdef",
        /// while "abc" matches "ABC". An empty configured term matches nothing.
        /// </summary>
        private static bool CheckTerm(string configTerm, string itemTerm)
        {
            if (!string.IsNullOrEmpty(configTerm))
            {
                if (configTerm.EndsWith("%") && itemTerm.StartsWith(configTerm.Replace("%", "")))
                {
                    return true;
                }
                else if (!configTerm.EndsWith("%") && itemTerm.Equals(configTerm, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the journal and returns true at the first item that indicates death. With no
        /// configured DeceasedCodes, an item counts when its code or map code passes IsDeceasedCode
        /// under the "READ2" or "CTV3" scheme. With configured codes, the code or map code must
        /// start with a configured code under the same scheme. When that entry has a term, the
        /// item's term must also pass CheckTerm.
        /// </summary>
        public static bool PatientIsDeceasedFromReadCode(Patient aPatient)
        {
            if (IGPRConfig.GetInstance("").DeceasedCodes == null || !IGPRConfig.GetInstance("").DeceasedCodes.Any())
            {
                foreach (Item item in aPatient.Journal.SortedList())
                {
                    if (IsDeceasedCode(item.Code.Value))
                    {
                        if (item.Scheme == "READ2" || item.Scheme == "CTV3")
                        {
                            return true;
                        }
                    }
                    if (IsDeceasedCode(item.MapCode.Value))
                    {
                        if (item.MapScheme.Value == "READ2" || item.MapScheme.Value == "CTV3")
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                List<DeceasedCode> deceasedCodes = IGPRConfig.GetInstance("").DeceasedCodes;
                foreach (Item item in aPatient.Journal.SortedList())
                {
                    foreach (DeceasedCode d in deceasedCodes)
                    {
                        // An entry with a term rejects items whose term does not match before any
                        // code is compared, then moves on to the next configured entry.
                        if (!String.IsNullOrEmpty(d.Term))
                        {
                            if (!CheckTerm(d.Term, item.Term.Value))
                            { 
                                continue;
                            }
                            if(item.Code.Value.StartsWith(d.Code) && item.Scheme == d.Scheme)
                            {
                                return true;
                            }
                            if (item.MapCode.Value.StartsWith(d.Code) && item.MapScheme.Value == d.Scheme)
                            {
                                return true;
                            }
                        } else
                        {
                            if (item.Code.Value.StartsWith(d.Code) && item.Scheme == d.Scheme)
                            {
                                return true;
                            }
                            if (item.MapCode.Value.StartsWith(d.Code) && item.MapScheme.Value == d.Scheme)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
