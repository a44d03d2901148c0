/*
 * Fetches a practice's requests from the V3 practice web service, either all at once or one page
 * at a time, and then parses the XML that each fetched request carries. Every call opens a client
 * through Service.GetPracticeClientV3, makes one request and closes it again, so no connection is
 * held between calls. Request-list entries are added first and manual reports after them, and only
 * the former are parsed. Failures are logged and returned as Status values rather than thrown.
 * GetBinding builds the HTTP binding that Service uses for each client it creates.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Text;
using ExtractCore.Utility;
using System.IO.Compression;

namespace App.WebService
{
    /// <summary>
    /// Neither populate method clears the list, so calling one twice appends the same requests
    /// again.
    /// </summary>
    public class RequestList : List<Request>
    {
        /// <summary>
        /// Page size for PopulatePage, used both as the count to fetch and to compute the skip
        /// offset; the default constructor leaves it at zero.
        /// </summary>
        public int ItemsPerPage { get; set; }
        public int PagesGrabbed { get; set; }

        public RequestList(int perPage = 0)
        {
            ItemsPerPage = perPage;
        }

        /// <summary>
        /// Asks the server how many requests lie between the two states from aStartTime onward. Any
        /// failure, including one while opening the client, is logged and returned as 0, so a zero
        /// result may also mean the call failed.
        /// </summary>
        public virtual int GetArchiveCount(Service service, Request.States lowestState, Request.States highestState, DateTime aStartTime)
        {
            try
            {
                App.PracticeV3.IPracticeV3 cc = Service.GetPracticeClientV3(false);
                // States are sent as their underlying integers, so reordering Request.States
                // changes what the server receives.
                int cnt = cc.GetRequestListCount(service.PracticeId, (int)lowestState, (int)highestState, aStartTime);
                Service.ClosePracticeClientV3(cc);
                return cnt;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error getting the archive count");
                Logger.LogError(ex.ToString());
                return 0;
            }
        }

        public virtual Status PopulatePage(Service aService, Request.States lowestState, Request.States highestState, DateTime aStartTime, int page)
        {
            try
            {
                App.PracticeV3.IPracticeV3 cc = Service.GetPracticeClientV3(false);
                // The page number is zero-based and the skip is page * ItemsPerPage: with
                // ItemsPerPage 50 and page 2, the call asks for 50 items after skipping 100.
                var result = cc.GetRequestList(aService.PracticeId, (int)lowestState, (int)highestState, aStartTime, ItemsPerPage, page * ItemsPerPage);
                Service.ClosePracticeClientV3(cc);

                foreach (var v3Request in result)
                {
                    Add(Request.FromRequestV3(v3Request));
                }

                cc = Service.GetPracticeClientV3(false);
                // Manual reports are fetched in full on every page call. The flag sent is true
                // unless the highest requested state is DeliveredToThirdParty.
                var manresults = cc.GetRequests(aService.PracticeId, (highestState != Request.States.DeliveredToThirdParty));
                Service.ClosePracticeClientV3(cc);

                foreach (var v3ManualReport in manresults)
                {
                    Add(Request.FromManualReport(v3ManualReport));
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves any requests already added in the list.
                RLog.Log("Exception: " + ex);
                return new Status(ex);
            }

            // This loop covers every item in the list, including items added by earlier calls, so
            // earlier pages are parsed again. Manual reports are skipped. SearchState becomes
            // Found only when the internal message parses and DataUploaded is set; otherwise it is
            // left unchanged.
            foreach (Request request in this)
            {
                if (!request.ManualDCReport)
                {
                    request.ParseTypeXml();
                    request.ParseThirdPartyReference();
                    var status = request.ParseInternalMessageXml();

                    if (status.IsSuccess() && request.DataUploaded)
                    {
                        request.SearchState = Request.SearchStatuses.Found;
                    }
                }
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Fetches the whole state range in one call, passing 0 for both the count and the skip,
        /// then fetches all manual reports with the flag set to true. Unlike PopulatePage, it maps
        /// each kind of service failure to its own status code.
        /// </summary>
        public virtual Status Populate(Service aService, Request.States aLowestState, Request.States aHighestState, DateTime aStartTime)
        {
            try
            {
                App.PracticeV3.Request[] requests = null;

                App.PracticeV3.IPracticeV3 cc = Service.GetPracticeClientV3(false);
                requests = cc.GetRequestList(aService.PracticeId, (int)aLowestState, (int)aHighestState, aStartTime, 0, 0);

                try
                { 
                    // Errors from closing this first client are ignored, so the fetched requests
                    // are still added.
                    Service.ClosePracticeClientV3(cc);
                } catch (Exception)
                {
                }

                foreach (var v3Request in requests)
                {
                    Add(Request.FromRequestV3(v3Request));
                }

                cc = Service.GetPracticeClientV3(false);
                var manresults = cc.GetRequests(aService.PracticeId, true);
                Service.ClosePracticeClientV3(cc);

                foreach (var v3ManualReport in manresults)
                {
                    Add(Request.FromManualReport(v3ManualReport));
                }
            }
            catch (System.ServiceModel.FaultException<ParameterFault> fae)
            {
                // Catch order matters: the typed FaultException<T> handlers must come before the
                // plain FaultException handler, which would otherwise catch them, and the final
                // handler takes everything else.
                RLog.Log("ParameterFault: " + fae);
                return new Status(fae, Status.Codes.WebService_Failure_ParameterFault);
            }
            catch (System.ServiceModel.FaultException<PracticeIdFault> fae2)
            {
                RLog.Log("LoginFault: " + fae2);

                // A wrong practice id becomes an app-level Practice_ID_Incorrect status wrapping
                // the web-service login-fault status, so the caller can see both codes.
                var inner = new Status(fae2, Status.Codes.WebService_Failure_LoginFault);
                return new StatusApp(fae2, StatusApp.Codes.Practice_ID_Incorrect).Wrap(inner);
            }
            catch (System.ServiceModel.FaultException fae3)
            {
                RLog.Log("FaultException: " + fae3);

                var inner = new Status(fae3, Status.Codes.WebService_Error_SoapFault);
                // Any other SOAP fault becomes GPR_Server_Fault with an Error result, wrapping the
                // SOAP-fault status.
                return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault).Wrap(inner);
            }
            catch (System.ServiceModel.EndpointNotFoundException eex)
            {
                RLog.Log("EndpointNotFoundException: " + eex);
                // An unreachable endpoint and a timeout both map to GPR_Server_Problem, with no
                // inner status wrapped.
                return (new StatusApp(eex, StatusApp.Codes.GPR_Server_Problem));
            }
            catch (System.TimeoutException tex)
            {
                RLog.Log("TimeoutException: " + tex);
                return (new StatusApp(tex, StatusApp.Codes.GPR_Server_Problem));
            }
            catch (Exception ex)
            {
                RLog.Log("Exception: " + ex);
                return new Status(ex);
            }

            foreach (Request request in this)
            {
                if (!request.ManualDCReport)
                {
                    request.ParseTypeXml();
                    request.ParseThirdPartyReference();
                    var status = request.ParseInternalMessageXml();

                    if (status.IsSuccess() && request.DataUploaded)
                    {
                        request.SearchState = Request.SearchStatuses.Found;
                    }
                }
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        public List<RequestView> ToViewList()
        {
            // Keeps list order; an empty list gives an empty result.
            var list = new List<RequestView>();

            foreach (Request req in this)
            {
                list.Add(new RequestView(req));
            }

            return list;
        }

        /// <summary>
        /// Linear search that returns the first request whose Id equals aId, or null when none
        /// does.
        /// </summary>
        public Request FindById(string aId)
        {
            foreach (Request req in this)
            {
                if (req.Id.Equals(aId)) return req;
            }
            return null;
        }

        public static System.ServiceModel.BasicHttpBinding GetBinding(bool aIncreaseSendTimeout = false, bool aIncreaseReceiveTimeout = false, string aServerUrl = "")
        {
            // Security is set to Transport when the URL starts with https, ignoring case. The URL
            // is aServerUrl or, if that is null or empty, the configured trip server. Any other
            // URL keeps the binding's default mode.
            var binding = new System.ServiceModel.BasicHttpBinding();

            if (!String.IsNullOrEmpty(aServerUrl))
            {
                if (aServerUrl.ToLower().StartsWith("https"))
                {
                    binding.Security.Mode = BasicHttpSecurityMode.Transport;
                }
            }
            else
            {
                var url = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "");

                if (url.ToLower().StartsWith("https"))
                {
                    binding.Security.Mode = BasicHttpSecurityMode.Transport;
                }
            }

            binding.TransferMode = TransferMode.Streamed;

            // The timeout setting is in minutes and is clamped to at least 5: empty or non-numeric
            // text gives 5, "3" gives 5, and "12" gives 12.
            var strTimeout = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripTimeout, "");
            int intTimeout = 5;
            
            if (!int.TryParse(strTimeout, out intTimeout))
            {
                intTimeout = 5;
            }

            if (intTimeout < 5)
            {
                intTimeout = 5;
            }

            // Timeouts are raised only when asked for; otherwise the binding keeps its defaults.
            if (aIncreaseSendTimeout)
            {
                binding.SendTimeout = new TimeSpan(0, intTimeout, 0);
            }
            if (aIncreaseReceiveTimeout)
            {
                binding.ReceiveTimeout = new TimeSpan(0, intTimeout, 0);
            }

            // Raises the received-message and string-content limits above the binding defaults so
            // that large payloads are accepted.
            binding.MaxReceivedMessageSize = 2147483648L;
            binding.ReaderQuotas.MaxStringContentLength = 2097152;

            return binding;
        }
    }
}
