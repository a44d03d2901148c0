/*
 * Lets the embedded browser page act on reports: reject, reset, assign or create them, resend
 * download links, and read or write practice payment and notification settings. Methods that take
 * an IJavascriptCallback do their slow work on a BackgroundWorker or a Task, and send the final
 * JsonResult through that callback. When such a method also returns a string, a successful return
 * only means the work was started. Several methods share the _request field: CreateReport clears
 * it and then fills it with a newly registered request, and the reject and reset methods read it.
 * Outcomes are wrapped as JsonResult values with ResultData and ErrorMessage, and failures are
 * also written to Logger.
 */
using App.WebService;
using App.PracticeV3;
using Request = App.WebService.Request;
using CefSharp;
using ExtractCore;
using ExtractCore.Clinical;
using ExtractCore.Patient;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;


namespace App.CustomControls
{
    /// <summary>
    /// Stuff to do with EmbeddedPages ChromeClient functionality - used to talk to the embedded browser for running actions, etc
    /// </summary>
    public partial class EmbeddedPageChrome
    {
        /// <summary>
        /// Rejects the current _request using a rejection code looked up in the full list of
        /// reasons. The returned string reports only whether the code was found and the worker was
        /// started; the result of the actual rejection arrives later through the callback.
        /// </summary>
        public dynamic RejectReportLegacy(int type, string freetext, IJavascriptCallback callback)
        {
            // Each call fetches the whole reason list again for the current request, then scans it
            // in order.
            var reasons = RejectionReason.AllRejectionReasons(_request);

            foreach (var reason in reasons)
            {
                // Only the first reason whose Code equals type is used, because the method returns
                // inside this branch. If no code matches, the loop ends and the invalid-code
                // result below is returned.
                if (reason.Code == type)
                {
                    try
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += (sender, args) =>
                        {
                            // FreeText is set on a new RejectionReason built from the matched
                            // entry, not on the entry from the list.
                            var r = new RejectionReason(reason);
                            r.FreeText = freetext;
                            _request.Reject(r, 0, "");
                            args.Result = new JsonResult<bool> { ResultData = true }.ToJson();
                        };
                        // Runs after DoWork ends. An exception thrown by Reject inside DoWork does
                        // not reach the surrounding catch; it appears here as result.Error and is
                        // sent back as an ErrorMessage.
                        bw.RunWorkerCompleted += (sender, result) =>
                        {
                            if (result.Error == null)
                            {
                                if (callback.CanExecute)
                                {
                                    callback.ExecuteAsync(result.Result);
                                }
                            }
                            else
                            {
                                Logger.LogError("Error rejecting report");
                                Logger.LogError(result.Error.ToString());
                                if (callback.CanExecute)
                                {
                                    callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = result.Error.Message}.ToJson());
                                }
                            }
                        };
                        bw.RunWorkerAsync();
                        // This is returned before the worker has done anything, so true here does
                        // not mean the report was rejected.
                        return new JsonResult<bool> { ResultData = true }.ToJson();
                    }
                    catch (Exception e)
                    {
                        // This catch only covers creating and starting the worker, not the
                        // rejection itself.
                        Logger.LogError("Exception doing relacy rejection");
                        Logger.LogError(e.ToString());
                        return new JsonResult<bool>{ResultData=false,ErrorMessage=e.Message}.ToJson();
                    }
                }
            }

            return new JsonResult<bool> { ResultData = false, ErrorMessage = "Invalid rejection code" }.ToJson();
        }

        /// <summary>
        /// Rejects the given request from a JSON rejection built by the front end. The synchronous
        /// return reports validation or setup problems, while the callback later receives
        /// ResultData true only if Reject threw no error.
        /// </summary>
        string RejectReportInternal(Request req, string rejectionData, IJavascriptCallback callback)
        {
            // Both guards return straight away without calling the callback, so the front end must
            // read the returned string in these cases.
            if (req == null)
            {
                Logger.LogError("Attempted to reject non-existent report");
                return new JsonResult<string> { ErrorMessage = "No request set"}.ToJson();
            }

            if (string.IsNullOrEmpty(rejectionData))
            {
                Logger.LogError("Invalid rejection data supplied by front-end");
                return new JsonResult<string> { ErrorMessage = "Invalid rejection data"}.ToJson();
            }

            JsonRejection rejection = null;
            try
            {
                // If rejectionData is the JSON literal null, deserialization gives null. The
                // FreeText line then throws, and that lands in the deserialize-failed branch
                // below.
                rejection = JsonConvert.DeserializeObject<JsonRejection>(rejectionData);
                // SecurityElement.Escape replaces the XML special characters in the free text, so
                // an input of a<b is stored as a&lt;b.
                rejection.FreeText = SecurityElement.Escape(rejection.FreeText);
            }
            catch (Exception e)
            {
                Logger.LogError("Invalid rejection data - failed to deserialize.");
                Logger.LogError(e.ToString());
                return new JsonResult<string>{ErrorMessage = "Invalid rejection data - failed to deserialize"}.ToJson();

            }

            try
            {
                RejectionReason reason = new RejectionReason
                {
                    Code = rejection.Code,
                    Term = rejection.Term,
                    FreeText = rejection.FreeText
                };

                // Payment details are copied only when the front end asks for them to be sent,
                // does not ask for the saved details, and supplies a PaymentDetails object.
                // Otherwise reason.PaymentDetails is left as RejectionReason creates it.
                if (rejection.SendPaymentDetails)
                {
                    reason.SendPaymentDetails = true;

                    if (!rejection.UseSavedPaymentDetails && rejection.PaymentDetails != null)
                    {
                        reason.PaymentDetails = new RejectionReason.PaymentDetailsWrapper();
                        reason.PaymentDetails.BankAccountName = rejection.PaymentDetails.BankAccountName;
                        reason.PaymentDetails.BankAccountNumber = rejection.PaymentDetails.BankAccountNumber;
                        // Some field names differ between the two types: BankAccountSortCode is
                        // copied into SortCode, and SurgeryReference into Reference.
                        reason.PaymentDetails.SortCode = rejection.PaymentDetails.BankAccountSortCode;
                        reason.PaymentDetails.IsBacs = rejection.PaymentDetails.IsBacs;
                        reason.PaymentDetails.ChequePayeeName = rejection.PaymentDetails.ChequePayeeName;
                        reason.PaymentDetails.Reference = rejection.PaymentDetails.SurgeryReference;
                    }
                }

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += (sender, args) =>
                {
                    req.Reject(reason, 0, "");
                };
                bw.RunWorkerCompleted += (sender, result) =>
                {
                    if (callback.CanExecute)
                    {
                        // The callback receives only a success flag. The exception text in
                        // result.Error is neither logged nor passed on.
                        callback.ExecuteAsync(new JsonResult<bool>{ResultData = result.Error == null}.ToJson());
                    }
                };
                bw.RunWorkerAsync();

                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception e)
            {
                Logger.LogError("Unknown exception preparing rejection data");
                Logger.LogError(e.ToString());
                return new JsonResult<bool> { ErrorMessage = "Unknown exception", ResultData = false }.ToJson();
            }
        }

        /// <summary>
        /// Rejects _request synchronously on the calling thread using caller-supplied raw data. It
        /// returns the JsonResult object itself, not its ToJson string as most methods here do, and
        /// ErrorMessage is the full exception text or null.
        /// </summary>
        public dynamic RejectReportRaw(string rawData)
        {
            var res = _request.RejectRaw(rawData);
            return new JsonResult<bool> {ErrorMessage = res.Exception?.ToString(), ResultData = res.IsSuccess()};
        }

        public dynamic RejectReportByIdRaw(string reportId, string rawData)
        {
            // This does the same as RejectReportRaw, but for a request looked up by id instead of
            // the shared _request.
            var res = TripThread.GetRequestById(reportId).RejectRaw(rawData);
            return new JsonResult<bool> {ErrorMessage = res.Exception?.ToString(), ResultData = res.IsSuccess()};
        }

        public dynamic External_Event(string func, string arg1, string arg2)
        {
            // Every func value falls to the default branch, so the call returns null for any
            // input.
            switch (func.ToLower())
            {
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Reloads the current patient from the clinical system and applies the report definition
        /// again. The method returns nothing; every exit path, success or failure, sends exactly
        /// one message through the callback if it can execute.
        /// </summary>
        public void ResetReportDeep(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                if (_request == null)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = "Current request is null"}.ToJson());
                    }
                    return;
                }

                // A reset is refused while attachments are downloading, because the attachment
                // cache is cleared and the patient object replaced below.
                if (_attachmentThread.DownloadRunning)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = "Attachments are still downloading, wait until completed before resetting."}.ToJson());
                    }
                    return;
                }

                // Prefers the request's own PatientId and falls back to the id on the loaded
                // patient. If both are empty, the reset stops.
                var patientId = _request.PatientId;
                if (string.IsNullOrEmpty(patientId))
                {
                    patientId = _request.Patient.Id;
                }

                if (string.IsNullOrEmpty(patientId))
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = "Patient id does not exist, unable to deep reset"}.ToJson());
                    }
                    return;
                }

                ClinicalSystemAsync cs = TripThread.CreateAsyncClinicalSystem();
                if (cs == null)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = "Could not create CS"}.ToJson());
                    }
                    return;
                }

                try
                {
                    // The patient is fetched before any local state changes, so if this call
                    // throws, the cache and _request.Patient stay as they were.
                    var result = cs.GetPatientSync(patientId, false);
                    // The cache is cleared before the new patient is assigned, so cached
                    // attachments from the old patient object are not kept alongside the new one.
                    _attachmentCache.ClearCache();
                    _request.Patient = result;

                    // The definition is applied after the patient is replaced, so it works on the
                    // freshly loaded data.
                    TripThread.ApplyDefinition(_request);
                }
                catch (Exception e)
                {
                    Logger.LogError("Exception during deep reset");
                    Logger.LogError(e.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = "Error during report reset"}.ToJson());
                    }
                    return;
                }

                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(new JsonResult<bool>{ResultData = true}.ToJson());
                }
            });
        }

        /// <summary>
        /// Removes all redactions from the current patient's journal, attachments and demographic
        /// fields, then calls _request.Redact(). The returned string only confirms the task was
        /// started; the outcome comes through the callback.
        /// </summary>
        public string ResetReport(IJavascriptCallback callback)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Consultations hold their own items, so their redactions are cleared one
                        // level down as well as on the consultation itself.
                        foreach (var item in _request.Patient.Journal.Values)
                        {
                            item.ClearRedactions();
                            if (item is Consultation)
                            {
                                foreach (var cItem in ((Consultation) item).Items.Values)
                                {
                                    cItem.ClearRedactions();
                                }
                            }
                        }
                        foreach (var attachment in _request.Patient.Attachments.Values)
                        {
                            // For an attachment, the redaction state is kept both in RedactionXml
                            // and in the redaction_data tag, so both are cleared.
                            attachment.RedactionXml = string.Empty;
                            if (attachment.Tags.ContainsKey("redaction_data"))
                            {
                                attachment.Tags.Remove("redaction_data");
                            }
                        }

                        _request.Patient.Firstname.ClearRedactions();
                        _request.Patient.Surname.ClearRedactions();
                        _request.Patient.PreviousNames.ClearRedactions();
                        _request.Patient.Middlenames.ClearRedactions();
                        _request.Patient.Alias.ClearRedactions();

                        _request.Patient.Email.ClearRedactions();

                        _request.Patient.TelephoneNumMobile.ClearRedactions();
                        _request.Patient.TelephoneNumHome.ClearRedactions();
                        _request.Patient.TelephoneNumWork.ClearRedactions();

                        _request.Patient.Title.ClearRedactions();

                        _request.Patient.Address.HouseName.ClearRedactions();
                        _request.Patient.Address.HouseNo.ClearRedactions();
                        _request.Patient.Address.PostCode.ClearRedactions();
                        _request.Patient.Address.Road.ClearRedactions();
                        _request.Patient.Address.Town.ClearRedactions();
                        _request.Patient.Address.County.ClearRedactions();

                        // Redact runs only after every field has been cleared. If any earlier step
                        // throws, it is skipped and the error message is sent instead.
                        _request.Redact();

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>{ResultData = true}.ToJson());
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Exception during reset");
                        Logger.LogError(e.ToString());
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>{ErrorMessage = "Error during report reset"}.ToJson());
                        }
                    }
                });

                return new JsonResult<bool> {ResultData = true}.ToJson();
            }
            catch (Exception e)
            {
                // Reached only if starting the task fails. Errors during the reset itself are
                // handled inside the task.
                Logger.LogError("Exception starting task");
                Logger.LogError(e.ToString());
                return new JsonResult<bool> {ErrorMessage = "Error during report reset"}.ToJson();
            }
        }

        /// <summary>
        /// Assigns a request found by id to a user and state. Requests flagged ManualDCReport go to
        /// the remote practice service; all others are changed locally.
        /// </summary>
        public string AssignTo(string requestId, string user, string state)
        {
            Request req = TripThread.GetRequestById(requestId);
            if (req == null)
            {
                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = "Request could not be found"
                }.ToJson();
            }

            if (req.ManualDCReport)
            {
                try
                {
                    Service practice = Service.GetService("V3");
                    // Both Guid.Parse and int.Parse can throw on bad input, for example a state of
                    // "x". Such errors fall into the catch below, which returns a fixed message
                    // without the exception detail.
                    Service.GetPracticeClientV3().AssignRequest(practice.PracticeId, Guid.Parse(req.Id), user, int.Parse(state));
                    return new JsonResult<bool> {ResultData = true}.ToJson();
                }
                catch (Exception ex)
                {
                    return new JsonResult<bool>
                    {
                        ErrorMessage = "Error assigning manual report"
                    }.ToJson();
                }
            }
            else
            {
                try
                {
                    req.AssignedTo = user;
                    // Only the string "3" maps to Accepted; any other value, for example "2" or
                    // "", becomes ReadyToSign.
                    req.State = state == "3" ? "Accepted" : "ReadyToSign";
                    // Called after both fields are set, so the internal message reflects the new
                    // assignee and state together.
                    req.UpdateInternalMessage();
                    return new JsonResult<bool> {ResultData = true}.ToJson();
                }
                catch (Exception e)
                {
                    Logger.LogError("Exception assigning request");
                    Logger.LogError(e.ToString());
                    return new JsonResult<bool>
                    {
                        ResultData = false,
                        ErrorMessage = e.Message
                    }.ToJson();
                }
            }
        }

        /// <summary>
        /// Resets _request through TripThread on a worker thread. The null check is the only
        /// failure reported in the returned string; errors from the reset itself reach the
        /// callback.
        /// </summary>
        public string ResetRequest(IJavascriptCallback callback)
        {
            if (_request == null)
            {
                return new JsonResult<bool> {ResultData = false, ErrorMessage = "Null request when attempting to reset"}.ToJson();
            }

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, args) =>
            {
                TripThread.ResetRequest(_request);
            };
            bw.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error == null)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> {ResultData = true}.ToJson());
                    }
                }
                else
                {
                    Logger.LogError("Exception when trying to reset request");
                    Logger.LogError(args.Error.ToString());

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> {ResultData = false, ErrorMessage = args.Error.Message}.ToJson());
                    }
                }
            };
            bw.RunWorkerAsync();

            return new JsonResult<bool> {ResultData = true}.ToJson();
        }

        /// <summary>
        /// Runs the silent login check with a callback that does nothing, so its success value is
        /// discarded.
        /// </summary>
        public void CheckLogin()
        {
            LoginManagerAsync.CheckLoginBlockSilent((bool success) =>
            {
            }, "dummy");
        }

        /// <summary>
        /// Downloads a file and returns its contents decoded as UTF-8 text. A failed download
        /// returns an empty string, the same as an empty file would.
        /// </summary>
        public dynamic GetURL(string url)
        {
            byte[] buffer;

            if (DownloadManager.GetFile(url, out buffer, DownloadManager.FileType.Other).IsSuccess())
            {
                return Encoding.UTF8.GetString(buffer);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Passes the name straight to ResourceManager with fixed extra arguments and returns its
        /// Base64 result unchanged.
        /// </summary>
        public dynamic GetResourceImageB64(string name)
        {
            return ResourceManager.GetResourceImageBase64(name, null, true);
        }

        /// <summary>
        /// Asks the practice service to resend the report email for an upload token. The boolean
        /// reply is passed to the callback as ResultData.
        /// </summary>
        [LogData("ResendDownloadLink")]
        public void ResendDownloadLink(string uploadToken, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IPracticeV3 client = Service.GetPracticeClientV3(true);
                    Service practice = Service.GetService("V3");
                    // A token that is not a valid GUID makes Guid.Parse throw. That is caught
                    // below and reported as Failed to resend, the same message as a service
                    // failure.
                    var sendReport = client.ResendReportEmail(practice.PracticeId, Guid.Parse(uploadToken));
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> {ResultData = sendReport}.ToJson());
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> {ResultData = false, ErrorMessage = "Failed to resend"}.ToJson());
                    }
                }
            });
        }

        /// <summary>
        /// Resends the report email using a new email address and phone number. Unlike
        /// ResendDownloadLink, the token is passed on as a string and not parsed as a GUID here.
        /// </summary>
        [LogData("ResendDownloadLinkNewDetails")]
        public void ResendDownloadLinkNewDetails(string uploadToken, string newEmail, string newPhone, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IPracticeV3 client = Service.GetPracticeClientV3(true);
                    Service practice = Service.GetService("V3");
                    var sendReport = client.ResendReportEmailNew(practice.PracticeId, uploadToken, newEmail, newPhone);
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> { ResultData = sendReport }.ToJson());
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = "Failed to resend" }.ToJson());
                    }
                }
            });
        }

        /// <summary>
        /// Opens a new report window for a definition chosen by URL. The returned string only tells
        /// whether the definition exists; the window is created later on a background task.
        /// </summary>
        [LogData("CreateReportFromDefinition")]
        public string CreateReportFromDefinition(dynamic options, IJavascriptCallback callback)
        {
            // options arrives as a dynamic value and is passed straight to DeserializeObject,
            // which needs a JSON string at run time.
            JsonCreateReportDefinitionOptions optionsObj = JsonConvert.DeserializeObject<JsonCreateReportDefinitionOptions>(options);

            ReportDefinition def = DefinitionManager.GetDefinitionByUrl(optionsObj.Definition);
            if (def == null)
            {
                return new JsonResult<bool> {ResultData = false, ErrorMessage = "Definition does not exist"}.ToJson();
            }

            Task.Factory.StartNew(() =>
            {
                // Loading the full definition happens on the background task, so the potentially
                // slow load does not block the caller.
                if (!def.IsFullyLoaded())
                {
                    def.LoadFull();
                }

                // The window must be created on the main window's UI thread. Dispatcher.Invoke
                // blocks this task until construction has finished.
                MainWindow.Instance.Dispatcher.Invoke(() => {
                    var window = new ReportWindowWpf(null, PageMode.NewReport, def, null, "", (ReportWindowWpf reportWindow) => {
                        // The window is registered and then shown from inside the constructor's
                        // completion callback, on the report window's own dispatcher.
                        AddReportWindow(reportWindow);

                        reportWindow.Dispatcher.Invoke(() => {
                            reportWindow.Show();
                        });
                    });
                });

                // The callback carries no data. It runs after Dispatcher.Invoke returns, which is
                // not tied to when the report window is shown.
                if (callback.CanExecute)
                {
                    callback.ExecuteAsync();
                }
            });

            return new JsonResult<bool> {ResultData = true}.ToJson();
        }

        /// <summary>
        /// Registers a new manual request for a patient, stores it in _request and then downloads
        /// the patient. The method itself returns nothing: a permission problem, a registration
        /// error or the download outcome each reach the callback as a CreateReportResult.
        /// </summary>
        [LogData("CreateReport")]
        public void CreateReport(string patient, string options, string extra, IJavascriptCallback callback)
        {
            var patientObj = JsonConvert.DeserializeObject<JsonPatient>(patient);
            var optionsObj = JsonConvert.DeserializeObject<JsonReportOptionsWrapper>(options);

            BackgroundWorker bw = new BackgroundWorker();
            // _request is cleared before the worker starts, so until registration succeeds other
            // methods see no current request.
            _request = null;
            bw.DoWork += (sender, args) =>
            {
                try
                {
                    // For one configured clinical system type, a patient fetch is made first as a
                    // permission check. If it raises ExtractException, the catch below turns that
                    // into PermissionsError.
                    if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne)
                    {
                        Logger.LogDebug("Configured as SystmOne, checking user permission");
                        TripThread.CreateAsyncClinicalSystem().GetPatientSync(patientObj.Demographics.ID, true);
                    }

                    Logger.LogDebug("Registering request with DC for ID");
                    // MakeAndRegisterManualRequest receives the raw options string as well as the
                    // definition taken from the parsed options.
                    _request = Request.MakeAndRegisterManualRequest(patientObj, options, optionsObj.Options.Definition, extra);

                    Logger.LogDebug("Registered successfully. ID: " + _request.Id);

                    // Each extra field from the options becomes an ExtraField whose value is
                    // wrapped as redactable.
                    foreach (var field in optionsObj.Options.Fields)
                    {
                        _request.ExtraFields.Add(new ExtraField
                        {
                            Name = field.name,
                            Display = field.display,
                            FieldData = new RedactableStringValue(field.value)
                        });
                    }

                    // The reinitialize action is called only after the request and its extra
                    // fields are fully set up.
                    _reinitializeAction?.Invoke(_request);
                    args.Result = CreateReportResult.Success;

                }
                catch (ExtractException mpe)
                {
                    // A permission failure is not rethrown, so the worker ends normally and the
                    // completed handler sees PermissionsError in result.Result.
                    Logger.LogDebug("User does not have permission");
                    args.Result = CreateReportResult.PermissionsError;
                }
                catch (Exception e)
                {
                    Logger.LogError("Error during request registration");
                    Logger.LogError(e.ToString());
                    args.Result = CreateReportResult.DownloadError;
                    // Rethrowing sends the exception to RunWorkerCompleted as result.Error. That
                    // handler then reports DownloadError without reading result.Result.
                    throw e;
                }
            };
            bw.RunWorkerCompleted += (sender, result) =>
            {
                if (result.Error != null)
                {
                    Logger.LogError("An error occurred during the download");
                    Logger.LogError(result.Error.ToString());

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<CreateReportResult> {ResultData = CreateReportResult.DownloadError}.ToJson());
                    }
                }
                else
                {
                    // This cast is safe only because every non-throwing path in DoWork sets a
                    // CreateReportResult.
                    var res = (CreateReportResult) result.Result;
                    // Only PermissionsError stops here. Success goes on to the patient download
                    // below.
                    if (res == CreateReportResult.PermissionsError)
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<CreateReportResult> {ResultData = res}.ToJson());
                        }
                    }
                    else
                    {
                        Logger.LogDebug("Registration and permissions correct, starting patient download");
                        // The ApplyDefinition flag from the options is passed on. The login
                        // callback is empty, so only the download outcome is reported.
                        TripThread.DownloadPatient(_request, optionsObj.Options.ApplyDefinition,
                            (bool loginSuccess) => { },
                            (Status downloadSuccess) =>
                            {
                                Logger.LogDebug("Download success status: " + downloadSuccess.ToXml());
                                if (callback.CanExecute)
                                {
                                    callback.ExecuteAsync(new JsonResult<CreateReportResult>
                                    {
                                        ResultData = downloadSuccess.IsSuccess() ? CreateReportResult.Success : CreateReportResult.DownloadError
                                    }.ToJson());
                                }
                                else
                                {
                                    // If the front-end callback can no longer run, the new report
                                    // is cleared through MainDlg's callback using the request id,
                                    // when that callback exists and can run.
                                    Logger.LogDebug("Cannot execute callback, clearing report");
                                    if (MainDlg.ClearReportCallback != null &&
                                        MainDlg.ClearReportCallback.CanExecute)
                                    {
                                        MainDlg.ClearReportCallback.ExecuteAsync(_request.Id);
                                    }
                                }
                            });
                    }
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Checks payment settings sent by the front end and returns the list of validation
        /// messages as ResultData.
        /// </summary>
        public string ValidatePaymentSettings(string paymentSettings)
        {

            var paymentSettingsObj = JsonConvert.DeserializeObject<JsonPaymentSettings>(paymentSettings);
            // The IsBacs flag picks the payment type string: true gives "bacs" and false gives
            // "cheque".
            var errors = PracticeConfig.PaymentValidationErrors(paymentSettingsObj.IsBacs ? "bacs" : "cheque",
                                                              paymentSettingsObj.BankAccountNumber,
                                                              paymentSettingsObj.BankAccountSortCode,
                                                              paymentSettingsObj.ChequePayeeName,
                                                              paymentSettingsObj.SurgeryReference,
                                                              paymentSettingsObj.BankAccountName);

            return new JsonResult<List<string>>{ResultData = errors}.ToJson();
        }

        /// <summary>
        /// Returns the raw practice config as Base64 of its UTF-8 bytes; for example, raw data "ab"
        /// becomes "YWI=".
        /// </summary>
        public string GetPracticeConfig()
        {
            return new JsonResult<string>{ResultData = Convert.ToBase64String(Encoding.UTF8.GetBytes(PracticeConfig.RawData))}.ToJson();
        }

        /// <summary>
        /// Sets notification and permission defaults from the user's admin flag. AllowedPayments
        /// uses the same DefaultAllowed value as IsAllowed.
        /// </summary>
        private static void UserSetDefaultPermissions(PracticeConfig.UserItem aItem)
        {
            aItem.Notified = PracticeConfig.DefaultNotified(aItem.IsAdmin);
            aItem.IsAllowed = PracticeConfig.DefaultAllowed(aItem.IsAdmin);
            aItem.AllowedPayments = PracticeConfig.DefaultAllowed(aItem.IsAdmin);
        }

        /// <summary>
        /// The log write runs on a background task, so the call returns at once and no outcome
        /// reaches the caller.
        /// </summary>
        public void LogEvent(string type, string subtype, string payload)
        {
            Task.Factory.StartNew(() =>
            {
                PracticeConfig.LogEvent(type, subtype, payload);
            });
        }

        /// <summary>
        /// Builds a config entry for each user in userList, sorted by surname and then first name.
        /// It returns null after showing the status if the practice config cannot be loaded.
        /// </summary>
        private List<PracticeConfig.UserItem> GetPracticeConfigUserList(UserList userList)
        {
            // The sort changes the caller's list in place. Both comparisons ignore case, so "lee"
            // and "Lee" compare equal and the first names then decide the order.
            userList.Sort((a, b) =>
            {
                var r = string.Compare(a.Surname, b.Surname, true);
                if (r == 0)
                {
                    r = string.Compare(a.Firstname, b.Firstname, true);
                }

                return r;
            });

            Status result = PracticeConfig.Load(true);
            if (!result.IsSuccess())
            {
                StatusDlg.Display(result);
                return null;
            }

            // If the config has no stored users yet, every user gets default permissions.
            // Otherwise each user's flags are looked up in the config by user.
            List<PracticeConfig.UserItem> existing = PracticeConfig.GetUsers();
            List<PracticeConfig.UserItem> arNames = new List<PracticeConfig.UserItem>();

            foreach (var user in userList)
            {
                var item = new PracticeConfig.UserItem();
                // Trim removes only the outer spaces. A title of "" with first name Ann and
                // surname Lee gives "Ann Lee", but title Dr with an empty first name gives "Dr
                // Lee", with two spaces.
                item.Name = $"{user.Title} {user.Firstname} {user.Surname}".Trim();
                item.Username = user.Username;
                item.Role = user.Role;
                item.IsAdmin = user.IsAdmin;

                if (existing.Count == 0)
                {
                    UserSetDefaultPermissions(item);
                }
                else
                {
                    item.IsAllowed = PracticeConfig.AllowUserName(user);
                    item.Notified = PracticeConfig.NotifyUserName(user, false);
                }

                arNames.Add(item);
            }

            return arNames;
        }

        /// <summary>
        /// Returns the users stored in the practice config as they are, not the merged list built
        /// by GetPracticeConfigUserList.
        /// </summary>
        public string GetPracticeConfigUsers()
        {
            return new JsonResult<List<PracticeConfig.UserItem>>
            {
                ResultData = PracticeConfig.GetUsers()
            }.ToJson();
        }

        /// <summary>
        /// Sets one practice config field by name and, if the name is recognised and saving is
        /// wanted, saves the config.
        /// </summary>
        public string SetPracticeConfigFieldFixed(string name, string value, string save)
        {
            bool handled = false;
            bool shouldSave = true;
            // If save is empty, the default is to save. A non-empty value must be "true" or
            // "false" in any case, otherwise bool.Parse throws.
            if (!string.IsNullOrEmpty(save))
            {
                shouldSave = bool.Parse(save);
            }

            // The name is trimmed and lower-cased, so " IsBacs " matches isbacs. Flag fields use
            // bool.Parse on value and throw on text such as "yes".
            switch (name.ToLower().Trim())
            {
                case "isbacs":
                    PracticeConfig.IsBacs = bool.Parse(value);
                    break;
                case "accountname":
                    PracticeConfig.BankAccountName = value;
                    break;
                case "accountno":
                    PracticeConfig.AccountNumber = value;
                    break;
                case "sortcode":
                    PracticeConfig.SortCode = value;
                    break;
                case "chequename":
                    PracticeConfig.ChequePayeeName = value;
                    break;
                case "paymentreference":
                    PracticeConfig.PaymentReference = value;
                    break;
                case "paymentaddress1":
                    PracticeConfig.PaymentAddress1 = value;
                    break;
                case "paymentaddress2":
                    PracticeConfig.PaymentAddress2 = value;
                    break;
                case "paymentaddress3":
                    PracticeConfig.PaymentAddress3 = value;
                    break;
                case "paymentaddress4":
                    PracticeConfig.PaymentAddress4 = value;
                    break;
                case "practicename":
                    PracticeConfig.PaymentPracticeName = value;
                    break;
                case "paymentpostcode":
                    PracticeConfig.PaymentPostCode = value;
                    break;
                case "emailenabled":
                    PracticeConfig.EmailNotificationsEnabled = bool.Parse(value);
                    break;
                case "emailaddress":
                    PracticeConfig.EmailNotificationsAddress = value;
                    break;
                case "newrefreport":
                    PracticeConfig.NewReferencePerReport = bool.Parse(value);
                    break;
                case "newdetailsreport":
                    PracticeConfig.NewPaymentDetailsPerReport = bool.Parse(value);
                    break;
                default:
                    // handled becomes true only for an unrecognised name. The save below needs it
                    // to be false, so an unknown name changes nothing and saves nothing.
                    handled = true;
                    break;
            }

            if (!handled && shouldSave)
            {
                PracticeConfig.Save();

                // After saving, the practice details are refreshed only when the clinical system
                // type is Web and the organisation-details check also passes.
                if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && TripThread.OrgDetails.UsingEmisIM1())
                {
                    TripThread.OrgDetails.RefreshPractice();
                }
            }
            // The reply is ResultData true whether the name was recognised or not.
            return new JsonResult<bool> { ResultData = true }.ToJson();
        }
    }
}
