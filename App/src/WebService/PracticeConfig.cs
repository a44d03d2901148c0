/*
 * Keeps a practice's configuration in static fields and reads and writes it on a practice web
 * service as one XML document under the "Configuration" name. It also sends usage events to the
 * same service. Load fetches that document and copies payment details, user permissions, send
 * prompts and a key pair into the fields. The setters change the fields, and Save rebuilds the
 * document from them with PrepareXml, keeps stored top-level elements it did not write, and
 * uploads the result. GetValue, SetValue, SaveRawData and ResetPracticeConfig work on the stored
 * document directly and leave the fields unchanged until the next Load. Every service call follows
 * the same order: Service.GetService for the practice ID, GetPracticeClient, the call, then
 * ClosePracticeClient.
 */
using System;
using System.Collections.Generic;
using ExtractCore.Utility;
using System.Windows;
using App.Utility;
using ExtractCore.Patient;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Windows.Controls;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using Microsoft.Win32;
using System.ServiceModel.Security;
using System.Linq;
using System.Collections;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Windows.Forms;
using App.Reports;
using System.ComponentModel;

namespace App.WebService
{
    /// <summary>
    /// A static holder: every member is static, so one copy of the configuration is shared by all
    /// callers in the process, and a value set anywhere is seen everywhere.
    /// </summary>
    public class PracticeConfig
    {
        /// <summary>
        /// Return the raw config data returned from the web service
        /// </summary>
        public static string RawData
        {
            get { return iXmlData; }
        }

        /// <summary>
        /// Save back the type of payload returned from the web service
        /// </summary>
        /// <param name="payload">The configuration xml payload.</param>
        /// <returns></returns>
        public static bool SaveRawData(string payload)
        {
            // Parsing comes first, so a malformed payload throws into the catch below and returns
            // false before the service is contacted.
            try
            {
                // The parsed document is discarded; it is kept only for the check. The payload
                // string is uploaded exactly as given, and the static fields keep their current
                // values.
                ExtractCore.Utility.Xml.ParseDocument(payload, string.Empty);
                Service service = Service.GetService();
                IPractice cli = Service.GetPracticeClient();
                cli.UpdatePracticeData(service.PracticeId, "Configuration", payload);
                Service.ClosePracticeClient(cli);
                return true;
            }
            catch (Exception ex)
            {
                // The same message is logged for every failure here, including a failed service
                // call after a successful parse. The caller sees only false.
                Logger.LogError("Error parsing settings payload xml");
                return false;
            }
        }

        #region " config.xml Payment / settings.config "

        /// <summary>
        /// These defaults hold until Load or a setter replaces them. Load uses its own defaults for
        /// missing elements, so they can differ: iNewReferencePerReport starts true, but Load sets
        /// it false when its element is absent.
        /// </summary>
        static bool iIsBacs = false;
        static string iBankAccountName = "";
        static string iAccountNumber = "";
        static string iSortCode = "";
        static string iChequePayeeName = "";
        static string iPaymentReference = "";
        static string iPaymentPracticeName = "";
        static string iPaymentAddress1 = "";
        static string iPaymentAddress2 = "";
        static string iPaymentAddress3 = "";
        static string iPaymentAddress4 = "";
        static string iPaymentPostCode = "";
        /// <summary>
        /// Load never reads this value and PrepareXml never writes it, so it holds only what the
        /// setter put in during this process.
        /// </summary>
        static bool iEmailNotificationsEnabled = true;
        static bool iNewReferencePerReport = true;
        static bool iNewPaymentDetailsPerReport = false;
        static string iEmailNotificationsAddress = "";
        /// <summary>
        /// GetUsers hands out this same instance. Load, SetUsers and any caller that changes the
        /// returned list all act on the one shared list.
        /// </summary>
        static List<UserItem> iUserList = new List<UserItem>();
        static bool iAllowAlternativePayment = false;
        /// <summary>
        /// Load sets this flag, and so do the setters of the payment and notification properties
        /// below. Once it is true, Load(false) returns at once without contacting the service.
        /// </summary>
        static bool iHasLoaded = false;
        static string iXmlData = "";
        /// <summary>
        /// Load sets this value and the DisableLoggedOutNotifications property reads it. Nothing in
        /// this class writes it out.
        /// </summary>
        static bool iDisableLoggedOutNotifications = false;
        /// <summary>
        /// This is the current and previous key pair. Load reads both from the stored document,
        /// UpdateTALVEVOKey rotates them, and PrepareXml writes them back.
        /// </summary>
        static string iTALVEVOKey = "";
        static string iTALVEVOKeyPrev = "";
        /// <summary>
        /// These defaults match the ones Load uses when a prompt element is missing: true for the
        /// first four prompts and false for GPReview.
        /// </summary>
        static bool iBeforeYouSendXXXPrompt = true;
        static bool iBeforeYouSendQuestionsPrompt = true;
        static bool iBeforeYouSendPatientViewPrompt = true;
        static bool iBeforeYouSendSaveCopyPrompt = true;
        static bool iBeforeYouSendGPReview = false;
        /// <summary>
        /// Unlike the payment setters, the prompt setters leave iHasLoaded alone. Setting a prompt
        /// does not stop the next Load(false) from fetching.
        /// </summary>
        public static bool BeforeYouSendGPReview
        {
            get { return iBeforeYouSendGPReview; }
            set { iBeforeYouSendGPReview = value; }
        }
        public static bool BeforeYouSendXXXPrompt
        {
            get { return iBeforeYouSendXXXPrompt; }
            set { iBeforeYouSendXXXPrompt = value; }
        }
        public static bool BeforeYouSendQuestionsPrompt
        {
            get { return iBeforeYouSendQuestionsPrompt; }
            set { iBeforeYouSendQuestionsPrompt = value; }
        }
        public static bool BeforeYouSendPatientViewPrompt
        {
            get { return iBeforeYouSendPatientViewPrompt; }
            set { iBeforeYouSendPatientViewPrompt = value; }
        }
        public static bool BeforeYouSendSaveCopyPrompt
        {
            get { return iBeforeYouSendSaveCopyPrompt; }
            set { iBeforeYouSendSaveCopyPrompt = value; }
        }
        /// <summary>
        /// There is no setter. The key changes only when Load reads it or UpdateTALVEVOKey makes a
        /// new one.
        /// </summary>
        internal static string TALVEVOKey
        {
            get { return iTALVEVOKey; }
        }

        /// <summary>
        /// Makes a 32-byte random value, encodes it through Helpers.ByteArrayToString, and keeps
        /// the previous non-empty key in iTALVEVOKeyPrev. An empty current key never overwrites
        /// the previous one.
        /// </summary>
        private static void UpdateTALVEVOKey()
        {
            RNGCryptoServiceProvider rnCsp = new RNGCryptoServiceProvider();
            byte[] randNumber = new byte[32];
            rnCsp.GetBytes(randNumber);
            var key = Helpers.ByteArrayToString(randNumber);
            if (!string.IsNullOrEmpty(iTALVEVOKey))
            {
                iTALVEVOKeyPrev = iTALVEVOKey;
            }
            iTALVEVOKey = key;
        }

        /// <summary>
        /// This setter and most payment setters below also set iHasLoaded. A later Load(false) then
        /// returns the in-memory values instead of fetching, so unsaved edits are not overwritten
        /// by the stored copy.
        /// </summary>
        public static bool IsBacs
        {
            get
            {
                return iIsBacs;
            }
            set
            {
                iIsBacs = value;
                iHasLoaded = true;
            }
        }

        public static string BankAccountName
        {
            get
            {
                return iBankAccountName;
            }
            set
            {
                iBankAccountName = value;
                iHasLoaded = true;
            }
        }

        public static string AccountNumber
        {
            get
            {
                return iAccountNumber;
            }
            set
            {
                iAccountNumber = value;
                iHasLoaded = true;
            }
        }

        public static string SortCode
        {
            get
            {
                return iSortCode;
            }
            set
            {
                iSortCode = value;
                iHasLoaded = true;
            }
        }

        public static string ChequePayeeName
        {
            get
            {
                return iChequePayeeName;
            }
            set
            {
                iChequePayeeName = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentPracticeName
        {
            get
            {
                return iPaymentPracticeName;
            }
            set
            {
                iPaymentPracticeName = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentPostCode
        {
            get
            {
                return iPaymentPostCode;
            }
            set
            {
                iPaymentPostCode = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentAddress1
        {
            get
            {
                return iPaymentAddress1;
            }
            set
            {
                iPaymentAddress1 = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentAddress2
        {
            get
            {
                return iPaymentAddress2;
            }
            set
            {
                iPaymentAddress2 = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentAddress3
        {
            get
            {
                return iPaymentAddress3;
            }
            set
            {
                iPaymentAddress3 = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentAddress4
        {
            get
            {
                return iPaymentAddress4;
            }
            set
            {
                iPaymentAddress4 = value;
                iHasLoaded = true;
            }
        }

        public static string PaymentReference
        {
            get
            {
                return iPaymentReference;
            }
            set
            {
                iPaymentReference = value;
                iHasLoaded = true;
            }
        }

        public static bool AllowAlternativePayment
        {
            get
            {
                return iAllowAlternativePayment;
            }
            set
            {
                iAllowAlternativePayment = value;
                iHasLoaded = true;
            }
        }

        public static bool EmailNotificationsEnabled
        {
            get
            {
                return iEmailNotificationsEnabled;
            }
            set
            {
                iEmailNotificationsEnabled = value;
                iHasLoaded = true;
            }
        }

        /// <summary>
        /// Unlike its neighbours, this setter does not set iHasLoaded, and neither does
        /// NewPaymentDetailsPerReport below.
        /// </summary>
        public static bool NewReferencePerReport
        {
            get
            {
                return iNewReferencePerReport;
            }
            set
            {
                iNewReferencePerReport = value;
            }
        }

        public static bool NewPaymentDetailsPerReport
        {
            get
            {
                return iNewPaymentDetailsPerReport;
            }
            set
            {
                iNewPaymentDetailsPerReport = value;
            }
        }

        public static string EmailNotificationsAddress
        {
            get
            {
                return iEmailNotificationsAddress;
            }
            set
            {
                iEmailNotificationsAddress = value;
                iHasLoaded = true;
            }
        }

        /// <summary>
        /// This flag is true after Load completes, after Load finds an empty stored config, after
        /// Load logs an XmlException, or after any setter that marks it.
        /// </summary>
        public static bool HasLoaded
        {
            get
            {
                return iHasLoaded;
            }
        }

        /// <summary>
        /// A dotted key names a path, and the first matching node anywhere in the stored document
        /// supplies the value. An empty key, or a key with no matching node, returns success with
        /// an empty value; an empty key returns before the service is contacted. The read goes to
        /// the service every time, and the cached fields are not used.
        /// </summary>
        public static Status GetValue(string key, out string value, string practiceId = "")
        {
            value = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(key))
                    return Status.SuccessStatus();

                Service serv = Service.GetService();
                IPractice cli = Service.GetPracticeClient();
                string practiceIdFinal = serv.PracticeId;
                if (!string.IsNullOrEmpty(practiceId))
                {
                    // A non-empty practiceId is combined with the clinical system from
                    // TripThread.TemporaryClinicalSystemOverride through Service.MakePracticeId.
                    // The service's own practice ID is used only when practiceId is empty.
                    practiceIdFinal = Service.MakePracticeId(Config.ClinicalSystemFromString(TripThread.TemporaryClinicalSystemOverride), practiceId);
                }
                var strXmlData = cli.GetPracticeData(practiceIdFinal, "Configuration");
                var xmlDoc = ExtractCore.Utility.Xml.ParseDocument(strXmlData, string.Empty);
                var xmlElement = xmlDoc.DocumentElement;
                // Example: "Payment.IsBacs" becomes "//Payment/IsBacs". The leading "//" lets the
                // first segment match at any depth, not only under the root.
                var xPath = "//" + key.Replace('.', '/');
                // SelectSingleNode returns the first match in document order. InnerText joins the
                // text of all descendants when the node has children.
                var node = xmlElement.SelectSingleNode(xPath);
                if (node != null)
                {
                    value = node.InnerText;
                }

                Service.ClosePracticeClient(cli);
                return Status.SuccessStatus();
            }
            catch (Exception ex)
            {
                // Any failure, from the service, the parse or the XPath, comes back as a Status
                // built from the exception, and value stays empty.
                return new Status(ex);
            }
        }

        /// <summary>
        /// SetValue always writes to the service's own practice and never updates the static
        /// fields. A value written under an element that PrepareXml produces, such as Payment, is
        /// lost at the next Save. KeepStoredElements keeps only whole top-level elements that the
        /// prepared XML lacks.
        /// </summary>
        public static Status SetValue(string key, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                    return Status.SuccessStatus();

                Service serv = Service.GetService();
                IPractice cli = Service.GetPracticeClient();
                var strXmlData = cli.GetPracticeData(serv.PracticeId, "Configuration");
                var xmlDoc = ExtractCore.Utility.Xml.ParseDocument(strXmlData, string.Empty);
                // Each dotted segment is one level below the root element, unlike GetValue, which
                // searches at any depth. Example: "A.B" on an empty <config/> creates
                // <A><B>value</B></A>.
                var keys = key.Split('.');
                var node = xmlDoc.DocumentElement as XmlNode;
                for (int iKey = 0; iKey < keys.Length; iKey++)
                {
                    var curKey = keys[iKey];
                    // Each segment is evaluated as a relative XPath, so a plain name matches only
                    // a direct child, and the first one wins.
                    var nodeFind = node.SelectSingleNode(curKey);
                    if (nodeFind == null)
                    {
                        // A missing level is created with no namespace and appended as the last
                        // child, so the rest of the path is built under it.
                        nodeFind = xmlDoc.CreateNode(XmlNodeType.Element, curKey, string.Empty);
                        node.AppendChild(nodeFind);
                    }
                    node = nodeFind;
                    // Only the last segment gets the text. Intermediate nodes that already exist
                    // keep their content.
                    if (iKey == keys.Length - 1)
                    {
                        nodeFind.InnerText = value;
                    }
                }

                // The whole edited document replaces the stored copy, so a Save running at the
                // same time could overwrite it.
                cli.UpdatePracticeData(serv.PracticeId, "Configuration", xmlDoc.OuterXml);
                Service.ClosePracticeClient(cli);
                return Status.SuccessStatus();
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }

        /// <summary>
        /// The stored config is replaced with resetValue verbatim, with no parsing. The static
        /// fields keep their values until the next Load.
        /// </summary>
        public static Status ResetPracticeConfig(string resetValue, string type)
        {
            try
            {
                Service serv = Service.GetService();
                IPractice cli = Service.GetPracticeClient();
                cli.UpdatePracticeData(serv.PracticeId, "Configuration", resetValue);
                Service.ClosePracticeClient(cli);
                return Status.SuccessStatus();
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }

        /// <summary>
        /// This returns the live shared list, not a copy.
        /// </summary>
        public static List<UserItem> GetUsers()
        {
            return iUserList;
        }

        /// <summary>
        /// Loads the practice configuration from the web service. The values are cached
        /// and only reloaded when forced.
        /// </summary>
        /// <param name="aForce">Do not used cache, force reload</param>
        /// <returns></returns>
        public static Status Load(bool aForce = true, string overridePracticeId = "")
        {
            try
            {
                // aForce defaults to true, so a plain Load() always fetches. Only Load(false) uses
                // the cache, and only once iHasLoaded is set.
                if (HasLoaded &&
                    !aForce)
                {
                    return Status.SuccessStatus();
                }

                string practiceData = "";

                Service serv = Service.GetService();
                IPractice cli = Service.GetPracticeClient();

                // This variable holds the practice ID to query: the override when one is given,
                // otherwise the service's own ID.
                string xml = serv.PracticeId;
                if (!string.IsNullOrEmpty(overridePracticeId))
                {
                    xml = overridePracticeId;
                }

                practiceData = cli.GetPracticeData(xml, "Configuration");

                // The client is closed before any parsing, so an XML error below does not leave it
                // open.
                Service.ClosePracticeClient(cli);

                // An empty or whitespace-only stored config counts as loaded. The fields keep
                // whatever values they already had; they are not reset to defaults.
                if (string.IsNullOrWhiteSpace(practiceData))
                {
                    iHasLoaded = true;
                    // It is possible to have no configuration data stored yet
                    // this is OK
                    return new Status(Status.Results.Success, Status.Codes.Success);
                }

                // Malformed stored XML throws here, before any field changes. The XmlException
                // handler below logs it, and the method then returns success with the flag set.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(practiceData);

                // Each "//" path matches the first such element anywhere in the document. The
                // default argument applies when it is missing.
                iIsBacs = doc.GetSafeBool("//Payment/IsBacs", false);
                iBankAccountName = doc.GetSafeText("//Payment/BankAccountName");
                iAccountNumber = doc.GetSafeText("//Payment/AccountNumber");
                iSortCode = doc.GetSafeText("//Payment/SortCode");
                iChequePayeeName = doc.GetSafeText("//Payment/ChequePayeeName");
                iPaymentReference = doc.GetSafeText("//Payment/PaymentReference");
                iNewPaymentDetailsPerReport = doc.GetSafeBool("//Payment/NewPaymentDetailsPerReport", false);
                // The default here is false, while the field starts out true. A stored config
                // without this element therefore switches it off.
                iNewReferencePerReport = doc.GetSafeBool("//Payment/NewReferencePerReport", false);
                iPaymentPracticeName = doc.GetSafeText("//Payment/PaymentPracticeName", "");
                iPaymentAddress1 = doc.GetSafeText("//Payment/PaymentAddress1", "");
                iPaymentAddress2 = doc.GetSafeText("//Payment/PaymentAddress2", "");
                iPaymentAddress3 = doc.GetSafeText("//Payment/PaymentAddress3", "");
                iPaymentAddress4 = doc.GetSafeText("//Payment/PaymentAddress4", "");
                // The element is spelled PaymentPostcode, matching what PrepareXml writes. The two
                // spellings must stay in step.
                iPaymentPostCode = doc.GetSafeText("//Payment/PaymentPostcode", "");
                iAllowAlternativePayment = doc.GetSafeBool("//Payment/AllowAlternativePayment", false);
                // The list is cleared before being rebuilt, so a reload replaces it rather than
                // appending to it. Because this is the shared instance, anyone holding it sees the
                // change.
                iUserList.Clear();

                foreach (XmlNode node in doc.SelectNodes("//Permissions/User"))
                {
                    var newItem = new UserItem();
                    newItem.Username = node.GetSafeText("UserName");
                    var notified = node.GetSafeText("IsNotified");
                    // "true" maps to All and "AssignedOnly" maps to AssignedOnly, both compared
                    // without case. Anything else, including "false" or a missing element, maps to
                    // None. This is the reverse of the mapping in PrepareXml.
                    newItem.Notified = notified.Equals("true", StringComparison.CurrentCultureIgnoreCase) ? UserItem.NotificationType.All :
                        notified.Equals("AssignedOnly", StringComparison.CurrentCultureIgnoreCase) ? UserItem.NotificationType.AssignedOnly : UserItem.NotificationType.None;

                    // Only Username, Notified, IsAllowed and AllowedPayments come from the stored
                    // config. Name, Role and IsAdmin keep their defaults.
                    newItem.IsAllowed = node.GetSafeBool("IsAllowed", false);
                    newItem.AllowedPayments = node.GetSafeBool("AllowedPayments", false);
                    // Entries with an empty UserName are dropped, so they vanish from the document
                    // at the next Save.
                    if (!string.IsNullOrEmpty(newItem.Username))
                    {
                        iUserList.Add(newItem);
                    }
                }
                // These go through the property setters, which do not touch iHasLoaded.
                BeforeYouSendSaveCopyPrompt = doc.GetSafeBool("//BeforeYouSendPrompts/SaveCopy", true);
                BeforeYouSendXXXPrompt = doc.GetSafeBool("//BeforeYouSendPrompts/XXXAttachments", true);
                BeforeYouSendPatientViewPrompt = doc.GetSafeBool("//BeforeYouSendPrompts/PatientViewReport", true);
                BeforeYouSendQuestionsPrompt = doc.GetSafeBool("//BeforeYouSendPrompts/QuestionsRequired", true);
                BeforeYouSendGPReview = doc.GetSafeBool("//BeforeYouSendPrompts/GPReview", false);
                // When the elements are missing, these reads give the current key and previous key
                // values that the check below relies on.
                iTALVEVOKey = doc.GetSafeText("//talveVoKey");
                iTALVEVOKeyPrev = doc.GetSafeText("//talveVoKeyPrev");
                // A stored config without a key gets a new one here, and for the service's own
                // practice it is written back straight away. Save rebuilds the document from the
                // static fields and keeps other stored top-level elements, including
                // DisableLoggedOutNotifications.
                if (string.IsNullOrEmpty(iTALVEVOKey))
                {
                    UpdateTALVEVOKey();
                    if (string.IsNullOrEmpty(overridePracticeId))
                    {
                        Save();
                    }
                }
                // PrepareXml does not write this; Save keeps the stored element as it was.
                iDisableLoggedOutNotifications = doc.GetSafeBool("//DisableLoggedOutNotifications", false);
            }
            catch (FaultException<ParameterFault> fault)
            {
                // The typed FaultException catches must stay above the plain FaultException catch.
                // FaultException<T> derives from FaultException, and C# rejects a derived catch
                // that comes after its base.
                RLog.Log("ParameterFault: " + fault.ToString());
                return new Status(fault, Status.Codes.WebService_Failure_ParameterFault);
            }
            catch (FaultException<PracticeIdFault> fault)
            {
                RLog.Log("LoginFault: " + fault.ToString());
                Status parentStatus = new Status(fault, Status.Codes.WebService_Failure_LoginFault);
                // A PracticeIdFault is reported as an application-level Practice_ID_Incorrect
                // status that wraps the web-service login status.
                return new StatusApp(fault, StatusApp.Codes.Practice_ID_Incorrect).Wrap(parentStatus);
            }
            catch (FaultException fault)
            {
                // Any other SOAP fault becomes GPR_Server_Fault wrapping a
                // WebService_Error_SoapFault status.
                RLog.Log("FaultException: " + fault.ToString());
                return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault)
                .Wrap(new Status(fault, Status.Codes.WebService_Error_SoapFault));
            }
            catch (EndpointNotFoundException fault)
            {
                // An unreachable service endpoint is reported as GPR_Server_Problem.
                RLog.Log("EndpointNotFoundException: " + fault.ToString());
                return new StatusApp(fault, StatusApp.Codes.GPR_Server_Problem);
            }
            catch (XmlException ex)
            {
                // An XmlException is only logged. Control falls through to the success return
                // below.
                RLog.Log("XmlException: " + ex.ToString());
            }
            catch (Exception ex)
            {
                RLog.Log("Exception: " + ex.ToString());
                return new Status(ex);
            }

            // This is reached after a full parse or after a logged XmlException. Both mark the
            // config loaded.
            iHasLoaded = true;
            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// This is read-only, and Load alone sets it. Save keeps the stored element only because
        /// KeepStoredElements copies over top-level elements that PrepareXml does not write.
        /// </summary>
        public static bool DisableLoggedOutNotifications
        {
            get
            {
                return iDisableLoggedOutNotifications;
            }
        }

        /// <summary>
        /// This will encode all the Payment Details into an xml string, these details will be saved to the web service
        /// </summary>
        public static Status Save()
        {
            // The document is built from the fields first, then the stored copy is fetched for
            // merging, then the result is uploaded. The fields must hold current values before
            // Save is called, because anything held only in the stored copy's Payment, Permissions
            // or prompt elements is replaced.
            try
            {
                // Prepare XML
                String strXml = PrepareXml();

                // Save always writes to the service's own practice ID. This is why Load skips
                // saving when an override practice was loaded.
                Service serv = Service.GetService();
                IPractice cli = Service.GetPracticeClient();
                // Example: stored
                // <config><Payment/><DisableLoggedOutNotifications>true</DisableLoggedOutNotifications></config>
                // keeps DisableLoggedOutNotifications, because the prepared XML has no such
                // element.
                strXml = KeepStoredElements(strXml, cli.GetPracticeData(serv.PracticeId, "Configuration"));
                cli.UpdatePracticeData(serv.PracticeId, "Configuration", strXml);
                Service.ClosePracticeClient(cli);
            }
            catch (FaultException<ParameterFault> fault)
            {
                RLog.Log("ParameterFault: " + fault.ToString());
                return new Status(fault, Status.Codes.WebService_Failure_ParameterFault);
            }
            catch (FaultException<PracticeIdFault> fault)
            {
                RLog.Log("LoginFault: " + fault.ToString());
                Status parentStatus = new Status(fault, Status.Codes.WebService_Failure_LoginFault);
                return new StatusApp(fault, StatusApp.Codes.Practice_ID_Incorrect).Wrap(parentStatus);
            }
            catch (FaultException fault)
            {
                RLog.Log("FaultException: " + fault.ToString());
                return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault)
                .Wrap(new Status(fault, Status.Codes.WebService_Error_SoapFault));
            }
            catch (EndpointNotFoundException fault)
            {
                RLog.Log("EndpointNotFoundException: " + fault.ToString());
                return new StatusApp(fault, StatusApp.Codes.GPR_Server_Problem);
            }
            catch (XmlException ex)
            {
                // An XmlException, for example from parsing the prepared XML in
                // KeepStoredElements, is logged and falls through to the success return.
                RLog.Log("XmlException: " + ex.ToString());
            }
            catch (Exception ex)
            {
                RLog.Log("Exception: " + ex.ToString());
                return new Status(ex);
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Adds to the prepared xml every top-level element of the stored config that it does not hold.
        /// </summary>
        private static string KeepStoredElements(string aXml, string aStored)
        {
            // When nothing is stored, the prepared XML is used unchanged.
            if (string.IsNullOrWhiteSpace(aStored))
                return aXml;
            XmlDocument stored = new XmlDocument();
            try
            {
                stored.LoadXml(aStored);
            }
            catch (XmlException)
            {
                // When the stored text cannot be parsed, it is dropped and the prepared XML is
                // uploaded alone.
                return aXml;
            }
            XmlDocument doc = new XmlDocument();
            // A parse failure of the prepared XML is not caught here; it propagates to Save's
            // handlers.
            doc.LoadXml(aXml);
            foreach (XmlNode node in stored.DocumentElement.ChildNodes)
            {
                // Only direct element children of the stored root are compared, by name, through
                // the indexer, which finds the first child element with that name. Comments and
                // text nodes are skipped, and deeper differences inside a shared element are not
                // merged.
                if (node.NodeType == XmlNodeType.Element && doc.DocumentElement[node.Name] == null)
                {
                    // ImportNode with deep set to true copies the node and its subtree into this
                    // document, because a node from another XmlDocument cannot be appended
                    // directly. Kept elements go after everything PrepareXml wrote.
                    doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
                }
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Checks the validity of the settings
        /// </summary>
        /// <returns></returns>
        public static bool ValidatePaymentSettings()
        {
            // Load(false) reuses the cache. After a marking setter runs, the unsaved in-memory
            // values are what get validated. A failed load counts as invalid.
            var status = Load(false);
            if (!status.IsSuccess())
            {
                return false;
            }
            // IsBacs picks which checks apply: bank details for "bacs", the payee name otherwise.
            // The reference is checked in both cases.
            return PaymentValidationErrors(IsBacs ? "bacs" : "cheque", AccountNumber, SortCode, ChequePayeeName, PaymentReference, BankAccountName).Count == 0;
        }

        /// <summary>
        /// This overload checks both the bank fields and the cheque payee field whatever IsBacs
        /// holds, so a cheque-only setup can still report bank errors.
        /// </summary>
        public static List<string> PaymentValidationErrors()
        {
            List<string> validationErrors = new List<string>();

            if (BankAccountName.Trim().Length <= 0)
            {
                validationErrors.Add("Bank account name must not be empty");
            }
            // An account number must be exactly eight digits: "12345678" passes, and "1234-5678"
            // or "1234567" fail. A sort code must be exactly six digits, so "12-34-56" fails.
            if (!Regex.IsMatch(AccountNumber, "^[0-9]{8}$"))
            {
                validationErrors.Add("Account number must be 8 numbers without dashes");
            }
            if (!Regex.IsMatch(SortCode, "^[0-9]{6}$"))
            {
                validationErrors.Add("Sort code must be 6 numbers without dashes");
            }
            if (ChequePayeeName.Trim().Length <= 0)
            {
                validationErrors.Add("Cheque payee name must not be empty");
            }
            // The reference must be zero to fourteen letters, digits or whitespace, so an empty
            // reference passes. "ABC 123" passes and "ABC-123" fails.
            if (!Regex.IsMatch(PaymentReference, @"^[a-zA-Z0-9\s]{0,14}$"))
            {
                validationErrors.Add("Surgery reference must be alphanumeric, 14 characters or less");
            }

            return validationErrors;
        }

        /// <summary>
        /// Any type other than the exact, case-sensitive string "bacs" takes the cheque branch.
        /// </summary>
        public static List<string> PaymentValidationErrors(string type, string accNumber, string sortCode, string chequeName, string paymentReference, string bankAccName)
        {
            List<string> validationErrors = new List<string>();
            if (type == "bacs")
            {
                if (!Regex.IsMatch(accNumber, "^[0-9]{8}$"))
                {
                    validationErrors.Add("Account number must be 8 numbers without dashes");
                }
                if (!Regex.IsMatch(sortCode, "^[0-9]{6}$"))
                {
                    validationErrors.Add("Sort code must be 6 numbers without dashes");
                }
                if (string.IsNullOrEmpty(bankAccName.Trim()))
                {
                    validationErrors.Add("Account name must not be empty");
                }
            }
            else
            {
                // This fails when the trimmed name is empty or the untrimmed name is longer than
                // 50 characters. Both cases add the same message.
                if (chequeName.Trim().Length <= 0 || chequeName.Length > 50)
                {
                    validationErrors.Add("Cheque payee name must not be empty");
                }
            }
            // The reference rule is the same pattern as the other overload, shared through
            // ValidatePaymentReference.
            if (!ValidatePaymentReference(paymentReference))
            {
                validationErrors.Add("Surgery reference must be alphanumeric, 14 characters or less");
            }

            return validationErrors;
        }

        /// <summary>
        /// \s also matches tabs and line breaks, and each whitespace character counts toward the
        /// fourteen.
        /// </summary>
        public static bool ValidatePaymentReference(string reference)
        {
            return Regex.IsMatch(reference, @"^[a-zA-Z0-9\s]{0,14}$");
        }

        /// <summary>
        /// The incoming items are added by reference, not copied. Passing the list returned by
        /// GetUsers empties it, because the Clear below runs on that same instance before AddRange.
        /// </summary>
        public static void SetUsers(IEnumerable<UserItem> aUserList)
        {
            iUserList.Clear();

            if (aUserList == null)
                return;

            iUserList.AddRange(aUserList);
        }

        /// <summary>
        /// With no configured users, the clinical-system default for the admin flag decides.
        /// Otherwise the first entry whose Username matches exactly, with case, supplies IsAllowed,
        /// and a user not in the list is refused.
        /// </summary>
        public static bool AllowUserName(User aUser)
        {
            if (GetUsers().Count() == 0)
            {
                return DefaultAllowed(aUser.IsAdmin);
            }
            else
            {
                foreach (UserItem item in GetUsers())
                {
                    if (item.Username == aUser.Username)
                    {
                        return item.IsAllowed;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This persists the current fields and user list through Save, including the payment
        /// details, not just the users.
        /// </summary>
        public static void SavePracticeConfigUsers()
        {
            Save();
        }

        /// <summary>
        /// The list built from the clinical system's users replaces the shared list, and the whole
        /// config is saved. Any exception, from the clinical system, the load inside
        /// GetPracticeConfigUserList or Save, is swallowed.
        /// </summary>
        public static void UpdatePracticeConfigUsers()
        {
            try
            {
                TripThread.CreateAsyncClinicalSystem();
                SetUsers(GetPracticeConfigUserList(TripThread.OrgDetails.Users));
                Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both values come from the clinical-system defaults below, based only on IsAdmin.
        /// </summary>
        private static void UserSetDefaultPermissions(UserItem aItem)
        {
            aItem.Notified = DefaultNotified(aItem.IsAdmin);
            aItem.IsAllowed = DefaultAllowed(aItem.IsAdmin);
        }

        /// <summary>
        /// Get all users from PMS provider
        /// </summary>
        /// <param name="userList"></param>
        /// <returns></returns>
        public static List<PracticeConfig.UserItem> GetPracticeConfigUserList(ExtractCore.Patient.UserList userList)
        {
            // This sorts the caller's list in place, by surname and then first name, ignoring
            // case. Example: "smith, Anne" comes before "Smith, Bob", and both come after "Jones".
            userList.Sort((a, b) =>
            {
                int x = String.Compare(a.Surname, b.Surname, true);
                if (x == 0)
                {
                    x = String.Compare(a.Firstname, b.Firstname, true);
                }
                return x;
            });

            // This forced reload makes the AllowUserName and NotifyUserName calls below read the
            // stored list. It can also run Save if the stored config has no key.
            Status s = Load();

            if (!s.IsSuccess())
            {
                // On failure a dialog is shown and null is returned. UpdatePracticeConfigUsers
                // then passes that null to SetUsers, which leaves the list empty.
                StatusDlg.Display(s);
                return null;
            }

            var configList = GetUsers();

            List<PracticeConfig.UserItem> items = new List<PracticeConfig.UserItem>();
            foreach (User item in userList)
            {
                UserItem newItem = new UserItem();
                // Only the outer spaces are trimmed. Title "" with Firstname "A" and Surname "B"
                // gives "A B", while Title "Dr" with Firstname "" and Surname "B" gives "Dr  B",
                // with two spaces.
                newItem.Name = string.Format("{0} {1} {2}", item.Title, item.Firstname, item.Surname).Trim();
                newItem.Username = item.Username;
                newItem.Role = item.Role;
                newItem.IsAdmin = item.IsAdmin;
                // An empty configured list means nothing is stored yet, so every user gets the
                // defaults. Otherwise each user is looked up by username in the stored list.
                if (configList.Count == 0)
                {
                    // No config, so set defaults
                    UserSetDefaultPermissions(newItem);
                }
                else
                {
                    // Set from config
                    newItem.IsAllowed = AllowUserName(item);
                    // recurse is false here because the recursive path calls
                    // UpdatePracticeConfigUsers, which calls this method again.
                    newItem.Notified = NotifyUserName(item, false);
                }
                items.Add(newItem);
            }

            return items;
        }

        /// <summary>
        /// When the configured list is empty, or the user is not in it, and recurse is true, the
        /// list is refreshed from the clinical system (unless IM1 is in use) and looked up once
        /// more with recurse false. On that second pass an empty list gives the default and a
        /// missing user gives None.
        /// </summary>
        public static UserItem.NotificationType NotifyUserName(User aUser, bool recurse = true)
        {
            if (GetUsers().Count() == 0)
            {
                // No config yet so check what the clinical system tells us
                if (recurse)
                {
                    // With IM1 in use, no refresh happens, and the retry sees the same list.
                    if (!IGPRConfig.GetInstance().UsingIM1)
                    {
                        UpdatePracticeConfigUsers();
                    }
                    return NotifyUserName(aUser, false);
                }
                else
                {
                    return DefaultNotified(aUser.IsAdmin);
                }
            }
            else
            {
                bool foundUser = false;
                foreach (UserItem item in GetUsers())
                {
                    // Username matching is exact and case-sensitive, and the first match wins, as
                    // in AllowUserName.
                    if (item.Username == aUser.Username)
                    {
                        foundUser = true;
                        return item.Notified;
                    }
                }
                if (!foundUser)
                {
                    // call recursive when it is not found to make sure the user database is up to date
                    if (recurse)
                    {
                        if (!IGPRConfig.GetInstance().UsingIM1)
                        {
                            UpdatePracticeConfigUsers();
                        }
                        return NotifyUserName(aUser, false);
                    }
                    else
                    {
                        // Still not found!
                        return UserItem.NotificationType.None;
                    }
                }
                return UserItem.NotificationType.None;

            }
        }

        /// <summary>
        /// This method prepares the XML to be saved inot the Web Service
        /// </summary>
        /// <returns></returns>
        private static string PrepareXml()
        {
            // The output uses a fixed element order with a <config> root. Text fields go through
            // SecurityElement.Escape, so characters such as "&" and "<" become entities. Booleans
            // are written by Boolean.ToString as "True" or "False".
            StringBuilder xml = new StringBuilder();

            xml.AppendLine("<config>");
            xml.AppendLine("<Payment>");
            xml.AppendFormat("  <IsBacs>{0}</IsBacs>", IsBacs.ToString());
            xml.AppendFormat("  <BankAccountName>{0}</BankAccountName>", SecurityElement.Escape(BankAccountName));
            xml.AppendFormat("  <AccountNumber>{0}</AccountNumber>", SecurityElement.Escape(AccountNumber));
            xml.AppendFormat("  <SortCode>{0}</SortCode>", SecurityElement.Escape(SortCode));
            xml.AppendFormat("  <ChequePayeeName>{0}</ChequePayeeName>", SecurityElement.Escape(ChequePayeeName));
            xml.AppendFormat("  <PaymentReference>{0}</PaymentReference>", SecurityElement.Escape(PaymentReference));
            xml.AppendFormat("  <PaymentPracticeName>{0}</PaymentPracticeName>", SecurityElement.Escape(PaymentPracticeName));
            xml.AppendFormat("  <PaymentAddress1>{0}</PaymentAddress1>", SecurityElement.Escape(PaymentAddress1));
            xml.AppendFormat("  <PaymentAddress2>{0}</PaymentAddress2>", SecurityElement.Escape(PaymentAddress2));
            xml.AppendFormat("  <PaymentAddress3>{0}</PaymentAddress3>", SecurityElement.Escape(PaymentAddress3));
            xml.AppendFormat("  <PaymentAddress4>{0}</PaymentAddress4>", SecurityElement.Escape(PaymentAddress4));
            xml.AppendFormat("  <PaymentPostcode>{0}</PaymentPostcode>", SecurityElement.Escape(PaymentPostCode));
            xml.AppendFormat("  <AllowAlternativePayment>{0}</AllowAlternativePayment>", AllowAlternativePayment.ToString());
            xml.AppendFormat("  <NewReferencePerReport>{0}</NewReferencePerReport>", NewReferencePerReport.ToString());
            xml.AppendFormat("  <NewPaymentDetailsPerReport>{0}</NewPaymentDetailsPerReport>", NewPaymentDetailsPerReport.ToString());
            xml.AppendLine("</Payment>");

            xml.AppendLine("<Permissions>");
            // Each entry stores only UserName, IsNotified, IsAllowed and AllowedPayments. Name,
            // Role and IsAdmin are not saved.
            foreach (UserItem item in iUserList)
            {
                string strNotified = "false";
                if (item.Notified == UserItem.NotificationType.All)
                {
                    strNotified = "true";
                }
                else if (item.Notified == UserItem.NotificationType.AssignedOnly)
                {
                    strNotified = "AssignedOnly";
                }

                // IsNotified holds "true", "AssignedOnly" or "false", which Load maps back to All,
                // AssignedOnly and None.
                xml.AppendFormat("  <User><UserName>{0}</UserName><IsNotified>{1}</IsNotified><IsAllowed>{2}</IsAllowed><AllowedPayments>{3}</AllowedPayments></User>", SecurityElement.Escape(item.Username), strNotified, item.IsAllowed.ToString(), item.AllowedPayments.ToString());
            }
            xml.AppendLine("</Permissions>");

            xml.AppendLine("<BeforeYouSendPrompts>");
            // AppendFormat turns each bool into "True" or "False". The explicit "\r\n" only adds
            // line breaks, which do not affect parsing.
            xml.AppendFormat("  <SaveCopy>{0}</SaveCopy>\r\n", BeforeYouSendSaveCopyPrompt);
            xml.AppendFormat("  <XXXAttachments>{0}</XXXAttachments>\r\n", BeforeYouSendXXXPrompt);
            xml.AppendFormat("  <PatientViewReport>{0}</PatientViewReport>\r\n", BeforeYouSendPatientViewPrompt);
            xml.AppendFormat("  <QuestionsRequired>{0}</QuestionsRequired>\r\n", BeforeYouSendQuestionsPrompt);
            xml.AppendFormat("  <GPReview>{0}</GPReview>\r\n", BeforeYouSendGPReview);
            xml.AppendLine("</BeforeYouSendPrompts>");

            // The key is written without escaping. The value from UpdateTALVEVOKey comes from
            // Helpers.ByteArrayToString, and a value read back in Load is written as it came.
            xml.AppendFormat("<talveVoKey>{0}</talveVoKey>", iTALVEVOKey);

            // The previous key is written only when one exists, so a config that never rotated has
            // no talveVoKeyPrev element.
            if (!string.IsNullOrEmpty(iTALVEVOKeyPrev))
            {
                xml.AppendFormat("<talveVoKeyPrev>{0}</talveVoKeyPrev>", iTALVEVOKeyPrev);
            }

            xml.AppendLine("</config>");
            return xml.ToString();
        }

        /// <summary>
        /// For PCS, only administrators are notified by default. Vision and every other clinical
        /// system notify all users.
        /// </summary>
        public static UserItem.NotificationType DefaultNotified(bool aIsAdmin)
        {
            switch (Config.ClinicalSystem())
            {
                case Config.ClinicalSystemType.PCS:
                    if (aIsAdmin)
                        return UserItem.NotificationType.All;
                    else
                        return UserItem.NotificationType.None;

                case Config.ClinicalSystemType.Vision:
                    return UserItem.NotificationType.All;

                default:
                    return UserItem.NotificationType.All;
            }
        }

        /// <summary>
        /// For PCS and Vision, only administrators are allowed by default. Every other clinical
        /// system allows all users.
        /// </summary>
        public static bool DefaultAllowed(bool aIsAdmin)
        {
            switch (Config.ClinicalSystem())
            {
                case Config.ClinicalSystemType.PCS:
                    return aIsAdmin;

                case Config.ClinicalSystemType.Vision:
                    return aIsAdmin;

                default:
                    return true;
            }

        }

        /// <summary>
        /// One user's permissions. Load and SetUsers fill it from the stored config, and
        /// GetPracticeConfigUserList builds it for display with Name, Role and IsAdmin from the
        /// clinical system.
        /// </summary>
        public class UserItem
        {
            /// <summary>
            /// Load and PrepareXml convert these values to and from the IsNotified text.
            /// </summary>
            public enum NotificationType
            {
                All,
                AssignedOnly,
                None
            }

            public NotificationType Notified { set; get; }
            public bool IsAllowed { set; get; }
            public string Username { set; get; }
            public string Name { set; get; }
            public string Role { set; get; }

            public bool AllowedPayments { set; get; }

            /// <summary>
            /// BrowsableAttribute(false) hides IsAdmin from property grids and views that honour
            /// the attribute, while code can still read it.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public bool IsAdmin { set; get; }

            public string ToString()
            {
                return string.Format("Username: {0}, Name: {1}, Allowed: {2}, Notified: {3}, Role: {4}", Username, Name, IsAllowed, Notified, Role);
            }
        }

        /// <summary>
        /// This counts only users set to All. AssignedOnly and None are not counted.
        /// </summary>
        public static int GetNotifiedAllUserCount(IEnumerable<UserItem> aUserItems)
        {
            return aUserItems
            .Where(u => u.Notified == UserItem.NotificationType.All)
            .Count();
        }

        /// <summary>
        /// The result is true when there are no users, when there are three or fewer, or when at
        /// least three are set to All. Example: five users with two on All gives false, and five
        /// users with three on All gives true. The sequence is enumerated up to three times.
        /// </summary>
        public static bool CanUpdateNotified(IEnumerable<UserItem> aUserItems)
        {
            return aUserItems.Count() == 0 ||
            aUserItems.Count() <= 3 ||
                !(GetNotifiedAllUserCount(aUserItems) < 3);
        }

        /// <summary>
        /// The request data holds Id and Definition, plus RequestFrom only for generated requests,
        /// and goes into the event XML through the general overload.
        /// </summary>
        public static Status LogEventMeta(EventType eventType, string type, string subtype, Request r, Tuple<string, string>[] extradata)
        {
            XElement requestData = new XElement("RequestData", new XElement("Id", r.Id), new XElement("Definition", r.DefinitionUrl));
            if (r.WasGenerated)
            {
                requestData.Add(new XElement("RequestFrom", r.ManuallyGeneratedReportRequestFrom));
            }
            return LogEventMeta(eventType, type, subtype, requestData, extradata);
        }

        /// <summary>
        /// Interactive reports record Id and Definition only, with no RequestFrom.
        /// </summary>
        public static Status LogEventMeta(EventType eventType, string type, string subtype, App.Reports.InteractiveReport r, Tuple<string, string>[] extradata)
        {
            XElement requestData = new XElement("RequestData", new XElement("Id", r.Id), new XElement("Definition", r.DefinitionUrl));

            return LogEventMeta(eventType, type, subtype, requestData, extradata);
        }

        /// <summary>
        /// The event XML is built before any service call and sent with the subsystem name chosen
        /// from eventType. An unmapped eventType is logged and returns an error status without
        /// contacting the service.
        /// </summary>
        public static Status LogEventMeta(EventType eventType, string type, string subtype = "", XElement requestData = null, Tuple<string, string>[] extradata = null)
        {
            Status s = Status.SuccessStatus();
            string subsystem = "";

            switch (eventType)
            {
                case EventType.CreateReport:
                    subsystem = "CreateReport";
                    break;
                case EventType.ActionReport:
                    subsystem = "ActionReport";
                    break;
                case EventType.Pol:
                    subsystem = "PatientOnline";
                    break;
                case EventType.ThirdPartyReport:
                    subsystem = "ThirdPartyReport";
                    break;
                case EventType.EngineerAccess:
                    subsystem = "EngineerAccess";
                    break;
                case EventType.Ui:
                    subsystem = "UI";
                    break;
                case EventType.Update:
                    subsystem = "Update";
                    break;
                default:
                    RLog.Log("Unknown event log attempted");
                    return new Status(Status.Results.Error, Status.Codes.Error);
            }

            XElement eventData = new XElement("Event");
            // The Type element is added only when type is non-empty, and its content is
            // eventType's enum name. The type string itself goes separately to LogEvent below.
            if (!string.IsNullOrEmpty(type))
            {
                eventData.Add(new XElement("Type", eventType));
            }
            if (!string.IsNullOrEmpty(subtype))
            {
                eventData.Add(new XElement("SubType", subtype));
            }
            if (requestData != null)
            {
                eventData.Add(requestData);
            }
            if (extradata != null)
            {
                foreach (Tuple<string, string> kvp in extradata)
                {
                    // Item1 becomes an element name, so a value that is not a valid XML name
                    // throws here, outside the try. XElement also escapes text, so Item2 is
                    // escaped twice in the stored XML, for example "&" becomes "&amp;amp;".
                    eventData.Add(new XElement(kvp.Item1, System.Security.SecurityElement.Escape(kvp.Item2)));
                }
            }

            try
            {
                Service serv = Service.GetService();
                string metadata = "";
                // A failure while collecting machine details is ignored, and metadata stays empty.
                try
                {
                    SystemInfo info = SystemInfo.GetInstance();
                    metadata = new XElement("Data", new XElement("Pc", info.MachineName), new XElement("User", Environment.UserName), new XElement("ClinicalUser", info.ClinicalUsername), info.ToXml()).ToString();
                }
                catch (Exception subex)
                {
                }

                IPractice cli = Service.GetPracticeClient();
                cli.LogEvent(serv.PracticeId, "talveVo", Version.Parse(System.Windows.Forms.Application.ProductVersion).ToString(), subsystem, type, eventData.ToString(), metadata, DateTime.Now, DateTime.Now, 1, 0, null, null);
                Service.ClosePracticeClient(cli);
            }
            catch (FaultException<ParameterFault> fault)
            {
                RLog.Log("ParameterFault: " + fault.ToString());
                return new Status(fault, Status.Codes.WebService_Failure_ParameterFault);
            }
            catch (FaultException<PracticeIdFault> fault)
            {
                RLog.Log("LoginFault: " + fault.ToString());
                Status parentStatus = new Status(fault, Status.Codes.WebService_Failure_LoginFault);
                return new StatusApp(fault, StatusApp.Codes.Practice_ID_Incorrect).Wrap(parentStatus);
            }
            catch (FaultException fault)
            {
                RLog.Log("FaultException: " + fault.ToString());
                return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault)
                .Wrap(new Status(fault, Status.Codes.WebService_Error_SoapFault));
            }
            catch (EndpointNotFoundException fault)
            {
                RLog.Log("EndpointNotFoundException: " + fault.ToString());
                return new StatusApp(fault, StatusApp.Codes.GPR_Server_Problem);
            }
            catch (XmlException ex)
            {
                RLog.Log("XmlException: " + ex.ToString());
            }
            catch (Exception ex)
            {
                RLog.Log("Exception: " + ex.ToString());
                return new Status(ex);
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// This returns at once and does the work on a BackgroundWorker. Errors, and the status
        /// from LogEvent, never reach the caller.
        /// </summary>
        public static void LogUiEventAsync(string type, Dictionary<string, string> extraData = null)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    var systeminfo = SystemInfo.GetInstance();
                    XElement metadata = new XElement("Data", new XElement("Pc", systeminfo.MachineName), new XElement("User", Environment.UserName), new XElement("ClinicalUser", systeminfo.ClinicalUsername), systeminfo.ToXml());
                    StringBuilder xmlParams = new StringBuilder();
                    if (extraData != null && extraData.Count > 0)
                    {
                        xmlParams.Append("<Params>");
                        foreach (var item in extraData)
                        {
                            // Each key is used unescaped as an element name, and only the value is
                            // escaped. Example: {"Id": "7"} becomes <Params><Id>7</Id></Params>.
                            xmlParams.Append("<" + item.Key + ">" + SecurityElement.Escape(item.Value) + "</" + item.Key + ">");
                        }
                        xmlParams.Append("</Params>");
                    }

                    // Example: type "OpenReport" with that Params element gives
                    // "<UIMetadata><OpenReport />", then the Params element, the Data element and
                    // "</UIMetadata>". The XML goes as aText1, and aText2 is null, so LogEvent
                    // adds the machine details a second time.
                    PracticeConfig.LogEvent("Metadata", "UI", string.Format("<UIMetadata><{0} />{1}{2}</UIMetadata>", type, xmlParams.ToString(), metadata));
                }
                catch
                {
                    // suppress thread error
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// This is fire-and-forget: the try covers only creating and starting the worker. LogEvent
        /// catches its own failures, and its Status is dropped.
        /// </summary>
        public static void LogEventAsync(string aType, string aSubType, string aText1 = null, string aText2 = null)
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    LogEvent(aType, aSubType, aText1, aText2);
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                RLog.Log("Exception logging event");
                RLog.Debug(ex.ToString());
            }
        }

        /// <summary>
        /// A null aText2 is replaced with machine and user details, while an empty string is sent
        /// as it is. aType and aSubType fill the slots that LogEventMeta uses for subsystem and
        /// type.
        /// </summary>
        public static Status LogEvent(string aType, string aSubType, string aText1 = null, string aText2 = null)
        {
            try
            {
                Service serv = Service.GetService();
                // Only null triggers the automatic details, so a caller can pass "" to send none.
                if (aText2 == null)
                {
                    try
                    {
                        var systeminfo = SystemInfo.GetInstance();
                        aText2 = new XElement("Data", new XElement("Pc", systeminfo.MachineName), new XElement("User", Environment.UserName), new XElement("ClinicalUser", systeminfo.ClinicalUsername), systeminfo.ToXml()).ToString();
                    }
                    catch (Exception iex)
                    {
                    }
                }
                IPractice cli = Service.GetPracticeClient();
                // Both timestamp arguments use DateTime.Now, which is local time.
                cli.LogEvent(serv.PracticeId, "talveVo", Version.Parse(System.Windows.Forms.Application.ProductVersion).ToString(), aType, aSubType, aText1, aText2, DateTime.Now, DateTime.Now, 0, 0, null, null);
                Service.ClosePracticeClient(cli);
            }
            catch (FaultException<ParameterFault> fault)
            {
                RLog.Log("ParameterFault: " + fault.ToString());
                return new Status(fault, Status.Codes.WebService_Failure_ParameterFault);
            }
            catch (FaultException<PracticeIdFault> fault)
            {
                RLog.Log("LoginFault: " + fault.ToString());
                Status parentStatus = new Status(fault, Status.Codes.WebService_Failure_LoginFault);
                return new StatusApp(fault, StatusApp.Codes.Practice_ID_Incorrect).Wrap(parentStatus);
            }
            catch (FaultException fault)
            {
                RLog.Log("FaultException: " + fault.ToString());
                return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault)
                .Wrap(new Status(fault, Status.Codes.WebService_Error_SoapFault));
            }
            catch (EndpointNotFoundException fault)
            {
                RLog.Log("EndpointNotFoundException: " + fault.ToString());
                return new StatusApp(fault, StatusApp.Codes.GPR_Server_Problem);
            }
            catch (System.Xml.XmlException ex)
            {
                // An XmlException is logged here and falls through to the success return, as in
                // Load and Save.
                RLog.Log("XmlException: " + ex.ToString());
            }
            catch (Exception ex)
            {
                RLog.Log("Exception: " + ex.ToString());
                return new Status(ex);
            }

            return new Status(Status.Results.Success, Status.Codes.Success);
        }
        #endregion
    }
}
