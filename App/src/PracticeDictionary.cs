/*
 * Keeps a practice's redaction word list in step with a remote copy reached through an IPractice
 * web client. The words live in the inherited _entries dictionary, keyed by word. The remote copy
 * is one text value stored under "Redaction": its first line is a timestamp and each later line is
 * a word. AddWord and RemoveWord each download, change _entries, then upload the whole list.
 * GetDictionary downloads only when iLastSynced has no value or a sync is forced. When no server
 * is configured, the client stays null: GetDictionary hands back the local entries, and the other
 * calls first try ReinitializeClient and report success if it still fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using ExtractCore.Utility;
using App.WebService;

namespace App
{
    public class PracticeDictionary : RequestDictionary
    {
        /// <summary>
        /// Sent with every remote get and update; empty until a client is created.
        /// </summary>
        string iPracticeId = "";
        /// <summary>
        /// Set on the first login or SOAP fault from any remote call and never cleared in this
        /// class.
        /// </summary>
        bool iHasThrownError = false;
        /// <summary>
        /// Compared with the server timestamp in DownloadDictionary. While it has no value, every
        /// non-empty download replaces the local entries.
        /// </summary>
        DateTime? iLastSynced = null;

        /// <summary>
        /// Null when the current practice has no server address; remote calls are reached only once
        /// it is set.
        /// </summary>
        IPractice iClient = null;
        /// <summary>
        /// The argument is not used, and the base constructor is given "" and false. The client is
        /// built only if the practice config holds a non-empty server address.
        /// </summary>
        public PracticeDictionary(string blank) : base("", false)
        {
            if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").Length > 0)
            {
                Service lService = Service.GetService("");

                iClient = Service.GetPracticeClient();
                iPracticeId = lService.PracticeId;
            }
        }

        /// <summary>
        /// A temporary method to produce the dictionary in a format compatible with the local approach up until v2.4.43.18
        /// </summary>
        public List<RedactionDictionaryEntry> AsRedactionDictionaryContents()
        {
            // Builds a new RedactionDictionaryEntry from each stored word, in the dictionary's
            // enumeration order.
            List<RedactionDictionaryEntry> result = new List<RedactionDictionaryEntry>();

            foreach (var v in _entries.Values)
            {
                result.Add(new RedactionDictionaryEntry(v.Value));
            }
            return result;
        }

        /// <summary>
        /// Returns true only when it has just created the client; an existing client gives false.
        /// Callers check iClient == null first, so they read false as "still no client".
        /// </summary>
        private bool ReinitializeClient()
        {
            if(iClient != null) return false;

            if (Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").Length > 0)
            {
                Service lService = Service.GetService("");

                iClient = Service.GetPracticeClient();
                iPracticeId = lService.PracticeId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// On a failed download, the failure status is returned, but to is still set to the local
        /// entries, so callers always receive a dictionary.
        /// </summary>
        public Status GetDictionary(out Dictionary<string, RequestDictionaryEntry> to, bool forceSync = false)
        {
            if (iClient == null)
            {
                to = _entries;
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            //If we have yet to syncronise this instance with the remote dictionary or something else tells us to refresh
            if (!iLastSynced.HasValue || forceSync)
            {
                // Both branches download and return on failure in the same way, so the error flag
                // does not change what happens here.
                if(!iHasThrownError )
                {
                    Status lStatus = DownloadDictionary();
                    if (!lStatus.IsSuccess())
                    {
                        to = _entries;
                        return lStatus;
                    }
                }
                else
                {
                    Status lStatus = DownloadDictionary();
                    if (!lStatus.IsSuccess())
                    {
                        to = _entries;
                        return lStatus;
                    }
                }
            }

            // to is the live _entries dictionary, not a copy, so changes the caller makes to it
            // change this object.
            to = _entries;
            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// With no client available, returns success and changes nothing locally or remotely.
        /// </summary>
        public Status AddWord(string word)
        {
            if (iClient == null && !ReinitializeClient())
            {
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            // Words are stored trimmed and upper-cased, so " cancer\r\n" and "Cancer" both become
            // "CANCER".
            word = word.Trim().ToUpper().TrimEnd(new char[] { '\r', '\n' });

            // Downloading first lets the upload, which replaces the whole remote list, include
            // words already held on the server.
            Status lDownloadStatus = DownloadDictionary();
            if (!lDownloadStatus.IsSuccess())
            {
                return lDownloadStatus;
            }
            // A word that is already present is not added again, but the list is still uploaded.
            if (!_entries.ContainsKey(word))
            {
                AddOrUpdateEntry(word, true);
            }
            return UploadDictionary();
        }

        public Status RemoveWord(string word)
        {
            if (iClient == null && !ReinitializeClient())
            {
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            // Normalised as in AddWord, so "cancer " removes "CANCER".
            word = word.Trim().ToUpper();

            Status lDownloadStatus = DownloadDictionary();
            if (!lDownloadStatus.IsSuccess())
            {
                return lDownloadStatus;
            }
            // The upload follows whether or not the word was present.
            RemoveEntry(word);
            return UploadDictionary();
        }

        protected Status UploadDictionary()
        {
            if (iClient == null && !ReinitializeClient())
            {
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            // The empty-string key is dropped so no blank word line is sent.
            _entries.Remove("");

            List<string> lContent = new List<string>();
            // The first line is the local time as text, which DownloadDictionary later reads back
            // with DateTime.Parse. The words follow, one per line.
            lContent.Add(DateTime.Now.ToString());
            lContent.AddRange(_entries.Select(i => i.Value.Value));

            try
            {
                // Sends the joined text as one string, for example a timestamp line followed by
                // "CANCER" and "HIV", separated by \n.
                iClient.UpdatePracticeData(iPracticeId, "Redaction", String.Join("\n", lContent));
            }
            catch (FaultException<PracticeIdFault> lLoginFault)
            {
                // FaultException<PracticeIdFault> derives from FaultException, so this catch must
                // stay above the general one to get the login-fault code.
                RLog.Log("LoginFault: " + lLoginFault.ToString());
                if (!iHasThrownError)
                {
                    iHasThrownError = true;
                }
                return new Status(lLoginFault, Status.Codes.WebService_Failure_LoginFault);
            }
            catch (FaultException lFault)
            {
                RLog.Log("FaultException: " + lFault.ToString());
                if (!iHasThrownError)
                {
                    iHasThrownError = true;
                }
                return new Status(lFault, Status.Codes.WebService_Error_SoapFault);
            }
            catch (EndpointNotFoundException lEnd)
            {
                // A missing endpoint or a null reference maps to the general web-service failure
                // code and is not logged.
                return new Status(lEnd, Status.Codes.WebService_Failure);
            }
            catch (NullReferenceException lNull)
            {
                return new Status(lNull, Status.Codes.WebService_Failure);
            }
            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Clears the remote list by uploading only a timestamp line; the local _entries are left
        /// as they were.
        /// </summary>
        public Status ResetDictionary()
        {
            if (iClient == null && !ReinitializeClient())
            {
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            // An empty local list is first refreshed from the server; the server is left
            // untouched only when it holds no words either.
            if (_entries != null && _entries.Count == 0)
            {
                Status lDownloadStatus = DownloadDictionary();
                if (!lDownloadStatus.IsSuccess())
                {
                    return lDownloadStatus;
                }
            }
            // The entries can still be empty after the download, either because the server had no
            // words or because it sent nothing; in that case nothing is sent.
            if (_entries == null || _entries.Count == 0)
            {
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            try
            {
                // With no word lines, a later download clears the local list when it accepts this
                // newer timestamp.
                iClient.UpdatePracticeData(iPracticeId, "Redaction", DateTime.Now.ToString());
            }
            catch (FaultException<PracticeIdFault> lLoginFault)
            {
                RLog.Log("LoginFault: " + lLoginFault.ToString());
                if (!iHasThrownError)
                {
                    iHasThrownError = true;
                }
                return new Status(lLoginFault, Status.Codes.WebService_Failure_LoginFault);
            }
            catch (FaultException lFault)
            {
                RLog.Log("FaultException: " + lFault.ToString());
                if (!iHasThrownError)
                {
                    iHasThrownError = true;
                }
                return new Status(lFault, Status.Codes.WebService_Error_SoapFault);
            }
            catch (EndpointNotFoundException lEnd)
            {
                return new Status(lEnd, Status.Codes.WebService_Failure);
            }
            catch (NullReferenceException lNull)
            {
                return new Status(lNull, Status.Codes.WebService_Failure);
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Fetches the remote text and, if it is non-empty and newer than any held sync time,
        /// replaces _entries with its words.
        /// </summary>
        protected Status DownloadDictionary()
        {
            if (iClient == null && !ReinitializeClient())
            {
                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            string lContent;
            try
            {
                lContent = iClient.GetPracticeData(iPracticeId, "Redaction");
            }
            catch (FaultException<PracticeIdFault> lLoginFault)
            {
                RLog.Log("LoginFault: " + lLoginFault.ToString());
                if (!iHasThrownError)
                {
                    iHasThrownError = true;
                }
                return new Status(lLoginFault, Status.Codes.WebService_Failure_LoginFault);
            }
            catch (FaultException lFault)
            {
                RLog.Log("FaultException: " + lFault.ToString());
                if (!iHasThrownError)
                {
                    iHasThrownError = true;
                }
                return new Status(lFault, Status.Codes.WebService_Error_SoapFault);
            }
            catch (EndpointNotFoundException lEnd)
            {
                // Unlike the uploads, a missing endpoint, a null reference and any other exception
                // all map to the general error code here.
                return new Status(lEnd, Status.Codes.Error);
            }
            catch (NullReferenceException lNull)
            {
                return new Status(lNull, Status.Codes.Error);
            }
            catch (Exception lException)
            {
                return new Status(lException, Status.Codes.Error);
            }

            // An empty response leaves _entries untouched and still reports success.
            if (lContent.Length > 0)
            {
                // Splitting on \n and then trimming a trailing \r accepts both \n and \r\n line
                // endings.
                string[] lLines = lContent.Split('\n');

                for (int i=0; i<lLines.Length; i++)
                {
                    lLines[i] = lLines[i].TrimEnd(new char[] { '\r', '\n' });
                }

                DateTime lServerDateTime;
                try
                {
                    // Parsed with the current culture, as DateTime.Now.ToString() produced it on
                    // upload. An unreadable first line becomes DateTime.MinValue, which is never
                    // newer than a held sync time.
                    lServerDateTime = DateTime.Parse(lLines[0]);
                }
                catch(FormatException lEx)
                {
                    Logger.LogError("Exception when parsing last sync time");
                    Logger.LogError(lEx.ToString());
                    lServerDateTime = DateTime.MinValue;
                }

                // When a sync time is held and the server copy is not newer, the local entries are
                // kept as they are.
                if (iLastSynced.HasValue && lServerDateTime <= iLastSynced)
                {
                    return new Status(Status.Results.Success, Status.Codes.Success);
                }

                // Clearing before reading makes words removed on the server disappear locally as
                // well.
                _entries.Clear();

                foreach (string lEntry in lLines.Skip(1))
                {
                    // The first line, the timestamp, is skipped, so a word that reads as a date is
                    // kept. Blank lines are skipped. Duplicates keep their first copy.
                    if (!String.IsNullOrWhiteSpace(lEntry) && !_entries.ContainsKey(lEntry))
                    {
                        // Key and value are the same word, in whatever case the server sent it.
                        _entries.Add(lEntry, new RequestDictionaryEntry { Value = lEntry });
                    }
                }
            }
            return new Status(Status.Results.Success, Status.Codes.Success);
        }
    }
}
