using App.Niche;
using App.PracticeV3;
using App.WebService;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using CefSharp;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace App.CustomControls {
    /// <summary>
    /// This class provides methods that can be called from the javascript layer
    /// Until this class was instantiated, the .Net layer had no access to the javascript
    /// all javascript calls +must+ be async 
    /// </summary>
    public partial class EmbeddedPageChrome {
        // Used to hold the talveVo schema handler - this needs to be created before any requests are rendered / processed
        public static talveVoSchemeHandlerFactory SchemeHandler = new talveVoSchemeHandlerFactory();

        /// <summary>
        /// Matches a src="..." attribute with optional whitespace around the equals sign and lazily
        /// captures the quoted value in group 1; for example, src = "a.png" captures a.png.
        /// </summary>
        private static readonly Regex ImgSrcRegex = new Regex("src\\s*=\\s*\"(.+?)\"");

        /// <summary>
        /// Reports the result through the callback rather than a return value, and checks
        /// CanExecute before every ExecuteAsync because the page may have gone away.
        /// </summary>
        public void SetPatientHasViewedReport(string requestId, string value, IJavascriptCallback callback) {
            App.WebService.Request request = null;

            // A control bound to a request uses that request; otherwise the id from the page is
            // looked up through TripThread.
            if (_request == null) {
                request = TripThread.GetRequestById(requestId);
            } else {
                request = _request;
            }

            // With no request to change, the page gets an error result and no state is touched.
            if (request == null) {
                if (callback.CanExecute) {
                    callback.ExecuteAsync(new JsonResult<bool> {
                        ErrorMessage = "Null request"
                    }.ToJson());
                }

                return;
            }

            var currentValue = request.PatientHasViewedReport;
            // Lower-casing makes the match case-insensitive, so "Yes", "YES" and "yes" all select
            // the Yes state.
            value            = value.ToLower();
            // A value outside these four cases leaves the state as it was, so it falls through to
            // the no-change branch and reports success.
            switch (value) {
                case "yes":
                    request.PatientHasViewedReport = App.WebService.Request.PatientViewReportState.Yes;
                    break;
                case "no":
                    request.PatientHasViewedReport = App.WebService.Request.PatientViewReportState.No;
                    break;
                case "notasked":
                    request.PatientHasViewedReport = App.WebService.Request.PatientViewReportState.NotAsked;
                    break;
                case "notavailable":
                    request.PatientHasViewedReport = App.WebService.Request.PatientViewReportState.NotAvailable;
                    break;
            }

            // The request is only written back when the state really changed. For example, current
            // No and value "yes" sets Yes, which differs, so UpdateInternalMessage runs; current
            // Yes and value "yes" skips straight to a true result.
            if (currentValue != request.PatientHasViewedReport) {
                // Update state
                try {
                    var result = request.UpdateInternalMessage();
                    
                    if (result.IsSuccess()) {
                        if (callback.CanExecute) {
                            callback.ExecuteAsync(new JsonResult<bool> {
                                ResultData = true
                            }.ToJson());
                        }
                    } else {
                        // A call that returns a failure result passes its message back to the page
                        // unchanged.
                        if (callback.CanExecute) {
                            callback.ExecuteAsync(new JsonResult<bool> {
                                ErrorMessage = result.Message
                            }.ToJson());
                        }
                    }
                }
                catch {
                    // An exception from the update is reported with a fixed message and is not
                    // rethrown, so the browser never sees it.
                    if (callback.CanExecute) {
                        callback.ExecuteAsync(new JsonResult<bool> {
                            ErrorMessage = "Error updating internal message"
                        }.ToJson());
                    }
                }
            } else {
                // No change, no need to reupdate
                if (callback.CanExecute) {
                    callback.ExecuteAsync(new JsonResult<bool> {
                        ResultData = true
                    }.ToJson());
                }

            }
        }

        #region JSON Classes

        /// <summary>
        /// Identifies one attachment and the categories that apply to it.
        /// </summary>
        private class JsonHighlightOptions {
            public string              AttachmentId { get; set; }
            public List<string>        Categories   { get; set; }
        }

        /// <summary>
        /// Recipient and delivery options for sending a report. The [DefaultValue] attributes give
        /// Json.NET the default value for each of these properties.
        /// </summary>
        public class JsonSendSettings {
            public string RecipientType { get; set; }
            public string Email { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            [DefaultValue("")]
            public string Notes { get; set; }

            [DefaultValue( "" )]
            public string Message { get; set; }
            [DefaultValue("")]
            public string Reference { get; set; }
            [DefaultValue(false)]
            public bool CopyToPatient { get; set; }
            [DefaultValue("")]
            public string Metadata { get; set; }
            [DefaultValue("")]
            public string MetaExtra { get; set; }
        }
         
        /// <summary>
        /// Identifies a request whose report is being reopened, and the date of that report.
        /// </summary>
        private class JsonReopenReportData
        {
            public string                    RequestId  { get; set; }
            public DateTime                  ReportDate { get; set; }
        }

        /// <summary>
        /// Returned to the page to say whether a request can be sent now and whether more
        /// processing is needed first.
        /// </summary>
        private class JsonStateCheckResult {
            public bool ReadyToSend { get; set; }
            public bool ExtraProcessing { get; set; }
        }

        /// <summary>
        /// Holds one batch report job, with its live Request and a Status that moves through the
        /// BatchReportStatus values.
        /// </summary>
        public class BatchReportData {
            public enum BatchReportStatus {
                NotStarted,
                Downloading,
                Finished,
                Error
            }

            public string                          Id             { get; set; }
            public App.WebService.Request          Request        { get; set; }
            public string                          TemplateData   { get; set; }
            public string                          Options        { get; set; }
            public string                          Extra          { get; set; }
            public string                          DefinitionUrl  { get; set; }
            public JsonPatient                     Patient        { get; set; }
            public BatchReportStatus               Status         { get; set; }
        }

        /// <summary>
        /// The page-facing form of a batch report. It carries no Request object and uses a single
        /// Error flag in place of the status enum.
        /// </summary>
        public class JsonBatchReportData {
            [DefaultValue("")]
            public string                          Id             { get; set; }
            public string                          TemplateData   { get; set; }
            public string                          DefinitionUrl  { get; set; }
            public string                          Options        { get; set; }
            public string                          Extra          { get; set; }
            public JsonPatient                     Patient        { get; set; }
            [DefaultValue(false)]
            public bool                            Error          { get; set; }
        }
        
        /// <summary>
        /// Wraps an attachment list so it can be written as a JSON array through IExportable. Only
        /// JSON output is supported; the text and XML forms throw NotSupportedException.
        /// </summary>
        class JsonAttachmentList : IExportable
        {
            private readonly ItemList<Attachment> _list;

            public JsonAttachmentList(ItemList<Attachment> attachments)
            {
                _list = attachments;
            }

            public void WriteJson(JsonWriter jsonWriter)
            {
                jsonWriter.WriteStartArray();
                // Each attachment writes its own JSON object, so the array holds one element per
                // value in the list, in the list's order.
                foreach (var item in _list.Values) {
                    item.WriteJson(jsonWriter);
                }
                jsonWriter.WriteEndArray();
            }

            public void WriteText(StringBuilder stringBuilder)
            {
                throw new NotSupportedException();
            }

            public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Result for one attachment page: the patient-name status and whether the page carries
        /// redactions.
        /// </summary>
        class JsonAttachmentPageResult
        {
            public PatientNameStatus NameStatus { get; set; }
            public bool              HasRedactions   { get; set; }
        }

        /// <summary>
        /// An attachment page image sent to the page as a string, with its pixel size.
        /// </summary>
        class JsonAttachmentPageData
        {
            public string ImageData { get; set; }
            public int    Width     { get; set; }
            public int    Height    { get; set; }
        }

        /// <summary>
        /// Options the page passes when saving to PDF, covering file naming and location, password,
        /// headers and footer, watermark and XSL transform arguments.
        /// </summary>
        class JsonSaveToPdfOptions {
            public bool   AllowChoose    { get; set; }
            public string FileFormat     { get; set; }
            public string OutputDirectory { get; set; }
            public string Password       { get; set; }
            public bool   UseTempFile    { get; set; }
            public string Filename       { get; set; }
            public string HeaderLeft     { get; set; }
            public string HeaderRight    { get; set; }
            public string HeaderCenter   { get; set; }
            public string Footer         { get; set; }
            [DefaultValue("")]
            public string InteractiveData{ get; set; }

            public string WatermarkText { get; set; }
            [DefaultValue(false)]
            public bool   Compliance    { get; set; }

            /// <summary>
            /// Json.NET is given -1 as the default for MaxSize.
            /// </summary>
            [DefaultValue(-1)]
            public int    MaxSize       { get; set; }

            public List<JsonXslArgument> TransformArguments { get; set; }
        }

        /// <summary>
        /// Tells the page whether a conversion ran, and if it did, the new data and file extension.
        /// </summary>
        public class JsonConversionResult {
            public bool    Handled      { get; set; }
            public string  NewData      { get; set; }
            public string  NewExtension { get; set; }
        }

        public class JsonPreconversionResult {
            public bool ShouldHandle { get; set; }
        }

        /// <summary>
        /// Wraps a list of name/value XSL arguments so they can be sent as one JSON object.
        /// </summary>
        public class JsonXslArguments
        {
            public List<JsonXslArgument> TransformArguments { get; set; }
        }
        public class JsonXslArgument {
            public string Name  { get; set; }
            public string Value { get; set; }
        }

        public class JsonPracticeAddress {
            public string Name { get; set; }
            public string County { get; set; }
            public string PostCode { get; set; }
        }

        /// <summary>
        /// A patient as the page sees it, holding only the demographics.
        /// </summary>
        public class JsonPatient
        {
            public JsonPatientDemographic Demographics { get; set; }
        }

        class JsonClinicalSystemData {
            public String ClinicalSystem { get; set; }
            public String PracticeId     { get; set; }
        }

        /// <summary>
        /// A consent image sent as a string, with its pixel size.
        /// </summary>
        class JsonConsentData
        {
            public string ImageData { get; set; }
            public int    Width     { get; set; }
            public int    Height    { get; set; }
        }

        /// <summary>
        /// Patient details for a match. Json.NET is given true as the default for Redact.
        /// </summary>
        class JsonMatchPatient {
            public string   ID          { get; set; }
            public string   Forename    { get; set; }
            public string   Surname     { get; set; }
            public DateTime Dob         { get; set; }
            [DefaultValue(true)]
            public bool     Redact      { get; set; }
        }

        /// <summary>
        /// Adds the output file name and directory to a boolean JsonResult, so one object reports
        /// both the outcome and where the file went.
        /// </summary>
        class JsonExportResult : JsonResult<bool> {
            public string  Filename     { get; set; }
            public string  OutputDir    { get; set; }
        }

        /// <summary>
        /// A rejection, made of a numeric code, a term and free text, plus optional payment details
        /// and flags for sending new or saved payment details.
        /// </summary>
        class JsonRejection {
            public int     Code         { get; set; }
            public string  Term         { get; set; }
            public string  FreeText     { get; set; }
            [DefaultValue(false)]
            public bool    SendPaymentDetails { get; set; }
            [DefaultValue(false)]
            public bool    UseSavedPaymentDetails { get; set; }
            public JsonPaymentDetails PaymentDetails { get; set; }
        }

        class JsonRecipientData {
            public string Name  { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// SMTP details for sending a test email: server, port and credentials, plus the message
        /// and subject.
        /// </summary>
        class JsonEmailTestData {
            public string Message  { get; set; }
            public string Subject  { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string Server   { get; set; }
            public int    Port     { get; set; }
        }

        class JsonEmailData {
            public JsonRecipientData Recipient { get; set; }
            public string            Message   { get; set; }
            public string            Subject   { get; set; }
        }

        /// <summary>
        /// One practice setting written as a single JSON property. Because T is generic, a bool
        /// setting comes out as a JSON boolean rather than a string.
        /// </summary>
        class JsonPracticeSetting<T> : IExportable {
            public string Key  { get; set; }
            public T      Value { get; set; }

            public void WriteJson( JsonWriter jsonWriter ) {
                // Writes the property name and value only, with no surrounding object, so the
                // caller must already have opened the enclosing JSON object.
                jsonWriter.WritePropertyNameValue( Key, Value );
            }

            public void WriteText( StringBuilder stringBuilder ) {
                throw new NotSupportedException();
            }

            public void WriteXml( XmlWriter xmlWriter, IRedactionInterface redactionInterface ) {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Chooses the JSON type from the stored string. Only the exact spellings "True" and
            /// "False" become booleans: "True" gives true, while "true" or "1" stay strings.
            /// </summary>
            public static IExportable FromPracticeSetting(PracticeSettingItem item) {
                if (item.Value == "False" || item.Value == "True" ) {
                    return new JsonPracticeSetting<bool> { Key = item.Name, Value = (item.Value == "True") };
                }

                return new JsonPracticeSetting<string> {Key = item.Name, Value = (item.Value) };
            }
        }

        class JsonPracticeEmail {
            public int Id {
                get;
                set;
            }

            public string Email {
                get;
                set;
            }

            public bool NotificationsEnabled { get; set; }

            /// <summary>
            /// Copies the id, address and notification flag from a PracticeEmail service result
            /// into the shape sent to the page.
            /// </summary>
            public static JsonPracticeEmail FromClientResult(PracticeEmail from) {
                return new JsonPracticeEmail {
                    Id = from.Id,
                    Email = from.Email,
                    NotificationsEnabled = from.NotificationsEnabled
                };
            }
        }

        class JsonDefinitionCounts {
            public int    Count      { get; set;  }
            public string Definition { get; set;  }

            /// <summary>
            /// Copies a definition name and its count from a DefinitionCount service result.
            /// </summary>
            public static JsonDefinitionCounts FromClientResult(DefinitionCount from) {
                return new JsonDefinitionCounts {
                    Count      = from.Count,
                    Definition = from.Definition
                };
            }
        }

        /// <summary>
        /// Payment details sent with a rejection, either bank transfer fields or a cheque payee,
        /// chosen by IsBacs.
        /// </summary>
        class JsonPaymentDetails {
            public int     Fee                     { get; set; }
            public bool    IsBacs                  { get; set; }
            public string  SurgeryReference        { get; set; }
            public string  BankAccountName         { get; set; }
            public string  BankAccountNumber       { get; set; }
            public string  BankAccountSortCode     { get; set; }
            public string  ChequePayeeName         { get; set; }
        }

        partial class JsonPaymentSettings {
            public bool    IsBacs                      { get; set; }
        }
#endregion
        /// <summary>
        /// This class provides handlers for the talvevo:// url scheme
        /// This is used to load all images and resources when rendering a report
        /// </summary>
        public class talveVoSchemeHandlerFactory : ISchemeHandlerFactory {
            #region "Fields and Properties"
            public const string SchemeName = "talvevo";

            /// <summary>
            /// Attachment caches keyed by request id. They are filled together with _requestList in
            /// RegisterRequestCache, and GetPageStream relies on both holding the same keys.
            /// </summary>
            private Dictionary<string, AttachmentCache> _cacheMap            = new Dictionary<string, AttachmentCache>();
            private Dictionary<string, App.WebService.Request> _requestList  = new Dictionary<string, App.WebService.Request>();
            #endregion

            public talveVoSchemeHandlerFactory() {
              
            }

            /// <summary>
            /// Returns an empty stream instead of null when nothing is found, so the scheme handler
            /// can always seek and copy the result.
            /// </summary>
            public Stream GetThumbStream(string requestId, string attachmentId, int page) {
                // Ids arrive url-encoded in the talvevo path, so they are decoded before being
                // used as dictionary keys.
                var request = HttpUtility.UrlDecode(requestId);


                if (!_cacheMap.ContainsKey(request)) {
                    return new MemoryStream();
                }

                // Page numbers in the URL start at 1 while the cache's thumbnails start at 0, so
                // page 1 in the URL reads thumbnail 0.
                var data = _cacheMap[request].GetAttachmentThumbData(attachmentId, page - 1);
                if (data == null) {
                    return new MemoryStream();
                }

                return new MemoryStream(data);
            }

            public Stream GetPageStream(string requestId, string attachmentId, int page, bool redact = true) {
                var request = HttpUtility.UrlDecode(requestId);
                // Unknown requests and attachments both produce an empty stream rather than an
                // error.
                var wpfRequest = _requestList.ContainsKey(request) ? _requestList[request] : null;
                if (wpfRequest == null) {
                    return new MemoryStream();
                }

                if (!wpfRequest.Patient.Attachments.Dictionary().ContainsKey(attachmentId)) {
                    return new MemoryStream();
                }

                var attachment = wpfRequest.Patient.Attachments.Dictionary()[attachmentId];
                // Indexes the cache directly, so the request must have been registered with
                // RegisterRequestCache and not only added to _requestList. Unlike thumbnails, the
                // page number is passed on unchanged.
                var data       = _cacheMap[request].GetAttachmentData(attachment, page);

                if (data == null) {
                    return new MemoryStream();
                }

                if (redact) {
                    // && binds tighter than ||, so the redaction XML is re-packed either when a
                    // test request has redactions not yet realised, or whenever the attachment has
                    // no redaction XML at all.
                    if (wpfRequest.IsTestRequest && attachment.HasUnrealisedRedactions || string.IsNullOrEmpty( attachment.RedactionXml ) ) {
                        attachment.PackRedactionXml();
                    }

                    // Redactions are burned into the page image, and the stream returned is
                    // whatever RealiseRedactionsPage produces for this page.
                    var result  = Ocr.RealiseRedactionsPage(attachment, data.ToArray(), page, true, Ocr.GetRealiseOptions(), wpfRequest );
                    return result;
                }

                // The unredacted path decodes the cached bytes and re-encodes them as PNG, so the
                // data matches the image/png MIME type the handler sets.
                var image = new AtalaImage(new MemoryStream(data));

                var ms = new MemoryStream();
                image.Save( ms, new PngEncoder(), null );
                return ms;
            }

            /// <summary>
            /// Renders the request's patient XML through an XSLT to produce the report preview
            /// HTML. It returns null for an unknown request or a failed download, and the caller
            /// turns that into an empty page.
            /// </summary>
            public Stream GetHtmlStream(string requestId) {
                var request = HttpUtility.UrlDecode(requestId);

                if (!_requestList.ContainsKey(request)) {
                    return null;
                }

                var wpfRequest = _requestList[request];

                string filename;
                var    url     = wpfRequest.Definition.PreviewXsltUrl;

                // Falls back to the definition's main XSLT when no preview XSLT URL is set.
                if (string.IsNullOrEmpty(url)) {
                    url = wpfRequest.Definition.XsltUrl;
                }

                // The downloaded file's local path comes back through filename and is passed to
                // the renderer as the stylesheet.
                var res = DownloadManager.GetFile(url, out filename, DownloadManager.FileType.Xslt, "");
                if (!res.IsSuccess()) {
                    return null;
                }

                byte[] data;
                // The same Redacter builds the renderer and produces the patient XML, so the
                // preview shows the request's current redactions.
                var renderer = new ReportRenderer(wpfRequest.Redacter) { Request = wpfRequest };
                renderer.RenderToHtmlPreview(wpfRequest, wpfRequest.Patient.ToXml(wpfRequest.Redacter), filename, false, out data, null, wpfRequest.ExtraPreviewArguments);
                return new MemoryStream(data);
            }

            /// <summary>
            /// Registering the same request id again changes nothing, because the first cache and
            /// request stay in place. Call UnregisterRequestCache first to replace them.
            /// </summary>
            public void RegisterRequestCache(App.WebService.Request request, AttachmentCache cache) {
                if (!_cacheMap.ContainsKey(request.Id)) {
                    _cacheMap.Add(request.Id, cache);
                }

                if (!_requestList.ContainsKey(request.Id)) {
                    _requestList.Add(request.Id, request);
                }
            }

            /// <summary>
            /// Removes both entries. Dictionary.Remove does nothing for a missing key, so
            /// unregistering an unknown id is harmless.
            /// </summary>
            public void UnregisterRequestCache(string requestId) {
                if (_cacheMap.ContainsKey(requestId)) {
                    _cacheMap.Remove(requestId);
                }

                _requestList.Remove(requestId);
                
             }
            #region ISchemeHandlerFactory methods
            /// <summary>
            /// Each browser resource request gets a new handler. The handlers reach the registered
            /// data through the static SchemeHandler field rather than through this factory
            /// instance.
            /// </summary>
            public IResourceHandler Create( IBrowser browser, IFrame frame, string schemeName, IRequest request ) {
                return new talveVoSchemeHandler();
            }

            #endregion
        }

        /// <summary>
        ///     Handler used by the talveVoSchemeHandlerFactory class to handle url requests
        /// </summary>
        public class talveVoSchemeHandler : ResourceHandler {
            /// <summary>
            /// Starts with an HTML MIME type and no stream; ProcessRequestAsync replaces both
            /// before signalling the browser to continue.
            /// </summary>
            public talveVoSchemeHandler() : base( "text/html", null, false, null ) {

            }

            /// <summary>
            /// Routes by path length and host. A path such as /req/att/2 splits on '/' into four
            /// parts, the first one empty, giving request, attachment and page. A path of /req
            /// splits into two parts and asks for the HTML preview.
            /// </summary>
            public override CefReturnValue ProcessRequestAsync( IRequest request, ICallback callback ) {
                var uri      = new Uri(request.Url);
                var urlParts = uri.AbsolutePath.Split(new [] {'/'});

                if (urlParts.Length == 4) {
                    // renderattachment serves the page with redactions burned in.
                    if (uri.Host == "renderattachment") {
                        var requestId    = urlParts[1];
                        var attachmentId = urlParts[2];
                        var pageNumber   = int.Parse( urlParts[3] );
                        var stream       = SchemeHandler.GetPageStream(requestId, attachmentId, pageNumber);
                        
                        // Rewinds the stream so the browser reads it from the start, since the
                        // stream may have been left positioned at its end.
                        stream.Seek(0, SeekOrigin.Begin);

     
                        Stream = stream;
                        MimeType = "image/png";

                        callback.Continue();
                        return CefReturnValue.Continue;
                    }
                    // rawattachment serves the same page with no redactions applied.
                    if (uri.Host == "rawattachment") {
                        var requestId    = urlParts[1];
                        var attachmentId = urlParts[2];
                        var pageNumber   = int.Parse(urlParts[3]);
                        var stream       = SchemeHandler.GetPageStream(requestId, attachmentId, pageNumber, false);

                        stream.Seek(0, SeekOrigin.Begin);


                        Stream = stream;
                        MimeType = "image/png";
                        callback.Continue();
                        return CefReturnValue.Continue;
                    }
                    // Any other host with a four-part path is treated as a thumbnail request.
                    var requestId1   = urlParts[1];
                    var attachmentId1 = urlParts[2];
                    var pageNumber1 = int.Parse(urlParts[3]);

                    var stream1     = SchemeHandler.GetThumbStream(requestId1, attachmentId1, pageNumber1);
                    // The thumbnail bytes are copied into a new stream, which is rewound before it
                    // is handed to the browser.
                    var thumbStream = new MemoryStream(); 

                    stream1.Seek(0, SeekOrigin.Begin);
                    stream1.CopyTo(thumbStream);
                    thumbStream.Seek(0, SeekOrigin.Begin);
                    
                    Stream = thumbStream;
                    MimeType = "image/png";
                    
                    callback.Continue();

                    return CefReturnValue.Continue;
                }

                // A two-part path holds only a request id and returns the rendered HTML preview.
                if (urlParts.Length == 2) {
                    var requestId = urlParts[1];
                    var stream    = SchemeHandler.GetHtmlStream(requestId);

                    // GetHtmlStream returns null for an unknown request or a failed XSLT download,
                    // so an empty page is served in those cases.
                    if (stream == null) {
                        stream = new MemoryStream();
                    }

                    stream.Seek(0, SeekOrigin.Begin);

                    Stream = stream;
                    MimeType = "text/html";

                    callback.Continue();

                    return CefReturnValue.Continue;
                }

                // Any other path shape gets no stream. The callback is disposed instead of
                // continued.
                callback.Dispose();
                return CefReturnValue.Continue;
            }
        }
        
        #region Redactions

        /// <summary>
        /// Marks every OCR word that exactly matches the text, ignoring case, as a manual redaction
        /// on the matching annotation page.
        /// </summary>
        [LogData( "RedactAttachmentText" )]
        void RedactAttachmentText(Attachment a, string text)
        {
            // Both the OCR words and the redaction annotations are stored as tags on the
            // attachment; without OCR pages there is nothing to match, so the method returns
            // early.
            var ocrData      = a.GetTag("OcrData")         as OcrData;
            var annotationData = a.GetTag("redaction_data") as AnnotationData;
            var count = 0;
            if (ocrData == null || ocrData.Pages == null) {
                return;
            }

            foreach (var page in ocrData.Pages) {
                var pageIndex = page.Value.Index;
                // OCR pages are paired with annotation pages by Index. OCR pages that have no
                // matching annotation page are skipped.
                var destPage  = annotationData.Pages.Where(p => p.Index == pageIndex).FirstOrDefault();

                foreach (var word in page.Value.AllWords()) {
                    if (word.Text.Equals(text, StringComparison.OrdinalIgnoreCase)) {
                        if (destPage != null) {
                            // The rectangle uses the word's box exactly and is stamped with the
                            // current user, the PracticeManual dictionary name, the time and the
                            // word itself, so unredacting can later find it by its Word.
                            var newAnn             = new AnnotationRect(word.X, word.Y, word.Width, word.Height, 0);
                            newAnn.Who             = TripThread.OrgDetails.CurrentUser.Username;
                            newAnn.DictName        = "PracticeManual";
                            newAnn.When            = DateTime.Now;
                            newAnn.Word            = word.Text;
                            // A rectangle with the same position and size is not added twice, so
                            // repeating a redaction leaves the count unchanged.
                            if (!destPage.Annotations.Any(r => r.X == newAnn.X && r.Y == newAnn.Y && r.Width == newAnn.Width && r.Height == newAnn.Height)) {
                                destPage.Annotations.Add(newAnn);
                                count++;
                            }
                        }
                    }
                }
            }
            Logger.LogDebug($"Added {count} redactions to {a.Id}");
        }
        /// <summary>
        /// Removes every annotation whose Word equals the text after both are trimmed and
        /// lower-cased, whoever created it and whichever dictionary it came from.
        /// </summary>
        [LogData( "UnredactAttachmentText" )]
        void UnredactAttachmentText(Attachment a, string text)
        {
            var ocrData      = a.GetTag("OcrData")         as OcrData;
            var annotationData = a.GetTag("redaction_data") as AnnotationData;
            var count = 0;
            if (ocrData == null || ocrData.Pages == null) {
                return;
            }

            foreach (var page in ocrData.Pages) {
                var pageIndex = page.Value.Index;
                var destPage  = annotationData.Pages.Where(p => p.Index == pageIndex).FirstOrDefault();

                if (destPage == null) {
                    continue;
                }

                // The page's annotation list is rebuilt from the entries to keep and then swapped
                // in, rather than having items removed while it is being looped over.
                List<AnnotationRect> newAnnotations = new List<AnnotationRect>();
                for (int i = 0; i < destPage.Annotations.Count; i++) {
                    if (destPage.Annotations[i].Word.ToLower().Trim() != text.ToLower().Trim()) {
                        newAnnotations.Add( destPage.Annotations[i] );
                    }
                }

                destPage.Annotations = newAnnotations;
            }
            Logger.LogDebug($"Added {count} redactions to {a.Id}");
        }
        /// <summary>
        /// An empty id applies the redaction to every attachment whose download is finished or not
        /// required; any other id targets that one attachment. The JSON result is returned directly
        /// rather than through a callback.
        /// </summary>
        public string RedactAttachmentsOcrText(string id, string text)
        {
            if (string.IsNullOrEmpty(id)) {
                foreach (var attachment in _request.Patient.Attachments.Values.Where(aa => aa.DownloadStatus == AttachmentDownloadStatus.Downloaded || aa.DownloadStatus == AttachmentDownloadStatus.NotRequired)) {
                    RedactAttachmentText(attachment, text);
                }

                return new JsonResult<bool> {
                    ResultData = true
                }.ToJson();
            } else {
                var attachment = _request.Patient.Attachments.Dictionary()[id];
                if (attachment == null) {
                    return new JsonResult<bool> {ErrorMessage = "Attachment does not exist"}.ToJson();
                }

                RedactAttachmentText(attachment, text);
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
        }

        /// <summary>
        /// Mirrors RedactAttachmentsOcrText: an empty id means every downloaded or not-required
        /// attachment, otherwise only the attachment with that id.
        /// </summary>
        public string UnredactAttachmentsOcrText(string id, string text)
        {
            if (string.IsNullOrEmpty(id)) {
                foreach (var attachment in _request.Patient.Attachments.Values.Where(aa => aa.DownloadStatus == AttachmentDownloadStatus.Downloaded || aa.DownloadStatus == AttachmentDownloadStatus.NotRequired)) {
                    UnredactAttachmentText(attachment, text);
                }

                return new JsonResult<bool> {
                    ResultData = true
                }.ToJson();
            } else {
                var attachment = _request.Patient.Attachments.Dictionary()[id];
                if (attachment == null) {
                    return new JsonResult<bool> { ErrorMessage = "Attachment does not exist" }.ToJson();
                }

                UnredactAttachmentText(attachment, text);
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
        }
        #endregion
        /// <summary>
        /// Prompts the user to pick a filename and then write
        /// data to that filename.
        /// </summary>
        /// <param name="title">The title to display on the save panel</param>
        /// <param name="data">The data to be saved</param>
        public void SaveFile(string title, string data)
        {
            // Dispatcher.Invoke runs the dialog on the UI thread and blocks the calling thread
            // until the dialog closes. Cancelling the dialog writes nothing.
            MainWindow.Instance.Dispatcher.Invoke( (Action)(() => {
                var dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.Title = title;
               
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
                    File.WriteAllText(dlg.FileName, data);
                }
            }));
        }

        /// <summary>
        /// Saves binary data sent from the page as base64. Both decode errors and write errors are
        /// swallowed, so the page is never told whether the save worked.
        /// </summary>
        public void SaveFileBase64(string title, string base64data)
        {
            MainWindow.Instance.Dispatcher.Invoke((Action)(() => {
                var dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.Title = title;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try {
                        File.WriteAllBytes( dlg.FileName, Convert.FromBase64String( base64data ) );
                    }
                    catch { }
                }
            }));
        }

        /// <summary>
        /// Returns the attachment's OCR tag serialised as JSON; if the attachment has no OCR data,
        /// ResultData is null.
        /// </summary>
        public string GetAttachmentOcrText(string id) {
            var attachment = _request.Patient.Attachments.Dictionary()[id];
            if (attachment == null) {
                return new JsonResult<bool> { ErrorMessage = "Attachment does not exist" }.ToJson();
            }
            var data = attachment.GetTag( "OcrData" ) as OcrData;
            return new JsonResult<OcrData> {ResultData = data}.ToJson();

            
        }
        /// <summary>
        /// Returns one result per matching word, giving the page index and the word's box for each.
        /// </summary>
        public string SearchAttachmentsOcrText(string id, string text)
        {

            var attachment = _request.Patient.Attachments.Dictionary()[id];
            if (attachment == null) {
                return new JsonResult<bool> {ErrorMessage = "Attachment does not exist"}.ToJson();
            }

            var ocrData = attachment.GetTag("OcrData") as OcrData;

            List<JsonAttachmentOcrResult> results = new List<JsonAttachmentOcrResult>();
            if (ocrData != null) {
                foreach (var page in ocrData.Pages) {
                    foreach (var word in page.Value.AllWords()) {
                        // The OCR word is upper-cased before the Contains check, so the search
                        // text must already be upper case: "SMI" matches "Smith" but "smi" does
                        // not.
                        if (word.Text.ToUpper().Contains(text)) {
                            results.Add(new JsonAttachmentOcrResult
                            {
                                Id = id,
                                Page = page.Value.Index,
                                Height = word.Height,
                                Width = word.Width,
                                X = word.X,
                                Y = word.Y
                            });
                        }
                    }
                }

                
            }
            return new JsonResult <List<JsonAttachmentOcrResult>>
            {
                ResultData = results
            }.ToJson();
        }

        /// <summary>
        /// This and the next two methods wrap a single Config value in a string JsonResult for the
        /// page.
        /// </summary>
        public string PcsGetServer()
        {
            return new JsonResult<string> {ResultData = Config.PcsGetServer()}.ToJson();

        }

        public string PcsGetCdb() {
            return new JsonResult<string> { ResultData = Config.PcsGetCdbNumber() }.ToJson();
        }

        public string WebGetCdb() {
            return new JsonResult<string> { ResultData = Config.EmisWebGetCDB()   }.ToJson();
        }

        /// <summary>
        /// The email is sent on a background task so the JavaScript call returns at once; the
        /// outcome arrives later through the callback.
        /// </summary>
        public void SendSupportRequest(string problem, string details, string email, string contactNo, IJavascriptCallback callback) {
            Task.Factory.StartNew(() => {
                var result = false;
                try {
                    var service = Service.GetService( "V3" );
                    var client  = Service.GetPracticeClientV3(true, false);
                    // Uses the user's first name and surname, trimmed, and falls back to the login
                    // username when both are blank.
                    var userName = (TripThread.OrgDetails.CurrentUser.Firstname + " " + TripThread.OrgDetails.CurrentUser.Surname).Trim();

                    if (string.IsNullOrEmpty(userName) ) {
                        userName = TripThread.OrgDetails.CurrentUser.Username;
                    }

                    result = client.SendSupportEmail( service.PracticeId, problem, details, userName, email, contactNo );
                } catch {
                    // A service or user that can't be reached is reported as a failed send.
                }

                // A send that returns false and a send that throws both produce the same error
                // message for the page.
                if (result) {
                    if (callback.CanExecute) {
                        callback.ExecuteAsync(new JsonResult<bool> {
                            ResultData = result
                        }.ToJson());
                    }
                } else {
                    if (callback.CanExecute) {
                        callback.ExecuteAsync(new JsonResult<bool> {
                            ErrorMessage = "Error sending email"
                        }.ToJson());
                    }
                }

            } );
        }

        /// <summary>
        /// The lockout timer belongs to the main dialog, so both start and stop are run on the UI
        /// thread through the dispatcher.
        /// </summary>
        public void StartLockoutTimer() {
            MainWindow.Instance.Dispatcher.Invoke( () => MainDlg.StartLockoutTimer() );
        }

        public void StopLockoutTimer() {
            MainWindow.Instance.Dispatcher.Invoke(() => MainDlg.StopLockoutTimer());
        }
#pragma warning disable 0067
        #region Window List
        /// <summary>
        /// A static list of report windows shared by every instance of this class.
        /// </summary>
        static List<ReportWindowWpf> Windows = new List<ReportWindowWpf>();
        


#pragma warning restore 0067
        #endregion
    }
}
