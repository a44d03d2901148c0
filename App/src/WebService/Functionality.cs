/*
 * Holds the practice's feature switches in static fields and fills them from the practice
 * service's "Functionality" data. Initalise fetches that XML once per run unless forced, then sets
 * each switch, the set of enabled report types and the set of workstations allowed to run the
 * program. The static properties read those fields. Until data is loaded, and when the service
 * returns blank data, the field values stay as they are. Exceptions are logged and returned as
 * Status values, except an XML parse error, which still ends in success.
 */
using App.WebService;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml;

namespace App.WebService
{
    class Functionality
    {
        /// <summary>
        /// Set as soon as the service call returns and before the data is parsed, so a parse
        /// failure is not retried unless Initalise is forced.
        /// </summary>
        private static bool iAlreadyRetrieved = false;
        private static bool iSendXml = true;
        /// <summary>
        /// Starts as true, but Initalise rereads it passing false to GetSafeBool, so loaded data
        /// can turn it off.
        /// </summary>
        private static bool iEnableManuallyGenerateReport = true;
        private static bool iEnableSaveXml = false;
        private static bool iEnableGpr = false;
        private static PatientOnlineState iPatientOnlineState = PatientOnlineState.Hidden;
        public static string KNhsPolName = "NHS Patient Online";
        private static bool iIsPremium = false;
        /// <summary>
        /// Only report types listed in the data are stored, and each is stored with true.
        /// </summary>
        private static Dictionary<string,bool> iReportStates = new Dictionary<string, bool>();
        /// <summary>
        /// Upper-cased workstation names. An empty set means no machine is restricted.
        /// </summary>
        private static HashSet<string> iEnabledWorkstations = new HashSet<string>();
        private static string iFunctionalityData = string.Empty;

        public static string FunctionalityData
        {
            get
            {
                return iFunctionalityData;
            }
        }

        /// <summary>
        /// An unlisted report type returns false, and so does every type before Initalise has
        /// loaded data.
        /// </summary>
        public static bool ReportAllowed(string reportType)
        {
            if (!iReportStates.ContainsKey(reportType))
                return false;
            return iReportStates[reportType];
        }

        public static bool SendXml
        {
            get
            {
                return iSendXml;
            }
        }

        public static bool EnableGenerateSar
        {
            get
            {
                return iEnableManuallyGenerateReport;
            }
        }

        public static bool IsPremium
        {
            get
            {
                return iIsPremium;
            }
        }

        public static bool EnableSaveXml
        {
            get
            {
                // Also on when the main dialog has engineer access, whatever the data says.
                return iEnableSaveXml || MainDlg.Instance().EngineerAccess;
            }
        }

        public static bool EnableGpr
        {
            get
            {
                return iEnableGpr;
            }
        }

        public static bool WorkstationEnabled
        {
            get 
            {
                // An empty set allows every machine. Otherwise the upper-cased machine name must
                // be in the set, so a "pc-01" entry in the data matches a machine named "PC-01".
                return iEnabledWorkstations.Count <= 0 || iEnabledWorkstations.Contains(Environment.MachineName.ToUpperInvariant());
            }
        }

        public static PatientOnlineState PatientOnlineState
        {
            get { return iPatientOnlineState; }
        }
        

        //Get data from server then parse
        public static Status Initalise(bool aForce=false)
        {
            // Returns success at once when data has already been retrieved. Passing aForce fetches
            // and parses the data again.
            if (iAlreadyRetrieved && !aForce)
                return new Status(Status.Results.Success, Status.Codes.Success);

            try
            {
                var servConf = IGPRConfig.GetInstance();
                string data = "";
                var service = Service.GetService();
                var p = Service.GetPracticeClient();
                data = p.GetPracticeData(service.PracticeId, "Functionality");
                // The client is closed before parsing, so a parse error does not leave it open.
                Service.ClosePracticeClient(p);
                iAlreadyRetrieved = true;
                
                // Blank data keeps every current value, including anything an earlier forced call
                // loaded.
                if ( string.IsNullOrWhiteSpace(data))
                    return new Status(Status.Results.Success, Status.Codes.Success);

                var doc = new XmlDocument();
                // LoadXml throws XmlException on malformed data before any field is changed. The
                // catch below logs it and still reports success.
                doc.LoadXml(data);
                
                // The raw text is kept only once it has parsed.
                iFunctionalityData = data;

                iSendXml = doc.GetSafeBool("//SendXml", true);
                iIsPremium = doc.GetSafeBool("//IsPremium", false);
                iEnableManuallyGenerateReport = doc.GetSafeBool("//EnableGenerateSar", false);
                iEnableGpr = doc.GetSafeBool("//EnableGpr", false);
                iEnableSaveXml = doc.GetSafeBool("//EnableSaveXml", false);
                iPatientOnlineState = doc.GetSafeEnum<PatientOnlineState>("//PatientOnlineState", PatientOnlineState.Hidden);

                // Cleared before refilling, so a forced reload drops types that are no longer
                // listed. A Report text that appears twice makes Add throw, and the general catch
                // returns an error with the set only partly filled.
                iReportStates.Clear();
                XmlNode ReportNode = doc.SelectSingleNode("//EnabledReports");
                if (ReportNode != null)
                {
                    XmlNodeList ReportList = ReportNode.SelectNodes("Report");
                    if (ReportList != null)
                    {
                        foreach (XmlNode ReportItem in ReportList)
                        {
                            string reportType = ReportItem.InnerText;
                            if (!string.IsNullOrEmpty(reportType))
                            {
                                iReportStates.Add(reportType, true);
                            }
                        }
                    }
                }

                // Cleared and refilled the same way, but here the Contains check skips duplicates
                // instead of throwing.
                iEnabledWorkstations.Clear();
                XmlNode WorkstationNode = doc.SelectSingleNode("//EnabledWorkstations");
                if (WorkstationNode != null)
                {
                    XmlNodeList workstationList = WorkstationNode.SelectNodes("Workstation");
                    if (workstationList != null)
                    {
                        foreach (XmlNode wsNameNode in workstationList)
                        {
                            string wsName = wsNameNode.InnerText.ToUpperInvariant();
                            if (!string.IsNullOrEmpty(wsName) && !iEnabledWorkstations.Contains(wsName))
                            {
                                iEnabledWorkstations.Add(wsName);
                            }
                        }
                    }
                }
            }
            catch (FaultException<ParameterFault> e)
            {
                RLog.Log("ParameterFault: " + e.ToString());
                return new Status(e, Status.Codes.WebService_Failure_ParameterFault);
            }
            catch (FaultException<PracticeIdFault> e)
            {
                RLog.Log("LoginFault: " + e.ToString());
                // A wrong practice id is reported as an app status wrapping the service's login
                // fault.
                return new StatusApp(e, StatusApp.Codes.Practice_ID_Incorrect).Wrap(new Status(e, Status.Codes.WebService_Failure_LoginFault));
            }
            catch (FaultException e)
            {
                // Reached only for faults other than the two typed ones above, which derive from
                // FaultException and so are caught first.
                RLog.Log("FaultException: " + e.ToString());
                return new StatusApp(Status.Results.Error,StatusApp.Codes.GPR_Server_Fault).Wrap(new Status(e, Status.Codes.WebService_Error_SoapFault));
            }
            catch (EndpointNotFoundException e)
            {
                RLog.Log("EndpointNotFoundException: " + e.ToString());
                return new StatusApp(e, StatusApp.Codes.GPR_Server_Problem);
            }
            catch (TimeoutException e)
            {
                RLog.Log("TimeoutException: " + e.ToString());
                // In developer mode a timeout also points the current practice's server setting at
                // a fixed development address, which changes later connections.
                if (MainDlg.DevMode)
                {
                    Config.Instance.SetString(Config.CurrentPractice, ConfigKeys.TripServer, "https://devserver.example");
                }
                return new StatusApp(e, StatusApp.Codes.GPR_Server_Problem);
            }
            catch (XmlException e)
            {
                // There is no return here, so a parse error reaches the success return at the end.
                RLog.Log("XmlException: " + e.ToString());
            }
            catch (Exception e)
            {
                RLog.Log("Exception: " + e.ToString());
                return new Status(e);
            }
            return new Status(Status.Results.Success, Status.Codes.Success);
        }
    }
}
