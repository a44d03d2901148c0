/*
 * Exposes to the embedded browser page the actions behind the report screens, and each one answers
 * with JSON built from a JsonResult or JsonExportResult. The actions cover the additional-info
 * journal entry, importing and listing extra documents, PDF export with optional size-based
 * splitting, window focus, and clearing, opening, reopening, sending and rejecting reports. Most
 * of them read the shared current request in _request, while the "Background" variants load a
 * request by id and prepare it with DownloadAndPrepareRequestBackground first. Slow work runs on a
 * BackgroundWorker, in an exporter event handler or in a PDF splitter callback. Its outcome
 * reaches the page later through an IJavascriptCallback, so the string returned at once often only
 * says the work has started. Dialogs and windows are created through the main window's Dispatcher
 * so that they run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using CefSharp;
using ExtractCore.Patient;
using Newtonsoft.Json;
using ExtractCore.Patient.Extract;
using System.Windows.Forms;
using ExtractCore.Utility;
using App.Dialogs;
using ExtractCore;
using App.Utility;

namespace App.CustomControls
{
	public partial class EmbeddedPageChrome
	{
        /// <summary>
        /// Returns the free text of the first journal entry whose code is exactly
        /// "_ADDITIONALINFO", or an empty string when the request has no patient or no such entry
        /// exists. SaveAdditionalInfo writes the same entry.
        /// </summary>
        public string LoadAdditionalInfo()
        {
            if (_request.Patient == null)
                return new JsonResult<string> { ResultData = string.Empty }.ToJson();

            // Matching is by ordinal string equality on the code value, and only the first match
            // is ever read.
            var matchingItems = _request.Patient.Journal.Values.Where(i => i.Code.Value == "_ADDITIONALINFO");

            if (matchingItems.Any())
            {
                var readCode = matchingItems.First() as ReadCode;
                return new JsonResult<string> { ResultData = readCode.FreeText.Value }.ToJson();
            }
            return new JsonResult<string> { ResultData = string.Empty }.ToJson();
        }

        /// <summary>
        /// Overwrites the free text of the first "_ADDITIONALINFO" entry, or creates that entry
        /// when it is missing. Both paths report true.
        /// </summary>
        public string SaveAdditionalInfo(string data)
        {
            var matchingItems = _request.Patient.Journal.Values.Where(i => i.Code.Value == "_ADDITIONALINFO");

            if (matchingItems.Any())
            {
                var readCode = matchingItems.First() as ReadCode;
                readCode.FreeText.Value = data;
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            else
            {
                // The new entry is added to both the Journal and ReadCodes collections.
                // LoadAdditionalInfo and later saves find it through Journal, so a second save
                // updates it and does not add a duplicate.
                ReadCode readCode = new ReadCode();
                // The "B" format wraps the GUID in braces, unlike the plain "d" ids used for
                // imported documents below.
                readCode.Id = Guid.NewGuid().ToString("B");
                readCode.Code.Value = "_ADDITIONALINFO";
                readCode.Term.Value = "Additional Info";
                readCode.FreeText.Value = data;
                readCode.Scheme = "READ2";
                _request.Patient.Journal.Add(readCode);
                _request.Patient.ReadCodes.Add(readCode);
            }

            return new JsonResult<bool> { ResultData = true }.ToJson();
        }

        /// <summary>
        /// Shows a file picker and then imports the chosen file as an attachment on a worker
        /// thread. Nothing is returned directly: the imported attachment or an error reaches the
        /// page through the callback. If the user cancels the dialog, the callback is never called.
        /// </summary>
        public void AddExtraDocument(string name, string title, string code, string term, IJavascriptCallback callback)
        {
            // With no current request the page is told so, but only while the callback can still
            // be executed.
            if (_request == null && callback.CanExecute)
            {
                callback.ExecuteAsync(new JsonResult<string> { ErrorMessage = "No active request" }.ToJson());
                return;
            }

            try
            {
                // Invoke blocks until the dialog closes. The worker is created on the UI thread,
                // so its RunWorkerCompleted handler is raised back on that thread.
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    OpenFileDialog dlg = new OpenFileDialog();
                    dlg.Title = title;
                    dlg.Multiselect = false;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // The id is generated before the worker starts and is captured by the
                        // DoWork closure.
                        string newId = Guid.NewGuid().ToString("d");
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        worker.DoWork += (sender, args) =>
                        {
                            // The whole file is read into memory and kept as base64, which needs 4
                            // characters for every 3 bytes, so a 3 MB file becomes about 4 MB of
                            // text.
                            byte[] data = File.ReadAllBytes(dlg.FileName);
                            AttachmentExtract attachment = new AttachmentExtract();
                            attachment.Id = newId;
                            attachment.Date.Value = DateTime.Now;
                            attachment.DateEntered.Value = attachment.Date.Value;
                            // The "_IGPR_" prefix marks imported extra documents, and
                            // GetExtraDocuments filters on it.
                            attachment.Code.Value = "_IGPR_" + code;
                            attachment.Term.Value = term;
                            attachment.Filename.Value = Path.GetFileName(dlg.FileName);
                            attachment.Extension.Value = Path.GetExtension(dlg.FileName);
                            attachment.FileData = Convert.ToBase64String(data);
                            // The data is already local, so the attachment is marked as fully
                            // downloaded.
                            attachment.DownloadStatus = AttachmentDownloadStatus.AllDownloaded;

                            // Conversion sets the page count, which is used below to tick every
                            // page.
                            var convertResult = Ocr.ConvertFile_InProcess(attachment, _request.Cache, aAddToCache: true, worker: worker, request: _request);

                            // These flags and the ticked pages are set even when conversion fails,
                            // but the attachment is only registered with the request on success.
                            attachment.IsCached = true;
                            attachment.Ticked = true;
                            attachment.Removed = false;
                            attachment.Included = true;
                            // Ticks every page index from 0 to PageCount - 1. For example, a page
                            // count of 3 adds pages 0, 1 and 2.
                            for (int i = 0; i < attachment.PageCount; ++i)
                                attachment.TickedPages().Add(i);
                            // On success the attachment is stored on the request under the given
                            // name. On failure the null result makes the completion handler report
                            // "Error importing document".
                            if (convertResult.IsSuccess())
                            {
                                _request.AddExtraDocument(name, attachment);
                                args.Result = attachment;
                            }
                            else
                            {
                                args.Result = null;
                            }
                        };
                        worker.RunWorkerCompleted += (sender, workerResult) =>
                        {
                            // There are three outcomes: an exception thrown inside DoWork arrives
                            // here as Error and its message is sent; a null result sends the
                            // generic import error; otherwise the attachment itself is serialized
                            // to the page.
                            if (workerResult.Error == null)
                            {
                                var result = workerResult.Result as Attachment;
                                if (result != null && callback.CanExecute)
                                    callback.ExecuteAsync(new JsonResult<Attachment> { ResultData = result }.ToJson());
                                else if (callback.CanExecute)
                                    callback.ExecuteAsync(new JsonResult<bool> { ErrorMessage = "Error importing document" }.ToJson());
                            }
                            else
                            {
                                if (callback.CanExecute)
                                    callback.ExecuteAsync(new JsonResult<bool> { ErrorMessage = workerResult.Error.Message }.ToJson());
                            }
                        };
                        // Returns at once, so the Dispatcher call ends while the import is still
                        // running.
                        worker.RunWorkerAsync();
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures in showing the dialog or setting up the worker land here. They are
                // logged but not reported to the page. Exceptions inside DoWork are caught by the
                // worker instead.
                Logger.LogError("Error choosing file");
                Logger.LogError(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Without a current request this silently does nothing.
        /// </summary>
        public void RemoveExtraDocument(string name)
        {
            if (_request == null)
                return;

            _request.RemoveExtraDocument(name);
        }

        /// <summary>
        /// Lists the patient's attachments whose code starts with "_IGPR_", which is the prefix
        /// AddExtraDocument adds. Any exception while filtering is reported as an empty list, not
        /// as an error.
        /// </summary>
        public string GetExtraDocuments()
        {
            if (_request == null)
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "No request currently set" }.ToJson();

            try
            {
                var matchingDocuments = _request.Patient.Attachments.Values.Where(a => a.Code.Value.StartsWith("_IGPR_")).ToList();
                return new JsonResult<IEnumerable<Attachment>> { ResultData = matchingDocuments }.ToJson();
            }
            catch
            {
                return new JsonResult<IEnumerable<Attachment>> { ResultData = new List<Attachment>() }.ToJson();

            }
        }

        /// <summary>
        /// Looks up a document by the name it was registered under in AddExtraDocument. An unknown
        /// name yields an error message with no data.
        /// </summary>
        public string GetExtraDocument(string name)
        {
            if (_request == null)
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "No request currently set" }.ToJson();

            var attachment = _request.GetExtraDocument(name);
            
            if (attachment == null)
                return new JsonResult<bool> { ErrorMessage = "Non-existent extra document" }.ToJson();

            return new JsonResult<Attachment> { ResultData = attachment }.ToJson();
        }

        /// <summary>
        /// Reports false with an error when no request is set, and true otherwise.
        /// </summary>
        public string SaveToXml(string outDir, bool redact)
        {
            if (_request == null)
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "No request currently set" }.ToJson();

            return new JsonResult<bool> { ResultData = true }.ToJson();
        }

        /// <summary>
        /// Brings the main window to the front on the UI thread. Any exception is swallowed, so the
        /// page never hears of a failure.
        /// </summary>
        public void FocusMainWindow()
        {
            try
            {
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    MainWindow.Instance.Show();
                    MainWindow.Instance.Activate();
                    var curState = MainWindow.Instance.WindowState;
                    // A minimized window is restored to normal. Reassigning the current state in
                    // the else branch keeps a maximized window maximized.
                    if (curState == WindowState.Minimized)
                    {
                        MainWindow.Instance.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        MainWindow.Instance.WindowState = curState;
                    }
                    // Setting Topmost and then clearing it lifts the window above other windows
                    // without leaving it pinned on top.
                    MainWindow.Instance.Topmost = true;
                    MainWindow.Instance.Topmost = false;
                    MainWindow.Instance.Focus();
                });
            }
            catch
            { }
        }

        /// <summary>
        /// Exports a request chosen by id rather than the current one. The request is first
        /// inflated and given a cache and redacter by DownloadAndPrepareRequestBackground.
        /// Preparation errors are returned at once as JSON, and a successful preparation goes
        /// through the same export path as SaveToPdf.
        /// </summary>
        [LogData("SaveToPdfBackground")]
        public string SaveToPdfBackground(string requestId, string saveOptions, IJavascriptCallback callback)
        {
            WebService.Request request;
            var prep = DownloadAndPrepareRequestBackground(requestId, out request);
            if (!string.IsNullOrEmpty(prep.ErrorMessage))
            {
                return prep.ToJson();
            }

            return SaveToPdfActual(request, saveOptions, callback);
        }

        /// <summary>
        /// Exports the current request, and fails at once when none is set.
        /// </summary>
        public string SaveToPdf(string options, IJavascriptCallback callback)
        {
            if (_request == null)
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "No request currently set" }.ToJson();

            return SaveToPdfActual(_request, options, callback);
        }

        /// <summary>
        /// Deserializes the options, attaches the Finished handler and starts the export. The JSON
        /// returned here only means the export was started; the final outcome goes to the callback.
        /// Bad option JSON or a failure while starting is logged with the password masked and
        /// returned as an error.
        /// </summary>
        private string SaveToPdfActual(WebService.Request request, string options, IJavascriptCallback callback)
        {
            try
            {
                var optionsActual = JsonConvert.DeserializeObject<JsonSaveToPdfOptions>(options);

                ReportExporter exporter = new ReportExporter(request, request.Redacter);
                // The Finished handler takes one of three paths: a failed status reports
                // ResultData false; MaxSize -1 reports the file without any splitting; any other
                // MaxSize checks the size and may split the file.
                exporter.Finished += (sender, args) =>
                {
                    try
                    {
                        var finishedArgs = args as ReportExporter.ReportFinishedEventArgs;
                        if (exporter.ResultStatus.IsSuccess())
                        {
                            var exportData = finishedArgs?.ExportData;
                            // MaxSize is in megabytes, as the byte conversion further down shows,
                            // and -1 disables splitting.
                            if (optionsActual.MaxSize != -1)
                            {
                                List<string> files = new List<string>();
                                // The file list comes from PdfSplitter.GetFilesFromPart. It starts
                                // from the export's own file name if that file exists, and
                                // otherwise from "<name>.part1.pdf".
                                if (File.Exists(Path.Combine(exportData.OutputDirectory, exportData.DataFormats.First().Filename)))
                                {
                                    files = PdfSplitter.GetFilesFromPart(Path.Combine(exportData.OutputDirectory, exportData.DataFormats.First().Filename),out _,out _);
                                }
                                else
                                {
                                    var part1 = Path.Combine(exportData.OutputDirectory, Path.GetFileNameWithoutExtension(exportData.DataFormats.First().Filename) + ".part1.pdf");
                                    if (File.Exists(part1))
                                    {
                                        files = PdfSplitter.GetFilesFromPart(part1, out _, out _);
                                    }
                                    // Only "<name>.part1.pdf" existed and it held the whole
                                    // report, so the part suffix is dropped before the splitter
                                    // runs. If "<name>.pdf" is already taken, "(1)", "(2)" and so
                                    // on are tried until the move succeeds. Only a name clash
                                    // bumps the counter; any other failure of File.Move is
                                    // rethrown.
                                    if (files.Count == 1)
                                    {
                                        // We need to do a small rename so that further splitting works
                                        bool tryAgain = true;
                                        var directory = exportData.OutputDirectory;
                                        var part1FileName = Path.GetFileNameWithoutExtension(exportData.DataFormats.First().Filename);
                                        var partXFileName = part1FileName;
                                        var dupe = 0;
                                        while (tryAgain)
                                        {
                                            try
                                            {
                                                partXFileName = part1FileName + ".pdf";
                                                if (dupe > 0)
                                                    partXFileName = part1FileName + "(" + dupe.ToString() + ").pdf";
                                                File.Move(Path.Combine(directory, part1FileName + ".part1.pdf"), Path.Combine(directory, partXFileName));
                                                break;
                                            }
                                            catch
                                            {
                                                if (!File.Exists(Path.Combine(directory, partXFileName)))
                                                    throw;
                                                dupe += 1;
                                                tryAgain = true;
                                            }
                                        }
                                        // After the rename, the list holds just the new file name,
                                        // such as "report.pdf" or "report(1).pdf".
                                        files = new List<string> { partXFileName };
                                    }
                                }

                                // The splitter is built here, but it only runs if the size check
                                // below finds the file too large.
                                var splitter = new PdfSplitter(files, optionsActual.MaxSize, exportData.OutputDirectory, optionsActual.Password);
                                // We need to split the pdf here for each file if needed
                                var inputFile = Path.Combine(exportData.OutputDirectory, exportData.DataFormats.First().Filename);
                                var requiresSplit = false;
                                try
                                {
                                    var fileInfo = new FileInfo(inputFile);
                                    // For example, a MaxSize of 10 gives 10 × 1024 × 1024 =
                                    // 10485760 bytes, so a 12 MB export is split while an 8 MB one
                                    // is not.
                                    var maxSizeBytes = optionsActual.MaxSize * 1024 * 1024;
                                    if (fileInfo.Length > maxSizeBytes)
                                    {
                                        requiresSplit = true;
                                    }
                                }
                                catch
                                {
                                    requiresSplit = true;
                                }

                                if (requiresSplit)
                                {
                                    // The original export is deleted only when the first split
                                    // file exists on disk, so a failed split keeps the original.
                                    // Errors while deleting are ignored, and so is progress.
                                    splitter.RunAsync(splitFiles => {
                                        try
                                        {
                                            // Everything's valid, so delete the original file
                                            if (splitFiles != null && splitFiles.Any() && File.Exists(splitFiles.First()))
                                            {
                                                File.Delete(inputFile);
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        // The page is given the first split file as Filename.
                                        if (callback.CanExecute)
                                            callback.ExecuteAsync(new JsonExportResult { ResultData = true, Filename = exportData == null ? string.Empty : splitFiles.FirstOrDefault() , OutputDir = exportData == null ? string.Empty : exportData.OutputDirectory }.ToJson());
                                    }, progress => { });
                                }
                                else
                                {
                                    // Under the limit, the path built from the output directory
                                    // and the export name is reported unchanged.
                                    if (callback.CanExecute)
                                        callback.ExecuteAsync(new JsonExportResult { ResultData = true, Filename = inputFile, OutputDir = exportData == null ? string.Empty : exportData.OutputDirectory }.ToJson());
                                }
                            }
                            else
                            {
                                // Without a size limit, Filename is the data format's file name on
                                // its own, with the directory sent separately in OutputDir.
                                if (callback.CanExecute)
                                    callback.ExecuteAsync(new JsonExportResult { ResultData = true, Filename = exportData == null ? string.Empty : exportData.DataFormats.First().Filename, OutputDir = exportData == null ? string.Empty : exportData.OutputDirectory }.ToJson());
                            }
                        }
                        else
                        {
                            // Only this failure branch and the catch below check the callback for
                            // null before using it.
                            if (callback != null && callback.CanExecute)
                                callback.ExecuteAsync(new JsonExportResult { ResultData = false, ErrorMessage = "File could not be saved" }.ToJson());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the handler, including one thrown by the rename loop,
                        // is logged and sent to the page as a failure.
                        Logger.LogError("Exception running savetopdf");
                        Logger.LogError(ex.ToString());
                        if (callback != null && callback.CanExecute)
                            callback.ExecuteAsync(new JsonExportResult { ResultData = false, ErrorMessage = ex.Message }.ToJson());
                    }
                };

                // Transform arguments are collapsed into a dictionary. When a name repeats, the
                // first value wins: for example, a=1 followed by a=2 gives a=1.
                Dictionary<string, string> arguments = new Dictionary<string, string>();
                if (optionsActual.TransformArguments != null && optionsActual.TransformArguments.Any())
                {
                    foreach (var arg in optionsActual.TransformArguments)
                    {
                        if (!arguments.ContainsKey(arg.Name))
                        {
                            arguments.Add(arg.Name, arg.Value);
                        }
                    }
                }
                // The Finished handler is attached before Export is called, so a finish raised
                // during this call is still handled.
                exporter.Export(false, true, false, optionsActual.InteractiveData, false, "", request.Cache, !optionsActual.AllowChoose, optionsActual.WatermarkText, optionsActual.Filename, optionsActual.HeaderLeft, optionsActual.Footer, optionsActual.Password, optionsActual.Compliance, false, "",arguments);

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error saving report:");
                // The options are logged through MaskPassword so that the password never reaches
                // the log.
                Logger.LogError("SaveData: " + MaskPassword(options));
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = ex.Message }.ToJson();
            }

        }

        /// <summary>
        /// Parses the options as a JSON object and replaces the value of every top-level property
        /// named "Password", in any letter case, with "***". For example,
        /// {"password":"x","MaxSize":5} becomes {"password":"***","MaxSize":5}. Nested objects are
        /// not searched. Text that does not parse as an object yields an empty string, so the raw
        /// options are never logged.
        /// </summary>
        private static string MaskPassword(string options)
        {
            try
            {
                var obj = Newtonsoft.Json.Linq.JObject.Parse(options);
                foreach (var prop in obj.Properties().Where(p => string.Equals(p.Name, "Password", StringComparison.OrdinalIgnoreCase)).ToList())
                    prop.Value = "***";
                return obj.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// On a thread-pool task, tells MainDlg's registered callback the current request id, but
        /// only when the request is a manual report. The method does not wait for the task.
        /// </summary>
        public void ClearCurrentReport()
        {
            Task.Factory.StartNew(() => {
                if (MainDlg.ClearReportCallback != null && MainDlg.ClearReportCallback.CanExecute && _request.ManualDCReport)
                {
                    MainDlg.ClearReportCallback.ExecuteAsync(_request.Id);
                }
            });
        }

        /// <summary>
        /// On a worker thread, asks the V3 practice client to clear the request for this practice.
        /// The result is reported to callbackCleared. An id that Guid.Parse rejects throws inside
        /// DoWork, so its message also reaches the page as an error.
        /// </summary>
        public void ClearReport(string requestId, IJavascriptCallback callbackCleared)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, args) => 
            {
                var service = WebService.Service.GetService("V3");
                var client = WebService.Service.GetPracticeClientV3();
                client.ClearRequest(service.PracticeId, Guid.Parse(requestId));
            };
            worker.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error != null)
                {
                    callbackCleared.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = args.Error.Message }.ToJson());
                    return;
                }
                callbackCleared.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Finds the request by searching one page of the request list, starting a day before the
        /// given report date, and opens it. If the page fails to load, is empty or lacks the id,
        /// neither callback is called.
        /// </summary>
        public void ReopenReport(string reopenData, IJavascriptCallback callbackWindowOpened, IJavascriptCallback callbackDownloaded, bool send)
        {
            var data = JsonConvert.DeserializeObject<JsonReopenReportData>(reopenData);
            data.ReportDate = data.ReportDate.Subtract(TimeSpan.FromDays(1));
            var service = WebService.Service.GetService("V3");

            WebService.RequestList requests = new WebService.RequestList();
            // Only page 0 is fetched, so a request that falls beyond it is treated as missing.
            if (requests.PopulatePage(service, WebService.Request.States.Rejected, WebService.Request.States.DeliveredToThirdParty, data.ReportDate, 0).IsSuccess() && requests.Count > 0)
            {
                var loadedRequest = requests.Where(r => r.Id == data.RequestId);
                if (!loadedRequest.Any())
                    return;
                WebService.Request request = loadedRequest.First();

                // OpenReportActual returns as soon as its worker has started. callbackWindowOpened
                // therefore only confirms the start, and the load result arrives later through
                // callbackDownloaded.
                if (OpenReportActual(request, result =>
                {
                    callbackDownloaded.ExecuteAsync(new JsonResult<ReportOpenResult> { ResultData = result }.ToJson());
                }, send))
                {
                    callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                }
                else
                {
                    callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ErrorMessage = "Failed to open report." }.ToJson());
                }
            }
        }

        /// <summary>
        /// Opens a request taken from TripThread by id. An unknown id returns without calling
        /// either callback. Requests in the DownloadedFromThirdParty or DeliveredToPractice state
        /// are first updated by TripThread.Update, and they are only opened from its completion
        /// handler.
        /// </summary>
        public void OpenReport(string requestId, IJavascriptCallback callbackWindowOpened, IJavascriptCallback callbackDownloaded, bool send)
        {
            var request = TripThread.GetRequestById(requestId);
            if (request == null)
                return;

            if (request.StateEnum == WebService.Request.States.DownloadedFromThirdParty || request.StateEnum == WebService.Request.States.DeliveredToPractice)
            {
                // Full download first
                WebService.RequestList requests = new WebService.RequestList();
                requests.Add(request);
                TripThread.Update(requests, null, new RunWorkerCompletedEventHandler((sender, args) =>
                {
                    // A failed update is reported to callbackWindowOpened, and the report is not
                    // opened.
                    if (args.Error != null)
                    {
                        callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = args.Error.Message }.ToJson());
                        return;
                    }

                    if (OpenReportActual(request, result =>
                    {
                        callbackDownloaded.ExecuteAsync(new JsonResult<ReportOpenResult> { ResultData = result }.ToJson());
                    }, send))
                    {
                        callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                    }
                    else
                    {
                        callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ErrorMessage = "Failed to open report." }.ToJson());
                    }
                }),false);
            }
            else
            {
                if (OpenReportActual(request, result =>
                {
                    callbackDownloaded.ExecuteAsync(new JsonResult<ReportOpenResult> { ResultData = result }.ToJson());
                }, send))
                {
                    callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                }
                else
                {
                    callbackWindowOpened.ExecuteAsync(new JsonResult<bool> { ErrorMessage = "Failed to open report." }.ToJson());
                }
            }
        }

        /// <summary>
        /// Prepares a request by id in a fixed order: look it up, inflate its patient, load the
        /// full definition if needed, then attach a new cache and redacter. The first failure
        /// returns a result whose ErrorMessage is set, and callers test exactly that field. The
        /// request out value can be non-null even when this fails.
        /// </summary>
        private JsonResult<bool> DownloadAndPrepareRequestBackground(string requestId, out App.WebService.Request request)
        {
            request = TripThread.GetRequestById(requestId);
            if (request == null)
            {
                ExtractCore.Utility.Logger.LogError("Unable to find request with ID " + requestId);
                return new JsonResult<bool> { ErrorMessage = "Unable to find request with ID" };
            }

            string statusText;
            var inflateResult = request.InflatePatient(out statusText);
            if (!inflateResult.IsSuccess())
            {
                ExtractCore.Utility.Logger.LogError("Failed to inflate patient");
                return new JsonResult<bool> { ErrorMessage = "Failed to inflate patient" };
            }

            if (!request.Definition.IsFullyLoaded())
            {
                var loadedFull = request.Definition.LoadFull();
                if (!loadedFull)
                {
                    return new JsonResult<bool> { ErrorMessage = "Failed to download definition" };
                }
            }

            // The cache folder is named after the request id plus a random non-negative number.
            // Repeated preparations of the same request therefore usually get separate folders.
            AttachmentCache cache = new AttachmentCache(@"talveVo/AttachmentCache/" + request.Id + "_" + new Random().Next());
            Redacter redacter = new Redacter();
            // The redacter is bound to the request before Populate runs, and only then attached to
            // it.
            redacter.SetCurrentRequest(request);
            redacter.Populate();
            request.SetRedacter(redacter);
            request.Cache = cache;
            return new JsonResult<bool> { ResultData = true };
        }

        /// <summary>
        /// Refuses if a report window for this id is already open, then prepares the request. It
        /// then steps the page through intermediateCallback with "stateCheck", an optional
        /// "processing" and finally "paymentData". Each call is sent the request view JSON and the
        /// request's ExtraData.
        /// </summary>
        [LogData("SendReportBackground")]
        public async Task<string> SendReportBackground(string requestId, IJavascriptCallback intermediateCallback, IJavascriptCallback doneCallback)
        {
            if (ReportWindowWpf.OpenReports.Contains(requestId))
            {
                return new JsonResult<bool> { ErrorMessage = "Report already open", ResultData = false}.ToJson();
            }

            WebService.Request request;
            var prep = DownloadAndPrepareRequestBackground(requestId, out request);
            if(!string.IsNullOrEmpty(prep.ErrorMessage))
            {
                return prep.ToJson();
            }

            var requestView = new WebService.RequestView(request);

            // The "stateCheck" reply must be a JSON string for JsonStateCheckResult. If
            // ReadyToSend is false, sending stops with an error.
            var stateCheckResult = JsonConvert.DeserializeObject<JsonStateCheckResult>(((await intermediateCallback.ExecuteAsync("stateCheck", requestView.ToJson(), request.ExtraData)).Result as string));
            if (!stateCheckResult.ReadyToSend)
            {
                ExtractCore.Utility.Logger.LogError("JS reports report is not in a state ready to send");
                return new JsonResult<bool> { ErrorMessage = "JS says report isn't ready" }.ToJson();
            }

            if(stateCheckResult.ExtraProcessing)
                await intermediateCallback.ExecuteAsync("processing", requestView.ToJson(), request.ExtraData);

            // The "paymentData" reply is passed to SendReportActual as text, and doneCallback
            // receives the final result.
            var paymentData = (await intermediateCallback.ExecuteAsync("paymentData", requestView.ToJson(), request.ExtraData)).Result as string;
            return SendReportActual(request, paymentData, doneCallback, null);
        }

        /// <summary>
        /// Returns false without doing anything when a window for this request is already open.
        /// Otherwise it starts a worker that makes sure the patient is available and returns true
        /// at once. When the worker finishes, the callback receives the result, and on success a
        /// report window is created on the UI thread in Send or Request mode.
        /// </summary>
        private bool OpenReportActual(App.WebService.Request request, Action<ReportOpenResult> callback, bool send)
        {
            if (ReportWindowWpf.OpenReports.Contains(request.Id))
                return false;

            // Download the request stuff in the background
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
            {
                string statusText;

                // A request the inbox has just downloaded (TripThread.Update) already holds its
                // patient; one with data on the service is inflated from it; the others (an
                // unmatched patient) open without a patient.
                var createResult = request.Patient != null || !(request.DataUploaded || request.WasGenerated) ? Status.SuccessStatus() : request.InflatePatient(out statusText);

                if (!createResult.IsSuccess())
                {
                    Logger.LogError("Unable to create report");
                    var reportOpenResult = new ReportOpenResult { Success = false, StatusText = "Unable to create report" };
                    args.Result = reportOpenResult;
                    return;
                }

                args.Result = new ReportOpenResult { Success = true };
            };
            worker.RunWorkerCompleted += (sender, args) => {

                // An exception from DoWork is logged and handed to the callback as a failed
                // result.
                if (args.Error != null)
                {
                    Logger.LogException(args.Error);
                    callback(new ReportOpenResult { Success = false, StatusText = args.Error.Message });
                    return;
                }

                var result = args.Result as ReportOpenResult;
                // The callback runs before the window is created, so the page learns of the load
                // before the window appears.
                callback(result);

                if (result.Success)
                {
                    MainWindow.Instance.Dispatcher.Invoke(() =>
                    {
                        // The window is registered with AddReportWindow in the constructor
                        // callback, before it is shown on its own dispatcher.
                        new ReportWindowWpf(request, send ? PageMode.Send : PageMode.Request, request.Definition, request.Cache, "", (reportWindow) =>
                        {
                            AddReportWindow(reportWindow);
                            reportWindow.Dispatcher.Invoke(() => { reportWindow.Show(); });
                        });
                    });
                }
            };

            worker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Rejects the current request, and RejectReportById does the same for a request looked up
        /// by id. Both hand over to RejectReportInternal, and an unknown id is passed on as null.
        /// </summary>
        [LogData("RejectReport")]
        public string RejectReport(string rejectionData, IJavascriptCallback callback)
        {
            return RejectReportInternal(_request, rejectionData, callback);
        }

        public object RejectReportById(string reportId, string rejectionData, IJavascriptCallback callback)
        {
            return RejectReportInternal(TripThread.GetRequestById(reportId), rejectionData, callback);
        }
    }
}
