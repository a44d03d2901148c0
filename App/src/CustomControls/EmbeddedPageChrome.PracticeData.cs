/*
 * Exposes host-side methods that the embedded browser page calls to read and change practice data,
 * the current request, its attachments and fees, and practice e-mail settings held by the V3
 * practice client. Results go back to the page as JSON strings built with JsonResult.ToJson,
 * either returned inline or pushed later through an IJavascriptCallback. Methods that touch the
 * clinical system or the web service run on a BackgroundWorker or a pool task and return at once,
 * so an inline true there only means the work was started. Most request methods act on the shared
 * _request field and return an error when it is null. Both fee rejection paths log the action,
 * record the fee, update the internal message and then reject, in that order.
 */
using App.WebService;
using CefSharp;
using ExtractCore.Utility;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Xml;

namespace App.CustomControls
{
    public partial class EmbeddedPageChrome
    {
        /// <summary>
        /// Sets a new practice data json snippet. This is stored internally, and since it's an internal string we need to pass it back to the js side to update
        /// </summary>
        /// <param name="data"></param>
        /// Javascript: No return
        public void SetOrgPractice(string data)
        {
            // Only replaces a practice that is already loaded; when none exists yet the call does
            // nothing and the page's data is dropped.
            if (TripThread.OrgDetails.Practice == null)
            {
                return;
            }

            // The JSON is mapped into a Surgery XML snippet that carries only name, county and
            // postcode. Each value goes through SecurityElement.Escape so characters such as & or
            // < cannot break the XML; a name like "A & B" is written as "A &amp; B".
            var jsonAddress = JsonConvert.DeserializeObject<JsonPracticeAddress>(data);
            TripThread.OrgDetails.Practice = new ExtractCore.Clinical.PracticeExtract(
                $"<Surgery><Name>{System.Security.SecurityElement.Escape(jsonAddress.Name)}</Name><Address><County>{System.Security.SecurityElement.Escape(jsonAddress.County)}</County><PostCode>{System.Security.SecurityElement.Escape(jsonAddress.PostCode)}</PostCode></Address></Surgery>");
            // The new extract is inflated from the snippet straight away, before other code reads
            // OrgDetails.Practice.
            TripThread.OrgDetails.Practice.Inflate();// we could probably skip this, as technically line1 -> line4 dont care about type
        }

        /// <summary>
        /// Gets list of practice users
        /// </summary>
        /// <param name="callback"></param>
        /// Javascript: Either a JsonResult<UsersList> { ResultData = UsersList } or a JsonResult<bool> { ResultData = false, ErrorMessage = string }
        [LogData("GetUsers")]
        public string GetUsers(IJavascriptCallback callback, String refresh)
        {
            // refresh must parse as a boolean ("true" or "false" in any case, surrounding
            // whitespace allowed); any other text throws FormatException to the caller before any
            // work starts. True forces a fresh Populate on a worker, while false reuses the cached
            // user list when there is one.
            if (Boolean.Parse(refresh))
            {

                BackgroundWorker worker = new BackgroundWorker();
                // Populate reports completion only through its callback, so the worker thread
                // polls the cont flag every 500 ms and blocks until it flips. If that callback
                // never runs, the worker never finishes and the page callback never fires. The
                // collected Users then become the worker's Result.
                worker.DoWork += (sender, args) =>
                {
                    bool cont = false;
                    TripThread.OrgDetails.Populate(TripThread.CreateAsyncClinicalSystem(false), () => { cont = true;});
                    while (!cont)
                    {
                        Thread.Sleep(500);
                    }

                    args.Result = TripThread.OrgDetails.Users;
                };
                // Exceptions thrown in DoWork arrive here through args.Error, so a failure reaches
                // the page as ResultData false with the exception message rather than through the
                // inline return.
                worker.RunWorkerCompleted += (completed, args) =>
                {
                    // We can't return from this function (given we're in a thread), and the js side doesn't actually care about a return value
                    if (args.Error != null)
                    {
                        Logger.LogError("Error in GetUsers callback");
                        Logger.LogError(args.Error.ToString());
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool> { ResultData = false, ErrorMessage = args.Error.Message }.ToJson());
                        return;
                    }
                    else
                    {
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<ExtractCore.Patient.UserList> { ResultData = args.Result as ExtractCore.Patient.UserList }.ToJson());
                    }
                };


                worker.RunWorkerAsync();
                // The inline true only says the refresh was started; the user list arrives later
                // through callback.
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            else
            {
                if (TripThread.OrgDetails.Users == null) // it can be null after disconnecting and setting up a new clinical system framework
                {
                    // With no cached list, Populate is started and the page callback is sent from
                    // Populate's completion callback, so this branch also returns before the data
                    // is ready.
                    TripThread.OrgDetails.Populate(TripThread.CreateAsyncClinicalSystem(false), () =>
                    {
                        var result1 = new JsonResult<ExtractCore.Patient.UserList>
                        { ResultData = TripThread.OrgDetails.Users }.ToJson();
                        if (callback.CanExecute)
                            callback.ExecuteAsync(result1);
                    });
                }
                else
                {
                    // With a cached list the page callback is queued immediately and no clinical
                    // system call is made.
                    var result2 = new JsonResult<ExtractCore.Patient.UserList>
                    { ResultData = TripThread.OrgDetails.Users }.ToJson();
                    if (callback.CanExecute)
                        callback.ExecuteAsync(result2);
                }
                return new JsonResult<bool> { ResultData = true }.ToJson();

            }
        }

        

        /// <summary>
        /// Utility function, converts a types as string to the corresponding enum type
        /// </summary>
        /// <param name="type"></param>
        private static ResourceDataType ResourceTypeFromString(string type)
        {
            // Matching ignores case and surrounding whitespace, so " Int " and "INTEGER" both give
            // Integer, while unrecognised names such as "img" fall to Unknown. A null type throws
            // NullReferenceException from ToLower.
            ResourceDataType dataType = ResourceDataType.Unknown;
            switch (type.ToLower().Trim())
            {
                case "string":
                case "str":
                    dataType = ResourceDataType.String;
                    break;
                case "integer":
                case "int":
                    dataType = ResourceDataType.Integer;
                    break;
                case "image":
                    dataType = ResourceDataType.Image;
                    break;
                default:
                    dataType = ResourceDataType.Unknown;
                    break;
            }

            return dataType;
        }

        /// <summary>
        /// Patches a resource entry
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// Javascript: No return
        public void PatchResourceDictionary(string name, string value, string type)
        {
            // The type text is converted first, so an unrecognised type is passed to PatchValue as
            // ResourceDataType.Unknown.
            ResourceManager.PatchValue(name, value, ResourceTypeFromString(type));
        }

        /// <summary>
        /// Gets a resource as a string. Images are base64 encoded
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// Javascript: returns a JsonResult<string>
        public string GetResource(string name, string type)
        {
            ResourceDataType dataType = ResourceTypeFromString(type);
            string resourceData = string.Empty;

            // Integer resources are read in their string form too, so the page always receives
            // text. An Unknown type matches no case and yields an empty string.
            switch (dataType)
            {
                case ResourceDataType.String:
                    resourceData = ResourceManager.GetResourceString(name, "");
                    break;
                case ResourceDataType.Integer:
                    resourceData = ResourceManager.GetResourceString(name,"");
                    break;
                case ResourceDataType.Image:
                    // Image data is the base64 text from GetResourceImageBase64, with null given
                    // as its default value.
                    resourceData = ResourceManager.GetResourceImageBase64(name, null,true);
                    break;
            }

            return new JsonResult<string> { ResultData = resourceData }.ToJson();
        }

        /// <summary>
        /// Gets extra metadata. This is a base64 encoded string
        /// </summary>
        /// Javascript: Either JsonResult<String> {ResultData = string } or JsonResult<bool> { ResultData = false, ErrorMessage= string}
        public string GetExtraMetadata()
        {
            // do we have a valid request?
            if(_request == null)
            {
                Logger.LogError("Null request when attempting to get extra data");
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "Request not set when when attempting to get extra data?" }.ToJson();
            }

            // The stored metadata is decoded once before it is handed to the page, so the page gets
            // back the base64 string it set.
            return new JsonResult<String> { ResultData = Encoding.UTF8.GetString(Convert.FromBase64String(_request.ExtraMetadata)) }.ToJson();
        }

        /// <summary>
        /// Sets extra metadata
        /// </summary>
        /// <param name="extraData">A base64 encoded input string</param>
        /// Javascript: returns success? JsonResult<bool>
        public string SetExtraMetadata(string extraData)
        {
            // do we have a valid request?
            if(_request == null)
            {
                Logger.LogError("Null request when attempting to set extra data");
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "Request not set when when attempting to get extra data?" }.ToJson();
            }

            // The input is base64-encoded as UTF-8 text before it is stored, and GetExtraMetadata
            // decodes it once.
            _request.ExtraMetadata = Convert.ToBase64String(Encoding.UTF8.GetBytes(extraData));

            // Any string is accepted here, including an empty one, so once a request exists this
            // path always reports success.
            return new JsonResult<bool> { ResultData = true }.ToJson();
        }

        /// <summary>
        /// Matches a request with a select patient
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="callback"></param>
        [LogData("MatchPatient")]
        public object MatchPatient(string payload, IJavascriptCallback callback)
        {
            // do we have a valid request?
            if (_request == null)
            {
                Logger.LogError("Null request when attempting to match patient");
                return new JsonResult<bool> { ResultData = false, ErrorMessage = "Request not set when trying to match patient. Incorrect page context?" }.ToJson();
            }

            // The try covers deserialising the payload and copying its fields. Exceptions raised
            // later inside the worker are not caught here; they arrive in RunWorkerCompleted as
            // result.Error.
            try
            {
                // A payload of literal "null" deserialises to null, so the next line throws and
                // the catch below reports an invalid payload.
                JsonMatchPatient payloadActual = JsonConvert.DeserializeObject<JsonMatchPatient>(payload);

                // set properties to match
                _request.PatientForenamesOverride = payloadActual.Forename;
                _request.PatientSurnameOverride = payloadActual.Surname;
                _request.PatientDOBOverride = payloadActual.Dob;  // Patient search can handle different DOB formats supplied from clinical system 
                _request.PatientId = payloadActual.ID;
                // The overrides and the Found status are set on the shared request synchronously,
                // before the worker starts, so they stay set even if the later update fails.
                _request.SearchState = Request.SearchStatuses.Found;

                var worker = new BackgroundWorker();
                worker.DoWork += (sender, args) =>
                {
                    // it's not a good call to update the internalMessage ouside of WS center, or some bad things will happen. Luckily this is quite safe here, as we've matched from the reports_details, and
                    // know the request state has to be a certain status
                    Status status = _request.UpdateInternalMessage();
                    // A failed status is turned into an exception so that it travels to
                    // RunWorkerCompleted as result.Error and the page hears of the failure; the
                    // GUI update below is then skipped.
                    if (!status.IsSuccess())
                        throw status.Exception;

                    // is we refresh, we end up freezing, and we also delete GUI items as we dispose a profile images (LiteDB issues). Much simpler to use full update to sync the GUI fully
                    bool cont = false;
                    // The request is wrapped in a one-item RequestList and pushed through
                    // TripThread.Update. Update signals completion only through its callback, so
                    // the worker polls cont every second until it is set.
                    TripThread.Update(new RequestList(0) { _request }, null, (sender2, result2) =>
                    {
                        cont = true;
                    }, false);
                    while (!cont)
                    {
                        Thread.Sleep(1000);
                    }
                };
                worker.RunWorkerCompleted += (sender, result) =>
                {
                    // On failure the page gets an error message with ResultData left at its
                    // default false, and the report initialisation action is not run.
                    if (result.Error != null)
                    {
                        Logger.LogError("Error during updating internal message");
                        Logger.LogError(result.Error.ToString());
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ErrorMessage = "Error when updating internal message"
                            }.ToJson());
                        return;
                    }
                    else
                    {
                        // The report initialisation action runs only after a successful update and
                        // receives the payload's Redact value; when no action is set it is
                        // skipped.
                        _initReportAction?.Invoke(payloadActual.Redact);
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                    }
                };

                worker.RunWorkerAsync();
                // The inline true means the payload was accepted and the work started; the real
                // outcome comes later through callback.
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch(Exception ex)
            {
                Logger.LogError("Invalid match patient payload");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Invalid match patient payload" }.ToJson();
            }
        }

        /// <summary>
        /// Sets a tag against an attachment. Only used for ECGs, and exported when the report is sent
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// Javascript: Either JsonResult<string> { ErrorMessage = string } or JsonResult<bool> { ResultData = true }
        public string SetAttachmentTag(string attachmentId, string name, string data)
        {
            if (_request == null)
            {
                Logger.LogError("Cannot set tag, empty request");
                return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
            }

            // The attachment id must already be a key in the patient's attachment dictionary;
            // unknown ids are refused rather than creating an entry. Error paths answer with
            // JsonResult<string> while success is JsonResult<bool>, so the page has to check
            // ErrorMessage rather than the result type.
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError("Attachment does not exist");
                return new JsonResult<string> { ErrorMessage = "Attachment does not exist"}.ToJson();
            }

            _request.Patient.Attachments.Dictionary()[attachmentId].SetExportTag(name, data);
            return new JsonResult<bool> { ResultData = true }.ToJson();
        }

        // Javascript: None
        public void TryClinicalSystem(IJavascriptCallback callback)
        {
            // Creates a fresh async clinical system client on a pool task and asks it for the
            // current user. The page gets the user on success, or a fixed error message on failure
            // without the error's own detail. The method returns before either callback runs.
            Task.Factory.StartNew(() =>
            {
                TripThread.CreateAsyncClinicalSystem(false).GetCurrentUser((user) =>
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<ExtractCore.Patient.User> { ResultData = user }.ToJson());
                }, (error) =>
                {
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<string> { ErrorMessage = "Unable to contact clinical API" }.ToJson());
                });
            });
        }

        /// <summary>
        /// Enables or disables one stored practice e-mail by id for the practice of the V3 service,
        /// on a pool task. Any exception from the service lookup or the client call is logged and
        /// reported as ResultData false.
        /// </summary>
        public void UpdatePracticeEmail(int emailId, bool enabled, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The V3 service entry supplies the practice id that scopes the client call.
                    Service s = Service.GetService("V3");
                    Service.GetPracticeClientV3(false).UpdatePracticeEmail(s.PracticeId, emailId, enabled);
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                }
                catch (Exception ex)
                {
                    Logger.LogError("Exception updating email");
                    Logger.LogError(ex.ToString());
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = "Failed to update email"
                        }.ToJson());
                }
            });
        }


        public void AddPracticeEmail(string email, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                { // try and build a mail address, if this fails, probably not a valid email
                    // MailAddress is constructed only to check the format. Null, empty or
                    // malformed text throws, and the page gets "Invalid email" before the service
                    // is contacted; "name@host" passes while "name@" does not.
                    try
                    {
                        var test = new System.Net.Mail.MailAddress(email);
                    }
                    catch
                    {
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ResultData = false,
                                ErrorMessage = "Invalid email"
                            }.ToJson());
                        return;
                    }
                    Service s = Service.GetService("V3");
                    // Success is reported whenever the client call returns without throwing.
                    var result = Service.GetPracticeClientV3(false).AddPracticeEmail(s.PracticeId, email);
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to add email");
                    Logger.LogError(ex.ToString());
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = "Failed to add email"
                        }.ToJson());
                }
            });

        }

        /// <summary>
        /// Deletes the practice e-mail with the given id on a pool task. On failure ResultData
        /// stays at its default false and only the message is set.
        /// </summary>
        public void DeletePracticeEmail(int id, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Service s = Service.GetService("V3");
                    Service.GetPracticeClientV3(false).DeletePracticeEmail(s.PracticeId, id);
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to delete email");
                    Logger.LogError(ex.ToString());
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Failed to delete email"
                        }.ToJson());
                }
            });
        }

        public void GetPracticeEmails(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Service s = Service.GetService("V3");
                    var emails = Service.GetPracticeClientV3(false).GetPracticeEmails(s.PracticeId);
                        // the client side class has a few name colisions, so map it
                    List<JsonPracticeEmail> jsonEmails = new List<JsonPracticeEmail>();
                    // Each client result is converted with JsonPracticeEmail.FromClientResult
                    // before serialising. An empty list from the server yields an empty array in
                    // ResultData, not an error.
                    foreach(var email in emails)
                    {
                        jsonEmails.Add(JsonPracticeEmail.FromClientResult(email));
                    }
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<List<JsonPracticeEmail>>
                        {
                            ResultData = jsonEmails
                        }.ToJson());
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error retrieving practie emails");
                    Logger.LogError(ex.ToString());
                    // The error reply is a JsonResult<bool>, so the page tells failure from
                    // success by ErrorMessage rather than by the shape of ResultData.
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Failed to get practice emails"
                        }.ToJson());
                }
            });
        }
        /// <summary>
        /// Follows the same flow as GetPracticeEmails: on a pool task it fetches the practice's
        /// definition counts from the V3 client, maps each through
        /// JsonDefinitionCounts.FromClientResult, and sends the list or an error through callback.
        /// </summary>
        public void GetDefinitionCounts(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Service s = Service.GetService("V3");
                    var definitionCounts = Service.GetPracticeClientV3(false).GetDefinitionCounts(s.PracticeId);
                    // the client side class has a few name colisions, so map it
                    List<JsonDefinitionCounts> jsonDefCounts = new List<JsonDefinitionCounts>();
                    foreach (var count in definitionCounts)
                    {
                        jsonDefCounts.Add(JsonDefinitionCounts.FromClientResult(count));
                    }
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<List<JsonDefinitionCounts>>
                        {
                            ResultData = jsonDefCounts
                        }.ToJson());
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error retrieving definition counts");
                    Logger.LogError(ex.ToString());
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Failed to get defintion counts"
                        }.ToJson());
                }
            });
        }

        /// <summary>
        /// Gets the raw internal version number of the dll. This is only used for CSS versioning currently
        /// </summary>
        /// <param name="callback"></param>
        public void GetVersion(IJavascriptCallback callback)
        {
            // Dispatcher.Invoke runs the body on the main window's UI thread and blocks the
            // calling thread until it finishes. A null or non-executable callback makes the call
            // do nothing.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                if (callback != null)
                {
                    if (callback.CanExecute)
                    {
                        FileVersionInfo b = Process.GetCurrentProcess().MainModule.FileVersionInfo;
                        int val = int.Parse($"{b.FileMajorPart}{b.FileMinorPart}{b.FileBuildPart}{b.FilePrivatePart}");
                        callback.ExecuteAsync(new JsonResult<int>
                        {
                            ResultData = val
                        }.ToJson());
                    }
                }
            });
        }

        /// <summary>
        /// Gets a tag on an attachment
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="name"></param>
        [LogData("GetAttachmentTag")]
        public string GetAttachmentTag(string attachmentId, string name)
        {
            if (_request == null)
            {
                Logger.LogError("Cannot set tag, empty request");
                return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
            }

            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError("Attachment does not exist");
                return new JsonResult<string> { ErrorMessage = "Attachment does not exist" }.ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];
            // A tag name that was never set is answered with an empty string rather than an error,
            // so the page cannot tell a missing tag from one set to empty text.
            if(!attachment.ExportTags.ContainsKey(name))
            {
                return new JsonResult<string> { ResultData = "" }.ToJson();
            }

            return new JsonResult<string> { ResultData = attachment.ExportTags[name] }.ToJson();
        }

        /// <summary>
        /// Clears all tags on an attachment
        /// </summary>
        /// <param name="attachmentId"></param>
        [LogData("ClearAttachmentTags")]
        public string ClearAttachmentTags(string attachmentId)
        {
            if (_request == null)
            {
                Logger.LogError("Cannot set tag, empty request");
                return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
            }

            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError("Attachment does not exist");
                return new JsonResult<string> { ErrorMessage = "Attachment does not exist" }.ToJson();
            }

            // Removes every export tag on this one attachment; tags on other attachments are
            // untouched.
            _request.Patient.Attachments.Dictionary()[attachmentId].ExportTags.Clear();
            return new JsonResult<bool> { ResultData = true }.ToJson();
        }

        /// <summary>
        /// Builds the prepayment XML: a Payment element from the page's payment details, followed
        /// by a copy of the practice's Surgery element, returned as the UTF-8 bytes of the
        /// document's markup. Null details give an empty array instead of a document.
        /// </summary>
        byte[] MakePrepaymentPayload(JsonPaymentDetails details, ExtractCore.Clinical.Practice p)
        {
            if (details == null)
                return new byte[0];

            // Only the fields that belong to the chosen method are filled. BACS writes sort code,
            // account number and account name and leaves ChequePayee empty, while cheque writes
            // the payee and leaves the bank fields empty. String values are escaped with
            // SecurityElement.Escape, and the fee is inserted directly.
            var doc = ExtractCore.Utility.Xml.ParseDocument(string.Format(@"
            <PrepaymentData>
                <Payment>
                    <PaymentAmount>{0}</PaymentAmount>
                    <PaymentMethod>{1}</PaymentMethod>
                    <PaymentReference>{2}</PaymentReference>
                    <ChequePayee>{3}</ChequePayee>
                    <BankSort>{4}</BankSort>
                    <BankAccNo>{5}</BankAccNo>
                    <BankName>{6}</BankName>
                </Payment>
            </PrepaymentData>", details.Fee, System.Security.SecurityElement.Escape(details.IsBacs ? "BACS" : "Cheque"),
                System.Security.SecurityElement.Escape(details.SurgeryReference),
                System.Security.SecurityElement.Escape(details.IsBacs ? string.Empty : details.ChequePayeeName),
                System.Security.SecurityElement.Escape(details.IsBacs ? details.BankAccountSortCode : string.Empty),
                System.Security.SecurityElement.Escape(details.IsBacs ? details.BankAccountNumber : string.Empty),
                System.Security.SecurityElement.Escape(details.IsBacs ? details.BankAccountName : string.Empty)), "");

            var dataNode = doc.SelectSingleNode("//PrepaymentData");
            // The practice is serialised with ToXml and reparsed, and its Surgery element is found
            // by XPath anywhere in that document.
            var surgeryEl = ExtractCore.Utility.Xml.ParseDocument(p.ToXml(), "").SelectSingleNode("//Surgery");
            // ImportNode makes a deep copy owned by doc. Appending a node that belongs to another
            // XmlDocument throws, so the import has to come before AppendChild.
            var importedSurgeryNode = doc.ImportNode(surgeryEl, true);
            dataNode.AppendChild(importedSurgeryNode);
            return Encoding.UTF8.GetBytes(doc.InnerXml);
        }

        /// <summary>
        /// Sends fee approval for prepayment, or a new fee rejection, and rejects the request accordingly
        /// </summary>
        /// <param name="detailsJson"></param> Payment details, including the fee
        /// <param name="prepayment"></param> Whether this is a prepayment
        /// Javascript: Either JsonResult<bool> { Result = false, ErrorMessage = string } or JsonResult<bool> { Result = true }
        public string SendPrepaymentApproval(string detailsJson, bool prepayment)
        {
            // The details are deserialised before either branch and outside both try blocks, so
            // malformed JSON throws straight to the caller.
            var details = JsonConvert.DeserializeObject<JsonPaymentDetails>(detailsJson);
            RejectionReason reason;
            // prepayment chooses between a prepayment rejection built here and the plain new-fee
            // rejection done by PerformRequestNewFeeRejection.
            if (prepayment)
            {
                try
                {
                    int fee = details.Fee;

                    // One third-party id gets rejection code 6 when the resource flag is 1, and a
                    // missing resource counts as 1 through the default. Every other request, or
                    // that id with a flag of 0, takes code 4 with payment details below.
                    if (_request.ThirdPartyId == "DordaLin" && ResourceManager.GetResourceInt("prepayment_dlg_dordalin_use_state6", 1) == 1)
                    {
                        reason = RejectionReason.FromCode(6);

                        // With the shared config flag on, the structured payment details are
                        // attached and marked to be sent. The free text is a resource template
                        // with %fee% replaced, so a fee of 75 turns "%fee%" into "75".
                        if(IGPRConfig.GetInstance("").EnableLandGOtherPaymentDetails)
                        {
                            reason.SendPaymentDetails = true;
                            reason.PaymentDetails = new RejectionReason.PaymentDetailsWrapper
                            {
                                BankAccountName = details.BankAccountName.Trim(),
                                SortCode = details.BankAccountSortCode.Trim(),
                                BankAccountNumber = details.BankAccountNumber.Trim(),
                                ChequePayeeName = details.ChequePayeeName.Trim(),
                                Reference = details.SurgeryReference.Trim(),
                                IsBacs = details.IsBacs,
                                PaymentFee = fee
                            };
                            reason.FreeText = ResourceManager.GetResourceString("prepayment_dlg_dordalin_other_text", "").Replace("%fee%", fee.ToString());
                        }
                        else
                        {
                            // Without the config flag the payment details go only into the free
                            // text. BACS fills name, sort code, account number, reference and
                            // practice address into the BACS template; cheque fills payee name,
                            // reference and address into the cheque template.
                            if (details.IsBacs)
                            {
                                var p = TripThread.OrgDetails.Practice;
                                // The address placeholder becomes the practice name, a comma, and
                                // the address text with each newline replaced by a bare ","; the
                                // cheque branch below uses ", " instead.
                                reason.FreeText = ResourceManager
                                    .GetResourceString("prepayment_dlg_dordalin_other_text_bacs", "")
                                    .Replace("%fee%", fee.ToString())
                                    .Replace("%name%", details.BankAccountName.Trim())
                                    .Replace("%sort%", details.BankAccountSortCode.Trim())
                                    .Replace("%accno%", details.BankAccountNumber.Trim())
                                    .Replace("%ref%", details.SurgeryReference.Trim())
                                    .Replace("%address%", p.Name + ", " + p.Address.ToString().Replace("\n", ","));
                            }
                            else
                            {
                                var p = TripThread.OrgDetails.Practice;
                                reason.FreeText = ResourceManager
                                    .GetResourceString("prepayment_dlg_dordalin_other_text_cheque", "")
                                    .Replace("%fee%", fee.ToString())
                                    .Replace("%name%", details.ChequePayeeName.Trim())
                                    .Replace("%ref%", details.SurgeryReference.Trim())
                                    .Replace("%address%", p.Name + ", " + p.Address.ToString().Replace("\n", ", "));
                            }
                        }

                    }
                    else
                    {
                        // Code 4 carries the details as a structured wrapper, with no free text
                        // set here.
                        reason = RejectionReason.FromCode(4);
                        // Every string field is trimmed, so a null field in the page's JSON throws
                        // NullReferenceException. The ArgumentException catch below does not
                        // handle it, so it reaches the caller.
                        reason.PaymentDetails = new RejectionReason.PaymentDetailsWrapper
                        {
                            BankAccountName = details.BankAccountName.Trim(),
                            SortCode = details.BankAccountSortCode.Trim(),
                            BankAccountNumber = details.BankAccountNumber.Trim(),
                            ChequePayeeName = details.ChequePayeeName.Trim(),
                            Reference = details.SurgeryReference.Trim(),
                            IsBacs = details.IsBacs,
                            PaymentFee = fee
                        };
                    }
                    // The log line names the fee and adds " for prepayment" only for code 4: a fee
                    // of 50 logs "New fee (50) rejected for prepayment", and any other code logs
                    // "New fee (50) rejected".
                    _request.LogRequestAction(string.Format("New fee ({0}) rejected{1}",
                        fee, reason.Code == 4 ? " for prepayment" : ""));
                    _request.PaymentFeeRejectionAmount = fee;
                    // The internal message is updated before the rejection is sent, and both calls
                    // always run. The page gets a failure if either status is unsuccessful, even
                    // when Reject itself succeeded.
                    Status updateStatus = _request.UpdateInternalMessage();
                    Status rejectStatus = _request.Reject(reason, fee, details.SurgeryReference);
                    if (!updateStatus.IsSuccess() || !rejectStatus.IsSuccess())
                        return new JsonResult<bool> { ResultData = false, ErrorMessage = "Failed to reject request" }.ToJson();

                    return new JsonResult<bool> { ResultData = true }.ToJson();
                }
                catch (ArgumentException)
                {
                    // Only ArgumentException is mapped to the invalid-fee message from resources;
                    // other exceptions propagate to the caller.
                    return new JsonResult<bool>
                    {
                        ResultData = false,
                        ErrorMessage = ResourceManager.GetResourceString("prepayment_dlg_error_invalid_fee", "")
                    }.ToJson();
                }
            }
            else
            {
                try
                {
                    // A plain new-fee rejection always uses code 6, and a failed rejection is
                    // reported back. Any exception is reported as an invalid fee.
                    if (!PerformRequestNewFeeRejection(details.Fee, null))
                        return new JsonResult<bool> { ResultData = false, ErrorMessage = "Failed to reject request" }.ToJson();
                    return new JsonResult<bool> { ResultData = true }.ToJson();

                }
                catch (Exception)
                {
                    return new JsonResult<bool>
                    {
                        ResultData = false,
                        ErrorMessage = ResourceManager.GetResourceString("prepayment_dlg_error_invalid_fee", "")
                    }.ToJson();
                }
            }
        }

        /// <summary>
        /// Gets a list of various report constants, such as finance and body references
        /// </summary>
        /// <returns></returns>
        /// Javascript: JsonResult<IGPRConfig>
        public string GetSharedConfig()
        {
            // Returns the whole config object that IGPRConfig.GetInstance("") yields, serialised
            // as is.
            return new JsonResult<IGPRConfig> { ResultData = IGPRConfig.GetInstance("") }.ToJson();
        }

        /// <summary>
        /// Rejects a request, asking for a new fee
        /// </summary>
        /// <param name="fee"></param> New fee to request
        /// <param name="callback"></param> Not used
        /// Returns whether the rejection succeeded
        bool PerformRequestNewFeeRejection(int fee, Action<bool> callback)
        {
            // Always rejects with code 6 and a fixed free text stating the fee; for example, a fee
            // of 120 gives "We request a fee of £120 for this report."
            var reason = RejectionReason.FromCode(6);
            reason.FreeText = String.Format("We request a fee of £{0} for this report.", fee);
            _request.LogRequestAction(string.Format("New fee ({0}) rejected{1}",
                fee, reason.Code == 4 ? " for prepayment" : ""));
            _request.PaymentFeeRejectionAmount = fee;
            // The internal message update runs first whatever its outcome; the return value
            // depends only on the status of Reject.
            _request.UpdateInternalMessage();
            if (_request.Reject(reason, fee, "").IsSuccess())
                return true;
            return false;
        }

        /// <summary>
        /// Updates a request's new fee. This object does not know about the chrome, so a function is injected in and called when done
        /// </summary>
        /// <param name="fee"></param> New fee to apply to the object
        /// <param name="callback"></param> The function to execute once complete
        /// Javascript: Inline result: JsonResult<bool> { Result = false, ErrorMessage = string } or JsonResult<bool> { Result = true }
        public string RequestNewFee(string fee, IJavascriptCallback callback)
        {
            if (_request == null)
            {
                Logger.LogError("Cannot change fee, empty request");
                return new JsonResult<string> { ErrorMessage = "No request set" }.ToJson();
            }
            int feeActual = 0;
            // int.TryParse accepts only whole numbers and allows surrounding whitespace. " 120 "
            // gives 120, while "120.50" or "£120" are refused inline as an invalid fee before any
            // worker starts.
            if (!int.TryParse(fee, out feeActual))
            {
                return new JsonResult<bool> { ErrorMessage = "Invalid fee" }.ToJson();
            }

            try
            {
                // The worker sets the fee and then updates the internal message. The bool from
                // SetNewFee becomes the worker's result, and the status of the update does not
                // change it.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, args) =>
                {
                    bool result = _request.SetNewFee(feeActual);
                    _request.UpdateInternalMessage();
                    args.Result = result;
                };
                worker.RunWorkerCompleted += (sender, result) =>
                {
                    // With no callback, results and errors from the worker are dropped without a
                    // message.
                    if (callback == null)
                        return;
                    // An exception from SetNewFee or the update arrives here as result.Error and
                    // is passed on with its message; otherwise the page gets SetNewFee's bool.
                    if (result.Error != null)
                    {
                        if(callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ResultData = false,
                                ErrorMessage = result.Error.Message
                            }.ToJson());
                    }
                    else
                    {
                        if(callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ResultData = (bool)result.Result
                            }.ToJson());
                    }
                };
                worker.RunWorkerAsync();
                // The inline true only means the worker started. The try/catch guards starting the
                // worker, not the fee change itself.
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }catch(Exception ex)
            {
                Logger.LogError("Exception running RNF thread");
                Logger.LogError(ex.ToString());
                return new JsonResult<bool> { ErrorMessage = "Error running RNF", ResultData = false }.ToJson();
            }
        }

        public void GetRejections(string reportId, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                string reasonId, unused;
                // The lookup fills two out values for the report id, and the page receives them
                // joined as "first: second", so "R1" and "too low" become "R1: too low". Nothing
                // here catches an exception from the lookup, and in that case the callback is not
                // called.
                Request.GetRejectionDataById(reportId, out reasonId, out unused);
                if(callback.CanExecute)
                    callback.ExecuteAsync(new JsonResult<string> { ResultData = reasonId + ": " + unused }.ToJson());
            });
        }

        public void UpdateManualReportOptions(string requestId, string options,IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The request must be known locally to TripThread before the server is asked.
                    // An unknown id gets an error reply and no service call is made.
                    if (TripThread.GetRequestById(requestId) == null)
                    {
                        if (callback.CanExecute)
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ErrorMessage = "Request does not exist"
                            }.ToJson());
                        return;
                    }

                    Service s = Service.GetService("V3");

                    // requestId must be a GUID string, otherwise Guid.Parse throws FormatException
                    // and the catch turns it into the generic error reply. The options text is
                    // sent unchanged.
                    Service.GetPracticeClientV3(false).UpdateRequestOptions(s.PracticeId, Guid.Parse(requestId), options);
                    if (callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                }catch(Exception ex)
                {
                    if(callback.CanExecute)
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error updating request options",
                            ResultData = false
                        }.ToJson());
                }
            });
        }
    }
}
