/*
 * Exposes settings, EULA, user, configuration, consent, attachment-viewer and definition
 * operations to JavaScript running in the embedded CefSharp browser, as part of the
 * EmbeddedPageChrome class. Methods that take an IJavascriptCallback usually do their work on a
 * Task or BackgroundWorker and reply through the callback with JsonResult JSON, after checking
 * CanExecute. Other methods return JSON directly. Shared state is the static PracticeConfig user
 * and value store, the Config settings of the current practice, and the instance fields _request,
 * _consentData, _attachmentCache and _attachmentThread. The attachment and journal methods read
 * _request.Patient, so a request must be loaded before they are called. User edits made through
 * UpdateSettingsUser are persisted only when CommitSettingsUsers runs afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.WebService;
using ExtractCore.Utility;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using static ExtractCore.ClinicalSystem;
using ExtractCore.Patient;
using Newtonsoft.Json;
using System.ComponentModel;
using Atalasoft.Imaging.Codec.Pdf;
using CefSharp;
using App.Dialogs;

#pragma warning disable 1591

namespace App.CustomControls
{
    using PracticeConfigUserItem = global::App.WebService.PracticeConfig.UserItem;
    public partial class EmbeddedPageChrome
    {
        #region Settings

        /// <summary>
        /// Updates the PCS config users with the ones loaded
        /// from TRIP.
        /// </summary>
        public string UpdatePracticeConfigUserList()
        {
            // The clinical system is recreated first so that TripThread.OrgDetails.Users holds a
            // freshly loaded list before it replaces the practice config users. Any exception from
            // the reload, the conversion or the save is logged and reported as false with its
            // message.
            try
            {
                // Reload the TripConfig user list
                TripThread.CreateAsyncClinicalSystem(false);

                // Overwrite the practice config list with it
                PracticeConfig.SetUsers(GetPracticeConfigUserList(TripThread.OrgDetails.Users));
                // SetUsers only changes the in-memory list; without Save the resynced users would
                // not be persisted.
                PracticeConfig.Save();

                // Returned synchronously as a JSON string, so the JavaScript caller reads the
                // result directly rather than through a callback.
                return new JsonResult<bool> { ResultData = true }.ToJson();
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception while resyncing userlist");
                Logger.LogError(ex.ToString());

                return new JsonResult<bool> { ResultData = false, ErrorMessage = ex.Message }.ToJson();
            }
        }

        [LogData("SaveSettings")]
        public void SaveSettings()
        {

        }

        [LogData("TryLoadPCSSettings")]
        public bool TryLoadPCSSettings()
        {
            // Passes through the success flag of TripThread.UpdatePCSSettings unchanged.
            return TripThread.UpdatePCSSettings();
        }


        #endregion

        #region EULA

        public void GetEula(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                string url = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd(new char[] { '/' })
                    + "/eula/eula.txt";
                try
                {
                    // Any failure, from creating the client or from the download, lands in the
                    // catch below, which sends a fixed error message and drops the exception
                    // details.
                    var web = new GZipWebClient();
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                    {
                        ResultData = web.DownloadString(url)
                    }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                    {
                        ErrorMessage = "Failed to download eula.txt"
                    }.ToJson());
                    }
                }
            });
        }

        public void CheckEula(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                // The EULA counts as accepted when the practice data stored under the "EULA" key
                // is not null, empty or whitespace. Any stored text, such as the line SetEula
                // writes, gives true.
                var service = Service.GetService("");

                if (string.IsNullOrWhiteSpace(Service.GetPracticeClient(false, false).GetPracticeData(service.PracticeId, "EULA")))
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ResultData = false
                    }.ToJson());
                    }
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ResultData = true
                    }.ToJson());
                    }
                }
            });
        }

        /// <summary>
        /// Unlike GetEula and CheckEula, this runs on the calling thread. The callback is invoked
        /// with no arguments only after UpdatePracticeData returns, so a throwing update never
        /// reaches the callback.
        /// </summary>
        public void SetEula(string user, string time, IJavascriptCallback callback)
        {

            Service service = Service.GetService("");
            IPractice practiceClient = Service.GetPracticeClient(false, false);
            string computer = SystemInfo.GetInstance().MachineName;

            // Produces text such as "Viewed and accepted by user1 on PC01 at 10:00." from the user
            // and time passed in and the local machine name. CheckEula later only checks that this
            // text is non-blank.
            string eulaInfo = "Viewed and accepted by " + user + " on " + computer + " at " + time + ".";
            practiceClient.UpdatePracticeData(service.PracticeId, "EULA", eulaInfo);

            if (callback.CanExecute)
            {
                callback.ExecuteAsync();
            }
        }

        #endregion

        #region Main

        public void MinimiseToTray()
        {
            try
            {
                // Dispatcher.Invoke runs the minimise on the UI thread and blocks until it
                // finishes. Any exception, including one from the dispatcher, is swallowed.
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    MainWindow.Instance.MinimiseToTray();
                });
            }
            catch { }
        }

        public void RestartiGPR()
        {
            MainWindow.Instance.Dispatcher.Invoke(() =>
           {
               // The flag is set before RestartApplication so that it is already in place when the
               // main dialog closes during the restart. Both steps run on the UI thread via the
               // dispatcher.
               MainDlg.SkipCallbacksOnNextClose = true;
               MainDlg.RestartApplication();
           });
        }

        #endregion

        #region IM1 Testing

        /// <summary>
        /// Adds the configured IM1 user to the practice config user list when no entry has exactly
        /// that username, using a case-sensitive match. If the setting is empty, an entry with an
        /// empty username is added unless one already exists. Nothing happens when the config fails
        /// to load.
        /// </summary>
        public void SyncIM1User()
        {
            var im1User = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalWebIm1User, "");

            if (PracticeConfig.Load(true, "").IsSuccess())
            {
                var users = PracticeConfig.GetUsers().ToList();
                if (!users.Where(u => u.Username == im1User)
                    .Any())
                {
                    users.Add(new PracticeConfigUserItem { Username = im1User });

                    PracticeConfig.SetUsers(users);
                    PracticeConfig.Save();

                    // Called after Save so that OrgDetails picks up the newly added user.
                    TripThread.OrgDetails.RefreshUsers();
                }
            }
        }

        public void IM1TestLogin(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                // If a clinical subprocess is already running, it is restarted before the test
                // login is attempted.
                if (TripThread.SubprocessRunning())
                {
                    Logger.LogDebug("Clinical subprocess already running, restarting...");
                    TripThread.RestartAsyncClinicalSystem();
                }

                try
                {
                    // The patient list returned is discarded. Only whether the call throws decides
                    // the outcome.
                    TripThread.CreateAsyncClinicalSystem().GetPatientListSync(new PatientSearchOptions { SearchString = "zzzzz" });

                    SyncIM1User();

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                    }
                }
                catch (Exception ex)
                {
                    // Only an exception whose message contains "Invalid username" is reported as a
                    // failed login. Any other exception still adds the IM1 user and replies true,
                    // the same as a successful search.
                    if (ex.Message.Contains("Invalid username"))
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool> { ResultData = false }.ToJson());
                        }
                    }
                    else
                    {
                        SyncIM1User();

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                        }
                    }

                }
            });
        }

        #endregion

        #region TRIP Testing

        [LogData("GetEncryptionKey")]
        public void GetEncryptionKey(IJavascriptCallback callback)
        {
            Logger.LogDebug("Called from javascript");

            Task.Factory.StartNew(() =>
            {
                if (TripThread.SubprocessRunning())
                {
                    Logger.LogDebug("Clinical subprocess already running, restarting...");
                    TripThread.RestartAsyncClinicalSystem();
                }

                var tripOk = true;
                // Only the PCS clinical system refreshes its settings here. For any other system,
                // tripOk stays true and the result depends on the encryption key alone.
                if (Config.ClinicalSystem() == Config.ClinicalSystemType.PCS)
                {
                    Logger.LogDebug("PCS detected, reading settings from EMIS ini files");
                    tripOk = TripThread.UpdatePCSSettings();
                }

                // Both the encryption key fetch and the PCS settings refresh must succeed for a
                // true reply. The key fetch runs regardless of tripOk because it is the left
                // operand.
                if (TripThread.GetEncryptionKey().IsSuccess() & tripOk)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool> { ResultData = true }.ToJson());
                    }
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = "Error connecting to system"
                        }.ToJson());
                    }
                }
            });
        }
        #endregion

        #region Users

        [LogData("UpdateSettingsUser")]
        public void UpdateSettingsUser(string user)
        {
            // Only AllowedPayments and IsAllowed are copied, onto every entry whose username
            // exactly equals the posted one. An unmatched username changes nothing. The change is
            // not saved here; CommitSettingsUsers persists it.
            var newuser = JsonConvert.DeserializeObject<PracticeConfigUserItem>(user);
            foreach (var pcUser in PracticeConfig.GetUsers())
            {
                if (pcUser.Username == newuser.Username)
                {
                    pcUser.AllowedPayments = newuser.AllowedPayments;
                    pcUser.IsAllowed = newuser.IsAllowed;
                }
            }
        }

        public void UpdatePracticeConfigUsers(string users)
        {
            // Replaces the whole user list with the posted JSON array and saves at once, unlike
            // UpdateSettingsUser, which edits entries and leaves saving to CommitSettingsUsers.
            PracticeConfig.SetUsers(JsonConvert.DeserializeObject<List<PracticeConfigUserItem>>(users));
            PracticeConfig.Save();
        }

        public void SetMainWindowStyle(string type, string title)
        {
            MainWindow.SetStyle(type, title);
        }

        public void RefreshCurrentUser(IJavascriptCallback callback)
        {
            // The callback is passed as the completion action of RefreshCurrentUser, so the reply
            // carries CurrentUser as it stands once that refresh completes.
            TripThread.OrgDetails.RefreshCurrentUser(() =>
            {
                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(new JsonResult<User> { ResultData = TripThread.OrgDetails.CurrentUser }.ToJson());
                }
            });
        }

        public void RefreshCurrentPractice(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // On failure the reply is a JsonResult<bool> carrying only an error message,
                    // so the JavaScript side receives a different ResultData type on error than on
                    // success.
                    TripThread.OrgDetails.RefreshPracticeSync();
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<ExtractCore.Clinical.Practice> { ResultData = TripThread.OrgDetails.Practice }.ToJson());
                    }
                }
                catch (Exception)
                {
                    Logger.LogError("Error refreshing practice");
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error refreshing  practice"
                        }.ToJson());
                    }
                }
            });
        }

        public void GetUserAllowed(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                // When no current user is known yet, a synchronous refresh is tried, but only once
                // the async clinical system is initialized. A failed refresh is logged and the
                // user stays null.
                var user = TripThread.OrgDetails.CurrentUser;
                if (user == null)
                {
                    try
                    {
                        if (TripThread.AsyncInitialized)
                        {
                            TripThread.OrgDetails.RefreshCurrentUserSync();
                            user = TripThread.OrgDetails.CurrentUser;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Error syncing user");
                        Logger.LogError(ex.ToString());
                    }
                }

                // These default to false, so a null user or an unmatched username ends in a
                // (false, false) reply.
                var userAllowed = false;
                var allowedPayments = false;
                var lookupSucc = false;

                // An empty user list triggers a reload of the practice config before the lookup,
                // covering a config that has not been loaded yet.
                if (PracticeConfig.GetUsers().Count == 0)
                {
                    PracticeConfig.Load(true);
                }

                foreach (var pcUser in PracticeConfig.GetUsers())
                {
                    // Usernames are compared after trimming and upper-casing, so " jdoe " matches
                    // "JDOE". If several entries match, the last one's flags win.
                    if (user != null && pcUser.Username.Trim().ToUpper() == user.Username.Trim().ToUpper())
                    {
                        allowedPayments = pcUser.AllowedPayments;
                        userAllowed = pcUser.IsAllowed;
                        lookupSucc = true;
                    }
                }

                if (lookupSucc)
                {
                    if (callback.CanExecute)
                    {
                        // Replies with two plain booleans, allowed-payments first and allowed
                        // second, rather than a JSON string.
                        callback.ExecuteAsync(allowedPayments, userAllowed);
                    }
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(false, false);
                    }
                }
            });
        }

        [LogData("CommitSettingsUsers")]
        public void CommitSettingsUsers()
        {
            // Persists the user list, including edits made in place by UpdateSettingsUser.
            global::App.WebService.PracticeConfig.Save();
        }

        #endregion

        #region PracticeConfig

        [LogData("SetPracticeConfigValue")]
        public void SetPracticeConfigValue(string key, string value, IJavascriptCallback callback)
        {
            // SetValue runs on the worker thread. Any exception it throws surfaces as args.Error
            // in RunWorkerCompleted and is returned to JavaScript as its message with ResultData
            // false.
            var bw = new BackgroundWorker();

            bw.DoWork += (sender, args) => global::App.WebService.PracticeConfig.SetValue(key, value);

            bw.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error == null)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                    }
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = args.Error.Message,
                            ResultData = false
                        }.ToJson());
                    }
                }
            };

            bw.RunWorkerAsync();
        }

        [LogData("GetPracticeConfigValue")]
        public void GetPracticeConfigValue(string key, IJavascriptCallback callback, string practiceId)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The config is loaded on first use for the given practice id. Once HasLoaded
                    // is true, later calls read the values that are already loaded.
                    if (!global::App.WebService.PracticeConfig.HasLoaded)
                    {
                        global::App.WebService.PracticeConfig.Load(true, practiceId);
                    }

                    string value;
                    // The value is returned through the out parameter and sent as ResultData
                    // whatever GetValue leaves in it. Only an exception produces the error reply.
                    global::App.WebService.PracticeConfig.GetValue(key, out value, practiceId);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = value
                        }.ToJson());
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error getting practice config value");
                    Logger.LogError(ex.ToString());
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ErrorMessage = "Failed to get practice config value"
                        }.ToJson());
                    }
                }
            });
        }

        #endregion

        #region Config 

        /// <summary>
        /// Reads and writes in this region go to Config.CurrentPractice, except
        /// SetSettingsValuePractice, which targets the practice passed in.
        /// </summary>
        public void SetSettingsBool(string key, bool value)
        {
            Config.Instance.SetBool(Config.CurrentPractice, key, value);
        }

        public void SetSettingsValue(string key, string value)
        {
            // An empty default save location is replaced by the user's Personal folder path, so
            // that key is never stored as empty or null through this method.
            if (key == ConfigKeys.GeneralDefaultSaveLocation
                && string.IsNullOrEmpty(value))
            {
                value = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            Config.Instance.SetString(Config.CurrentPractice, key, value);
        }

        public void SetSettingsValuePractice(String practice, string key, string value)
        {
            Config.Instance.SetString(practice, key, value);
        }

        public string GetSettingsValue(string key)
        {
            return GetSettingsValue(key, string.Empty);
        }

        /// <summary>
        /// For the default save location key, an empty default becomes the Personal folder. The
        /// default, and only the default, is passed through ParsePath before GetString is called.
        /// </summary>
        public string GetSettingsValue(string key, string defaultValue)
        {
            if (key == ConfigKeys.GeneralDefaultSaveLocation
                && string.IsNullOrEmpty(defaultValue))
            {
                defaultValue = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return Config.Instance.GetString(Config.CurrentPractice, key, ParsePath(defaultValue));
        }

        public bool GetSettingsBool(string key, bool defaultValue)
        {
            return Config.Instance.GetBool(Config.CurrentPractice, key, defaultValue);
        }

        public int GetSettingsInt(string key)
        {
            // A missing key reads as 0 through this overload.
            return GetSettingsInt(key, 0);
        }

        public int GetSettingsInt(string key, int defaultValue)
        {
            return Config.Instance.GetInt(Config.CurrentPractice, key, defaultValue);
        }

        #endregion

        [LogData("ShowMessageBoxDialog")]
        public void ShowMessageBoxDialog(string title, string text)
        {
            try
            {
                // Shows a modal OK-only dialog with no icon, owned by the main dialog. Failures
                // are logged and not passed back to JavaScript.
                MessageBoxDlg.Show(MainDlg.Instance(),
                    text,
                    title,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.None);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error during showing messagebox from JS");
                Logger.LogError(ex.ToString());
            }
        }

        [LogData("GetConsentRaw")]
        public void GetConsentRaw(string reportId, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Unlike GetConsent, this bypasses the _consentData cache and sends the
                    // consent bytes unconverted, as a single Base64 string.
                    var request = TripThread.GetRequestById(reportId);
                    if (request == null)
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ErrorMessage = "Request not loaded"
                            }.ToJson());
                        }
                        return;
                    }

                    byte[] consentData;
                    request.GetConsent(out consentData);

                    callback.ExecuteAsync(new JsonResult<string>
                   {
                       ResultData = Convert.ToBase64String(consentData)
                   });
                }
                catch (Exception ex)
                {
                    Logger.LogError("Exception pulling consent");
                    Logger.LogError(ex.ToString());

                    callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ErrorMessage = "Error pulling consent"
                    }.ToJson());
                }
            });
        }

        [LogData("GetConsent")]
        public void GetConsent(string reportId, IJavascriptCallback callback)
        {
            // Replies in one of three shapes: a cached or single-image JsonConsentData, a list
            // with one JsonConsentData per PDF page, or an error JsonResult<bool>.
            Task.Factory.StartNew(() =>
            {
                // Serves the cached first page when the id matches the loaded request, and
                // returns without fetching the request again.
                if (_request != null && reportId == _request.Id && _consentData != null)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<JsonConsentData>
                    {
                        ResultData = _consentData
                    }.ToJson());
                    }
                    return;
                }

                byte[] consentData;
                var request = TripThread.GetRequestById(reportId);
                if (request == null)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ErrorMessage = "Request not loaded"
                    }.ToJson());
                    }
                    return;
                }

                // The consent bytes are fetched before the try, and both decoding attempts below
                // read from this one array.
                request.GetConsent(out consentData);

                try
                {
                    // Treats the data as a PDF first. If the bytes are not a PDF, the decoder
                    // throws and control moves to the single-image fallback in the catch.
                    var consentFrameCount = new PdfDecoder().GetFrameCount(new MemoryStream(consentData));
                    var consents = new List<JsonConsentData>();

                    // Each PDF page is rendered to a PNG and sent as Base64 with its pixel size. A
                    // three-page consent yields a list of three entries in page order.
                    for (int i = 0; i < consentFrameCount; i++)
                    {
                        var ms = new MemoryStream();
                        var img = new AtalaImage(new MemoryStream(consentData), i);

                        img.Save(ms, new PngEncoder());

                        consents.Add(new JsonConsentData
                        {
                            Width = img.Width,
                            Height = img.Height,
                            ImageData = Convert.ToBase64String(ms.ToArray())
                        });
                    }

                    if (_request != null && reportId == _request.Id && consents.Count == 1)
                    {
                        // Only a one-page consent of the loaded request is cached, so a later
                        // cache hit, which returns a single JsonConsentData object, loses no page.
                        _consentData = consents.First();
                    }

                    // The list shape is sent even for a one-page PDF. A later cache hit for the
                    // same request returns that page as a single object instead.
                    var resPdf = new JsonResult<List<JsonConsentData>>
                    {
                        ResultData = consents
                    }.ToJson();

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(resPdf);
                    }
                }
                catch
                {
                    //Request.GetConsent() does return a bitmap (despite the method's name), not pdf
                    try
                    {
                        // Decodes the bytes as one image and converts it to PNG. Unlike the PDF
                        // path, the result is cached whenever the id matches the loaded request.
                        var img = new AtalaImage(new MemoryStream(consentData));
                        var ms = new MemoryStream();

                        img.Save(ms, new PngEncoder());

                        var consent = new JsonConsentData
                        {
                            ImageData = Convert.ToBase64String(ms.ToArray()),
                            Width = img.Width,
                            Height = img.Height
                        };

                        if (_request != null && reportId == _request.Id)
                        {
                            _consentData = consent;
                        }

                        var result = new JsonResult<JsonConsentData>
                        {
                            ResultData = consent
                        }.ToJson();

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(result);
                        }
                    }
                    catch
                    {
                        // Reached only when the bytes decode neither as a PDF nor as a single
                        // image.
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                         {
                             ResultData = false,
                             ErrorMessage = "Unable to convert consent"
                         }.ToJson());
                        }
                    }
                }
            });
        }

        #region REPORT/ATTACHMENT VIEWER FUNCTIONS

        /// <summary>
        /// Checks run synchronously in this order: the attachment exists in the loaded request, it
        /// has reached IndexDownloaded or OcrComplete, and the page is in range. Each failed check
        /// returns an error JSON at once without calling the callback.
        /// </summary>
        [LogData("GetAttachmentPageData")]
        public object GetAttachmentPageData(string attachmentId, int page, IJavascriptCallback callback)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(string.Format("{0},{1} data requested but attachment does not exist.", attachmentId, page));

                return new JsonResult<string> { ErrorMessage = "Attachment does not exist" }
                .ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];

            if (attachment.DownloadStatus != AttachmentDownloadStatus.IndexDownloaded &&
                attachment.DownloadStatus != AttachmentDownloadStatus.OcrComplete)
            {
                Logger.LogError(attachmentId + " requested but not finished downloading");

                return new JsonResult<string> { ErrorMessage = "Attachment not ready" }
                .ToJson();
            }

            // A page number above PageCount is rejected. With PageCount 5, page 6 fails here and
            // page 5 goes on.
            if (page > attachment.PageCount)
            {
                Logger.LogError(String.Format("Page {0} of {1} requested but out of range ({2}).", page, attachmentId, attachment.PageCount));

                return new JsonResult<string> { ErrorMessage = "Requested page out of range" }
                .ToJson();
            }

            try
            {
                var bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler((sender, args) =>
                {
                    // Page bytes come from _attachmentCache and are decoded and re-encoded as PNG
                    // on the worker thread, so the call does not wait for the image work.
                    var data = new AtalaImage(new MemoryStream(_attachmentCache.GetAttachmentData(attachment, page)));

                    var ms = new MemoryStream();

                    data.Save(ms, new PngEncoder());

                    // Stored attachment dimensions take precedence and the decoded image size is
                    // used only when they are 0. For example, Width 0 with a 1240-pixel-wide page
                    // gives 1240.
                    args.Result = new JsonResult<JsonAttachmentPageData>
                    {
                        ResultData = new JsonAttachmentPageData
                        {
                            ImageData = Convert.ToBase64String(ms.ToArray()),
                            Width = attachment.Width == 0 ? data.Width : attachment.Width,
                            Height = attachment.Height == 0 ? data.Height : attachment.Height
                        }
                    }.ToJson();
                });

                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, result) =>
                {
                    // If decoding fails, the page gets an error reply for that page.
                    if (result.Error == null)
                    {

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(result.Result as string);
                        }
                    }
                    else
                    {
                        Logger.LogError("Error loading attachment page: " + result.Error.ToString());
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<string>
                            {
                                ErrorMessage = result.Error.Message
                            }.ToJson());
                        }
                    }
                });
                bw.RunWorkerAsync();

                // This immediate true only means the load was started. The page data itself
                // arrives later through the callback.
                return new JsonResult<bool>
                {
                    ResultData = true
                }.ToJson();
            }
            catch (Exception ex)
            {
                // Covers only the worker setup. Decoding errors arrive later through result.Error
                // and are answered via the callback.
                Logger.LogError("Unhandled exception: " + ex.ToString());

                return new JsonResult<string>
                {
                    ErrorMessage = ex.ToString()
                }.ToJson();
            }
        }

        [LogData("GetAttachmentPageCount")]
        public object GetAttachmentPageCount(string attachmentId)
        {
            // Applies the same existence and download-status checks as GetAttachmentPageData, then
            // returns PageCount as ResultData.
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " page count requested but attachment does not exist.");

                return new JsonResult<string> { ErrorMessage = "Attachment does not exist" }
                .ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];

            if (attachment.DownloadStatus != AttachmentDownloadStatus.IndexDownloaded &&
                attachment.DownloadStatus != AttachmentDownloadStatus.OcrComplete)
            {
                Logger.LogError(attachmentId + " page count requested but not finished downloading");

                return new JsonResult<string> { ErrorMessage = "Attachment not ready" }
                .ToJson();
            }

            return new JsonResult<int> { ResultData = attachment.PageCount }
            .ToJson();
        }

        [LogData("GetAttachmentPageResults")]
        public object GetAttachmentPageResults(string attachmentId)
        {
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " page count requested but attachment does not exist.");

                return new JsonResult<string> { ErrorMessage = "Attachment does not exist" }
                .ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];

            if (attachment.DownloadStatus != AttachmentDownloadStatus.IndexDownloaded &&
                attachment.DownloadStatus != AttachmentDownloadStatus.OcrComplete)
            {
                Logger.LogError(attachmentId + " page count requested but not finished downloading");

                //Note; OCR might not be complete at this stage but that's fine.
                return new JsonResult<string> { ErrorMessage = "Attachment not ready" }
                .ToJson();
            }

            // Both tags are read with "as", so a missing tag or one of another type becomes null.
            // A null page_results gives an empty dictionary in the reply.
            var res = attachment.GetTag("page_results") as Dictionary<int, OcrPageResults>;
            var annotationData = attachment.GetTag("redaction_data") as global::App.Niche.AnnotationData;

            var redactedPages = new Dictionary<int, JsonAttachmentPageResult>();

            // Any exception while building the results is swallowed. Pages added before the
            // failure are still returned and later pages are left out.
            try
            {
                if (res != null)
                {
                    foreach (var r in res)
                    {
                        // A page is flagged when any OCR dictionary count is above zero, or when
                        // its annotation page has annotations. The index guard skips the
                        // annotation check for pages beyond the annotation data, so with 3
                        // annotation pages, key 3 relies on the counts alone.
                        redactedPages.Add(r.Key,
                            new JsonAttachmentPageResult
                            {
                                HasRedactions = r.Value.DictionaryCounts.Any(d => d.Value > 0) ||
                                (annotationData != null && r.Key < annotationData.Pages.Count && annotationData.Pages[r.Key].Annotations.Any()),
                                NameStatus = r.Value.NameMatch
                            });
                    }
                }
            }
            catch { }

            return new JsonResult<Dictionary<int, JsonAttachmentPageResult>>
            {
                ResultData = redactedPages
            }.ToJson();
        }

        [LogData("GetItemField")]
        public object GetItemField(string itemId, string field)
        {
            // Looks the item up by id in the loaded request's journal and returns the named field
            // through GetFieldValue. An unknown id gives an error JSON.
            if (!_request.Patient.Journal.Dictionary().ContainsKey(itemId))
            {
                Logger.LogError("Item " + itemId + " requested but does not exist.");

                return new JsonResult<string> { ErrorMessage = "Item does not exist" }
                .ToJson();
            }

            var item = _request.Patient.Journal.Dictionary()[itemId];
            return new JsonResult<string> { ResultData = item.GetFieldValue(field) }
            .ToJson();
        }

        public string GetAttachmentOCRData(string attachmentId)
        {
            // Unlike the page functions, this does not check download status, so OcrXml is
            // returned as it currently stands for any existing attachment.
            if (!_request.Patient.Attachments.Dictionary().ContainsKey(attachmentId))
            {
                Logger.LogError(attachmentId + " annotation data requested but attachment does not exist.");

                return new JsonResult<string> { ErrorMessage = "Attachment does not exist" }
                .ToJson();
            }

            var attachment = _request.Patient.Attachments.Dictionary()[attachmentId];
            return new JsonResult<string> { ResultData = attachment.OcrXml }
            .ToJson();
        }

        public string GetAttachmentDownloadInProgress()
        {
            // Reports false when no attachment thread exists, as well as when its download is not
            // running.
            if (_attachmentThread != null)
            {
                return new JsonResult<bool> { ResultData = _attachmentThread.DownloadRunning }.ToJson();
            }

            return new JsonResult<bool> { ResultData = false }.ToJson();
        }

        #endregion

        #region Definitions

        public void ReloadDefinitions(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                // Remote settings are refreshed before the definitions are force-loaded, so that
                // the load runs after the refresh has completed. The reply reflects only the
                // definition load result.
                IGPRConfig.GetInstance("").RefreshRemoteSettings();

                if (DefinitionManager.Load(true).IsSuccess())
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ResultData = true
                    }.ToJson());
                    }
                }
                else
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = false,
                            ErrorMessage = "Failed to refresh index"
                        }.ToJson());
                    }
                }
            });
        }

        #endregion
    }
}
