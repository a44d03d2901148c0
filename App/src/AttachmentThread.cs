/*
 * Downloads a patient's waiting attachments on a BackgroundWorker, turns each into page images,
 * optionally runs OCR and dictionary highlighting, and reports each step back through optional
 * callbacks. Start records the request and patient, raises the started callback on the main
 * window's dispatcher, then runs _worker_DoWork, which takes attachments in SortedList order.
 * Attachments whose download yields one file or a string are finished in a first pass. Attachments
 * that arrive as several files are set aside and, in a second pass, split into one attachment per
 * file through DuplicateAttachment. Pause, Unpause, ShouldDownloadContinueCheck and StopAndCleanup
 * let callers hold or stop a run.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using Atalasoft.Ocr.Tesseract;

    using ExtractCore;
    using ExtractCore.Clinical;
    using ExtractCore.Patient;
    using ExtractCore.Patient.Extract;
    using ExtractCore.Utility;

    /// <summary>
    /// One instance can be started repeatedly: each Start calls Initialize again, builds a new
    /// worker and takes the request's patient, and the completed handler sets the patient back to
    /// null.
    /// </summary>
    public class AttachmentThread
    {
        #region Fields
        /// <summary>
        /// Replaced by each Start; StopAndCleanup cancels through it, and DoWork and
        /// PopulateAttachmentData poll its CancellationPending flag.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// The attachment callbacks are invoked from _worker_ProgressChanged according to the
        /// progress event type, and each one is skipped when null.
        /// </summary>
        private Action<Attachment> _attachmentUnsetCallback;

        private Action<Attachment, bool> _attachmentCompletedCallback;

        private Action<Attachment> _attachmentStartedCallback;

        private Action<bool> _downloadCompletedCallback;

        private Action _downloadStartedCallback;

        /// <summary>
        /// Polled in the first pass before each attachment and again after each download; returning
        /// false ends the run through OperationCanceledException.
        /// </summary>
        private Func<bool> _shouldContinue;

        /// <summary>
        /// Patient whose Attachments collection is processed and extended with duplicates; set in
        /// Start and cleared when the worker completes.
        /// </summary>
        private Patient _p;

        private App.WebService.Request _request;

        /// <summary>
        /// Handed to highlighting in DoWork; it is assigned only through SetRedacter.
        /// </summary>
        private Redacter _redacter;

        /// <summary>
        /// Read from Config in Initialize; decides in GetAttachmentFileData whether data arrives as
        /// files on disk or as one string.
        /// </summary>
        private Config.ClinicalSystemType _system;

        /// <summary>
        /// While true, the first pass waits between attachments and an access-denied download waits
        /// before retrying. Pause sets it, PopulateAttachmentData also sets it on access denied,
        /// and only Unpause clears it.
        /// </summary>
        private bool _paused;

        private bool _callbackSetup;

        /// <summary>
        /// True from the start of DoWork until the completed handler runs.
        /// </summary>
        private bool _downloadRunning;

        /// <summary>
        /// Cache that conversion and OCR write into, and that the cancellation handler clears for
        /// unfinished attachments.
        /// </summary>
        private AttachmentCache _attachmentCache;

        /// <summary>
        /// A new engine is created by Initialize at every Start.
        /// </summary>
        private Tesseract3Engine _ocrEngine;
        #endregion

        public Tesseract3Engine OcrEngine => this._ocrEngine;

        /// <summary>
        /// Called by Start before each run, so the configured system type and a fresh OCR engine
        /// are picked up for every run.
        /// </summary>
        public void Initialize()
        {
            this._system = Config.ClinicalSystem();
            this._ocrEngine = Ocr.InitializeOcrEngine();
        }

        #region Properties

        public bool CallbacksSetup
        {
            get => this._callbackSetup;
            set => this._callbackSetup = value;
        }

        public bool DownloadRunning => this._downloadRunning;

        public Func<bool> ShouldDownloadContinueCheck
        {
            get => this._shouldContinue;
            set => this._shouldContinue = value;
        }

        public Action DownloadStartedCallback
        {
            get => this._downloadStartedCallback;
            set => this._downloadStartedCallback = value;
        }

        public Action<Attachment, bool> AttachmentCompletedCallback
        {
            get => this._attachmentCompletedCallback;
            set => this._attachmentCompletedCallback = value;
        }

        public Action<Attachment> AttachmentUnsetCallback
        {
            get => this._attachmentUnsetCallback;
            set => this._attachmentUnsetCallback = value;
        }

        public Action<Attachment> AttachmentStartedCallback
        {
            get => this._attachmentStartedCallback;
            set => this._attachmentStartedCallback = value;
        }

        public Action<bool> DownloadCompletedCallback
        {
            get => this._downloadCompletedCallback;
            set => this._downloadCompletedCallback = value;
        }
        public Action<int, String> DownloadProgressCallback { get; set; }


        #endregion

        #region Constructors and tear-down

        /// <summary>
        /// Only the cache is stored here; the redacter used for highlighting comes from
        /// SetRedacter.
        /// </summary>
        public AttachmentThread(AttachmentCache cache, Redacter redacter = null)
        {
            this._attachmentCache = cache;
        }

        public void SetRedacter(Redacter redacter)
        {
            this._redacter = redacter;
        }

        /// <summary>
        /// r.Patient must be non-null because DoWork reads its Attachments. Dispatcher.Invoke is
        /// synchronous, so the started callback has finished on the UI thread before the worker
        /// begins.
        /// </summary>
        public void Start(App.WebService.Request r)
        {
            this.Initialize();

            this._p = r.Patient;
            this._request = r;

            this._worker = new BackgroundWorker();
            this._worker.DoWork += this._worker_DoWork;
            this._worker.RunWorkerCompleted += this._worker_RunWorkerCompleted;
            this._worker.ProgressChanged += this._worker_ProgressChanged;
            // Both flags are needed: BackgroundWorker throws InvalidOperationException from
            // ReportProgress without WorkerReportsProgress and from CancelAsync without
            // WorkerSupportsCancellation.
            this._worker.WorkerReportsProgress = true;
            this._worker.WorkerSupportsCancellation = true;

            MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    this._downloadStartedCallback?.Invoke();
                }
            );

            this._worker.RunWorkerAsync();
        }

        /// <summary>
        /// Dispatches an AttachmentThreadProgress to the callback for its event type; any other
        /// UserState value is ignored.
        /// </summary>
        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!(e.UserState is AttachmentThreadProgress threadProgress))
            {
                return;
            }

            if (threadProgress.EventType == AttachmentProgressEvent.DownloadStarted)
            {
                this._attachmentStartedCallback?.Invoke(threadProgress.Attachment);
                return;
            }

            if (threadProgress.EventType == AttachmentProgressEvent.DownloadFinished)
            {
                // SkipProgressUpdate is set true only for the extra attachments created from a
                // multi-file download.
                this._attachmentCompletedCallback?.Invoke(threadProgress.Attachment, threadProgress.SkipProgressUpdate);
                return;
            }

            if (threadProgress.EventType == AttachmentProgressEvent.None)
            {
                this._attachmentUnsetCallback?.Invoke(threadProgress.Attachment);
            }
        }

        /// <summary>
        /// Runs after DoWork returns, including after cancellation, because DoWork catches every
        /// exception. It passes _requiresRefresh to the completed callback, which is true when any
        /// attachment was split so new attachments were added to the patient.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._downloadRunning = false;
            this._downloadCompletedCallback?.Invoke(_requiresRefresh);
            this._p = null;
        }

        /// <summary>
        /// Static, so one value is shared by every instance; DoWork resets it to false at the start
        /// of each run.
        /// </summary>
        private static bool _requiresRefresh = false;

        #endregion

        /// <summary>
        /// Result of PopulateAttachmentData: Error marks a failed download, and AttachmentStreams
        /// holds the opened files for file-based systems or null otherwise.
        /// </summary>
        private class PopulateAttachmentStatus
        {
            public bool Error;

            public List<Stream> AttachmentStreams;
        }

        /// <summary>
        /// Unnamed static mutex shared by every instance in the process, so at most one
        /// PopulateAttachmentData call runs at a time across all AttachmentThread objects.
        /// </summary>
        private static Mutex _downloadMutex = new Mutex();

        /// <summary>
        /// Fills the attachment's data in one of four ways: empty when DocumentId is missing or no
        /// files come back, a byte buffer when exactly one file is returned, a string in FileData
        /// for other system types, or nothing at all when two or more files come back. In that last
        /// case the open streams are handed back through systmOneStreams for the caller to split.
        /// </summary>
        private void GetAttachmentFileData(ClinicalSystemAsync system, Attachment a, out List<Stream> systmOneStreams)
        {
            systmOneStreams = null;

            if (string.IsNullOrEmpty(a.DocumentId))
            {
                RLog.Log("Warning - Attachment with missing documentid " + a.Id + ", " + a.Date);
                a.FileData = string.Empty;
                a.FileDataReal = null;
                a.FileDataRealLength = 0;
                return;
            }

            // For these two system types the clinical system returns file paths, and each file is
            // opened for reading; the streams are left open and returned to the caller.
            if (this._system == Config.ClinicalSystemType.LocalFile || this._system == Config.ClinicalSystemType.SystmOne)
            {
                var filenames = system.GetAttachmentStreamsSync(this._p.Id, a);

                systmOneStreams = new List<Stream>();

                foreach (var filename in filenames)
                {
                    var baseStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    systmOneStreams.Add(baseStream);
                }

                if (!systmOneStreams.Any())
                {
                    a.FileData = string.Empty;
                    a.FileDataReal = null;
                    a.FileDataRealLength = 0;
                    return;
                }

                if (systmOneStreams.Count() == 1)
                {
                    var ms = new MemoryStream();
                    systmOneStreams[0].CopyTo(ms);

                    if (this._system == Config.ClinicalSystemType.LocalFile)
                    {
                        // The LocalFile content is Base64 text. It is read as UTF-8 using only
                        // ms.Length bytes, because GetBuffer can return a larger array than the
                        // data, and then decoded; a file holding AQID yields the three bytes 1, 2,
                        // 3.
                        a.FileDataReal = Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length));
                        a.FileDataRealLength = a.FileDataReal.Length;
                    }
                    else
                    {
                        try
                        {
                            // GetBuffer avoids a copy, but the array may be longer than the data,
                            // so FileDataRealLength, not the array length, is the count of valid
                            // bytes.
                            a.FileDataReal = ms.GetBuffer();
                            a.FileDataRealLength = (int)ms.Length;
                        }
                        catch
                        {
                            // We must have a larger than Int32 memory stream. Let's try a slower operation
                            a.FileDataReal = ms.ToArray();
                            a.FileDataRealLength = (int)ms.Length;
                        }
                    }
                }
                else
                {
                    // Do nothing - we need to trigger a page by page population instead later
                    GC.Collect();
                    return;
                }
            }
            else
            {
                // Other system types return the document as a string, stored in FileData;
                // FileDataReal is not set on this path.
                string data = system.GetAttachmentSync(this._p.Id, a);
                a.FileData = data;
                data = string.Empty;
            }

            GC.Collect();
        }

        /// <summary>
        /// Wraps GetAttachmentFileData and turns failures into Error = true after logging. An
        /// ExtractException with the exact access-denied text instead pauses this thread until
        /// Unpause, then retries. Cancellation while waiting throws OperationCanceledException out
        /// of the catch block to DoWork. Because DoWork holds _downloadMutex around this call,
        /// other instances also wait for the whole pause.
        /// </summary>
        private PopulateAttachmentStatus PopulateAttachmentData(ClinicalSystemAsync system, Attachment a)
        {
            try
            {
                List<Stream> streams;
                this.GetAttachmentFileData(system, a, out streams);
                return new PopulateAttachmentStatus { Error = false, AttachmentStreams = streams };
            }
            catch (ExtractException eEx)
            {
                // Matched on the exact message text, so the branch depends on that wording staying
                // the same.
                if (eEx.Message == "Emis access denied")
                {
                    this._paused = true;
                    while (this._paused)
                    {
                        Thread.Sleep(1000);

                        if (this._worker.CancellationPending)
                        {
                            throw new OperationCanceledException();
                        }
                    }

                    // Recursive retry; each further access-denied error pauses again before the
                    // next attempt.
                    return this.PopulateAttachmentData(system, a);
                }

                RLog.Log("Extract exception downloading attachment. Clinical system error?");
                RLog.Log("Attachment id: " + a.Id + " - " + a.Date.ToShortDateString());
                RLog.Debug(eEx.ToString());
                return new PopulateAttachmentStatus { Error = true };
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException eCof)
            {
                RLog.Log("Exception in subprocess, restarting subprocess");
                RLog.Debug(eCof.ToString());
                // A faulted service channel restarts the async clinical system process before this
                // attachment is reported as failed.
                TripThread.RestartAsyncClinicalSystem(true);
                return new PopulateAttachmentStatus { Error = true };
            }
            catch (Exception ex)
            {
                RLog.Log("Unknown exception downloading attachment");
                RLog.Log("Attachment id: " + a.Id + " - " + a.Date.ToShortDateString());
                RLog.Debug(ex.ToString());
                return new PopulateAttachmentStatus { Error = true };
            }
        }

        /// <summary>
        /// Builds a sibling of a for file i of a multi-file download, copying its descriptive
        /// fields but not its file data, and sets it to WAITING_TO_DOWNLOAD. The copy is added to
        /// the patient's Attachments and Journal, and to a's parent's Items when FindParent returns
        /// one.
        /// </summary>
        private static Attachment DuplicateAttachment(Patient p, Attachment a, int i)
        {
            Attachment newAttachment = new AttachmentExtract();
            newAttachment.Code = a.Code;
            newAttachment.Date = a.Date;
            newAttachment.DateEntered = a.DateEntered;
            newAttachment.DateFormat = a.DateFormat;
            newAttachment.DocumentId = a.DocumentId;
            newAttachment.DownloadStatus = AttachmentDownloadStatus.WAITING_TO_DOWNLOAD;
            newAttachment.Extension = a.Extension;
            newAttachment.Filename = a.Filename;
            newAttachment.Filepath = a.Filepath;
            newAttachment.FreeText = a.FreeText;
            newAttachment.Header = a.Header;

            // With Id A7, i = 2 gives A7_2, while i = 0 keeps A7; DoWork only calls this for i of
            // 1 or more.
            if (i > 0)
            {
                // Addyd an index to the new Id to ensure sort order stabillity
                newAttachment.Id = $"{a.Id}_{i}";
            }
            else
            {
                newAttachment.Id = a.Id;
            }
            newAttachment.MapCode = a.MapCode;
            newAttachment.MapScheme = a.MapScheme;
            newAttachment.PatientId = a.PatientId;

            foreach (string problemLinkId in a.ProblemLinkIds)
            {
                newAttachment.ProblemLinkIds.Add(problemLinkId);
            }

            newAttachment.Scheme = a.Scheme;
            newAttachment.Term = a.Term;
            newAttachment.TermIdCode = a.TermIdCode;
            newAttachment.TermIdMapCode = a.TermIdMapCode;
            newAttachment.TermIdMapScheme = a.TermIdMapScheme;
            newAttachment.TermIdScheme = a.TermIdScheme;
            newAttachment.TermIdTerm = a.TermIdTerm;
            newAttachment.Unlinked = a.Unlinked;
            newAttachment.User = a.User;

            p.Attachments.Add(newAttachment);
            p.Journal.Add(newAttachment);

            var parent = a.FindParent(p);
            parent?.Items.Add(newAttachment);

            return newAttachment;
        }

        /// <summary>
        /// Runs on the worker thread. The first pass downloads each waiting attachment under the
        /// mutex, converts it, and optionally OCRs and highlights it, reporting started and
        /// finished events. Multi-file downloads skip the OCR and finish steps in the first pass
        /// and are finished per file in the second. Cancellation from any source reaches the
        /// OperationCanceledException handler; any other exception ends the run without further
        /// action.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // One clinical system connection serves every download in this run.
            var asyncClinicalSystem = TripThread.CreateAsyncClinicalSystem(false);

            Thread.Sleep(1000); // This is required due to TPP's terminal services rubbish

            _requiresRefresh = false;

            // Set here on the worker thread, so DownloadRunning stays false until DoWork has
            // actually started.
            this._downloadRunning = true;
            try
            {
                var attachmentStreamsDictionary = new Dictionary<Attachment, List<Stream>>();
                // High-resolution OCR is the default, and the practice's OcrLowRes setting turns
                // it off. The flag selects the last two arguments of the first
                // ConvertFile_InProcess call and whether the later full-resolution conversion
                // runs.
                bool ocrHighRes = true;

                if (Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.OcrLowRes, false))
                {
                    ocrHighRes = false;
                }

                var ocrOnDownload = Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.OcrOnDownload, true);

                // For manual reports the request's own options replace the practice settings. Here
                // ocrHighRes takes the inverse of the OcrLowRes option value.
                if (this._request.ManualDCReport && this._request.ReportOptionsActual != null && this._request.ReportOptionsActual.Options != null)
                {
                    ocrOnDownload = this._request.ReportOptionsActual.Options.OcrOnDownload;
                    ocrHighRes = !this._request.ReportOptionsActual.Options.OcrLowRes;
                }

                // Only WAITING_TO_DOWNLOAD attachments are taken, so ones already downloaded, or
                // left DOWNLOADING by an earlier run, are skipped.
                foreach (var a in this._p.Attachments.SortedList().Where(a => a.DownloadStatus == AttachmentDownloadStatus.WAITING_TO_DOWNLOAD))
                {
                    // A null delegate counts as continue, because null == false is false for a
                    // nullable bool.
                    if (this.ShouldDownloadContinueCheck?.Invoke() == false)
                    {
                        throw new OperationCanceledException();
                    }

                    // Pause holds here between attachments, polling every 500 ms; only worker
                    // cancellation breaks out while paused, and ShouldDownloadContinueCheck is not
                    // consulted until the loop resumes.
                    while (this._paused)
                    {
                        Thread.Sleep(500);

                        // check to see if we have been cancelled, if so throw OperationCanceledException
                        if (this._worker.CancellationPending)
                        {
                            throw new OperationCanceledException();
                        }
                    }

                    // Reported for every attachment, whether or not it is cached.
                    this._worker.ReportProgress(0, new AttachmentThreadProgress { EventType = AttachmentProgressEvent.DownloadStarted, Attachment = a });

                    // Cached attachments skip download and conversion but still reach the
                    // DOWNLOADED branch below, where OCR and the full-resolution conversion still
                    // run.
                    if (!a.IsCached)
                    {
                        // This status lets the cancellation handler find and clear the attachment
                        // if the run stops before it completes.
                        a.DownloadStatus = AttachmentDownloadStatus.DOWNLOADING;

                        // Download the attachment and convert it to a png so that...

                        // Until a fix to the Emis API for the download behaviour is implemented, only allow one
                        // download at a time..
                        _downloadMutex.WaitOne();
                        // The mutex is released in finally on the same thread that took it, so an
                        // exception or cancellation inside the download still frees it for other
                        // instances.
                        PopulateAttachmentStatus populationResult;
                        try
                        {
                            // --> it can be viewed in the request form
                            populationResult = this.PopulateAttachmentData(asyncClinicalSystem, a);
                        }
                        finally
                        {
                            _downloadMutex.ReleaseMutex();
                        }

                        if (this.ShouldDownloadContinueCheck?.Invoke() == false)
                        {
                            throw new OperationCanceledException();
                        }

                        // A failed download gets an error document, stored as Base64 RTF in
                        // FileData, plus a FailureReason, and is then converted below like a
                        // single-file result; the FailureReason keeps its pages from being ticked.
                        if (populationResult.Error)
                        {
                            a.FileDataReal = null;
                            a.FileDataRealLength = 0;
                            a.FileData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Ocr.GetClinicalSystemErrorRtf(a.Filename.Value)));
                            a.FailureReason = "Document does not exist in clinical system";
                        }

                        // Two or more files: the attachment is queued for the second pass, and the
                        // completed callback will report that new attachments were added.
                        if (!populationResult.Error && populationResult.AttachmentStreams != null && populationResult.AttachmentStreams.Count > 1)
                        {
                            // Set to the side for later processing
                            attachmentStreamsDictionary.Add(a, populationResult.AttachmentStreams);
                            _requiresRefresh = true;
                        }
                        else
                        {
                            // Reached for string data, a single file, no files, or an error.
                            Ocr.ConvertFile_InProcess(a, this._attachmentCache, true, null, this._request, null, !ocrHighRes, ocrHighRes);

                            // This shouldn't be required as it will be set when viewing, but including it here just in case

                            if (string.IsNullOrEmpty(a.FailureReason))
                            {
                                for (int i = 0; i < a.PageCount; i++)
                                {
                                    a.SetPageTicked(i);
                                }
                            }
                        }
                    }

                    // Queued multi-file attachments are not marked DOWNLOADED, OCRed or reported
                    // finished here; the second pass does that for each file.
                    if (!attachmentStreamsDictionary.ContainsKey(a))
                    {
                        a.DownloadStatus = AttachmentDownloadStatus.DOWNLOADED;

                        // Now process the page for OCR
                        if (ocrOnDownload)
                        {
                            // With low-resolution OCR the attachment is marked cached before OCR;
                            // with high-resolution OCR it stays uncached until after the
                            // full-resolution conversion.
                            if (!ocrHighRes)
                            {
                                a.IsCached = true;
                            }

                            Ocr.OcrAttachment(this._ocrEngine, a, this._attachmentCache, 0, 0, sender as BackgroundWorker, true, null);

                            // Perform the highlighting after..
                            var results = new Dictionary<int, OcrPageResults>();

                            var categories = new HashSet<RedactionDictionaryCategory>();

                            // Manual reports take the request's chosen dictionary categories; all
                            // other requests highlight the five categories listed below.
                            if (this._request.ManualDCReport)
                            {
                                categories = this._request.CreateReportOptions.DictionaryCategories;
                            }
                            else
                            {
                                categories.Add(RedactionDictionaryCategory.Names);
                                categories.Add(RedactionDictionaryCategory.PracticeDictionary);
                                categories.Add(RedactionDictionaryCategory.PracticeManual);
                                categories.Add(RedactionDictionaryCategory.Sensitive);
                                categories.Add(RedactionDictionaryCategory.ThirdParty);
                            }

                            // Highlight with fuzzy enabled
                            Ocr.HighlightAttachmentAndSave(this._request, a, ref results, categories, this._redacter, false, true);
                        }

                        // OK, and finally convert to full res if thats all we want to do
                        if (ocrHighRes)
                        {
                            Ocr.ConvertFile_InProcess(a, this._attachmentCache, true, null, this._request, null, true, false);
                        }

                        a.IsCached = true;
                        this._worker.ReportProgress(0, new AttachmentThreadProgress { EventType = AttachmentProgressEvent.DownloadFinished, Attachment = a });
                    }

                    // Checked after each attachment as well, so CancelAsync takes effect between
                    // attachments or while paused.
                    if (this._worker.CancellationPending)
                    {
                        throw new OperationCanceledException();
                    }
                }

                // Second pass: file i becomes attachment i, where index 0 reuses the original and
                // later indexes get new duplicates, so three files for Id A7 give A7, A7_1 and
                // A7_2. This pass has no cancellation, pause or continue checks of its own.
                foreach (var kvp in attachmentStreamsDictionary)
                {
                    var a = kvp.Key;
                    var attachmentStreams = kvp.Value;

                    for (int i = 0; i < attachmentStreams.Count; i++)
                    {
                        Attachment ax;

                        if (i != 0)
                        {
                            ax = DuplicateAttachment(this._p, a, i);
                        }
                        else
                        {
                            ax = a;
                        }

                        // Each source stream is copied into memory and then disposed, and the
                        // buffer with its valid length becomes the attachment's data, as on the
                        // single-file path.
                        using (var baseStream = new MemoryStream())
                        {
                            attachmentStreams[i].CopyTo(baseStream);

                            try
                            {
                                ax.FileDataReal = baseStream.GetBuffer();
                                ax.FileDataRealLength = (int)baseStream.Length;
                            }
                            catch
                            {
                                // We must have a larger than Int32 memory stream. Let's try a slower operation
                                ax.FileDataReal = baseStream.ToArray();
                                ax.FileDataRealLength = (int)baseStream.Length;
                            }

                            attachmentStreams[i].Dispose();
                        }

                        Ocr.ConvertFile_InProcess(ax, this._attachmentCache, true, null, this._request, null, !ocrHighRes, ocrHighRes);

                        // This shouldn't be required as it will be set when viewing, but including it here just in case
                        if (string.IsNullOrEmpty(ax.FailureReason))
                        {
                            for (int j = 0; j < ax.PageCount; j++)
                            {
                                ax.SetPageTicked(j);
                            }
                        }

                        ax.DownloadStatus = AttachmentDownloadStatus.DOWNLOADED;
                        // Ticked follows conversion success: a FailureReason leaves the attachment
                        // unticked and also skips OCR and highlighting below.
                        ax.Ticked = string.IsNullOrEmpty(ax.FailureReason);

                        if (string.IsNullOrEmpty(ax.FailureReason))
                        {
                            // Now process the page for OCR
                            if (ocrOnDownload)
                            {
                                if (!ocrHighRes)
                                {
                                    ax.IsCached = true;
                                }

                                Ocr.OcrAttachment(this._ocrEngine, ax, this._attachmentCache, 0, 0, sender as BackgroundWorker, true, null);

                                // Perform the highlighting after..
                                var results = new Dictionary<int, OcrPageResults>();

                                var categories = new HashSet<RedactionDictionaryCategory>();

                                if (this._request.ManualDCReport)
                                {
                                    categories = this._request.CreateReportOptions.DictionaryCategories;
                                }
                                else
                                {
                                    categories.Add(RedactionDictionaryCategory.Names);
                                    categories.Add(RedactionDictionaryCategory.PracticeDictionary);
                                    categories.Add(RedactionDictionaryCategory.PracticeManual);
                                    categories.Add(RedactionDictionaryCategory.Sensitive);
                                    categories.Add(RedactionDictionaryCategory.ThirdParty);
                                }

                                // Highlight with fuzzy enabled
                                Ocr.HighlightAttachmentAndSave(this._request, ax, ref results, categories, this._redacter, false, true);
                            }
                        }

                        // OK, and finally convert to full res if thats all we want to do
                        if (ocrHighRes)
                        {
                            Ocr.ConvertFile_InProcess(ax, this._attachmentCache, true, null, this._request, null, true, false);
                        }

                        ax.IsCached = true;
                        // SkipProgressUpdate is true for every file after the first, so only the
                        // original attachment is reported as an ordinary finished download.
                        this._worker.ReportProgress(0, new AttachmentThreadProgress { EventType = AttachmentProgressEvent.DownloadFinished, SkipProgressUpdate = i > 0, Attachment = ax });
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Reached from ShouldDownloadContinueCheck returning false, CancelAsync, or
                // cancellation during an access-denied wait. e.Cancel is not set, so
                // RunWorkerCompleted sees a run that was not cancelled. Only attachments still
                // DOWNLOADING are cleared, including ones queued for the second pass, while
                // DOWNLOADED ones keep their data.
                foreach (var a in this._p.Attachments.SortedList().Where(a => a.DownloadStatus == AttachmentDownloadStatus.DOWNLOADING))
                {
                    this._attachmentCache.ClearAttachment(a);
                }
            }
            catch (Exception)
            {
                // Most likely a threading exception because the user has toggled away from the
                // manual request view - do nothing here so that the thread just ends with the garbage
                // collector collecting the datastructures
            }
        }

        /// <summary>
        /// Takes effect at the next check between attachments; the attachment being processed
        /// finishes first.
        /// </summary>
        public void Pause()
        {
            Logger.LogVerbose("Pausing attachment thread");

            this._paused = true;
        }

        /// <summary>
        /// Also ends an access-denied wait in PopulateAttachmentData, which then retries the
        /// download.
        /// </summary>
        public void Unpause()
        {
            Logger.LogVerbose("Unpausing attachment thread");
            this._paused = false;
        }

        /// <summary>
        /// Only requests cancellation and returns at once; the worker stops at its next
        /// CancellationPending check, after which the completed handler runs. Does nothing before
        /// the first Start.
        /// </summary>
        public void StopAndCleanup()
        {
            if (this._worker == null)
            {
                return;
            }

            if (this._worker.IsBusy)
            {
                this._worker.CancelAsync();
            }
        }
    }
}
