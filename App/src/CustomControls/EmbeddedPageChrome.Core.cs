using App.WebService;
using CefSharp;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.CustomControls
{
    /// <summary>
    /// The core the other parts of EmbeddedPageChrome work on: what the host window hands over
    /// (request, definition, attachment cache and thread, page mode and the host's actions), the
    /// callbacks the page registers, the JSON reply form and the list of open report windows.
    /// </summary>
    public partial class EmbeddedPageChrome
    {
        public enum PageMode
        {
            Inbox,
            Setup,
            SSO,
            Remote,
            IM1Login,
            UpdateSuccess,
            Request,
            RequestNoSpace,
            Send,
            IgprFile,
            NewReport,
            Federated
        }

        private Request _request;

        private ReportDefinition _definition;

        private AttachmentCache _attachmentCache;

        private AttachmentThread _attachmentThread;

        private Action<bool> _initReportAction;

        private Action _closeReportAction;

        private Func<Request, bool> _reinitializeAction;

        private Action<string> _setFederatedAction;

        private string _igprFilename;

        private System.Windows.Window _window;

        private bool iDocumentLoaded;

        private JsonConsentData _consentData;

        private List<ChooseFileResult> _stagedAttachments = new List<ChooseFileResult>();

        private Action<Attachment, bool> _attachmentCompletedCallback;

        private Action<Attachment> _attachmentStartedCallback;

        private Action _attachmentDownloadStartedCallback;

        private Action<bool> _attachmentDownloadCompletedCallback;

        public IJavascriptCallback ClosingCallback { get; set; }

        public IJavascriptCallback ContextExitCallback { get; set; }

        public IJavascriptCallback ErrorCallback { get; set; }

        public IJavascriptCallback EngineerPromptCallback { get; set; }

        /// <summary>
        /// The hosts pass null for what their page does not use: the inbox and federated pages
        /// have no request, cache or thread, and only the federated window sets a practice. The
        /// url, mode and title action are not read by any page method.
        /// </summary>
        public EmbeddedPageChrome(string url, Request request, ReportDefinition definition, AttachmentCache cache, AttachmentThread thread, PageMode mode,
            Action<bool> initReport, Action closeReport, Action<string> setTitle, Func<Request, bool> reinitialize, object unused,
            Action<string> setFederatedPractice, string igprFilename)
        {
            _request = request;
            _definition = definition;
            _attachmentCache = cache;
            _attachmentThread = thread;
            _initReportAction = initReport;
            _closeReportAction = closeReport;
            _reinitializeAction = reinitialize;
            _setFederatedAction = setFederatedPractice;
            _igprFilename = igprFilename;
        }

        /// <summary>
        /// The window the page sits in; GetTitle and the attachment page work use its dispatcher.
        /// </summary>
        public System.Windows.Window Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public void SetThread(AttachmentThread thread)
        {
            _attachmentThread = thread;
        }

        public void SetCache(AttachmentCache cache)
        {
            _attachmentCache = cache;
        }

        #region Window List
        public static void AddReportWindow(ReportWindowWpf window)
        {
            lock (Windows)
            {
                Windows.Add(window);
            }
        }

        public static void RemoveReportWindow(ReportWindowWpf window)
        {
            lock (Windows)
            {
                Windows.Remove(window);
            }
        }

        public static void MinimizeAllReportWindows()
        {
            lock (Windows)
            {
                foreach (var window in Windows)
                {
                    window.Dispatcher.Invoke(() => window.WindowState = System.Windows.WindowState.Minimized);
                }
            }
        }

        public static void RestoreAllWindows()
        {
            lock (Windows)
            {
                foreach (var window in Windows)
                {
                    window.Dispatcher.Invoke(() => window.WindowState = System.Windows.WindowState.Normal);
                }
            }
        }
        #endregion

        #region JSON Classes
        /// <summary>
        /// The reply form of every page call. ToJson writes the object's own runtime type, so the
        /// fields of a derived result (JsonExportResult) are written too.
        /// </summary>
        public class JsonResult<T>
        {
            public T      ResultData   { get; set; }
            public string ErrorMessage { get; set; }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        public class ReportOpenResult
        {
            public bool   Success    { get; set; }
            public string StatusText { get; set; }
        }

        public enum CreateReportResult
        {
            Success,
            PermissionsError,
            DownloadError
        }

        public class JsonReportOptionsWrapper
        {
            public JsonReportOptions Options { get; set; }
        }

        public class JsonReportOptions
        {
            public string                Definition           { get; set; }
            public List<JsonReportField> Fields               { get; set; } = new List<JsonReportField>();
            public bool                  ApplyDefinition      { get; set; }
            public bool                  OcrOnDownload        { get; set; }
            public bool                  OcrLowRes            { get; set; }
            public string                Range                { get; set; }
            public DateTime?             StartDate            { get; set; }
            public DateTime?             EndDate              { get; set; }
            public List<string>          DictionaryCategories { get; set; } = new List<string>();
            public bool                  IncludeAttachments   { get; set; }
        }

        public class JsonReportField
        {
            public string name    { get; set; }
            public string display { get; set; }
            public string value   { get; set; }
        }

        public class JsonPatientDemographic
        {
            public string   ID        { get; set; }
            public string   Firstname { get; set; }
            public string   Surname   { get; set; }
            public string   NHSNumber { get; set; }
            public DateTime DOB       { get; set; }
            public object   Address   { get; set; }
        }

        public class JsonCreateReportDefinitionOptions
        {
            public string Definition { get; set; }
        }

        public class JsonBroadcastData
        {
            public string Type { get; set; }
            public string Data { get; set; }
        }

        /// <summary>
        /// A file chosen for attaching, staged until the page commits or cancels it.
        /// </summary>
        public class ChooseFileResult
        {
            public Guid                  Id               { get; set; }
            public string                Filename         { get; set; }
            public string                FullPath         { get; set; }
            public string                Data             { get; set; }
            public string                FriendlyFilename { get; set; }
            public DateTime              Date             { get; set; }
            public RedactableStringValue FreeText         { get; set; }
        }

        public class FileDetail
        {
            public Guid     Id       { get; set; }
            public string   Filename { get; set; }
            public string   Filepath { get; set; }
            public DateTime Filedate { get; set; }
        }

        class JsonRedactionData
        {
            public string                  Field      { get; set; }
            public string                  ItemId     { get; set; }
            public List<JsonRedactionItem> Redactions { get; set; } = new List<JsonRedactionItem>();
        }

        class JsonRedactionItem
        {
            public int    StartIndex { get; set; }
            public int    EndIndex   { get; set; }
            public string Who        { get; set; }
            public string Dict       { get; set; }
        }

        class JsonRedactionResult
        {
            public int    StartIndex { get; set; }
            public int    EndIndex   { get; set; }
            public string Dict       { get; set; }
        }

        class JsonNotificationData
        {
            public string ReportId { get; set; }
            public string Type     { get; set; }
            public string Wpf      { get; set; }
            public string Toast    { get; set; }
            public bool   Fallback { get; set; }
        }

        class JsonSentReportDetails
        {
            public string SendType      { get; set; }
            public string ReportType    { get; set; }
            public string RecipientType { get; set; }
            public string Recipient     { get; set; }
        }

        class JsonFederatedWorkingSaveData
        {
            public List<JsonFederatedWorkingConfig> Configs { get; set; } = new List<JsonFederatedWorkingConfig>();
        }

        class JsonFederatedWorkingConfig
        {
            public string Name       { get; set; }
            public string PracticeId { get; set; }
            public string Server     { get; set; }
            public string System     { get; set; }
        }

        class JsonAttachmentOcrResult
        {
            public string Id     { get; set; }
            public int    Page   { get; set; }
            public int    X      { get; set; }
            public int    Y      { get; set; }
            public int    Width  { get; set; }
            public int    Height { get; set; }
        }

        partial class JsonPaymentSettings
        {
            public string SurgeryReference    { get; set; }
            public string BankAccountName     { get; set; }
            public string BankAccountNumber   { get; set; }
            public string BankAccountSortCode { get; set; }
            public string ChequePayeeName     { get; set; }
        }
        #endregion
    }
}
