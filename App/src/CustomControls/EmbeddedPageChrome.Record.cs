/*
 * Implements operations that the embedded browser page calls: sending a mail whose attachments may
 * be split into size-limited parts, editing journal items and redactions on the current request,
 * starting and pausing the attachment downloader, searching patients, and writing codes back to
 * the clinical system. Most methods act on the request stored by SetRequest and report a missing
 * request as a failure. Quick operations return a JSON result string or a bool straight away. Long
 * work runs on a BackgroundWorker, a Task or the clinical system's own async call, and the result
 * reaches the page later through its IJavascriptCallback. When a callback is used, the return
 * value only says whether the work was started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using App.Dialogs;
using CefSharp;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using App.WebService;

namespace App.CustomControls
{
    public partial class EmbeddedPageChrome
    {
        /// <summary>
        /// Sends one mail, or several numbered part mails, from a BackgroundWorker using the
        /// practice's mail settings. The page's callback gets the final MailError name as
        /// ResultData, or the exception message. The directory named by filename is deleted
        /// afterwards in every case. Files in splitFiles are grouped so each group stays within
        /// GetNHSMailTotalLimit(). Only when more than one group results are the parts sent
        /// separately. Otherwise the single filename is attached.
        /// </summary>
        void DoSend(JsonEmailData emailData, string filename, List<string> splitFiles, IJavascriptCallback callback)
        {
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (sender, args) =>
            {
                string recipient = emailData.Recipient.Email;
                string subject = emailData.Subject;
                string message = emailData.Message;

                // Missing settings fall back to empty strings and port 587, so the mail object is
                // always built. Bad settings only show up as an error returned by SendMail.
                var username = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailUsername, "");
                var password = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailPassword, "");
                var server = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailServer, "");
                var port = Config.Instance.GetInt(Config.CurrentPractice, ConfigKeys.ClinicalMailPort, 587);

                var mail = new NHSMail(username, password, server, port);

                var filenames = new List<string>();
                var attachmentsPerEmail = new List<List<string>>();
                bool split = false;

                // Greedy packing in list order. With a limit of 10 and sizes 6, 5, 3: 6 starts
                // group one, 6+5 > 10 closes it, and 5+3 = 8 fits. The result is [[6],[5,3]], two
                // groups, so split is true.
                if (splitFiles.Count > 0)
                {
                    var current = 0;
                    var temp = new List<string>();
                    foreach (var file in splitFiles)
                    {
                        var fi = new FileInfo(file);
                        // A file larger than the limit on its own still gets a group to itself. If
                        // it comes first, the group closed before it is empty, and that empty
                        // group is removed below.
                        if ((current + fi.Length) > GetNHSMailTotalLimit())
                        {
                            attachmentsPerEmail.Add(temp);
                            temp = new List<string>();
                            current = 0;
                        }
                        temp.Add(file);
                        current += (int)fi.Length;
                    }
                    // Closes the last open group, which always holds at least the final file when
                    // splitFiles is not empty.
                    attachmentsPerEmail.Add(temp);

                    // A single group means everything fits in one mail, so the split part files
                    // are not used and the original filename is sent instead.
                    if (attachmentsPerEmail.Count > 1)
                    {
                        split = true;
                    }
                    else
                    {
                        filenames = new List<string> {
                            filename
                        };
                    }
                }
                else
                {
                    filenames = new List<string> {
                filename
            };
                }

                // Removes the empty group that appears when the first file alone exceeds the
                // limit. Without this step an empty part would be sent and counted in the part
                // total.
                attachmentsPerEmail = attachmentsPerEmail.Where(a => a.Count() > 0).ToList();

                if (split)
                {
                    var err = NHSMail.MailError.None;
                    // Parts are numbered from 1 in the subject, in the progress text and in the
                    // last argument to SendMail. For example, the second of three parts is sent
                    // with subject "<subject> - Part 2".
                    for (int i = 0; i < attachmentsPerEmail.Count; ++i)
                    {
                        var partMessage = ResourceManager.GetResourceString("email_part_progress", "")
                            .Replace("%part%", (i + 1).ToString())
                            .Replace("%total%", attachmentsPerEmail.Count.ToString());

                        if (worker != null && worker.WorkerReportsProgress)
                        {
                            worker.ReportProgress(0, partMessage);
                        }

                        err = mail.SendMail(recipient, username, string.Format("{0} - Part {1}", subject, i + 1), message, attachmentsPerEmail[i], null, i + 1);
                        // A failed part blocks the worker until the user answers a Cancel/Retry
                        // dialog shown on the UI thread. Retry resends the same part. Cancel stops
                        // at that part, and the parts sent before it stay sent.
                        if (err != NHSMail.MailError.None)
                        {
                            bool continueSleep = true;
                            var cancel = false;

                            MainWindow.Instance.Dispatcher.Invoke(() =>
                            {
                                var str = ResourceManager.GetResourceString("email_error_part_failure", "");
                                var titleStr = ResourceManager.GetResourceString("email_error_part_title", "");

                                // Authentication failures get their own message text. Every other
                                // error uses the generic part-failure text with %part% and %total%
                                // filled in.
                                if (err == NHSMail.MailError.Authentication)
                                {
                                    str = ResourceManager.GetResourceString("email_error_part_failure_credentials", "");
                                }

                                var dlgResult = MessageBoxDlg.Show(MainDlg.Instance(),
                                    str.Replace("%part%", (i + 1).ToString()).Replace("%total%", attachmentsPerEmail.Count.ToString()),
                                    titleStr, new List<MessageBoxDlg.ButtonData>
                                {
                                    new MessageBoxDlg.ButtonData
                                    {
                                        Name = "Cancel",
                                        Result = DialogResult.Cancel
                                    },
                                    new MessageBoxDlg.ButtonData
                                    {
                                        Name = "Retry",
                                        Result = DialogResult.Retry,
                                    }
                                });

                                // Any dialog result other than Cancel leaves cancel false, so
                                // closing the dialog some other way also counts as a retry.
                                if (dlgResult == DialogResult.Cancel)
                                {
                                    args.Result = err;
                                    cancel = true;
                                }
                                else if (dlgResult == DialogResult.Retry)
                                {
                                    cancel = false;
                                }

                                continueSleep = false;
                            });

                            // The worker polls every 100 ms until the dialog delegate has cleared
                            // the flag, so the cancel/retry choice has been made before it is
                            // read.
                            while (continueSleep)
                            {
                                System.Threading.Thread.Sleep(100);
                            }

                            if (cancel)
                            {
                                args.Result = err;
                                break;
                            }
                            else
                            {
                                // Decrementing before continue cancels out the loop's ++i, so the
                                // same index, and the same part, is tried again.
                                i--;
                                continue;
                            }
                        }
                    }

                    // If every part succeeded, err holds None from the last send. After a cancel,
                    // it holds the error of the part that failed.
                    args.Result = err;

                    return;
                }
                else
                {
                    // The non-split path makes one attempt with no retry dialog. The error, or
                    // None, is handed to the completion handler either way.
                    var mailErr = mail.SendMail(recipient, username, subject, message, filenames, null);

                    if (mailErr == NHSMail.MailError.None)
                    {
                        args.Result = mailErr;
                        return;
                    }

                    args.Result = mailErr;
                }
            };

            worker.ProgressChanged += (a, b) =>
            {
            };

            worker.RunWorkerCompleted += (o, args) =>
            {
                // When DoWork threw, reading args.Result would itself throw, so the exception text
                // is sent instead of a MailError.
                if (args.Error != null)
                {
                    Logger.LogError("Exception sending mail");
                    Logger.LogError(args.Error.ToString());

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ErrorMessage = args.Error.Message
                        }.ToJson());
                    }
                }
                else
                {
                    NHSMail.MailError err = (NHSMail.MailError)args.Result;
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = err.ToString()
                        }.ToJson());
                    }
                }
                // Runs after both branches, so the temporary mail directory is removed whether
                // sending succeeded, failed or threw.
                CleanupMailDir(filename);
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Recursively deletes the given directory. Null or empty paths are ignored, and any
        /// failure to delete is swallowed so the completion handler always finishes.
        /// </summary>
        private void CleanupMailDir(string path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Applies one field value to a whole class of items. Only type "attachment" with field
        /// "downloadstatus" changes anything: every attachment on the current patient gets the
        /// parsed status. An unknown field is logged and still returns true. A status name that
        /// Enum.Parse rejects is caught and returns false. Any type other than "attachment" returns
        /// false.
        /// </summary>
        [LogData("SetTypeFields")]
        public object SetTypeFields(string type, string field, string value)
        {
            if (type.Trim().ToLower() == "attachment")
            {
                try
                {
                    if (field.Trim().ToLower() == "downloadstatus")
                    {
                        var setTo = (AttachmentDownloadStatus)Enum.Parse(typeof(AttachmentDownloadStatus), value);

                        foreach (var attachment in _request.Patient.Attachments.Values)
                        {
                            attachment.DownloadStatus = setTo;
                        }
                    }
                    else
                    {
                        Logger.LogVerbose("Unknown field argument (" + field + ")");
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogError("Unknown exception: " + ex.ToString());
                    return false;
                }
            }
            else
            {
                Logger.LogWarning("Non-attachment types not yet implemented.");
                return false;
            }
        }

        /// <summary>
        /// Marks one journal item as removed or restored, and stamps it with the current user and
        /// local time. Returns a JSON error when there is no request or patient, or when the id is
        /// not a key in the journal dictionary.
        /// </summary>
        public object SetItemRemoved(string itemId, bool removed)
        {
            if (_request == null || _request.Patient == null)
            {
                Logger.LogError("Tried to set item removal state and request or patient is null");
                return new JsonResult<bool>
                {
                    ErrorMessage = "Non-existent request/patient"
                }.ToJson();
            }

            var pat = _request.Patient;

            if (!pat.Journal.Dictionary().ContainsKey(itemId))
            {
                Logger.LogError("Tried to access non-existent item ID (" + itemId + ")");
                return new JsonResult<bool>
                {
                    ErrorMessage = "Non-existent item"
                }.ToJson();
            }

            var item = pat.Journal.Dictionary()[itemId];

            item.Removed = removed;
            item.Who = TripThread.OrgDetails.CurrentUser.Username;
            item.When = DateTime.Now;

            return new JsonResult<bool>
            {
                ResultData = true
            }.ToJson();
        }

        /// <summary>
        /// Same checks and stamping as SetItemRemoved, but for inclusion. The item's DictName is
        /// also set to "PracticeManual", the same dictionary name SetRedactionData falls back to.
        /// </summary>
        public object SetItemIncluded(string itemId, bool included)
        {
            if (_request == null || _request.Patient == null)
            {
                Logger.LogError("Tried to set inclusion state and request or patient is null");
                return new JsonResult<bool>
                {
                    ErrorMessage = "Non-existent request/patient"
                }.ToJson();
            }

            var pat = _request.Patient;

            if (!pat.Journal.Dictionary().ContainsKey(itemId))
            {
                Logger.LogError("Tried to access non-existent item ID (" + itemId + ")");
                return new JsonResult<bool>
                {
                    ErrorMessage = "Non-existent item"
                }.ToJson();
            }

            var item = pat.Journal.Dictionary()[itemId];

            item.Included = included;
            item.Who = TripThread.OrgDetails.CurrentUser.Username;
            item.When = DateTime.Now;
            item.DictName = "PracticeManual";

            return new JsonResult<bool>
            {
                ResultData = true
            }.ToJson();
        }

        /// <summary>
        /// Sets one named field on a journal item and returns a plain bool rather than JSON. False
        /// means there is no request or patient, or the id is unknown. The field name is matched
        /// case- and whitespace-insensitively for the known cases. Any other field goes to
        /// GetStringField with the name as given, and a null result or any exception there is
        /// ignored, so true is still returned.
        /// </summary>
        [LogData("SetItemField")]
        public object SetItemField(string itemId, string field, string value)
        {
            if (_request == null || _request.Patient == null)
            {
                Logger.LogError("Tried to start attachment download request or patient is null");
                return false;
            }

            var pat = _request.Patient;

            if (!pat.Journal.Dictionary().ContainsKey(itemId))
            {
                Logger.LogError("Tried to access non-existent item ID (" + itemId + ")");
                return false;
            }

            var item = pat.Journal.Dictionary()[itemId];

            // Attachments have their own fields, such as status, failure reason and the two
            // redaction flags. Every other item type only has DictName and Who handled by name.
            if (item as Attachment != null)
            {
                var attachment = (item as Attachment);
                switch (field.Trim().ToLower())
                {
                    case "downloadstatus":
                        // Unlike the bool fields below, this parse is not caught, so a status name
                        // the enum does not define throws out of the method.
                        var setTo = (AttachmentDownloadStatus)Enum.Parse(typeof(AttachmentDownloadStatus), value);
                        attachment.DownloadStatus = setTo;
                        break;

                    case "failurereason":
                        attachment.FailureReason = value;
                        break;

                    case "hasrealisedredactions":
                        try
                        {
                            // bool.Parse takes "true" or "false" in any letter case. Any other
                            // text is silently ignored and leaves the flag unchanged.
                            attachment.HasRealisedRedactions = bool.Parse(value);
                        }
                        catch { }
                        break;

                    case "hasunrealisedredactions":
                        try
                        {
                            attachment.HasUnrealisedRedactions = bool.Parse(value);
                        }
                        catch { }
                        break;

                    default:
                        try
                        {
                            var prop = item.GetStringField(field);
                            if (prop != null)
                            {
                                prop.Value = value;
                            }
                        }
                        catch { }
                        break;
                }
            }
            else
            {
                switch (field.Trim().ToLower())
                {
                    case "dictname":
                        item.DictName = value;
                        break;

                    case "who":
                        item.Who = value;
                        break;

                    default:
                        try
                        {
                            var prop = item.GetStringField(field);
                            if (prop != null)
                            {
                                prop.Value = value;
                            }
                        }
                        catch { }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the redactions on one string value with those in a JSON payload (a
        /// JsonRedactionData). The value is looked up in this order: a "patient.*" demographic
        /// field, an "extra.*" request field matched by name, and then a field of the journal item
        /// named by ItemId. Existing redactions are cleared first, so the page always sends the
        /// full set for that value. If no value is found, the payload is ignored but true is still
        /// returned.
        /// </summary>
        public string SetRedactionData(string data)
        {
            if (_request == null)
            {
                Logger.LogError("Tried to set redaction data but no request");
                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = "No request set"
                }.ToJson();
            }

            var payload = JsonConvert.DeserializeObject<JsonRedactionData>(data);

            if (payload == null)
            {
                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = "Invalid payload"
                }.ToJson();
            }

            if (payload.Field == null)
            {
                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = "Invalid field in payload"
                }.ToJson();
            }

            // Trimmed and lower-cased for the switch below. The journal lookup further down uses
            // the raw payload.Field instead.
            var which = payload.Field.Trim().ToLower();
            RedactableStringValue value = null;

            // A "patient." name that is not listed leaves value null, so the lookup falls through
            // to the journal item.
            if (which.StartsWith("patient."))
            {
                switch (which)
                {
                    case "patient.houseno": value = _request.Patient.Address.HouseNo; break;
                    case "patient.housename": value = _request.Patient.Address.HouseName; break;
                    case "patient.road": value = _request.Patient.Address.Road; break;
                    case "patient.town": value = _request.Patient.Address.Town; break;
                    case "patient.village": value = _request.Patient.Address.Village; break;
                    case "patient.county": value = _request.Patient.Address.County; break;
                    case "patient.postcode": value = _request.Patient.Address.PostCode; break;

                    case "patient.email": value = _request.Patient.Email; break;
                    case "patient.nhsnumber": value = _request.Patient.NHSNumber; break;
                    case "patient.firstname": value = _request.Patient.Firstname; break;
                    case "patient.surname": value = _request.Patient.Surname; break;
                    case "patient.middlenames": value = _request.Patient.Middlenames; break;
                    case "patient.alias": value = _request.Patient.Alias; break;
                    case "patient.previousname": value = _request.Patient.PreviousNames; break;
                    case "patient.telephonehome": value = _request.Patient.TelephoneNumHome; break;
                    case "patient.telephonemob": value = _request.Patient.TelephoneNumMobile; break;
                    case "patient.telephonework": value = _request.Patient.TelephoneNumWork; break;
                }
            }
            else if (which.StartsWith("extra."))
            {
                // Replace strips every "extra." in the name, not just the prefix. For example,
                // "extra.referrer" compares as "referrer" against each extra field's trimmed,
                // lower-cased name, and the first match wins.
                var extrafieldName = which.Replace("extra.", "");
                var matches = _request.ExtraFields.Where(f => f.Name.ToLower().Trim() == extrafieldName);

                if (matches.Any())
                {
                    value = matches.First().FieldData;
                }
            }

            Item item = null;

            if (value == null)
            {
                // Only reached when no patient or extra field matched, so payload.ItemId must then
                // name a journal item.
                item = _request.Patient.Journal.Dictionary()[payload.ItemId];

                if (item != null)
                {
                    value = item.GetStringField(payload.Field);
                }
            }

            if (value != null)
            {
                value.ClearRedactions();
            }

            // Redactions sent without an author are credited to the current user. This changes the
            // payload objects before they are converted below.
            foreach (var r in payload.Redactions)
            {
                if (r.Who == null)
                {
                    r.Who = TripThread.OrgDetails.CurrentUser.Username;
                }
            }

            var dictionaries = _request.Redacter.RedactionDictionaries.Select(i => i.Value).ToList();

            if (value != null)
            {
                // Each redaction's dictionary is found by exact name among the redacter's loaded
                // dictionaries. An unknown or missing name gives null here and is filled in by the
                // loop further down.
                value.Redactions.AddRange(payload.Redactions.Select(r => new Redaction(
                        r.StartIndex,
                        r.EndIndex,
                        r.Who,
                        dictionaries.Where(d => d.Name == r.Dict).FirstOrDefault()
                    )));

                List<IRedactionDictionary> asInterfaceRefs = new List<IRedactionDictionary>();
                asInterfaceRefs.AddRange(dictionaries.ToArray());
                // The value is linked to all loaded dictionaries, not only those named by the new
                // redactions.
                value.ConnectDictionaries(asInterfaceRefs);
            }

            // When no value was found, the null-conditional makes this loop run over nothing.
            // Otherwise, any redaction still without a dictionary is assigned "PracticeManual".
            // First() throws if no dictionary of that name is loaded.
            foreach (var r in value?.Redactions ?? Enumerable.Empty<Redaction>())
            {
                if (r.Dictionary == null)
                {
                    r.Dictionary = dictionaries.Where(d => d.Name == "PracticeManual").First();
                }
            }

            return new JsonResult<bool>
            {
                ResultData = true
            }.ToJson();
        }

        /// <summary>
        /// Starts the attachment downloader for the current request. Returns false without starting
        /// when there is no request, patient or download thread.
        /// </summary>
        public object StartAttachmentDownload()
        {
            if (_request == null || _request.Patient == null)
            {
                Logger.LogError("Tried to start attachment download request or patient is null");
                return false;
            }

            if (_attachmentThread == null)
            {
                Logger.LogError("Tried to start attachment download but attachment thread is null");
                return false;
            }

            _attachmentThread.Start(_request);
            return true;
        }




        /// <summary>
        /// Stops the attachment downloader. When it is not running, the call is logged and returns
        /// true, so pausing twice is harmless. Missing request, patient or thread returns false.
        /// </summary>
        public object PauseAttachmentDownload()
        {
            if (_request == null || _request.Patient == null)
            {
                Logger.LogError("Tried to stop attachment download request or patient is null");
                return false;
            }

            if (_attachmentThread == null)
            {
                Logger.LogError("Tried to stop attachment download but attachment thread is null");
                return false;
            }

            if (!_attachmentThread.DownloadRunning)
            {
                Logger.LogVerbose("Tried to stop attachment download but it's not running");
                return true;
            }

            _attachmentThread.StopAndCleanup();
            return true;
        }


        /// <summary>
        /// Subscribes one page callback to a downloader event chosen by type name. Each call adds
        /// another handler, so registering the same type twice makes the page get that event twice.
        /// Exceptions thrown while calling back into the page are swallowed so the downloader keeps
        /// running.
        /// </summary>
        public void RegisterAttachmentCallback(string type, IJavascriptCallback callback)
        {
            switch (type)
            {
                case "attachment_started":
                    _attachmentThread.AttachmentStartedCallback += (attachment) =>
                    {
                        try
                        {
                            if (callback.CanExecute)
                            {
                                callback.ExecuteAsync(attachment.Id);
                            }
                        }
                        catch { }
                    };
                    break;

                case "attachment_completed":
                    _attachmentThread.AttachmentCompletedCallback += (attachment, success) =>
                    {
                        try
                        {
                            if (callback.CanExecute)
                            {
                                // The page gets the attachment id, its failure reason, and whether
                                // its status is COMPLETED_SUCCESS. The handler's own success
                                // argument is not passed on.
                                callback.ExecuteAsync(
                                    attachment.Id,
                                    attachment.FailureReason,
                                    attachment.DownloadStatus == AttachmentDownloadStatus.COMPLETED_SUCCESS
                                );
                            }
                        }
                        catch { }
                    };
                    break;

                case "download_started":
                    _attachmentThread.DownloadStartedCallback += () =>
                    {
                        try
                        {
                            if (callback.CanExecute)
                            {
                                callback.ExecuteAsync();
                            }
                        }
                        catch { }
                    };
                    break;

                case "download_ended":
                    _attachmentThread.DownloadCompletedCallback += (success) =>
                    {
                        // On a successful download the request is saved, and the callback is
                        // passed to SaveRequest to report the outcome. The callback is only called
                        // here with false.
                        if (success)
                        {
                            SaveRequest(callback);
                            return;
                        }

                        try
                        {
                            if (callback.CanExecute)
                            {
                                callback.ExecuteAsync(success);
                            }
                        }
                        catch { }
                    };
                    break;

                default:
                    Logger.LogError("Unknown attachment callback type");
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes the delegates currently held in the four callback fields from the download
        /// thread, skipping any field that is null. Does nothing when there is no thread.
        /// </summary>
        public void ClearCallbacks()
        {
            if (_attachmentThread != null)
            {
                if (this._attachmentCompletedCallback != null)
                    _attachmentThread.AttachmentCompletedCallback -= _attachmentCompletedCallback;

                if (this._attachmentStartedCallback != null)
                    _attachmentThread.AttachmentStartedCallback -= _attachmentStartedCallback;

                if (this._attachmentDownloadStartedCallback != null)
                    _attachmentThread.DownloadStartedCallback -= _attachmentDownloadStartedCallback;

                if (this._attachmentDownloadCompletedCallback != null)
                    _attachmentThread.DownloadCompletedCallback -= _attachmentDownloadCompletedCallback;
            }
        }

        /// <summary>
        /// Sends the current user to the page's callback as a JSON User result, filling in the
        /// organisation details first through the clinical system if they are not yet populated.
        /// The returned JSON only says the request was started. An exception raised while starting
        /// is logged and returned with its message.
        /// </summary>
        [LogData("GetCurrentUser")]
        public string GetCurrentUser(IJavascriptCallback callback)
        {
            try
            {
                if (!TripThread.OrgDetails.Populated)
                {
                    TripThread.OrgDetails.Populate(TripThread.CreateAsyncClinicalSystem(), () =>
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<User>
                            {
                                ResultData = TripThread.OrgDetails.CurrentUser
                            }.ToJson());
                        }
                    });
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<User>
                        {
                            ResultData = TripThread.OrgDetails.CurrentUser
                        }.ToJson());
                    }
                }

                return new JsonResult<bool>
                {
                    ResultData = true
                }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception during GetCurrentUser orgdetails population");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = ex.Message
                }.ToJson();
            }
        }

        /// <summary>
        /// Null or empty gives false. Otherwise only "true" matches, ignoring case and surrounding
        /// whitespace: " TRUE " gives true, while "yes" or "1" gives false.
        /// </summary>
        static bool ParseBool(string val)
        {
            if (String.IsNullOrEmpty(val))
            {
                return false;
            }
            return val.ToLower().Trim() == "true";
        }

        /// <summary>
        /// Reads a setting for the current practice, giving an empty string when it is not set.
        /// </summary>
        public string GetConfig(string key)
        {
            return Config.Instance.GetString(Config.CurrentPractice, key, "");
        }

        /// <summary>
        /// Reads a boolean setting for the current practice, defaulting to false when it is not
        /// set.
        /// </summary>
        public bool GetConfigBool(string key)
        {
            return Config.Instance.GetBool(Config.CurrentPractice, key, false);
        }

        /// <summary>
        /// The page passes its default as text. Text that bool.TryParse accepts ("true" or "false"
        /// in any case) becomes the default, and anything else, such as "1", falls back to false.
        /// </summary>
        public bool GetConfigBoolDefault(string key, string defaultValue)
        {
            bool defaultBool;

            if (bool.TryParse(defaultValue, out defaultBool))
            {
                return Config.Instance.GetBool(Config.CurrentPractice, key, defaultBool);
            }

            return Config.Instance.GetBool(Config.CurrentPractice, key, false);
        }

        /// <summary>
        /// Stores the request that the item, redaction, download and writeback methods work on.
        /// Passing null makes those methods report a missing request.
        /// </summary>
        public void SetRequest(Request request)
        {
            _request = request;
        }

        /// <summary>
        /// Streams an IExportable into a string through a JsonTextWriter. The using block disposes
        /// the writer, which flushes the output before the builder is read.
        /// </summary>
        private static string ToJson(ExtractCore.IExportable exportableObj)
        {
            var sb = new StringBuilder();
            using (var writer = new JsonTextWriter(new StringWriter(sb)))
            {
                exportableObj.WriteJson(writer);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Runs a free-text patient search on a background task and sends the patient list JSON to
        /// the callback. On any exception the page gets an empty list, {"Patients": []}, so the
        /// response always has the same shape.
        /// </summary>
        public void SearchPatients(string searchstring, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var cs = TripThread.CreateAsyncClinicalSystem();
                    var json = ToJson(cs.GetPatientListSync(new ClinicalSystem.PatientSearchOptions { SearchString = searchstring }));

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(json);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Unknown exception: " + ex.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync("{\"Patients\": []}");
                    }
                }
            });
        }

        /// <summary>
        /// Searches by forename, surname and date of birth, returning demographics only, on a
        /// background task. The date is parsed before the task starts. If it does not parse,
        /// TryParse leaves DateTime.MinValue in dt, and that value is still sent as DateOfBirth.
        /// Errors give the same empty patient list as SearchPatients.
        /// </summary>
        [LogData("SearchPatientDetails")]
        public void SearchPatientsDetails(string forename, string surname, string dob, IJavascriptCallback callback)
        {
            DateTime dt;
            DateTime.TryParse(dob, out dt);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var cs = TripThread.CreateAsyncClinicalSystem();
                    var json = ToJson(cs.GetPatientListSync(new ClinicalSystem.PatientSearchOptions
                    {
                        Forename = forename,
                        Surname = surname,
                        DateOfBirth = dt,
                        DemographicsOnly = true
                    }));

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(json);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Unknown exception: " + ex.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync("{\"Patients\": []}");
                    }
                }
            });
        }

        /// <summary>
        /// Looks up patients by NHS number on a background task. Every failure path sends an empty
        /// patient list, so the page always receives the same list shape.
        /// </summary>
        public void SearchPatientsNhsNumber(string nhsnumber, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // For SystmOne the number is fetched as a single patient using the id "NHS" +
                    // number. A miss gives an empty list. A hit is wrapped in a one-entry
                    // PatientListExtract so the JSON matches the list search used by other
                    // systems.
                    if (Config.ClinicalSystem() == Config.ClinicalSystemType.SystmOne)
                    {
                        var cs = TripThread.CreateAsyncClinicalSystem();

                        var patient = cs.GetPatientSync("NHS" + nhsnumber);
                        if (patient == null)
                        {
                            if (callback.CanExecute)
                            {
                                callback.ExecuteAsync("{\"Patients\": []}");
                            }

                            return;
                        }

                        var extract = new ExtractCore.Patient.Extract.PatientListExtract("", null);
                        extract.Add(patient);

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(ToJson(extract));
                        }
                    }
                    else
                    {
                        var cs = TripThread.CreateAsyncClinicalSystem();
                        var json = ToJson(cs.GetPatientListSync(new ClinicalSystem.PatientSearchOptions { NHSNumber = nhsnumber }));

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(json);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Unknown exception: " + ex.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync("{\"Patients\": []}");
                    }
                }
            });
        }

        /// <summary>
        /// Writes one code with free text to a patient's record. The patient comes from the current
        /// request when one is set, and is otherwise fetched by patientId. The callback receives
        /// the clinical system's success flag later. The returned JSON only shows whether the
        /// writeback was started, and any exception before that point is returned with its message.
        /// </summary>
        public string WritebackCodeEasy(string patientId, string code, string term, string freetext, IJavascriptCallback callback, bool includeConsent)
        {
            try
            {
                Patient patient = null;

                if (_request != null)
                {
                    patient = _request.Patient;
                }
                else
                {
                    patient = TripThread.CreateAsyncClinicalSystem().GetPatientSync(patientId);
                }

                var code_obj = new WritebackCode(code, term);
                code_obj.FreeText = freetext;

                // Consent bytes are attached only when asked for and the request is not a manual
                // report. This condition reads _request directly, so a consent request with no
                // current request throws and is returned as an error.
                if (includeConsent && !_request.ManualDCReport)
                {
                    byte[] consent;
                    _request.GetConsent(out consent);

                    code_obj.PopulateAttachmentData(consent);
                }

                code_obj.WritebackToClinicalSystem(patient,
                    (bool success) =>
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ResultData = success
                            }.ToJson());
                        }
                    }, false, true);

                return new JsonResult<bool>
                {
                    ResultData = true
                }.ToJson();
            }
            catch (Exception ex)
            {
                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = ex.Message
                }.ToJson();
            }
        }

        /// <summary>
        /// Forwards a prepared writeback payload and attachment directory for the current request's
        /// patient. The success flag, or the error message from the error callback, reaches the
        /// page through the callback. No current request makes the Patient access throw, which is
        /// logged and returned as a false result.
        /// </summary>
        public string WritebackCode(string payload, string attachmentDir, IJavascriptCallback callback)
        {
            try
            {
                var cs = TripThread.CreateAsyncClinicalSystem();
                cs.Writeback(_request.Patient.Id, payload, attachmentDir, (bool success) =>
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = success
                        }.ToJson());
                    }
                }, (Exception ex) =>
                {
                    Logger.LogError("Error performing writeback");
                    Logger.LogError(ex.ToString());

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = ex.Message
                        }.ToJson());
                    }
                });

                return new JsonResult<bool>
                {
                    ResultData = true
                }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error trying to call writeback");
                Logger.LogError(ex.ToString());

                return new JsonResult<bool>
                {
                    ResultData = false,
                    ErrorMessage = ex.Message
                }.ToJson();
            }
        }

    }
}
