/*
 * Exposes methods that JavaScript in the embedded CefSharp page calls, covering report sending,
 * mail testing, practice lookup, extra report fields and engineer access. SetCallback stores
 * page-supplied IJavascriptCallback objects in slots on MainDlg, MainWindow, UpdateWindow or this
 * instance. The TryCall methods and the asynchronous operations later invoke those callbacks.
 * Input arrives as JSON strings, and results go back as JsonResult envelopes serialized with
 * ToJson, either returned directly or passed to a callback once work has finished. The methods
 * share _request, which holds the extra fields, the redacter, the id and the definition URL, along
 * with _attachmentCache and the cached TripThread.OrgDetails. Sending a report follows one of two
 * chains: RenderAndSendReportiGPR gets a token, exports and uploads, while RenderAndSendReport
 * exports, then DoSendPre optionally splits the file, then DoSend.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using App.Dialogs;
using App.UploadService;
using App.Utility;
using App.WebService;
using CefSharp;
using Newtonsoft.Json;
using ExtractCore.Clinical;
using ExtractCore.Utility;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace App.CustomControls
{
    public partial class EmbeddedPageChrome
    {
        /// <summary>
        /// Routes a callback to its slot by exact, case-sensitive name, and an unrecognised name is
        /// ignored without error. For slots filled by plain assignment, calling again with the same
        /// name replaces the earlier callback. For the MainDlg Register methods, what a repeat does
        /// is decided inside MainDlg.
        /// </summary>
        public void SetCallback(string name, IJavascriptCallback callback)
        {
            if (name == "broadcast")
            {
                MainDlg.RegisterBroadcastCallback(this, callback);
            }
            else if (name == "close")
            {
                // The close callback is kept here as well as registered with MainDlg, so that
                // TryCallCloseCallback can fire it directly.
                ClosingCallback = callback;
                MainDlg.RegisterCloseCallback(this, callback);
            }
            else if (name == "context_quit")
            {
                ContextExitCallback = callback;
            }
            else if (name == "error_callback")
            {
                ErrorCallback = callback;
            }
            else if (name == "batch_added")
            {
                MainDlg.RegisterBatchAddReportCallback(callback);
            }
            else if (name == "batch_started")
            {
                MainDlg.RegisterBatchStartedCallback(callback);
            }
            else if (name == "batch_report_started")
            {
                MainDlg.RegisterBatchReportStartedCallback(callback);
            }
            else if (name == "legacy_import")
            {
                MainDlg.RegisterLegacyReportCallback(callback);
            }
            else if (name == "preconversion")
            {
                MainDlg.RegisterPrecoversionCallback(callback);
            }
            else if (name == "conversion")
            {
                MainDlg.RegisterConversionCallback(callback);
            }
            else if (name == "batch_report_finished")
            {
                MainDlg.RegisterBatchReportFinishedCallback(callback);
            }
            else if (name == "batch_complete")
            {
                MainDlg.RegisterBatchCompletedCallback(callback);
            }
            else if (name == "download_progress")
            {
                App.Dialogs.UpdateWindow.ProgressCallback = callback;
            }
            else if (name == "download_error")
            {
                App.Dialogs.UpdateWindow.ErrorCallback = callback;
            }
            else if (name == "refresh_callback")
            {
                MainWindow.RefreshCallback = callback;
            }
            else if (name == "settings_callback")
            {
                MainWindow.SettingsCallback = callback;
            }
            else if (name == "help_callback")
            {
                MainWindow.HelpCallback = callback;
            }
            else if (name == "home_callback")
            {
                MainWindow.HomeCallback = callback;
            }
            else if (name == "open_callback")
            {
                MainWindow.OpenCallback = callback;
            }
            else if (name == "engineer_access")
            {
                MainDlg.EngineerCallback = callback;
            }
            else if (name == "engineer_prompt")
            {
                EngineerPromptCallback = callback;
            }
            else if (name == "clear_report")
            {
                MainDlg.RegisterClearReportCallback(callback);
            }
            else if (name == "set_loading")
            {
                MainDlg.SetLoadingCallback = callback;
            }
            else if (name == "set_notloading")
            {
                MainDlg.SetNotLoadingCallback = callback;
            }
        }

        public bool CheckEngineerMAC()
        {
            // Delegates to the MainDlg singleton, and the page receives the boolean unchanged.
            return MainDlg.Instance().CheckMAC();
        }

        public string GetComputerName()
        {
            return SystemInfo.GetInstance().MachineName;
        }

        public string GetSystemInfo()
        {
            // Wraps the SystemInfo singleton in the same JsonResult envelope that the other
            // methods use, so the page can parse every answer the same way.
            var result = new JsonResult<SystemInfo>
            {
                ResultData = SystemInfo.GetInstance()
            };

            return result.ToJson();
        }

        public bool CheckEngineerCode(string code)
        {
            return MainDlg.Instance().CheckEngineerCode(code);
        }

        public void EnableEngineerAccess()
        {
            // Calls from the page can arrive off the UI thread. Dispatcher.Invoke blocks until the
            // action has run on the main window's thread.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                MainDlg.Instance().EnableEngineerAccess();
            });
        }
        
        public void SetCurrentFederatedPractice(string practice)
        {
            // Passes the practice string unchanged to the delegate held in _setFederatedAction.
            _setFederatedAction(practice);
        }
        
        public void OpenVisionDebugDialog()
        {
            // The debug form is created and shown on the UI thread, because the call that triggers
            // it may come from another thread.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                var form = new VisionDebugDlg();
                form.Show();
            });
        }

        /// <summary>
        /// Returns true only when a close callback was registered and can still execute.
        /// ExecuteAsync is not awaited, so true means the call was started, not that the page has
        /// handled it.
        /// </summary>
        public bool TryCallCloseCallback()
        {
            if (ClosingCallback != null && ClosingCallback.CanExecute)
            {
                ClosingCallback.ExecuteAsync();
                return true;
            }

            return false;
        }
        
        public void TryCallErrorCallback(Exception ex)
        {
            if (ErrorCallback != null && ErrorCallback.CanExecute)
            {
                // The exception is serialized inside the JsonResult envelope so the page's error
                // handler receives it as JSON. Nothing happens if no error callback is registered.
                var errorResult = new JsonResult<Exception>
                {
                    ResultData = ex
                };
                ErrorCallback.ExecuteAsync(errorResult.ToJson());
            }
        }

        public void TryCallEngineerPrompt()
        {
            if (EngineerPromptCallback != null && EngineerPromptCallback.CanExecute)
            {
                EngineerPromptCallback.ExecuteAsync();
            }
        }

        /// <summary>
        /// Same pattern as TryCallCloseCallback: true means the context-exit callback was started,
        /// false means none was registered or it can no longer execute.
        /// </summary>
        public bool TryCallContextExitCallback()
        {
            if (ContextExitCallback != null && ContextExitCallback.CanExecute)
            {
                ContextExitCallback.ExecuteAsync();
                return true;
            }

            return false;
        }

        public void BroadcastMessage(string payload)
        {
            MainDlg.BroadcastMessage(payload);
        }

        [LogData("SendEmail")]
        public string SendEmail(string mailData, IJavascriptCallback callback)
        {
            try
            {
                var mailDeserialized = JsonConvert.DeserializeObject<JsonEmailTestData>(mailData);
                var nhsMail = new NHSMail(mailDeserialized.Username, mailDeserialized.Password, mailDeserialized.Server, mailDeserialized.Port);

                // The username is passed as the first address argument, an empty string as the
                // second, and no attachments are sent. The lambda runs when the asynchronous send
                // completes.
                nhsMail.SendMailAsync(mailDeserialized.Username, string.Empty, mailDeserialized.Subject, mailDeserialized.Message, new List<string>(), (sender, args) =>
                {
                    if (args.Error == null)
                    {
                        // On success the send's UserState is read as an NHSMail.MailError and
                        // forwarded to the page as the result data.
                        var result = (NHSMail.MailError) args.UserState;
                        if (callback.CanExecute)
                        {
                            var jsonData = new JsonResult<NHSMail.MailError> {ResultData = result};
                            callback.ExecuteAsync(jsonData.ToJson());
                        }
                    }
                    else
                    {
                        // A failed send is logged in full, but the page only receives a generic
                        // error message.
                        Logger.LogError("Error sending test email");
                        Logger.LogError(args.Error.ToString());

                        if (callback.CanExecute)
                        {
                            var errorResult = new JsonResult<bool>
                            {
                                ErrorMessage = "Error sending test email"
                            };
                            callback.ExecuteAsync(errorResult.ToJson());
                        }
                    }
                });

                var resultJson = new JsonResult<bool> {ResultData = true};
                return resultJson.ToJson();
            }
            catch (Exception e)
            {
                Logger.LogError("Error parsing email data");
                Logger.LogError(e.ToString());
                
                var resultJson = new JsonResult<bool> {ErrorMessage = "Error in mail data"};
                return resultJson.ToJson();
            }
           
        }

        public void OpenBrandedBrowser(string url)
        {
            // If no MainDlg instance exists, the browser window is not opened and nothing is
            // reported back. InvokeIfRequired moves the window creation onto the dialog's thread
            // when needed.
            var mainDlg = MainDlg.Instance();
            if (mainDlg != null)
            {
                mainDlg.InvokeIfRequired(() =>
                {
                    var window = new BrowserWindow(url) {WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen};
                    window.Show();
                });
            }
        }

        public void GetPracticeDetails(IJavascriptCallback callback)
        {
            // Reads only the cached practice name through GetSender and never triggers population,
            // unlike GetPractice. Before the practice is loaded, the page gets an empty string.
            var result = GetSender();
            if (callback.CanExecute)
            {
                callback.ExecuteAsync(result);
            }
        }

        /// <summary>
        /// Inserts or updates a field by name. When the list is empty, the field is first added and
        /// then immediately found by the lookup below, so it still ends with Included set to true.
        /// Later calls with a name that matches after trimming update the existing field instead of
        /// adding a duplicate.
        /// </summary>
        public void RegisterExtraField(string name, string value)
        {
            if (!_request.ExtraFields.Any())
            {
                var newField = new WebService.ExtraField
                {
                    Name = name,
                    FieldData = new RedactableStringValue(value)
                };
                _request.ExtraFields.Add(newField);
            }
            // Names are compared after trimming both sides, so " Code " and "Code" address the
            // same field. If several fields match, only the first is changed.
            var fields = _request.ExtraFields.Where(f => f.Name.Trim() == name.Trim());
            if (fields.Any())
            {
                var field = fields.First();
                // Redactions belong to the old value, so they are dropped before the new value is
                // stored.
                field.FieldData.Redactions.Clear();
                field.FieldData.Value = value;
                field.FieldData.Included = true;
            }
            else
            {
                var newField = new WebService.ExtraField
                {
                    Name = name,
                    FieldData = new RedactableStringValue(value)
                };
                // On this path Included is not set explicitly, so a newly added field keeps the
                // Included state that RedactableStringValue starts with.
                _request.ExtraFields.Add(newField);
            }
        }

        /// <summary>
        /// Only updates a field that already exists and never adds one. An unknown name or an empty
        /// list leaves the request unchanged.
        /// </summary>
        public void UpdateExtraField(string name, string value)
        {
            if (!_request.ExtraFields.Any())
            {
                return;
            }

            var fields = _request.ExtraFields.Where(f => f.Name.Trim() == name.Trim());
            if (fields.Any())
            {
                var field = fields.First();
                field.FieldData.Redactions.Clear();
                field.FieldData.Value = value;
                field.FieldData.Included = true;
            }
        }

        public string GetExtraFields()
        {
            // Serializes the request's current field list, including redaction and inclusion
            // state, as it stands at the time of the call.
            var result = new JsonResult<List<WebService.ExtraField>>()
            {
                ResultData = _request.ExtraFields
            };
            return result.ToJson();
        }
        
        /// <summary>
        /// Runs on a thread-pool task so the page's call returns immediately. forceRefresh is
        /// compared case-insensitively with "true", so "TRUE" forces a reload and "1" does not. A
        /// null forceRefresh makes the task throw, and then the callback is never called.
        /// </summary>
        public void GetPractice(IJavascriptCallback callback, string forceRefresh)
        {
            Task.Factory.StartNew(() =>
            {
                if (forceRefresh.ToLower() == "true")
                {
                    // Populate reloads the organisation details and invokes the lambda once it
                    // completes. Only then is the freshly loaded practice sent to the page.
                    TripThread.OrgDetails.Populate(TripThread.CreateAsyncClinicalSystem(false),
                        () =>
                        {
                            if (callback.CanExecute)
                            {
                                callback.ExecuteAsync(new JsonResult<Practice>() { ResultData = TripThread.OrgDetails.Practice }.ToJson());
                            }
                        });
                }
                else
                {
                    // When the details are already populated, the cached practice is returned
                    // without contacting the clinical system.
                    if (TripThread.OrgDetails.Populated)
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<Practice>() { ResultData = TripThread.OrgDetails.Practice }.ToJson());
                        }
                    }
                    else
                    {
                        TripThread.OrgDetails.Populate(TripThread.CreateAsyncClinicalSystem(false),
                            () =>
                            {
                                if (callback.CanExecute)
                                {
                                    callback.ExecuteAsync(new JsonResult<Practice>() { ResultData = TripThread.OrgDetails.Practice }.ToJson());
                                }
                            });
                    }
                }
                
            });           
        }
        
        /// <summary>
        /// Never returns null: a missing practice or a missing name both give an empty string. The
        /// upload request and GetPracticeDetails can therefore use the value directly.
        /// </summary>
        string GetSender()
        {
            if (TripThread.OrgDetails.Practice == null)
            {
                return string.Empty;
            }
            return TripThread.OrgDetails.Practice.Name ?? "";
        }

        public void GetOpenReports(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                // Windows.Count is read on the UI thread through the dispatcher. The surrounding
                // task keeps the page's calling thread from blocking while that happens.
                MainWindow.Instance.Dispatcher.Invoke((Action)(() =>
                {
                    callback.ExecuteAsync(
                        new JsonResult<int>() { ResultData = Windows.Count }.ToJson());

                }));
            });
        }

        /// <summary>
        /// The settings are deserialized on the calling thread, so malformed JSON throws here
        /// before any work starts. A BackgroundWorker then gets an upload token, exports an
        /// encrypted PDF and uploads it. DoWork records its outcome in args.Result, and
        /// RunWorkerCompleted forwards it to callback.
        /// </summary>
        public void RenderAndSendReportiGPR(string sendSettings, string saveSettings, IJavascriptCallback callback)
        {
            var sendSettingsActual = JsonConvert.DeserializeObject<JsonSendSettings >(sendSettings);
            var saveSettingsActual = JsonConvert.DeserializeObject<JsonSaveToPdfOptions>(saveSettings);

            var worker = new BackgroundWorker();
            // These locals are captured by the DoWork lambda. The worker runs once per call, so
            // each run begins with an empty token and fetches a new one.
            var uploadToken = Guid.Empty;
            var pdfPassword = string.Empty;
            worker.WorkerReportsProgress = true;
            worker.DoWork += (sender, args) =>
            {
                UploadService.IReportService uploadClient = null;
                if (uploadToken == Guid.Empty)
                {
                    Logger.LogVerbose("Missing token - first attempt. Calling server for upload token");
                    uploadClient = Service.GetUploadClient();
                    var parameters = new UploadTokenRequest();
                    Service.PopulatePracticeRequest(parameters);
                    parameters.RecipientType = sendSettingsActual.RecipientType;
                    parameters.RecipientEmail = sendSettingsActual.Email;
                    parameters.RecipientName = sendSettingsActual.Name;
                    // The recipient company is filled from the same Name setting as the recipient
                    // name.
                    parameters.RecipientCompany = sendSettingsActual.Name;
                    // Spaces are stripped, so "01234 567 890" becomes "01234567890", and a null
                    // phone is sent as an empty string.
                    parameters.RecipientPhone = sendSettingsActual.Phone == null
                        ? ""
                        : sendSettingsActual.Phone.Replace(" ", "");
                    parameters.Reference = sendSettingsActual.Reference;
                    parameters.RecipientMessage = sendSettingsActual.Message;
                    parameters.Sender = GetSender();
                    parameters.Notes = sendSettingsActual.Notes;

                    // Metadata supplied by the page is used verbatim. Otherwise it is built here:
                    // CopyToPatient true, RecipientType "GP" and no MetaExtra give
                    // "<Meta><CopyToPatient /><RecipType>GP</RecipType><DefUrl>…</DefUrl></Meta>".
                    // MetaExtra is appended unchanged just before the closing tag.
                    if (string.IsNullOrEmpty(sendSettingsActual.Metadata))
                    {
                        var sb = new StringBuilder();
                        sb.Append("<Meta>");
                        if (sendSettingsActual.CopyToPatient)
                        {
                            sb.Append("<CopyToPatient />");
                        }
                        sb.Append("<RecipType>" + sendSettingsActual.RecipientType + "</RecipType>");
                        sb.Append("<DefUrl>" + _request.DefinitionUrl + "</DefUrl>");
                        if (!string.IsNullOrEmpty(sendSettingsActual.MetaExtra))
                        {
                            sb.Append(sendSettingsActual.MetaExtra);
                        }
                        sb.Append("</Meta>");
                        parameters.Metadata = sb.ToString();
                    }
                    else
                    {
                        parameters.Metadata = sendSettingsActual.Metadata;
                    }

                    parameters.RequestId = _request.Id;


                    //Call service
                    try
                    {
                        var result = uploadClient.GetUploadToken(
                            new GetUploadTokenRequest {param = parameters});
                        // A token is accepted when ErrorState is specified and equals Success. The
                        // next branch also accepts Success without the specified flag, but only
                        // when Config.UsingRemote() is true. Any other answer ends the work with a
                        // false result before anything is exported.
                        if (result.GetUploadTokenResult.ErrorStateSpecified &&
                            result.GetUploadTokenResult.ErrorState ==
                            UploadService.ErrorState.Success)
                        {
                            uploadToken = Guid.Parse(result.GetUploadTokenResult.UploadToken);
                            // The server's encryption key becomes the PDF password passed to
                            // ExportPdf, so the uploaded file is protected with a key the server
                            // already holds.
                            pdfPassword = result.GetUploadTokenResult.EncryptionKey;
                            Logger.LogVerbose("Token obtained successfully");
                            Logger.LogDebug(string.Format("Upload token: {0}", uploadToken));
                            Logger.LogDebug("PDF password received");
                        }
                        else if (Config.UsingRemote() && result.GetUploadTokenResult.ErrorState == UploadService.ErrorState.Success)
                        {
                            uploadToken = Guid.Parse(result.GetUploadTokenResult.UploadToken);
                            pdfPassword = result.GetUploadTokenResult.EncryptionKey;
                            Logger.LogVerbose("Token obtained successfully");
                            Logger.LogDebug(string.Format("Upload token: {0}", uploadToken));
                            Logger.LogDebug("PDF password received");
                        }
                        else
                        {
                            var noTokenResult = new JsonResult<bool>
                            {
                                ResultData = false,
                                ErrorMessage = "Error obtaining upload token from remote server"
                            };
                            args.Result = noTokenResult;
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // This catches service failures and also a token that Guid.Parse rejects.
                        // Both reach the page with the same message.
                        Logger.LogError("Error obtaining upload token from remote server");
                        Logger.LogDebug(e.ToString());
                        var noTokenResult = new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = "Error obtaining upload token from remote server"
                        };
                        args.Result = noTokenResult;
                        return;
                    }
                }

                var exporter = new ReportExporter(_request, _request.Redacter);

                var copyToPatientUrl = string.Empty;
                // The copy-to-patient link ends in the token in "D" format (hyphenated, 36
                // characters). The host depends on whether the configured trip server string
                // contains the test host name.
                if (sendSettingsActual.CopyToPatient)
                {
                    if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "")
                        .Contains("testhost.example"))
                    {
                        copyToPatientUrl = "https://testhost.example:150/Respond/" + uploadToken.ToString("D");
                    }
                    else
                    {
                        copyToPatientUrl = "https://download.example/Respond/" + uploadToken.ToString("D");
                    }
                }

                //Filter!
                var filteredArgs = new Dictionary<string, string>();
                // Duplicate argument names keep their first value: the arguments a=1 and a=2
                // produce {a: 1}. The ContainsKey check is needed because Dictionary.Add throws on
                // a repeated key.
                if (saveSettingsActual.TransformArguments != null && saveSettingsActual.TransformArguments.Any())
                {
                    foreach (var argument in saveSettingsActual.TransformArguments)
                    {
                        if (!filteredArgs.ContainsKey(argument.Name))
                        {
                            filteredArgs.Add(argument.Name, argument.Value);
                        }
                    }
                }

                // ExportPdf returns the path of the written PDF. The worker is passed in, which is
                // why WorkerReportsProgress is enabled earlier.
                var exportResult = exporter.ExportPdf(
                    new ReportExporter.ExportData
                    {
                        Cache = _attachmentCache,
                        EncryptionKey = pdfPassword,
                        WatermarkText = saveSettingsActual.WatermarkText,
                        RenderCopyToPatientSection = sendSettingsActual.CopyToPatient,
                        CopyToPatientUrl = copyToPatientUrl,
                        InteractiveXmlData = saveSettingsActual.InteractiveData,
                        TransformArguments = filteredArgs,
                        PagesPerPdf = 0
                    }, worker);

                // An empty or null path means the export failed. The message is then a localized
                // resource string, and no upload is attempted.
                if (string.IsNullOrEmpty(exportResult))
                {
                    args.Result =
                        new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = ResourceManager.GetResourceString("send_igpr_error_generation", "")
                        };

                    return;
                }

                // The PDF stays open for the whole upload and is closed when the using block ends,
                // including when the upload throws.
                using (var fileStream = new FileStream(exportResult, FileMode.Open))
                {
                    // The client created during the token request is reused when there is one.
                    // Otherwise a new one is obtained.
                    if (uploadClient == null)
                    {
                        uploadClient = Service.GetUploadClient();
                    }

                    // The "V3" service is used here only to supply the PracticeId for the upload
                    // request.
                    var reportClient = Service.GetService("V3");

                    try
                    {
                        var upload = uploadClient.UploadData(
                            new UploadDataRequest(reportClient.PracticeId, uploadToken.ToString(),
                                SystemInfo.GetInstance().ToXmlString(), fileStream));
                        // Success requires both ErrorState Success and ErrorCode None. Any other
                        // combination is reported as an unknown error.
                        if (upload.ErrorState == UploadService.ErrorState.Success && upload.ErrorCode == UploadService.ErrorCode.None)
                        {
                            args.Result =
                                new JsonResult<bool> {ResultData = true, ErrorMessage = ""};
                        }
                        else
                        {
                            args.Result =
                                new JsonResult<bool>
                                {
                                    ResultData = false,
                                    ErrorMessage = "Unknown error during call to UploadData"
                                };
                        }
                    }
                    catch (TimeoutException)
                    {
                        // Timeouts get their own message and are not logged. This catch sits
                        // before the general one because C# requires the more specific exception
                        // type to be caught first.
                        args.Result =
                            new JsonResult<bool>
                            {
                                ResultData = false,
                                ErrorMessage = "Timeout uploading during call to UploadData"
                            };
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("An error occurred during the call to UploadData");
                        Logger.LogDebug(e.ToString());
                        args.Result =
                            new JsonResult<bool>
                            {
                                ResultData = false,
                                ErrorMessage = "Error occurred during call to UploadData"
                            };
                    }
                }
            };

            worker.RunWorkerCompleted += (sender, args) =>
            {
                // args.Error is set when DoWork threw an exception it did not catch itself, for
                // example while opening the file or exporting. The page then gets a generic upload
                // error.
                if (args.Error == null)
                {
                    var result = args.Result as JsonResult<bool>;

                    if (result != null)
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(result.ToJson());
                        }
                    }
                    else
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool> {ErrorMessage = "Unknown error"});
                        }
                    }
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        var errorResult = new JsonResult<bool>
                        {
                            ErrorMessage = "Unknown error during upload"
                        };
                        callback.ExecuteAsync(errorResult.ToJson());
                    }
                }
            };
            // Starts the worker and returns immediately. Everything the page learns about the
            // outcome comes through callback.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Exports the report with the event-based exporter, then hands the resulting file to
        /// DoSendPre, which splits it if needed and mails it. The Finished handler is attached
        /// before Export is called so the completion event cannot be missed.
        /// </summary>
        public void RenderAndSendReport(string mailSettings, string saveSettings, IJavascriptCallback callback)
        {
            var mailActual = JsonConvert.DeserializeObject<JsonEmailData>(mailSettings);
            var optionsActual = JsonConvert.DeserializeObject<JsonSaveToPdfOptions>(saveSettings);

            var exporter = new ReportExporter(_request, _request.Redacter);
            exporter.Finished += (sender, args) =>
            {
                var reportFinishedArgs = args as ReportExporter.ReportFinishedEventArgs;
                // On success, the file to send is the first data format's filename inside the
                // export's output directory. MaxSize and the password are passed on for the
                // splitting decision.
                if (exporter.ResultStatus.IsSuccess())
                {
                    var eData = reportFinishedArgs?.ExportData;
                    DoSendPre(mailActual, 
                        Path.Combine(eData.OutputDirectory, eData.DataFormats.First().Filename),
                        callback,
                        optionsActual.MaxSize == -1 ? -1 : optionsActual.MaxSize,
                        optionsActual.Password);
                }
                else
                {
                    Logger.LogError("Error saving PDF during render and send");
                    Logger.LogError(exporter.ResultStatus.ToString());

                    if (callback.CanExecute)
                    {
                        // On failure, the page receives the exporter's status message with
                        // ResultData false.
                        var errorJson = new JsonExportResult()
                        {
                            ErrorMessage = exporter.ResultStatus.Message,
                            ResultData = false
                        };
                        
                        callback.ExecuteAsync(errorJson.ToJson());
                    }
                }
            };

            
            //Filter!
            var filteredArgs = new Dictionary<string, string>();
            if (optionsActual.TransformArguments != null && optionsActual.TransformArguments.Any())
            {
                foreach (var argument in optionsActual.TransformArguments)
                {
                    if (!filteredArgs.ContainsKey(argument.Name))
                    {
                        filteredArgs.Add(argument.Name, argument.Value);
                    }
                }
            }
            
            // GetTempFileName creates a new empty temporary file and returns its path for the
            // export. AllowChoose is passed inverted.
            exporter.Export(false, true, false, optionsActual.InteractiveData, false, "", _attachmentCache, !optionsActual.AllowChoose, optionsActual.WatermarkText, System.IO.Path.GetTempFileName(),optionsActual.HeaderLeft, optionsActual.Footer, optionsActual.Password, false, false, "", filteredArgs);
        }

        public int GetNHSMailTotalLimit()
        {
            // Converts the total limit from megabytes to bytes, divides it by the divider, then
            // subtracts 1 MB. If the resources resolve to 6 and 2, the result is 6,291,456 / 2 −
            // 1,048,576 = 2,097,152 bytes.
            return (ResourceManager.GetResourceInt("nhs_mail_dlg_min_total_limit", 6) * 1024 * 1024 / 
                ResourceManager.GetResourceInt("nhs_mail_dlg_limit_divider", 2)) - (1 * 1024 * 1024);
        }

        /// <summary>
        /// Decides whether the exported PDF must be split before mailing. Without a split, DoSend
        /// runs synchronously with an empty list. With a split, DoSend runs later from the
        /// splitter's completion, receiving both the original filename and the part files.
        /// </summary>
        private void DoSendPre(JsonEmailData emailData, string filename, IJavascriptCallback callback, int splitLimit, string password)
        {
            bool needsSplit = false;
            var nhsMailLimit = GetNHSMailTotalLimit();
            if (splitLimit == -1)
            {
                // Integer division truncates the limit to whole megabytes. 2,097,152 bytes gives a
                // split limit of 2.
                splitLimit = nhsMailLimit / (1024 * 1024);
            }
            if (System.IO.File.Exists(filename))
            {
                // splitLimit is in megabytes: a limit of 5 means any file above 5,242,880 bytes is
                // split. A limit of -1 uses the NHS mail total limit, in whole megabytes, instead.
                // A missing file is never split and goes straight to DoSend.
                if (new FileInfo(filename).Length > splitLimit * 1024 * 1024)
                {
                    needsSplit = true;
                }
            }

            string fileLocation = string.Empty;
            var splitFiles = new List<string>();
            if (needsSplit)
            {            
                // Each send gets its own GUID-named folder under the temp path, so the parts from
                // separate sends never share a directory.
                fileLocation = Path.Combine(new []{Path.GetTempPath(), "Vendor", "iGPR", "Mail", Guid.NewGuid().ToString()});
                RLog.Debug("Report requires prep, writing temp files to: " + fileLocation);
                                
                Directory.CreateDirectory(fileLocation);
                var splitter = new PdfSplitter(new List<string> {filename}, splitLimit, fileLocation, password);
                // A null file list from the splitter still leads to DoSend, with no parts.
                // Progress reports are received but ignored.
                splitter.RunAsync(files => {
                    if (files != null)
                    {
                        foreach (var splitFile in files)
                        {                            
                            splitFiles.Add(splitFile);
                        }
                    }

                    DoSend(emailData, filename, splitFiles, callback);
                }, progress => {
                   
                });
            }
            else
            {
                DoSend(emailData, filename, new List<string>(), callback);
            }
        }
    }
}
