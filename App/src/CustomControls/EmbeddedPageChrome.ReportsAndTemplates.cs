/*
 * Answers calls from the page shown in the embedded CefSharp browser. The page's requests cover
 * the message of the day, attachment page ticks and redaction annotations, notifications, report
 * lists, report definitions, opening Explorer or the browser, and practice templates. Most methods
 * answer with a JSON string built by JsonResult. They either return it directly or pass it to a
 * CefSharp IJavascriptCallback, and they call back only while the callback's CanExecute is true.
 * Slow work such as service calls, downloads and searches runs on Task.Factory.StartNew tasks or
 * BackgroundWorker instances, so the calling thread is not held for it. The attachment methods and
 * several others read the shared _request field and its patient, so a request must be loaded
 * before the page uses them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Net.Mail;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Forms.Integration;

using Atalasoft.Imaging.Codec;

using Newtonsoft.Json;

using CefSharp;
using CefSharp.WinForms;

using ExtractCore.Utility;
using ExtractCore.Patient;

using App.Niche;
using App.Utility;
using App.PracticeV3;
using Request = App.WebService.Request;
using App.WebService;

namespace App.CustomControls
{
    public partial class EmbeddedPageChrome
    {
        #region event handlers

        /// <summary>
        /// Returns an empty JsonResult when the message is switched off in configuration or the
        /// demo service is active. Otherwise it fetches a numeric timestamp from the server and
        /// fetches the message text only when that timestamp is newer than LocalLastViewedMotd. For
        /// example, with a stored value of 5, a server answer of "7" returns the text, while "5" or
        /// a non-number returns the empty result. This method never writes LocalLastViewedMotd, so
        /// it returns the same text on each call while the server timestamp stays above the stored
        /// one.
        /// </summary>
        [LogData("CheckMotd")]
        public string CheckMotd()
        {
            if (Config.Instance.GetBool("", ConfigKeys.LocalDisableMotd, ConfigDefaults.LocalDisableMotd))
            {
                Logger.LogDebug("Skipping MOTD due to configuration");

                var skippedResult = new JsonResult<string>();
                return skippedResult.ToJson();
            }

            if (DemoPracticeService.UsingDemoService)
            {
                Logger.LogDebug("Skipping MOTD due to demo mode");

                var skippedResult = new JsonResult<string>();
                return skippedResult.ToJson();
            }


            // One GZipWebClient serves both downloads below, the timestamp first and the text
            // second.
            var client = new GZipWebClient();
            var motd = Config.Instance.GetString("", ConfigKeys.TripServer) + "/motd/";
            var clinicalSystem = Config.Instance.GetString("", ConfigKeys.ClinicalSystem);
            var practiceId = Config.Instance.GetString("", ConfigKeys.TripPracticeId);
            // Both URLs carry the clinical system and practice id as query values. The "latest"
            // address answers with the timestamp, and the "motd" address answers with the message
            // body.
            var motdLatest = motd + "/" + clinicalSystem + "/latest/?system=" + clinicalSystem + "&practiceId=" + practiceId;
            var motdTextUrl = motd + "/" + clinicalSystem + "/motd/?system=" + clinicalSystem + "&practiceId=" + practiceId;

            var timestamp = string.Empty;

            // Any failure in the download returns an error result. The failing URL is written only
            // at debug level.
            try
            {
                timestamp = client.DownloadString(motdLatest);
            }
            catch
            {
                Logger.LogError("Failed to download latest data");
                Logger.LogDebug("URL: " + motdLatest);

                var errorResult = new JsonResult<string> { ErrorMessage = "Failed to download latest data" };
                return errorResult.ToJson();
            }

            int timestampInt = 0;

            // A timestamp that is empty or not a number does not raise an error here. It falls
            // through to the same empty result as "nothing new".
            if (int.TryParse(timestamp, out timestampInt))
            {
                if (timestampInt > Config.Instance.GetInt("", ConfigKeys.LocalLastViewedMotd, 0))
                {
                    string motdText = string.Empty;
                    try
                    {
                        motdText = client.DownloadString(motdTextUrl);
                    }
                    catch
                    {
                        Logger.LogError("Failed to download motd data");
                        Logger.LogDebug("URL: " + motdTextUrl);

                        var errorResult = new JsonResult<string> { ErrorMessage = "Failed to download motd data" };
                        return errorResult.ToJson();
                    }

                    var result = new JsonResult<string> { ResultData = motdText };
                    return result.ToJson();
                }
            }

            // An empty JsonResult with no ResultData tells the page there is no new message to
            // show.
            var falseResult = new JsonResult<string>();
            return falseResult.ToJson();
        }

        /// <summary>
        /// Returns the redaction annotations stored on the attachment under the "redaction_data"
        /// tag, the same tag that SetAttachmentAnnotationData writes. The shape of ResultData
        /// depends on the case, so the page must accept both. When there is nothing stored, or the
        /// data has no pages, ResultData is the literal string "{}". Otherwise ResultData is the
        /// AnnotationData object, serialized as nested JSON.
        /// </summary>
        public string GetAttachmentAnnotationData(string attachmentId)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                var errorResult = new JsonResult<string> { ErrorMessage = "Attachment does not exist" };
                return errorResult.ToJson();
            }

            // The `as` cast yields null when the tag is missing or holds some other type, and both
            // cases lead to the "{}" answer below.
            var redactionData = _request.Patient.Attachments.Dictionary()[attachmentId].GetTag("redaction_data") as AnnotationData;

            if (redactionData == null || redactionData.Pages.Count == 0)
            {
                var result = new JsonResult<string> { ResultData = "{}" };
                return result.ToJson();
            }

            var result2 = new JsonResult<AnnotationData> { ResultData = redactionData };
            return result2.ToJson();
        }

        /// <summary>
        /// Flips whether a single page is ticked for inclusion in the attachment. Any page value
        /// not greater than PageCount passes the range check. With PageCount 3, page 3 is flipped
        /// and page 4 gets the "Page out of range" result.
        /// </summary>
        public string ToggleAttachmentPageIncluded(string attachmentId, int page)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                var errorResult = new JsonResult<string> { ErrorMessage = "Attachment does not exist" };
                return errorResult.ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];

            if (page <= attachment.PageCount)
            {
                // The new state is the opposite of the current one, so two calls with the same
                // page leave it as it was.
                if (attachment.TickedPages().Contains(page))
                    attachment.SetPageUnticked(page);
                else
                    attachment.SetPageTicked(page);

                var result = new JsonResult<bool> { ResultData = true };
                return result.ToJson();
            }
            


            // The out-of-range answer is a JsonResult<bool> with ResultData false. The
            // missing-attachment answer above is a JsonResult<string>, so the page sees two
            // different shapes for the two failures.
            var falseResult = new JsonResult<bool> { ResultData = false, ErrorMessage = "Page out of range" };
            return falseResult.ToJson();
        }

        /// <summary>
        /// Forces a page into the requested state instead of flipping it. Each branch changes the
        /// page only when its current state differs. Repeated calls are harmless and still return
        /// true, and the page bound is the same as in ToggleAttachmentPageIncluded.
        /// </summary>
        public string SetAttachmentPageIncluded(string attachmentId, int page, bool included)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                var errorResult = new JsonResult<string> { ErrorMessage = "Attachment does not exist" };
                return errorResult.ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];

            if (page <= attachment.PageCount)
            {
                if (included && !attachment.TickedPages().Contains(page))
                    attachment.SetPageTicked(page);
                

                if (!included && attachment.TickedPages().Contains(page))
                    attachment.SetPageUnticked(page);

                var result = new JsonResult<bool> { ResultData = true };
                return result.ToJson();
            }

            var falseResult = new JsonResult<bool> { ResultData = false, ErrorMessage = "Page out of range" };
            return falseResult.ToJson();
        }


        /// <summary>
        /// Builds a map from each page index 0 to PageCount-1 to whether that page is ticked. With
        /// PageCount 3 and only page 1 ticked, the result is {0:false, 1:true, 2:false}. An
        /// attachment with no pages gives an empty map.
        /// </summary>
        public string GetAttachmentTickedPages(string attachmentId)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                var errorResult = new JsonResult<string> { ErrorMessage = "Attachment does not exist" };
                return errorResult.ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];
            var data = new Dictionary<int, bool>();

            for (int i = 0; i < attachment.PageCount; ++i)
            {
                data.Add(i, attachment.TickedPages().Contains(i));
            }

            var result = new JsonResult<Dictionary<int, bool>> { ResultData = data };
            return result.ToJson();
        }

        /// <summary>
        /// Ticks each page named in a comma-separated list, such as "0,2". It only adds ticks and
        /// never unticks pages left out of the list. For "0,2,x", pages 0 and 2 are ticked, "x" is
        /// logged and skipped, and the result is still true.
        /// </summary>
        public string SetAttachmentTickedPages(string attachmentId, string data)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                var errorResult = new JsonResult<string> { ErrorMessage = "Attachment does not exist" };
                return errorResult.ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];

            try
            {
                // An empty string splits into one empty item, which fails to parse and is skipped.
                // A null string throws here and lands in the outer catch, which returns false with
                // the exception message.
                var components = data.Split(',');
                foreach (var item in components)
                {
                    // This per-item try covers the parse and also SetPageTicked, so one bad item
                    // does not stop the rest of the list.
                    try
                    {
                        attachment.SetPageTicked(int.Parse(item));
                    }
                    catch (Exception)
                    {
                        Logger.LogVerbose("Skipping setting page, invalid component (" + item + ")");
                    }
                }

                var result = new JsonResult<bool> { ResultData = true };
                return result.ToJson();
            }
            catch (Exception ex)
            {
                var result = new JsonResult<bool> { ResultData = false, ErrorMessage = ex.Message };
                return result.ToJson();
            }
        }


        /// <summary>
        /// Replaces the attachment's redaction annotations with the JSON sent by the page. The JSON
        /// is parsed by JsonConvert, and a parse exception is not caught in this method. The data
        /// must hold exactly one entry per attachment page, or nothing is stored. After storing,
        /// the attachment is flagged as having unrealised redactions.
        /// </summary>
        [LogData("SetAttachmentAnnotationData")]
        public string SetAttachmentAnnotationData(string attachmentId, string data)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                var errorResult = new JsonResult<string> { ErrorMessage = "Attachment does not exist" };
                return errorResult.ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];
            var redactionData = JsonConvert.DeserializeObject<AnnotationData>(data);

            // For example, a four-page attachment given data for three pages gets the mismatch
            // error, and its earlier annotations stay in place.
            if (redactionData.Pages.Count != attachment.PageCount)
            {
                var result2 = new JsonResult<string> { ErrorMessage = "Page count mismatch between annotation data and attachment page count" };
                return result2.ToJson();
            }

            // Fill in any blank who values for new annotations.
            foreach (var page in redactionData.Pages)
            {                
                foreach (var annotation in page.Annotations)
                {
                    // Only blank authors are filled in with the current user's username.
                    // Annotations that already name someone keep that name.
                    if (string.IsNullOrEmpty(annotation.Who))
                        annotation.Who = TripThread.OrgDetails.CurrentUser.Username;
                }
            }

            // Stores the data under the same tag that GetAttachmentAnnotationData reads back.
            attachment.SetTag("redaction_data", redactionData);
            attachment.HasUnrealisedRedactions = true;

            var result = new JsonResult<bool> { ResultData = true };
            return result.ToJson();
        }

        /// <summary>
        /// Converts minutes to milliseconds for the update timer, so 5 becomes 300000. The
        /// multiplication is plain int arithmetic, so values above 35791 minutes exceed
        /// int.MaxValue and wrap around.
        /// </summary>
        [LogData("SetAutoPollTimeMinutes")]
        public void SetAutoPollTimeMinutes(int minutes)
        {
            MainDlg.Instance().SetUpdateTimerInterval(minutes * 60 * 1000);
        }

        /// <summary>
        /// Clears the record of notifications already shown for this report, scoped to the current
        /// practice.
        /// </summary>
        public void ClearNotifications(string reportId)
        {
            var practice = Config.CurrentPractice;
            Config.Instance.ClearDisplayedNotifications(practice, reportId);
        }

        /// <summary>
        /// Parses the page's notification description and queues it with NotificationManager,
        /// passing the callback along. The raw data is logged only when the practice setting
        /// "Local.LogNotifications" is true. A null parse result queues nothing. Any exception is
        /// logged and swallowed, and this method does not call the callback itself.
        /// </summary>
        [LogData("ShowNotificationNew")]
        public void ShowNotificationNew(string notificationData, IJavascriptCallback callback)
        {
            try
            {
                if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
                {
                    Logger.LogDebug("Notifying: " + notificationData);
                }

                var jsonData = JsonConvert.DeserializeObject<JsonNotificationData>(notificationData);

                if (jsonData != null)
                {
                    NotificationManager.QueueNotification(jsonData.ReportId, jsonData.Type, jsonData.Wpf, jsonData.Toast, jsonData.Fallback, callback);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception:");
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Returns TripThread.AsyncInitialized as it is at the moment of the call, with no waiting.
        /// </summary>
        public bool ClinicalSystemReady()
        {
            return TripThread.AsyncInitialized;
        }

        /// <summary>
        /// Runs on a background task in two phases. First it loads requests between
        /// DeliveredToPractice and ReadyToSign, adds unfinished batch reports, and sends the whole
        /// list to downloadFinished. Then, for each automatic request that was delivered but not
        /// yet searched, it reports the request id and search state to lookupFinished. The lookup
        /// itself runs only when performLookup is true. When it is false, lookupFinished still
        /// fires for each such request, carrying the unchanged state.
        /// </summary>
        public void RefreshReports(string sourceType, IJavascriptCallback downloadFinished, IJavascriptCallback lookupFinished, bool performLookup)
        {
            Task.Factory.StartNew(() =>
            {
                var service = Service.GetService("V3");

                var requestList = new RequestList(0);

                requestList.Populate(
                    service,
                    Request.States.DeliveredToPractice,
                    Request.States.ReadyToSign,
                    DateTime.MinValue);

                // Add in pending batch reports.
                if (MainDlg.BatchReports.Any())
                {
                    // Batch reports with status Finished are left out, so only pending ones join
                    // the list.
                    var pendingBatchReports = MainDlg.BatchReports.Where(r => r.Status != BatchReportData.BatchReportStatus.Finished).ToList();

                    for (var i = 0; i < pendingBatchReports.Count(); ++i)
                        requestList.Add(Request.FromBatchReport(pendingBatchReports[i]));
                }

                // The list goes to the page before any lookups start, so it can show reports while
                // the slower searches run.
                var dt = JsonConvert.SerializeObject(requestList.ToViewList());
                downloadFinished.ExecuteAsync(dt);

                // Manual and batch reports are skipped, because the per-request search applies
                // only to the remaining requests.
                foreach (var request in requestList.Where(r => !r.ManualDCReport && !r.BatchReport))
                {
                    if (request.StateEnum == Request.States.DeliveredToPractice && request.SearchState == Request.SearchStatuses.NotStarted)
                    {
                        if (performLookup)
                        {
                            TripThread.PopulateRequestSearchStatus(request);
                        }

                        lookupFinished.ExecuteAsync(request.Id, request.SearchState.ToString());
                    }
                }

            });
        }

        /// <summary>
        /// With no current request, the page gets NotStarted at once on the calling thread.
        /// Otherwise the search runs on a task, and the resulting state is sent back. The task
        /// reads _request when it runs, so it uses whatever request is current at that moment.
        /// </summary>
        public void PopulateSearchStatus(IJavascriptCallback callback)
        {
            if (_request == null)
            {
                callback.ExecuteAsync(new JsonResult<string> { ResultData = Request.SearchStatuses.NotStarted.ToString() }.ToJson());
                return;
            }

            Task.Factory.StartNew(() =>
            {
                TripThread.PopulateRequestSearchStatus(_request);

                callback.ExecuteAsync(new JsonResult<string> { ResultData = _request.SearchState.ToString() }.ToJson());
            });
        }

        /// <summary>
        /// Polls for a window matching the search text up to 10 times, 50 ms apart, which is about
        /// half a second in all. It brings the first match it finds to the foreground. If none
        /// appears, it gives up silently.
        /// </summary>
        public void BringWindowForward(string search, bool exact)
        {
            Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 10; i++)
                {
                    var window = new Utility.Window(search, false);

                    if (window.IsOpen())
                    {
                        window.ToForeground();
                        break;
                    }

                    System.Threading.Thread.Sleep(50);
                }
            });
        }

        /// <summary>
        /// Starts loading the delivered and ready-to-sign requests on a BackgroundWorker and
        /// returns at once. The immediate return is a JsonResult&lt;bool&gt; object meaning only
        /// that loading began. The list itself, or an error, arrives later through the callback.
        /// </summary>
        [LogData("GetReports")]
        public object GetReports(string sourceType, IJavascriptCallback callback)
        {
            try
            {
                var notificationType = NotificationSourceType.Auto;
                if (sourceType.Trim().ToLower() == "manual")
                    notificationType = NotificationSourceType.Manual;

                var worker = new BackgroundWorker();
                var requestList = new RequestList(0);
                worker.DoWork += (sender, args) =>
                {
                    args.Result = requestList.Populate(Service.GetService("V3"), Request.States.DeliveredToPractice, Request.States.ReadyToSign, DateTime.MinValue);
                };

                worker.RunWorkerCompleted += (sender, args) =>
                {
                    // Status is null when the worker threw or its result was not a Status. The
                    // error message then prefers the exception's message and falls back to the
                    // status message.
                    var status = args.Error == null ? args.Result as Status : null;
                    if (callback.CanExecute)
                        callback.ExecuteAsync(status != null && status.IsSuccess()
                            ? new JsonResult<List<RequestView>> { ResultData = requestList.ToViewList() }.ToJson()
                            : new JsonResult<bool> { ResultData = false, ErrorMessage = args.Error?.Message ?? status?.Message }.ToJson());
                };

                worker.RunWorkerAsync();

                return new JsonResult<bool> { ResultData = true };
            }
            catch (Exception ex)
            {
                return new JsonResult<string> { ErrorMessage = ex.ToString() };
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the lookup on the WPF UI thread and blocks the caller until it
        /// finishes. The executable's full path is then sent through the callback.
        /// </summary>
        public void GetProcessPath(IJavascriptCallback callback)
        {
            // execute on main thread
            MainWindow.Instance.Dispatcher.Invoke((Action)(() =>
            {
                var filePath = Process.GetCurrentProcess().MainModule.FileName;

                if (callback.CanExecute)
                    callback.ExecuteAsync(new JsonResult<string> { ResultData = filePath }.ToJson());
            }));
        }

        /// <summary>
        /// Counts archived requests, meaning those in the Rejected to DeliveredToThirdParty range,
        /// on a BackgroundWorker. On failure the callback gets a count of 0 together with the error
        /// message.
        /// </summary>
        public void GetArchiveReportCount(IJavascriptCallback callback)
        {
            var worker = new BackgroundWorker();
            var archiveRequests = new RequestList(50);

            worker.DoWork += (sender, args) =>
            {
                var service = Service.GetService("V3");

                args.Result = archiveRequests.GetArchiveCount(
                    service,
                    Request.States.Rejected,
                    Request.States.DeliveredToThirdParty,
                    DateTime.MinValue);
            };

            worker.RunWorkerCompleted += (sender, result) =>
            {
                if (result.Error == null)
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<int> { ResultData = (int)result.Result }.ToJson());
                }
                else
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<int> { ResultData = 0, ErrorMessage = result.Error.Message }.ToJson());
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Loads one page of archived requests on a BackgroundWorker and returns a JSON "true" at
        /// once to show the load started. The requests, or an error, reach the page later through
        /// the callback. A worker exception and a failed Status both produce ResultData false with
        /// a message.
        /// </summary>
        public object GetArchiveReports(int perPage, int page, IJavascriptCallback callback)
        {
            try
            {
                var worker = new BackgroundWorker();
                var archiveRequests = new RequestList(page);

                worker.DoWork += (sender, args) =>
                {
                    var service = Service.GetService("V3");

                    var status = archiveRequests.PopulatePage(
                        service,
                        Request.States.Rejected,
                        Request.States.DeliveredToThirdParty,
                        DateTime.MinValue,
                        page);

                    args.Result = status;
                };

                worker.RunWorkerCompleted += (sender, result) =>
                {
                    if (result.Error != null)
                    {
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = result.Error.Message }.ToJson());
                    }
                    else
                    {
                        var status = result.Result as Status;
                        if (status.IsSuccess())
                        {
                            var data = new JsonResult<List<RequestView>> { ResultData = archiveRequests.ToViewList() }.ToJson();
                            if (callback.CanExecute)
                                callback.ExecuteAsync(data);
                        }
                        else
                        {
                            if (callback.CanExecute)
                                callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = status.Message }.ToJson());
                        }
                    }
                };

                worker.RunWorkerAsync();

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                return new JsonResult<bool> { ErrorMessage = ex.Message, ResultData = false }.ToJson();
            }
        }


        public void PauseLoginChecks()
        {
            MainDlg.PauseLoginChecks();
        }

        public void ResumeLoginChecks()
        {
            MainDlg.ResumeLoginChecks();
        }

        /// <summary>
        /// Fetches the request list without search lookups. A false return from UpdateTripNoLookup
        /// throws "Not configured", which the completed handler receives as args.Error and passes
        /// on as the error message. On success, ResultData carries the whole RequestList object.
        /// </summary>
        public void GetReportCount(IJavascriptCallback callback)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                if (!TripThread.UpdateTripNoLookup(out RequestList requestList))
                {
                    throw new Exception("Not configured");
                }

                args.Result = requestList;
            };

            worker.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error != null)
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = args.Error.Message }.ToJson());
                }
                else
                {
                    var data = new JsonResult<RequestList> { ResultData = args.Result as RequestList }.ToJson();
                    if (callback.CanExecute)
                        callback.ExecuteAsync(data);
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns without calling the callback when there is no request, no definition or no
        /// form-data URL, so the page gets no answer in those cases. Otherwise it downloads the
        /// form data on a task and sends it back decoded as UTF-8 text.
        /// </summary>
        [LogData("GetFormData")]
        public void GetFormData(IJavascriptCallback callback)
        {
            if (_request == null)
                return;
            if (_request.Definition == null)
                return;
            if (string.IsNullOrEmpty(_request.Definition.FormDataUrl))
                return;

            Task.Factory.StartNew(() =>
            {
                byte[] resultBytes;
                var status = DownloadManager.GetFile(_definition.FormDataUrl, out resultBytes, DownloadManager.FileType.Other);

                if (status.IsSuccess())
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<string> { ResultData = Encoding.UTF8.GetString(resultBytes) }.ToJson());
                }
                else
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<string> { ErrorMessage = "Error downloading form data" }.ToJson());
                }
            });
        }

        /// <summary>
        /// Looks the definition up by URL and falls back to the current request's definition when
        /// the lookup finds nothing. A partially loaded definition is loaded in full before it is
        /// serialized. The return is the bare serialized definition, not a JsonResult wrapper, and
        /// it is "null" when neither source yields a definition.
        /// </summary>
        [LogData("GetReportDefinition")]
        public object GetReportDefinition(string definitionName)
        {
            var reportDefinition = DefinitionManager.GetDefinitionByUrl(definitionName);
            if (reportDefinition == null)
            {
                if (_request != null && _request.Definition != null)
                {
                    reportDefinition = _request.Definition;
                }
            }

            if (reportDefinition != null && !reportDefinition.IsFullyLoaded())
            {
                reportDefinition.LoadFull();
            }

            return JsonConvert.SerializeObject(reportDefinition);
        }

        /// <summary>
        /// Downloads the definition file from the "definitions_3.3/" location by name and returns
        /// its text decoded as UTF-8. On failure it returns the download status message.
        /// </summary>
        [LogData("GetReportDefinitionXml")]
        public object GetReportDefinitionXml(string definitionName)
        {
            var status = DownloadManager.GetFile("definitions_3.3/" + definitionName, out var result, DownloadManager.FileType.Other);
            if (status.IsSuccess())
                return new JsonResult<string> { ResultData = Encoding.UTF8.GetString(result) }.ToJson();

            return new JsonResult<string> { ErrorMessage = status.Message }.ToJson();
        }

        /// <summary>
        /// Tries an exact URL lookup first. If that fails, it takes the first known definition
        /// whose DefinitionXmlUrl appears inside the requested name, so a name of "x/abc.xml"
        /// matches a definition stored as "abc.xml". Errors during that search are swallowed, and
        /// the stub view is then built from a null definition.
        /// </summary>
        [LogData("GetReportDefinitionStub")]
        public object GetReportDefinitionStub(string definitionName)
        {
            ReportDefinition definition = DefinitionManager.GetDefinitionByUrl(definitionName);
            if (definition == null)
            {
                try
                {
                    // Try to search by partial match
                    var candidates = DefinitionManager.GetDefinitions().Where(d => definitionName.Contains(d.DefinitionXmlUrl));
                    if (candidates.Any())
                    {
                        definition = candidates.First();
                    }
                }
                catch
                {

                }
            }

            return JsonConvert.SerializeObject(new ReportDefinitionStubView(definition));
        }

        public void OpenDevTools()
        {
            MainDlg.OpenDevTools();
        }

        /// <summary>
        /// Prefers the current request's definition URL over the _definition field and falls back
        /// to an empty string when neither is set.
        /// </summary>
        public string GetCurrentDefinition()
        {
            if (_request != null)
            {
                return new JsonResult<string> { ResultData = _request.DefinitionUrl }.ToJson();
            }
            else if (_definition != null)
            {
                return new JsonResult<string> { ResultData = _definition.DefinitionXmlUrl }.ToJson();
            }

            return new JsonResult<string> { ResultData = string.Empty }.ToJson();
        }


        private void Landingpage_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Readiness depends only on iDocumentLoaded.
        /// </summary>
        private bool CheckBrowserReadiness()
        {
            if (!iDocumentLoaded)
                return false;
            
            return true;
        }

        /// <summary>
        /// When the path names an existing file, Explorer opens the containing folder with that
        /// file selected. Quotes are removed from the path before it is wrapped in quotes, so the
        /// argument stays a single path. Any other value is passed to Explorer unchanged.
        /// </summary>
        public void OpenFolder(string folder)
        {
            if (File.Exists(folder))
                Process.Start("explorer.exe", "/select,\"" + folder.Replace("\"", string.Empty) + "\"");
            else
                Process.Start("explorer.exe", folder);
        }

        /// <summary>
        /// Values that are not absolute URIs, or whose scheme is anything other than http or https,
        /// are ignored without an error. The normalised AbsoluteUri is handed to the shell, which
        /// opens it in the default browser.
        /// </summary>
        public void StartProcess(string process)
        {
            // The page may only open web pages, never start a program or a command.
            if (Uri.TryCreate(process, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                Process.Start(uri.AbsoluteUri);            
        }

        /// <summary>
        /// The shell opens this fixed address in the default browser.
        /// </summary>
        public void OpenSupportPage()
        {
            Process.Start("https://vendor.example/support");
        }

        public void OpenEulaPage()
        {
            Process.Start("https://www.vendor.example/eula/");
        }

        /// <summary>
        /// This and the five wrappers below share one pattern. Each runs its synchronous template
        /// method on a thread-pool task and forwards that method's JSON string to the callback
        /// while the callback can still run. The synchronous methods catch their own exceptions, so
        /// the callback gets either data or an error result.
        /// </summary>
        public void GetPracticeTemplatesAsync(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var templates = GetPracticeTemplates();

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(templates);
                }
            });
        }

        public void GetPracticeTemplateAsync(int id, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var template = GetPracticeTemplate(id);

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(template);
                }
            });
        }

        public void AddPracticeTemplateAsync(string name, string template, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var result = AddPracticeTemplate(name, template);

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(result);
                }
            });
        }

        public void UpdatePracticeTemplateAsync(int id, string name, string template, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var result = UpdatePracticeTemplate(id, name, template);

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(result);
                }
            });
        }

        public void UpdatePracticeTemplateNameAsync(int id, string name, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var result = UpdatePracticeTemplateName(id, name);

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(result);
                }
            });
        }

        public void DeletePracticeTemplateAsync(int id, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var result = DeletePracticeTemplate(id);

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(result);
                }
            });
        }

        /// <summary>
        /// Fetches the practice's templates through the V3 practice client, using the practice id
        /// from the V3 service. The templates are copied into a List before being wrapped for the
        /// page. Any failure is logged and answered with ResultData false and a generic message.
        /// </summary>
        [LogData("GetPracticeTemplates")]
        public string GetPracticeTemplates()
        {
            try
            {
                var service = Service.GetService("V3");
                var templates = Service.GetPracticeClientV3(false, false).GetPracticeTemplates(service.PracticeId);
                var templateList = new List<PracticeTemplate>();

                templateList.AddRange(templates);

                return new JsonResult<List<PracticeTemplate>> { ResultData = templateList }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error downloading practice templates");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error retrieving practice templates", ResultData = false }.ToJson();
            }
        }

        /// <summary>
        /// Fetches one template by id for the current practice. Failures are logged with the id and
        /// answered with ResultData false.
        /// </summary>
        [LogData("GetPracticeTemplate")]
        public string GetPracticeTemplate(int id)
        {
            try
            {
                var service = Service.GetService("V3");
                var template = Service.GetPracticeClientV3(false, false).GetPracticeTemplate(service.PracticeId, id);

                return new JsonResult<PracticeTemplate> { ResultData = template }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Error downloading practice template {0}", id));
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error retrieving practice template", ResultData = false }.ToJson();
            }
        }

        /// <summary>
        /// Creates a new template with the given name and content for the current practice. It
        /// returns true once the client call completes without throwing.
        /// </summary>
        [LogData("AddPracticeTemplate")]
        public string AddPracticeTemplate(string name, string template)
        {
            try
            {
                var service = Service.GetService("V3");
                
                Service.GetPracticeClientV3(false, false).AddPracticeTemplate(service.PracticeId, name, template);

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error adding practice template");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error adding practice template", ResultData = false }.ToJson();
            }
        }

        /// <summary>
        /// Replaces both the name and the content of an existing template.
        /// </summary>
        [LogData("UpdatePracticeTemplate")]
        public string UpdatePracticeTemplate(int id, string name, string template)
        {
            try
            {
                var service = Service.GetService("V3");
                
                Service.GetPracticeClientV3(false, false).UpdatePracticeTemplate(service.PracticeId, id, name, template);

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error updating practice template");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error updating practice template", ResultData = false }.ToJson();
            }
        }

        /// <summary>
        /// Changes only a template's name and leaves its content as it is.
        /// </summary>
        [LogData("UpdatePracticeTemplateName")]
        public string UpdatePracticeTemplateName(int id, string name)
        {
            try
            {
                var service = Service.GetService("V3");
                
                Service.GetPracticeClientV3(false, false).UpdatePracticeTemplateName(service.PracticeId, id, name);

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error updating template name");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error updating template name" }.ToJson();
            }
        }

        /// <summary>
        /// Deletes the template with the given id for the current practice. It returns true once
        /// the client call completes without throwing.
        /// </summary>
        [LogData("DeletePracticeTemplate")]
        public string DeletePracticeTemplate(int id)
        {
            try
            {
                var service = Service.GetService("V3");
                
                Service.GetPracticeClientV3(false, false).DeletePracticeTemplate(service.PracticeId, id);

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error downloading practice templates");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error retrieving practice templates", ResultData = false }.ToJson();
            }
        }

        #endregion

        /// <summary>
        /// Sets the Exported flag on the journal item with this id. It needs a loaded _request and
        /// an id present in the patient's journal, and it sends nothing back to the page.
        /// </summary>
        public void SetItemExported(string id, bool exported)
        {
            _request.Patient.Journal.Dictionary()[id].Exported = exported;
        }
    }
}
