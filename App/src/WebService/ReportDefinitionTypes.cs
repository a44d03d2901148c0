using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Xml;

namespace App.WebService
{
    [DataContract(Name = "PracticeIdFault", Namespace = "http://schemas.datacontract.org/2004/07/TripService")]
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class PracticeIdFault : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        //
        // Summary:
        //     Gets or sets a System.Runtime.Serialization.ExtensionDataObject that contains
        //     data that is not recognized as belonging to the data contract.
        //
        // Returns:
        //     An System.Runtime.Serialization.ExtensionDataObject that enables forward-compatible
        //     data contract scenarios.
        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
        //
        // Summary:
        //     Occurs when a property value changes.
        public event PropertyChangedEventHandler PropertyChanged;
        //
        // Summary:
        //     Notifies clients that a property value has changed.
        //
        // Parameters:
        //   propertyName:
        //     Name of the property used to notify clients.
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
            if (propertyChangedEventHandler == null)
            {
                return;
            }
            propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class Question
    {
        public enum Type
        {
            Freetext,
            Radio,
            Checkbox
        }

        public string Term;
        public string Code;
        public bool Optional;

        public Type QuestionType;
        public List<string> Options;

        public Question()
        {
            QuestionType = Type.Freetext;
            Options = new List<string>();
        }
    }

    /// <summary>
    /// Encapsulates the reasons available for rejection and handles rejection xml snippet generation.
    /// </summary>
    public class RejectionReason
    {
        public class PaymentDetailsWrapper
        {
            public int PaymentFee;
            public bool IsBacs;
            public string Reference;
            public string BankAccountName;
            public string BankAccountNumber;
            public string SortCode;
            public string ChequePayeeName;
        }
        public enum ControlType { Text, Information, InformationNoReject, Radio }
        /// <summary>
        /// Code for rejection.
        /// </summary>
        public int Code;

        public List<string> Options = new List<string>();
        /// <summary>
        /// Code for rejection.
        /// </summary>
        public string Term;
        /// <summary>
        /// Human readable prompt for rejection.
        /// </summary>
        public string DisplayTerm;
        /// <summary>
        /// Human readable details for rejection.
        /// </summary>
        public string DisplayDetails = string.Empty;

        public string ExtraDisplayDetails = string.Empty;
        /// <summary>
        /// Kind of control used to present the rejection.
        /// </summary>
        public ControlType Type;

        /// <summary>
        /// Indicates if a text box should be displayed.
        /// </summary>
        public bool AllowFreeText;

        /// <summary>
        /// Indicates if a text box can be empty upon submission.
        /// </summary>
        public bool AllowEmptyText;

        /// <summary>
        /// Indicates if payment details fragment should be inserted on export.
        /// Always returns true for Request Early Payment.
        /// </summary>
        public bool SendPaymentDetails
        {
            get { return this.iSendPaymentDetails || this.Code == 4; }
            set { this.iSendPaymentDetails = value; }
        }

        private bool iSendPaymentDetails;

        public PaymentDetailsWrapper PaymentDetails { get; set; }

        public int NewPaymentValue
        {
            get { return this.iNewPaymentValue; }
            set { this.iNewPaymentValue = value; }
        }

        private int iNewPaymentValue;

        /// <summary>
        /// Free text provided by user during rejection.
        /// </summary>
        public string FreeText;

        /// <summary>
        /// Gets if the rejection is required for information
        /// </summary>
        public bool IsInformationRejection { get { return this.Type == ControlType.Information || this.Type == ControlType.InformationNoReject; } }

        /// <summary>
        /// All possible rejection reasons.
        /// <param name="aRequest">Request to query for definition specific rejections.</param>
        /// </summary>
        public static RejectionReason[] AllRejectionReasons(Request aRequest = null)
        {
            List<RejectionReason> results = new List<RejectionReason>
            {
                new RejectionReason(1, "QueryRegistration", "Query Patient Registration *", true, false, ControlType.Text),
                new RejectionReason(2, "NoRecordFound", "No available records", true, true, ControlType.Text),
                new RejectionReason(3, "ConsentRevoked", "Patient Consent Revoked", true, true, ControlType.Text)
            };

            if (aRequest != null && aRequest.Definition.EnablePrepayment)
            {
                RejectionReason rejectEarlyPayment = new RejectionReason(4, "RequestPrepayment", "Request Early Payment", false, false, ControlType.InformationNoReject);
                rejectEarlyPayment.DisplayDetails = "<br>" + ResourceManager.GetResourceString("rejection_prepayment_message");
                rejectEarlyPayment.Type = ControlType.InformationNoReject;
                results.Add(rejectEarlyPayment);
            }
            else
            {
                results.Add(new RejectionReason(4, "RequestPrepayment", "Request Early Payment", false, true, ControlType.Text));
            }

            results.Add(new RejectionReason(5, "SendPaperRequest", "Please send paper request *", true, false, ControlType.Text));
            results.Add(new RejectionReason(6, "Other", "Other *", true, false, ControlType.Text));

            return results.ToArray();
        }

        /// <summary>
        /// Gets the rejection reason for the given numeric code.
        /// </summary>
        /// <param name="aCode"></param>
        /// <returns></returns>
        public static RejectionReason FromCode(int aCode)
        {
            foreach (RejectionReason reason in AllRejectionReasons())
            {
                if (reason.Code == aCode)
                {
                    return new RejectionReason(reason);
                }
            }
            throw new ArgumentOutOfRangeException("RejectionReason.FromCode called with invalid code \"" + aCode + "\"");
        }

        public RejectionReason()
        {
            
        }
        public RejectionReason(RejectionReason reason)
        {
            this.Code = reason.Code;
            this.Term = reason.Term;
            this.FreeText = reason.FreeText;
            this.AllowFreeText = reason.AllowFreeText;
            this.AllowEmptyText = reason.AllowEmptyText;
            this.Type = reason.Type;
            this.DisplayTerm = reason.DisplayTerm;
            this.DisplayDetails = reason.DisplayDetails;
            this.SendPaymentDetails = reason.SendPaymentDetails;
            this.Options = new List<string>();
            this.Options.AddRange(reason.Options.ToArray());
            this.ExtraDisplayDetails = reason.ExtraDisplayDetails;
        }
        protected RejectionReason(int aCode, string aTerm, string aDisplayTerm, bool aAllowFreeText, bool aAllowEmptyFreeText, ControlType type)
        {
            this.Code = aCode;
            this.Term = aTerm;
            this.DisplayTerm = aDisplayTerm;
            this.AllowFreeText = aAllowFreeText;
            this.AllowEmptyText = aAllowEmptyFreeText;
            this.Type = type;

            if (ResourceManager.ResourceExists(String.Format("rejection_details_{0}", aCode)))
            {
                this.DisplayDetails = ResourceManager.GetResourceString(String.Format("rejection_details_{0}", aCode));
            }
        }

        /// <summary>
        /// Gets an XML fragment representing the rejection
        /// </summary>
        /// <returns></returns>
        public string ToXml(int aPayment = 0, string reference = "")
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("<RequestRejection>");
            sb.AppendFormat("  <RejectCode>{0}</RejectCode>", this.Code);
            sb.AppendFormat("  <RejectReason>{0}</RejectReason>", SecurityElement.Escape(this.Term));

            if (this.AllowFreeText || !String.IsNullOrEmpty(this.FreeText))
            {
                sb.AppendFormat("  <Comments>{0}</Comments>", SecurityElement.Escape(this.FreeText));
            }

            if (this.SendPaymentDetails)
            {
                PaymentDetailsWrapper reasonDetails = null;
                if (this.PaymentDetails == null)
                {
                    reasonDetails = new PaymentDetailsWrapper
                    {
                        PaymentFee = aPayment,
                        IsBacs = PracticeConfig.IsBacs,
                        BankAccountName = PracticeConfig.BankAccountName,
                        BankAccountNumber = PracticeConfig.AccountNumber,
                        SortCode = PracticeConfig.SortCode,
                        ChequePayeeName = PracticeConfig.ChequePayeeName,
                        Reference = PracticeConfig.PaymentReference
                    };
                }
                else
                {
                    reasonDetails = this.PaymentDetails;
                }

                sb.AppendFormat("  <PaymentFee>{0}</PaymentFee>", aPayment);
                sb.AppendFormat("  <PaymentMethod>{0}</PaymentMethod>", reasonDetails.IsBacs ? "BACS" : "Cheque");
                sb.AppendFormat("  <GPSurgeryReference>{0}</GPSurgeryReference>", String.IsNullOrEmpty(reference)?SecurityElement.Escape(reasonDetails.Reference):SecurityElement.Escape(reference));
                sb.AppendFormat("  <BankAccountName>{0}</BankAccountName>", SecurityElement.Escape(reasonDetails.BankAccountName));
                sb.AppendFormat("  <BankAccountNumber>{0}</BankAccountNumber>", SecurityElement.Escape(reasonDetails.BankAccountNumber));
                sb.AppendFormat("  <BankAccountSortcode>{0}</BankAccountSortcode>", SecurityElement.Escape(reasonDetails.SortCode));
                sb.AppendFormat("  <ChequePayeeName>{0}</ChequePayeeName>", SecurityElement.Escape(reasonDetails.ChequePayeeName));

                XmlNode surgeryDetailsNode = ExtractCore.Utility.Xml.ParseDocument(TripThread.CreateAsyncClinicalSystem().GetPracticeDetailsSync().ToXml()).SelectSingleNode("//Surgery");
                sb.Append(surgeryDetailsNode.OuterXml);
            }

            sb.AppendFormat("</RequestRejection>");
            return sb.ToString();
        }

        public override string ToString()
        {
            return this.DisplayTerm;
        }
    }

    public class Code
    {
        public string READ2;

        public string SNOMED;

        public int Range;


        public Code()
        {

        }
    }

    public class SearchCriteria
    {
        public string Value;

        public bool IsRegex;

        public System.Text.RegularExpressions.Regex CompiledValue;
    }

    public class Subsection
    {
        public string UID;

        public string Description;

        public int Range;

        public int MinAge;

        public int MaxCt;

        public bool ReverseSort;

        public Section Parent;
        public List<Code> Codes = new List<Code>();
        public List<SearchCriteria> SearchCriterias = new List<SearchCriteria>();

        public DataType Type = DataType.NotSet;

        public List<Question> Questions = new List<Question>();
    }

    public class Section
    {
        public string UID;

        public string Name;

        public string Description;

        public int Range;

        public int MinAge;

        public bool CodeOnly;

        public ReportDefinition Parent;

        public TriggerDefinition TriggerDefinition;

        public List<Subsection> Subsections = new List<Subsection>();

        public DataType Type = DataType.NotSet;

        public bool OnlyNonExported;
    }

    public class Trigger
    {
        public override string ToString()
        {
            return string.Format(@"Trigger {0}, from {1} to {2}", TriggerDefinition.Type.ToString(), From.ToShortDateString(), To.ToShortDateString());
        }
        public DateTime From;

        public DateTime To;

        public TriggerDefinition TriggerDefinition;
    }

    public class TriggerDefinition
    {
        public TriggerType Type;

        public int ForwardRange;

        public int BackwardRange;

        public DataType DataType;
    }

    public class RenderingSettings
    {
        public string PrimaryXsltUrl = string.Empty;

        public string AttachmentXsltUrl = string.Empty;

        public bool UseSplitRendering;

        public bool UseXsltForNoAttachments;

        public string NoAttachmentXsltUrl = string.Empty;

        public string PdfHeaderText = string.Empty;
    }

    public class ReportDefinitionTile
    {
        public string Title;
        public string Description;
        public string ImageBase64;
        public Color BackgroundColor;
        public bool Enabled;
        public bool Visible;

        public ReportDefinition Definition;
    }

    public class InteractiveReportData
    {
        public string HtmlUrl = string.Empty;

        public bool UiEnableNativeButtons;

        public bool OpenReportAfterSave;

        public App.Reports.InteractiveReportRenderTemplate MainTemplate = new App.Reports.InteractiveReportRenderTemplate();

        public string AttachmentTemplateUrl = string.Empty;

        public List<App.Reports.InteractiveReportRenderTemplate> ExtraTemplates = new List<Reports.InteractiveReportRenderTemplate>();

        public List<RedactionDictionaryCategory> DefaultRedactionCategories = new List<RedactionDictionaryCategory>();
    }

    public class CreateReportUiData
    {
        public string ImageResourceName = string.Empty;

        public bool EnableRedactionOptions = true;

        public bool EnableWriteback;

        public string DialogContent = string.Empty;

        public string DialogTitle = string.Empty;

        public string ConsentTitle = string.Empty;

        public bool DisplayImportAttachments = true;

        public bool ImportAttachmentsDefault = true;

        public bool EnablePatientReview = true;

        public string NotificationText = "";

        public String NotificationTextExpiry = "";

        public bool EnableFeeNegotiation = true;

        public string WritebackTerm = "";

        public string WritebackCodeRead2 = "";

        public string WritebackCodeSnomed = "";

        public string WritebackFreetextLabel = "Freetext";

        public string WritebackPrefix = "";
    }

    public class FilterSettings
    {
        public bool Enabled;

        public string DialogTitle = string.Empty;

        public string DialogDesc = string.Empty;

        public string DialogTypes = string.Empty;

        public string ButtonText = string.Empty;
    }

    public class ReportDefinitionStubView
    {
        ReportDefinition _reportDefinition;
        public ReportDefinitionStubView(ReportDefinition def)
        {
            _reportDefinition = def;
        }

        public string Name
        {
            get
            {
                return _reportDefinition.Type;
            }
        }

        public string RawType
        {
            get
            {
                return _reportDefinition.RawType;
            }
        }

        public string Description
        {
            get
            {
                return _reportDefinition.Description;
            }
        }

        public string Logo
        {
            get
            {
                return _reportDefinition.Logo;
            }
        }

        public bool IsSupported
        {
            get
            {
                return _reportDefinition.IsSupported;
            }
        }

        public string FilterType
        {
            get
            {
                return _reportDefinition.FilterType;
            }
        }


        public bool FixedFee
        {
            get
            {
                return _reportDefinition.IsFixedFee;
            }
        }

        public string FixedFeeText
        {
            get
            {
                return _reportDefinition.FixedFeeText;
            }
        }

        public bool EnablePrepayment
        {
            get
            {
                return _reportDefinition.EnablePrepayment;
            }
        }

        public bool DisablePayment
        {
            get
            {
                return _reportDefinition.DisablePayment;
            }
        }


        public string ListType
        {
            get
            {
                return _reportDefinition.ListType;
            }
        }
    }
}
