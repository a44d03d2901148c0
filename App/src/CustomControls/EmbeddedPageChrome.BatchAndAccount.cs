/*
 * Exposes methods that a page in the embedded browser calls to run batch report generation, read
 * and record sent reports, look up redactions, manage practice subscriptions, federated working
 * settings and remote logins, and change a request's review state. Quick local queries return a
 * JSON string at once. Every call to the V3 practice service runs on a background task and replies
 * through the JavaScript callback the page supplies. Every reply, direct or through a callback, is
 * a JsonResult serialised to JSON that carries either ResultData or ErrorMessage. Several methods
 * act on the shared _request field and so expect a request to be loaded; only the two report-state
 * setters look a request up by id when none is loaded.
 */
using App.PracticeV3;
using Request = App.WebService.Request;
using App.WebService;
using CefSharp;
using CefSharp.WinForms;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Interop;

namespace App.CustomControls
{
    public partial class EmbeddedPageChrome
    {
        /// <summary>
        /// Hands pruning of the current patient's journal to TripThread, passing false as the
        /// second argument; _request and its Patient must be set.
        /// </summary>
        public void RemoveNonExportedItems()
        {
            TripThread.FilterEntriesFromPatient(
                _request.Patient,
                false);
        }

        /// <summary>
        /// Sets the flag on every journal entry of the current patient in one pass, so true marks
        /// all of them; an empty journal is left as it is.
        /// </summary>
        public void SetAllItemsExported(bool exported)
        {
            foreach (var item in _request.Patient.Journal.Values)
            {
                item.Exported = exported;
            }
        }

        /// <summary>
        /// This method and the close, start, pause and cancel controls below hold no state of their
        /// own; each passes straight through to MainDlg, which owns the batch queue.
        /// </summary>
        public void OpenBatchWindow()
        {
            MainDlg.OpenBatchWindow();
        }

        /// <summary>
        /// Takes MainDlg's queued reports and projects them into the JSON shape the page reads;
        /// unlike GetBatchReports it applies no status filter and never sets Error.
        /// </summary>
        public string GetQueuedBatchReports()
        {
            var batchReports = MainDlg.QueuedBatchReports;
            var reports = new List<JsonBatchReportData>();

            // Only the fields the page reads are copied; the Request held on each batch entry is
            // not sent.
            batchReports.ForEach(r =>
            reports.Add(new JsonBatchReportData { 
                DefinitionUrl = r.DefinitionUrl,
                Id = r.Id,
                Patient = r.Patient,
                Options = r.Options,
                Extra = r.Extra,
                TemplateData = r.TemplateData
            }));

            return new JsonResult<List<JsonBatchReportData>> { ResultData = reports }.ToJson();
        }

        /// <summary>
        /// Returns the batch reports that are still pending or have failed: Finished entries are
        /// dropped, and Error is true only for entries whose status is Error. For example, one
        /// finished and one failed report produce a single item with Error set.
        /// </summary>
        public string GetBatchReports()
        {
            var batchReports = MainDlg.BatchReports;
            var reports = new List<JsonBatchReportData>();

            batchReports.Where(r => r.Status != BatchReportData.BatchReportStatus.Finished)
                .ToList()
                .ForEach(r => reports.Add(new JsonBatchReportData
                {
                    DefinitionUrl = r.DefinitionUrl,
                    Id = r.Id,
                    Patient = r.Patient,
                    Options = r.Options,
                    Extra = r.Extra,
                    TemplateData = r.TemplateData,
                    Error = r.Status == BatchReportData.BatchReportStatus.Error

                }));

            return new JsonResult<List<JsonBatchReportData>> { ResultData = reports }.ToJson();
        }

        /// <summary>
        /// Parses a report description sent by the page and queues it with MainDlg; malformed JSON
        /// throws out of this method, because unlike AddSentReport it has no catch.
        /// </summary>
        public void AddBatchReport(string data)
        {
            var obj = JsonConvert.DeserializeObject<JsonBatchReportData>(data);
            // A fresh GUID is always assigned, so any Id in the incoming JSON is ignored, and the
            // queued entry is tied to this control's current _request.
            MainDlg.AddBatchReport(new BatchReportData()
            {
                Id = Guid.NewGuid().ToString(),
                DefinitionUrl = obj.DefinitionUrl,
                Patient = obj.Patient,
                Request = _request,
                Options = obj.Options,
                Extra = obj.Extra,
                TemplateData = obj.TemplateData
            });
        }

        public void CloseBatchWindow()
        {
            MainDlg.CloseBatchWindow();
        }
        public void StartBatchProcess()
        {
            MainDlg.StartBatchProcess();
        }

        public void PauseBatchProcess()
        {
            MainDlg.PauseBatchProcess();
        }

        public void CancelBatchProcess()
        {
            MainDlg.CancelBatchProcess();
        }

        /// <summary>
        /// The callback is passed on to MainDlg, which decides when and how to answer it.
        /// </summary>
        public void RemoveFromBatchQueue(string id, IJavascriptCallback callback)
        {
            MainDlg.RemoveFromBatchQueue(id, callback);
        }

        /// <summary>
        /// Marks the current request as sent on the V3 service without blocking the caller; the
        /// page gets true or an error message through the callback.
        /// </summary>
        public void UpdateReportSent(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                Service service = Service.GetService("V3");
                IPracticeV3 client = Service.GetPracticeClientV3(
                    false,
                    false);

                try
                {
                    // _request.Id must be a GUID string. If it is not, Guid.Parse throws, the
                    // catch below handles it, and the page gets the same error reply and log entry
                    // as for a service failure.
                    client.UpdateReportSent(service.PracticeId, Guid.Parse(_request.Id));

                    // CanExecute is checked before each reply because the page that supplied the
                    // callback may be gone by the time the background work finishes.
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                    }
                }
                catch (Exception exc)
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error setting request sent"
                        }.ToJson());
                    }

                    // The exception is logged only after the page has been sent its error reply.
                    Logger.LogError("Exception marking sent: ");
                    Logger.LogError(exc.ToString());
                }


                return;
            });
        }

        /// <summary>
        /// Runs the dictionary reload on a background task and returns at once; nothing reports
        /// completion or failure to the page.
        /// </summary>
        public void RefreshPracticeDictionary()
        {
            Task.Factory.StartNew(() =>
            {
                _request.Redacter.RefreshPracticeDictionary();
                return;
            });
        }

        /// <summary>
        /// Finds redaction spans in inText, limited to the dictionary categories named in options,
        /// a JSON array of enum names; every failure path falls back to the full default set.
        /// </summary>
        public string GetRedactions(string inText, string options)
        {
            HashSet<RedactionDictionaryCategory> categories = null;

            // A null or empty options string selects the default set of all five categories.
            if (string.IsNullOrEmpty(options))
            {
                categories = new HashSet<RedactionDictionaryCategory>
                {
                    RedactionDictionaryCategory.Names,
                    RedactionDictionaryCategory.PracticeDictionary,
                    RedactionDictionaryCategory.Sensitive,
                    RedactionDictionaryCategory.ThirdParty,
                    RedactionDictionaryCategory.PracticeManual
                };
            }
            else
            {
                categories = new HashSet<RedactionDictionaryCategory>();

                try
                {
                    // Parsing is all or nothing. One bad entry replaces the whole selection with
                    // the defaults, not just that entry.
                    var supplied = JsonConvert.DeserializeObject<List<string>>(options);

                    if (supplied.Any())
                    {
                        foreach (var s in supplied)
                        {
                            // Enum.Parse is case sensitive here and only trims surrounding spaces.
                            // For example, '[" Names ","Sensitive"]' gives {Names, Sensitive},
                            // while '["Names","bogus"]' throws on the second entry and ends with
                            // all five defaults.
                            categories.Add((RedactionDictionaryCategory)
                                Enum.Parse(
                                    typeof(RedactionDictionaryCategory),
                                    s.Trim()));
                        }
                    }

                    // A JSON empty array selects no categories, so the code falls back to the
                    // defaults instead of searching with nothing.
                    if (!categories.Any())
                    {
                        categories = new HashSet<RedactionDictionaryCategory>
                        {
                            RedactionDictionaryCategory.Names,
                            RedactionDictionaryCategory.PracticeDictionary,
                            RedactionDictionaryCategory.Sensitive,
                            RedactionDictionaryCategory.ThirdParty,
                            RedactionDictionaryCategory.PracticeManual
                        };
                    }
                }
                catch
                {
                    // Any failure also restores the five defaults. This covers input that is not
                    // an array of strings and a JSON literal null, since Any() on a null list
                    // throws.
                    categories = new HashSet<RedactionDictionaryCategory>
                    {
                        RedactionDictionaryCategory.Names,
                        RedactionDictionaryCategory.PracticeDictionary,
                        RedactionDictionaryCategory.Sensitive,
                        RedactionDictionaryCategory.ThirdParty,
                        RedactionDictionaryCategory.PracticeManual
                    };
                }
            }

            var results = _request.Redacter.GetRedactions(inText, categories);

            // Each span keeps the start and end indexes the redacter returned. Dict holds the
            // matched dictionary's filename, or an empty string when the match has no dictionary.
            return new JsonResult<List<JsonRedactionResult>> { ResultData =
                    results.Select(r => new JsonRedactionResult
                    {
                        StartIndex = r.StartIndex,
                        EndIndex = r.EndIndex,
                        Dict = r.Dictionary != null ? r.Dictionary.Filename : ""
                    })
                    .ToList()
            }.ToJson();
        }

        /// <summary>
        /// Fetches sent-request records for reportId from the V3 service, passing offset through
        /// unchanged, and returns the list through the callback.
        /// </summary>
        public void GetSentReports(string reportId, int offset, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Service service = Service.GetService("V3");
                    IPracticeV3 client = Service.GetPracticeClientV3(
                        false,
                        false);

                    var reports = client.GetSentRequests(
                        service.PracticeId, 
                        reportId,
                        offset).ToList();

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<List<SentReport>>
                        {
                            ResultData = reports
                        }.ToJson());
                    }
                }
                catch
                {
                    // The exception is neither logged nor described; the page only receives this
                    // fixed message.
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error running sent report thread"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Fetches the DateTime list the service holds for reportId and returns it through the
        /// callback.
        /// </summary>
        public void GetReportDownloads(string reportId, int offset, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var client = Service.GetPracticeClientV3(
                        false,
                        false);

                    var reports = client.GetReportDownloadDates(
                        service.PracticeId,
                        reportId);

                    if (callback.CanExecute)
                    {
                        // The service result is copied into a List<DateTime> so the reply's type
                        // stays the same whatever collection the client returns.
                        callback.ExecuteAsync(new JsonResult<List<DateTime>>
                        {
                            ResultData = new List<DateTime>(reports)
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error running report downloads thread"
                        }.ToJson());
                    }
                }


                return;
            });
        }


        /// <summary>
        /// Replies in two stages. The return value only says whether the JSON packet parsed; the
        /// service write runs later on a background task, and its outcome goes to the callback. A
        /// true return therefore means the details were accepted, not that they were recorded.
        /// </summary>
        public string AddSentReport(string sentReportDetails, IJavascriptCallback callback)
        {
            JsonSentReportDetails detailsActual;

            try
            {
                detailsActual = JsonConvert.DeserializeObject<JsonSentReportDetails>(sentReportDetails);

                Task.Factory.StartNew(() =>
                {
                    Service service = Service.GetService("V3");
                    IPracticeV3 client = Service.GetPracticeClientV3(
                        false,
                        false);

                    try
                    {
                        // Records the current request id and the signed-in user's username
                        // together with the parsed send, report and recipient details.
                        client.AddReportSent(
                            service.PracticeId,
                            _request.Id,
                            detailsActual.SendType,
                            detailsActual.ReportType,
                            detailsActual.RecipientType,
                            detailsActual.Recipient,
                            TripThread.OrgDetails.CurrentUser.Username);

                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ResultData = true
                            }.ToJson());
                        }
                    }
                    catch
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ErrorMessage = "Failed to add sent report"
                            }.ToJson());
                        }
                    }


                    return;
                });

                return new JsonResult<bool>
                {
                    ResultData = true
                }.ToJson();
            }
            catch
            {
                // Only failures before the task starts reach this catch, mainly deserialisation
                // errors; failures of the service call are reported through the callback.
                return new JsonResult<bool>
                {
                    ErrorMessage = "Invalid json packet"
                }.ToJson();
            }
        }

        /// <summary>
        /// Asks the service for the practice's configured email and returns that string as
        /// ResultData; every failure is reported as "Practice not registered".
        /// </summary>
        public void PaymentEmailConfigured(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var email = Service.GetPracticeClientV3(
                        false,
                        false).PracticeEmailConfigured(service.PracticeId);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = email
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Practice not registered"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Checks the email locally before any network call. An invalid address gets its own
        /// "Invalid email" reply, and the method returns without contacting the service.
        /// </summary>
        public void RegisterPracticeCustomer(string email, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (!NHSMail.ValidateEmail(email))
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ErrorMessage = "Invalid email"
                            }.ToJson());
                        }

                        return;
                    }

                    var service = Service.GetService("V3");
                    var customer = Service.GetPracticeClientV3(
                        false,
                        false).RegisterPracticeCustomer(service.PracticeId, email);

                    // On success the page receives the customer string the service returns,
                    // unchanged.
                    callback.ExecuteAsync(new JsonResult<string>
                    {
                        ResultData = customer
                    }.ToJson());
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error registering practice"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// This method and the subscription and pricing methods after it share one shape. Each gets
        /// the practice id from the V3 service, calls the matching client method on a background
        /// task, and passes the string result unchanged as ResultData. Any exception becomes a
        /// fixed error message.
        /// </summary>
        public void SubscribePractice(string paymentMethod, string customer, string priceId, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var email = Service.GetPracticeClientV3(
                        false,
                        false).SubscribePractice(service.PracticeId, paymentMethod, customer, priceId);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = email
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Practice not registered"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Sends the subscription and priceId unchanged to the service; the page receives the
        /// service's string reply, or "Error upgrading practice".
        /// </summary>
        public void UpdatePracticeSubscription(string subscription, string priceId, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).UpdatePracticeSubscription(service.PracticeId, subscription, priceId);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error upgrading practice"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// The client receives paymentMethod before customer, the reverse of this method's
        /// parameter order, so the page and the client each keep their own order.
        /// </summary>
        public void RetrySubscribePractice(string customer, string paymentMethod, string invoiceId, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).RetrySubscribePractice(service.PracticeId, paymentMethod, customer, invoiceId);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error upgrading practice"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Returns the service's string unchanged; the page parses its contents.
        /// </summary>
        public void RetrieveUpgradeDetails(string customer, string subscription, string newPrice, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).RetrieveUpgradeDetails(service.PracticeId, customer, subscription, newPrice);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error upgrading practice"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Looks up pricing for the named product; the string from the service goes to the page
        /// unchanged.
        /// </summary>
        public void GetPricing(string product, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).GetPricing(service.PracticeId, product);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error getting pricing"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Takes no arguments beyond the practice id from the service; the product list comes back
        /// as the service's raw string.
        /// </summary>
        public void GetProducts(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).GetProducts(service.PracticeId);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error getting products"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Resolves the price id for one product through the service and returns it as a string.
        /// </summary>
        public void GetPriceIdForProduct(string product, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).GetPriceIdForProduct(service.PracticeId, product);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error getting price for product"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Fetches the customer's current subscription as the service's raw string; a failure sends
        /// the page the same message GetPriceIdForProduct uses.
        /// </summary>
        public void GetPracticeCurrentSubscription(string customer, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = Service.GetService("V3");
                    var result = Service.GetPracticeClientV3(
                        false,
                        false).GetPracticeCurrentSubscription(service.PracticeId, customer);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<string>
                        {
                            ResultData = result
                        }.ToJson());
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error getting price for product"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Reads the federated working flag, which is false when it has never been set. It uses the
        /// same section key and config key that SetFederatedEnabled writes, so the two stay paired.
        /// </summary>
        public string GetFederatedEnabled()
        {
            var value = Config.Instance.GetBool(
                string.Empty, 
                ConfigKeys.LocalFederatedWorkingEnabled, 
                false);

            return new JsonResult<bool>
            {
                ResultData = value
            }.ToJson();
        }

        public void SetFederatedEnabled(bool value)
        {
            Config.Instance.SetBool(
                string.Empty,
                ConfigKeys.LocalFederatedWorkingEnabled,
                value);
        }

        /// <summary>
        /// Does nothing when no _setFederatedAction has been supplied; otherwise the chosen name is
        /// handed to it.
        /// </summary>
        public void SetFederatedPractice(string name)
        {
            _setFederatedAction?.Invoke(name);
        }

        /// <summary>
        /// Serialises the federated practice list exactly as Config returns it.
        /// </summary>
        public string GetFederatedPractices()
        {
            return new JsonResult<List<FederatedWorkingConfig>>
            {
                ResultData = Config.Instance.GetFederatedPractices()
            }.ToJson();
        }

        /// <summary>
        /// Converts the page's data into FederatedWorkingConfig entries and hands the whole list to
        /// Config. Name is copied into both DisplayName and Name. Errors are only logged and the
        /// page gets no reply, so the page never learns that a save failed.
        /// </summary>
        public void SaveFederatedSettings(string data)
        {
            try
            {
                var d = JsonConvert.DeserializeObject<JsonFederatedWorkingSaveData>(data);
                var configs = d.Configs.Select(f => new FederatedWorkingConfig
                {
                    DisplayName = f.Name,
                    PracticeId = f.PracticeId,
                    Server = f.Server,
                    System = f.System,
                    Name = f.Name
                }).ToList();

                Config.Instance.UpdateFederatedPractices(configs);
            }
            catch (Exception exc)
            {
                Logger.LogError("Error saving federated config");
                Logger.LogError(exc.ToString());
            }
        }

        /// <summary>
        /// Single sign-on in three steps: get a temporary token from the service, open the branded
        /// browser at the portal with that token in the query string, then exchange the same token
        /// for login details.
        /// </summary>
        public void StartSSO(IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                // The client is created with true as its second argument, unlike the false, false
                // used everywhere else in this file.
                var client = Service.GetPracticeClientV3(
                    false,
                    true);

                try
                {
                    Guid tempToken = client.RequestSSOLogin();
                    var portalBase = "login.portal.example";

                    var url = $"https://{portalBase}/?id={tempToken.ToString()}";
                    OpenBrandedBrowser(url);

                    // Runs only after the browser has been opened, and uses the token that was
                    // passed to it.
                    var loginDetails = client.GetSSOLoginToken(tempToken);
                    // The login details go into Config's in-memory fields and into the current
                    // practice's stored settings; the temp token is kept only in memory, not
                    // stored.
                    Config.RemoteCdb = loginDetails.CDB;
                    Config.RemoteToken = loginDetails.Token;
                    Config.RemoteTempToken = loginDetails.TempToken;

                    Config.Instance.SetString(
                        Config.CurrentPractice,
                        ConfigKeys.ClinicalRemoteCdb,
                        loginDetails.CDB);

                    Config.Instance.SetString(
                        Config.CurrentPractice,
                        ConfigKeys.ClinicalRemoteToken,
                        loginDetails.Token);

                    // The clinical system is restarted only after all the credentials above have
                    // been written.
                    TripThread.RestartAsyncClinicalSystem(true);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<SSOLoginDetails>
                        {
                            ResultData = loginDetails
                        }.ToJson());
                    }
                }
                catch(Exception ex)
                {
                    Logger.LogError("Error starting SSO");
                    Logger.LogError(ex.ToString());

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error starting SSO"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// A window's title has to be read on the UI thread, so the read runs inside a synchronous
        /// Dispatcher.Invoke. The owning _window's title is used when it is set, otherwise the main
        /// window's.
        /// </summary>
        public void GetTitle(IJavascriptCallback callback)
        {
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(new JsonResult<string>
                    {
                        ResultData = _window != null ? _window.Title : MainWindow.Instance.Title
                    }.ToJson());
                }

                return;
            });
        }

        /// <summary>
        /// Sets a static Config flag that is kept only in memory and not stored.
        /// </summary>
        public void ForceRemote(bool value)
        {
            Config.ForceRemote = value;
        }

        /// <summary>
        /// Pads practiceId with '*' to at least five characters and appends "#***" before building
        /// the id. For example, "123" becomes "123**#***", and ids of five characters or more are
        /// not shortened.
        /// </summary>
        public void TryRequestLogin(string practiceId, string password, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var remoteService = new RemoteService();

                    // A false result and an exception give different replies, "Failed to login"
                    // and "Error requesting login", so the page can tell them apart.
                    if(remoteService.RequestLogin(
                        Service.MakeInitialPracticeId(
                            practiceId.PadRight(5, '*') + "#***",
                            password)))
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
                                ErrorMessage = "Failed to login"
                            }.ToJson());
                        }
                    }
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error requesting login"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Checks credentials by making one real data request with the composed id. Only if that
        /// succeeds are the credentials stored and the remote clinical setup rebuilt.
        /// </summary>
        public void TestLogin(string practiceId, string password, string token, IJavascriptCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                var remote = new RemoteService();
                var id = practiceId.PadRight(5, '*');
                // Uses the same '*' padding and "#***" suffix as TryRequestLogin, combined here
                // with both password and token.
                id = Service.MakePracticeId(
                    id + "#***", password, token);

                try
                {                    
                    // The result is not used; the call only serves as the check, and any exception
                    // skips every step below.
                    remote.GetPracticeData(id, "Functionality", true);

                    // As assigned: token becomes the temp token, practiceId the cdb and password
                    // the remote token; only the cdb and token are stored.
                    Config.RemoteTempToken = token;
                    Config.RemoteCdb = practiceId;
                    Config.RemoteToken = password;

                    Config.Instance.SetString(
                        Config.CurrentPractice,
                        ConfigKeys.ClinicalRemoteCdb,
                        Config.RemoteCdb);
                    Config.Instance.SetString(
                        Config.CurrentPractice,
                        ConfigKeys.ClinicalRemoteToken,
                        Config.RemoteToken);
                    // Also switches the current practice's stored clinical system setting to the
                    // remote one.
                    Config.Instance.SetString(
                        Config.CurrentPractice,
                        ConfigKeys.ClinicalSystem,
                        "RemoteEmis");
                    // Reloads definitions and functionality as ForceReinitialize does, then
                    // refreshes remote settings and creates the clinical system with false.
                    DefinitionManager.Load(false);
                    Functionality.Initalise(true);
                    IGPRConfig.GetInstance("").RefreshRemoteSettings();
                    TripThread.CreateAsyncClinicalSystem(false);

                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ResultData = true
                        }.ToJson());
                    }                        
                }
                catch
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Error logging in"
                        }.ToJson());
                    }
                }


                return;
            });
        }

        /// <summary>
        /// Reloads definitions, functionality and practice config in that order. The first step
        /// that throws stops the rest, and the exception is only logged.
        /// </summary>
        public void ForceReinitialize()
        {
            try
            {
                DefinitionManager.Load(false);
                Functionality.Initalise(true);
                PracticeConfig.Load(true, "");
            }
            catch(Exception ex)
            {
                Logger.LogError("Exception reinitializing");
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the control's own _request when one is loaded and looks the request up by id only
        /// otherwise, so requestId is ignored while _request is set.
        /// </summary>
        public void SetPatientRequiredToViewReport(string requestId, string value, IJavascriptCallback callback)
        {
            Request request = null;

            if (_request == null)
            {
                request = TripThread.GetRequestById(requestId);
            }
            else
            {
                request = _request;
            }

            if (request == null)
            {
                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ErrorMessage = "Null request"
                    }.ToJson());
                }

                return;
            }

            var before = request.PatientRequiredToViewReport;
            // Matching ignores case, so "Yes" and "YES" both map to Yes; any other value leaves
            // the state as it was.
            value = value.ToLower();

            switch (value)
            {
                case "yes":
                    request.PatientRequiredToViewReport = Request.PatientViewReportState.Yes;
                    break;

                case "no":
                    request.PatientRequiredToViewReport = Request.PatientViewReportState.No;
                    break;

                case "notasked":
                    request.PatientRequiredToViewReport = Request.PatientViewReportState.NotAsked;
                    break;

                case "notavailable":
                    request.PatientRequiredToViewReport = Request.PatientViewReportState.NotAvailable;
                    break;
            }

            // Saves only when the state actually changed. An unchanged state, including one from
            // an unrecognised value, gets a success reply at once without a service call.
            if (before != request.PatientRequiredToViewReport)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // A Status that reports failure sends its own message to the page, while
                        // an exception sends a fixed one.
                        var result = request.UpdateInternalMessage();

                        if (result.IsSuccess())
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
                                callback.ExecuteAsync(
                                    new JsonResult<bool>
                                    {
                                        ErrorMessage = result.Message
                                    }.ToJson());
                            }
                        }
                    }
                    catch
                    {
                        if (callback.CanExecute)
                        {
                            callback.ExecuteAsync(new JsonResult<bool>
                            {
                                ErrorMessage = "Error updating internal message"
                            }.ToJson());
                        }
                    }

                    return;
                });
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
        }

        /// <summary>
        /// Finds the request the same way as SetPatientRequiredToViewReport. The assignee, state
        /// and a new note are applied to the in-memory request before the background save, and they
        /// stay applied whether or not the save succeeds.
        /// </summary>
        public void SetReportState(string requestId, string user, string value, string note, IJavascriptCallback callback)
        {
            Request request = null;

            if (_request == null)
            {
                request = TripThread.GetRequestById(requestId);
            }
            else
            {
                request = _request;
            }

            if (request == null)
            {
                if (callback.CanExecute)
                {
                    callback.ExecuteAsync(new JsonResult<bool>
                    {
                        ErrorMessage = "Null request"
                    }.ToJson());
                }

                return;
            }

            request.AssignedTo = user;
            request.ReportState = value;

            // The note is stamped with the signed-in user and local time; the user argument only
            // sets AssignedTo.
            request.OldSavedMessages.Add(new ReportNote
            {
                Message = note,
                User = TripThread.OrgDetails.CurrentUser.Username,
                Timestamp = DateTime.Now
            });

            Task.Factory.StartNew(() =>
            {
                Status result;
                try
                {
                    result = request.UpdateInternalMessage();
                }
                catch (Exception exc)
                {
                    Logger.LogError("Exception updating report state");
                    Logger.LogError(exc.ToString());
                    // An exception is turned into a failed Status, so both kinds of failure share
                    // the single "Unable to update report" reply below.
                    result = new Status(exc);
                }

                if (!result.IsSuccess())
                {
                    if (callback.CanExecute)
                    {
                        callback.ExecuteAsync(new JsonResult<bool>
                        {
                            ErrorMessage = "Unable to update report"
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

                return;
            });
        }

    }
}
