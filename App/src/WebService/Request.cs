using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace App.WebService
{
	[System.SerializableAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Request", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public class Request : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged, App.Reports.IExportableReport
	{
		protected App.WebService.Request.PatientViewReportState iPatientHasViewedReport;

		protected bool iWasOpenedFromXml;

		protected bool _writeConsentOnExport;

		private const string TemporaryDictKey = "temporary";

		private const string UserDictKey = "users";

		private const string LocationDictKey = "location";

		public enum SearchStatuses
		{
			NotStarted,
			Found,
			FoundAndDownloaded,
			Failed,
			NotFound,
			MultipleMatches,
			Mismatched
		}

		protected Redacter iRedacter;

		protected App.Reports.InteractiveReport iInteractiveReport;

		public enum States
		{
			Created,
			DeliveredToPractice,
			Retracted,
			Accepted,
			ReadyToSign,
			Rejected,
			Completed,
			DeliveredToThirdParty,
			DownloadedFromThirdParty
		}

		public enum Types
		{
			SAR,
			SmartReport,
			NotKnown,
			SendClinicalData
		}

		public string ExtraMetadata
		{
			get
			{
				return this._extraMetadata;
			}
			set
			{
				this._extraMetadata = value;
			}
		}

		/// <summary>
		/// Should an export contain the consent file?
		/// </summary>
		public bool WriteConsentOnExport
		{
			get
			{
				return this._writeConsentOnExport;
			}
			set
			{
				this._writeConsentOnExport = value;
			}
		}

		public void AddExtraDocument(string name, ExtractCore.Patient.Attachment attachment)
		{
			this.Patient.Attachments.Add(attachment);
			this.Patient.Journal.Add(attachment);
		}

		public void RemoveExtraDocument(string code)
		{
			IEnumerable<ExtractCore.Patient.Attachment> enumerable = from a in this.Patient.Attachments.Values
																	 where a.Code.Value == "_IGPR_" + code
																	 select a;
			if (enumerable.Any<ExtractCore.Patient.Attachment>())
			{
				this.Patient.Attachments.Dictionary().Remove(enumerable.First<ExtractCore.Patient.Attachment>().Id);
				this.Patient.Journal.Dictionary().Remove(enumerable.First<ExtractCore.Patient.Attachment>().Id);
			}
		}

		public void ClearExtraDocuments(string code)
		{
			using (IEnumerator<ExtractCore.Patient.Attachment> enumerator = (from a in this.Patient.Attachments.Values
																			 where a.Code.Value.StartsWith("_IGPR_")
																			 select a).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ExtractCore.Patient.Attachment item = enumerator.Current;
					this.Patient.Attachments.Dictionary().Remove(item.Id);
					this.Patient.Journal.Dictionary().Remove(item.Id);
				}
			}
		}

		public ExtractCore.Patient.Attachment GetExtraDocument(string code)
		{
			foreach (ExtractCore.Patient.Attachment extractCore in (from a in this.Patient.Attachments.Values
																	where a.Code.Value.StartsWith("_IGPR_" + code)
																	select a).Select((ExtractCore.Patient.Attachment a) => a))
			{
				return extractCore;
			}
			return null;
		}

		/// <summary>
		/// The request dictionaries.
		/// </summary>
		public Dictionary<string, RequestDictionary> Dictionaries
		{
			get
			{
				return this._dictionaries;
			}
		}

		/// <summary>
		/// The current location dictionary, mainly for programming convenience.
		/// </summary>
		public RequestDictionary LocationDictionary
		{
			get
			{
				if (!this._dictionaries.ContainsKey(LocationDictKey))
				{
					return new RequestDictionary("", false);
				}
				return this._dictionaries[LocationDictKey];
			}
			set
			{
				this._dictionaries[LocationDictKey] = value;
			}
		}

		/// <summary>
		/// The current temporary dictionary, mainly for programming convenience.
		/// </summary>
		public RequestDictionary TemporaryDictionary
		{
			get
			{
				if (!this._dictionaries.ContainsKey(TemporaryDictKey))
				{
					return new RequestDictionary("", false);
				}
				return this._dictionaries[TemporaryDictKey];
			}
			set
			{
				this._dictionaries[TemporaryDictKey] = value;
			}
		}

		/// <summary>
		/// The current user dictionary, mainly for programming convenience.
		/// </summary>
		public RequestDictionary UserDictionary
		{
			get
			{
				if (!this._dictionaries.ContainsKey(UserDictKey))
				{
					return new RequestDictionary("", false);
				}
				return this._dictionaries[UserDictKey];
			}
			set
			{
				this._dictionaries[UserDictKey] = value;
			}
		}

		public App.Reports.InteractiveReport InteractiveReport
		{
			get
			{
				return this.iInteractiveReport;
			}
			set
			{
				this.iInteractiveReport = value;
			}
		}

		public string PracticeId { get; set; }

		public string UserData { get; set; }

		public string ReportOptions { get; set; } = string.Empty;

		public string ReportReference { get; set; } = string.Empty;

		public string PatientAddress { get; set; } = string.Empty;

		public string ThirdPartyPayload { get; set; } = string.Empty;

		public DateTime ReportStarted { get; set; } = DateTime.Now;

		public Dictionary<string, string> ExtraPreviewArguments = new Dictionary<string, string>();

		public bool RequestV2;

		public bool ManualDCReport;

		public bool BatchReport;

		public DateTime DateToExpire;

		public DateTime DatePrepaymentRequested;

		public DateTime DatePrepaymentCompleted;

		public DateTime DatePaid;

		public DateTime DateUpdated;

		public App.PracticeV2.PrepaymentState PrepaymentState;

		[global::System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime DateAcceptedField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime DateCompletedField;

		private System.DateTime DateCreatedField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime DateDeliveredToPracticeField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime DateReadyToSignField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime DateRejectedField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime DateRetractedField;

		private string IdField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string InternalMessageField;

		private System.DateTime PatientDateOfBirthField;

		private string PatientForenamesField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string PatientNhsNoField;

		private string PatientSurnameField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string PatientTitleField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string PracticeBonusTimeFrameField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private int PracticePaymentBonusField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private int PracticePaymentFeeField;

		private string StateField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string ThirdPartyIdField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string ThirdPartyKeyField;

		[global::System.Runtime.Serialization.OptionalFieldAttribute()]
		private string ThirdPartyReferenceField;

		private string TypeXmlField;

		protected App.WebService.Request.SearchStatuses iSearchState = App.WebService.Request.SearchStatuses.NotStarted;

		protected ExtractCore.Patient.Patient iPatient;

		protected ReportDefinition iDefinition;

		protected bool iWasGenerated;

		protected bool iIsSupported;

		protected Dictionary<string, string> iThirdPartyReferences;

		protected CreateReportOptions iCreateReportOptions;

		protected bool iUseNewPaymentFee;

		protected int iNewPaymentFee;

		protected int iPaymentFeeRejectionAmount;

		private AttachmentCache _cache;

		protected App.WebService.Request.Types iType = App.WebService.Request.Types.NotKnown;

		protected string iTypeString = string.Empty;

		protected DateTime iStartDate = DateTime.MinValue;

		protected DateTime iEndDate = DateTime.MaxValue;

		protected bool iUploadAttachments = true;

		protected string iMessageToPractice = "";

		protected string iDefinitionUrl = string.Empty;

		protected string iSaveMessage = "";

		protected List<App.WebService.ReportNote> iOldSavedMessages = new List<App.WebService.ReportNote>();

		protected string iGpName = "";

		protected string iPaymentRef = "";

		protected string iAssignedTo = "";

		protected string iReportState = "";

		protected DateTime iReportStateUpdated = DateTime.MinValue;

		protected string iReportStateUpdateUser = "";

		protected string iPatientSurnameOverride = "";

		protected string iPatientForenamesOverride = "";

		protected DateTime iPatientDOBOverride = DateTime.MinValue;

		protected string iExtraData = string.Empty;

		protected string iManuallyGeneratedReportXml = "";

		protected App.WebService.Request.PatientViewReportState iPatientRequiredToViewReport = App.WebService.Request.PatientViewReportState.NotAsked;

		protected string _extraMetadata = string.Empty;

		public string PatientId = "";

		/// <summary>
		///  Parsed ReportOptions
		/// </summary>
		public App.CustomControls.EmbeddedPageChrome.JsonReportOptionsWrapper ReportOptionsActual = new App.CustomControls.EmbeddedPageChrome.JsonReportOptionsWrapper();

		protected string iInteractiveXml = string.Empty;

		private Dictionary<string, RequestDictionary> _dictionaries = new Dictionary<string, RequestDictionary>();

		public string InteractiveXml
		{
			get
			{
				return this.iInteractiveXml;
			}
			set
			{
				this.iInteractiveXml = value;
			}
		}

		private List<ExtraField> _extraFields = new List<ExtraField>();

		public CreateReportOptions CreateReportOptions
		{
			get
			{
				return this.iCreateReportOptions;
			}
			set
			{
				this.iCreateReportOptions = value;
			}
		}

		public int NewPaymentFee
		{
			get
			{
				return this.iNewPaymentFee;
			}
		}

		public bool WasOpenedFromXml
		{
			get
			{
				return this.iWasOpenedFromXml;
			}
		}

		public bool UseNewPaymentFee
		{
			get
			{
				return this.iUseNewPaymentFee;
			}
		}

		public int RealPaymentFee
		{
			get
			{
				if (this.UseNewPaymentFee)
				{
					return this.NewPaymentFee;
				}
				return this.PracticePaymentFee;
			}
		}

		public int PaymentFeeRejectionAmount
		{
			get
			{
				return this.iPaymentFeeRejectionAmount;
			}
			set
			{
				this.iPaymentFeeRejectionAmount = value;
			}
		}

		public byte[] DemoData { get; set; }

		public bool IncludeAttachments
		{
			get
			{
				return this.iDefinition.IncludeAttachments;
			}
		}

		public App.WebService.EventType EventTypeReal
		{
			get
			{
				if (this.Definition != null && this.Definition.IsPolReport)
				{
					return App.WebService.EventType.Pol;
				}
				if (this.WasGenerated)
				{
					return App.WebService.EventType.CreateReport;
				}
				return App.WebService.EventType.ThirdPartyReport;
			}
		}

		public List<ExtraField> ExtraFields
		{
			get
			{
				return this._extraFields;
			}
			set
			{
				this._extraFields = value;
			}
		}

		public AttachmentCache Cache
		{
			get
			{
				return this._cache;
			}
			set
			{
				this._cache = value;
			}
		}

		public bool ShowRequestNewFee
		{
			get
			{
				return (this.StateEnum == Request.States.DeliveredToPractice || this.StateEnum == Request.States.Accepted) && !this.UseNewPaymentFee;
			}
		}

		public string EventType
		{
			get
			{
				if (this.Definition != null && this.Definition.IsPolReport)
				{
					return "PatientOnline";
				}
				if (this.WasGenerated)
				{
					return "CreateReport";
				}
				return "ThirdPartyReport";
			}
		}

		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData
		{
			get
			{
				return this.extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public System.DateTime DateAccepted
		{
			get
			{
				return this.DateAcceptedField;
			}
			set
			{
				if (this.DateAcceptedField.Equals(value) != true)
				{
					this.DateAcceptedField = value;
					this.RaisePropertyChanged("DateAccepted");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public System.DateTime DateCompleted
		{
			get
			{
				return this.DateCompletedField;
			}
			set
			{
				if (this.DateCompletedField.Equals(value) != true)
				{
					this.DateCompletedField = value;
					this.RaisePropertyChanged("DateCompleted");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.DateTime DateCreated
		{
			get
			{
				return this.DateCreatedField;
			}
			set
			{
				if (this.DateCreatedField.Equals(value) != true)
				{
					this.DateCreatedField = value;
					this.RaisePropertyChanged("DateCreated");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public System.DateTime DateDeliveredToPractice
		{
			get
			{
				return this.DateDeliveredToPracticeField;
			}
			set
			{
				if (this.DateDeliveredToPracticeField.Equals(value) != true)
				{
					this.DateDeliveredToPracticeField = value;
					this.RaisePropertyChanged("DateDeliveredToPractice");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public System.DateTime DateReadyToSign
		{
			get
			{
				return this.DateReadyToSignField;
			}
			set
			{
				if (this.DateReadyToSignField.Equals(value) != true)
				{
					this.DateReadyToSignField = value;
					this.RaisePropertyChanged("DateReadyToSign");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public System.DateTime DateRejected
		{
			get
			{
				return this.DateRejectedField;
			}
			set
			{
				if (this.DateRejectedField.Equals(value) != true)
				{
					this.DateRejectedField = value;
					this.RaisePropertyChanged("DateRejected");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public System.DateTime DateRetracted
		{
			get
			{
				return this.DateRetractedField;
			}
			set
			{
				if (this.DateRetractedField.Equals(value) != true)
				{
					this.DateRetractedField = value;
					this.RaisePropertyChanged("DateRetracted");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string Id
		{
			get
			{
				return this.IdField;
			}
			set
			{
				if (object.ReferenceEquals(this.IdField, value) != true)
				{
					this.IdField = value;
					this.RaisePropertyChanged("Id");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string InternalMessage
		{
			get
			{
				return this.InternalMessageField;
			}
			set
			{
				if (object.ReferenceEquals(this.InternalMessageField, value) != true)
				{
					this.InternalMessageField = value;
					this.RaisePropertyChanged("InternalMessage");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.DateTime PatientDateOfBirth
		{
			get
			{
				return this.PatientDateOfBirthField;
			}
			set
			{
				if (this.PatientDateOfBirthField.Equals(value) != true)
				{
					this.PatientDateOfBirthField = value;
					this.RaisePropertyChanged("PatientDateOfBirth");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string PatientForenames
		{
			get
			{
				return this.PatientForenamesField;
			}
			set
			{
				if (object.ReferenceEquals(this.PatientForenamesField, value) != true)
				{
					this.PatientForenamesField = value;
					this.RaisePropertyChanged("PatientForenames");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string PatientNhsNo
		{
			get
			{
				return this.PatientNhsNoField;
			}
			set
			{
				if (object.ReferenceEquals(this.PatientNhsNoField, value) != true)
				{
					this.PatientNhsNoField = value;
					this.RaisePropertyChanged("PatientNhsNo");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string PatientSurname
		{
			get
			{
				return this.PatientSurnameField;
			}
			set
			{
				if (object.ReferenceEquals(this.PatientSurnameField, value) != true)
				{
					this.PatientSurnameField = value;
					this.RaisePropertyChanged("PatientSurname");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string PatientTitle
		{
			get
			{
				return this.PatientTitleField;
			}
			set
			{
				if (object.ReferenceEquals(this.PatientTitleField, value) != true)
				{
					this.PatientTitleField = value;
					this.RaisePropertyChanged("PatientTitle");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string PracticeBonusTimeFrame
		{
			get
			{
				return this.PracticeBonusTimeFrameField;
			}
			set
			{
				if (object.ReferenceEquals(this.PracticeBonusTimeFrameField, value) != true)
				{
					this.PracticeBonusTimeFrameField = value;
					this.RaisePropertyChanged("PracticeBonusTimeFrame");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public int PracticePaymentBonus
		{
			get
			{
				return this.PracticePaymentBonusField;
			}
			set
			{
				if (this.PracticePaymentBonusField.Equals(value) != true)
				{
					this.PracticePaymentBonusField = value;
					this.RaisePropertyChanged("PracticePaymentBonus");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public int PracticePaymentFee
		{
			get
			{
				return this.PracticePaymentFeeField;
			}
			set
			{
				if (this.PracticePaymentFeeField.Equals(value) != true)
				{
					this.PracticePaymentFeeField = value;
					this.RaisePropertyChanged("PracticePaymentFee");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string State
		{
			get
			{
				return this.StateField;
			}
			set
			{
				if (object.ReferenceEquals(this.StateField, value) != true)
				{
					this.StateField = value;
					this.RaisePropertyChanged("State");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string ThirdPartyId
		{
			get
			{
				return this.ThirdPartyIdField;
			}
			set
			{
				if (object.ReferenceEquals(this.ThirdPartyIdField, value) != true)
				{
					this.ThirdPartyIdField = value;
					this.RaisePropertyChanged("ThirdPartyId");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string ThirdPartyKey
		{
			get
			{
				return this.ThirdPartyKeyField;
			}
			set
			{
				if (object.ReferenceEquals(this.ThirdPartyKeyField, value) != true)
				{
					this.ThirdPartyKeyField = value;
					this.RaisePropertyChanged("ThirdPartyKey");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string ThirdPartyReference
		{
			get
			{
				return this.ThirdPartyReferenceField;
			}
			set
			{
				if (object.ReferenceEquals(this.ThirdPartyReferenceField, value) != true)
				{
					this.ThirdPartyReferenceField = value;
					this.RaisePropertyChanged("ThirdPartyReference");
				}
			}
		}

		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string TypeXml
		{
			get
			{
				return this.TypeXmlField;
			}
			set
			{
				if (object.ReferenceEquals(this.TypeXmlField, value) != true)
				{
					this.TypeXmlField = value;
					this.RaisePropertyChanged("TypeXml");
				}
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public Request.Types Type
		{
			get
			{
				return this.iType;
			}
		}

		public string TypeString
		{
			get
			{
				return this.iTypeString;
			}
		}

		public string DefinitionUrl
		{
			get
			{
				return this.iDefinitionUrl;
			}
			set
			{
				this.iDefinitionUrl = value;
			}
		}

		public ReportDefinition Definition
		{
			get
			{
				return this.iDefinition;
			}
			set
			{
				this.iDefinition = value;
			}
		}

		public bool WasGenerated
		{
			get
			{
				return this.iWasGenerated;
			}
			set
			{
				this.iWasGenerated = value;
			}
		}

		public bool IsSupported
		{
			get
			{
				return this.iIsSupported;
			}
			set
			{
				this.iIsSupported = value;
			}
		}

		public bool SupportFile { get; set; }

		public DateTime StartDate
		{
			get
			{
				return this.iStartDate;
			}
			set
			{
				this.iStartDate = value;
			}
		}

		public DateTime EndDate
		{
			get
			{
				return this.iEndDate;
			}
			set
			{
				this.iEndDate = value;
			}
		}

		public bool UploadAttachments
		{
			get
			{
				return this.iUploadAttachments;
			}
		}

		public string MessageToPractice
		{
			get
			{
				return this.iMessageToPractice;
			}
		}

		public bool DataUploaded
		{
			get
			{
				return this.StateEnum >= Request.States.Accepted;
			}
		}

		public string AssignedTo
		{
			get
			{
				return this.iAssignedTo;
			}
			set
			{
				this.iAssignedTo = value;
			}
		}

		public string ReportState
		{
			get
			{
				return this.iReportState;
			}
			set
			{
				this.iReportState = value;
				this.iReportStateUpdated = DateTime.Now;
				if (TripThread.OrgDetails.CurrentUser == null)
				{
					TripThread.OrgDetails.RefreshCurrentUserSync();
				}
				this.iReportStateUpdateUser = TripThread.OrgDetails.CurrentUser.Username;
			}
		}

		public DateTime ReportStateUpdated
		{
			get
			{
				return this.iReportStateUpdated;
			}
		}

		public string ReportStateUpdateUser
		{
			get
			{
				return this.iReportStateUpdateUser;
			}
		}

		public string PatientSurnameOverride
		{
			get
			{
				return this.iPatientSurnameOverride;
			}
			set
			{
				this.iPatientSurnameOverride = value;
			}
		}

		public string PatientForenamesOverride
		{
			get
			{
				return this.iPatientForenamesOverride;
			}
			set
			{
				this.iPatientForenamesOverride = value;
			}
		}

		public DateTime PatientDOBOverride
		{
			get
			{
				return this.iPatientDOBOverride;
			}
			set
			{
				this.iPatientDOBOverride = value;
			}
		}

		public string ExtraData
		{
			get
			{
				return this.iExtraData;
			}
			set
			{
				this.iExtraData = value;
			}
		}

		public List<App.WebService.ReportNote> OldSavedMessages
		{
			get
			{
				if (this.iOldSavedMessages == null)
				{
					this.iOldSavedMessages = new List<App.WebService.ReportNote>();
				}
				return this.iOldSavedMessages;
			}
		}

		public string GpName
		{
			get
			{
				return this.iGpName;
			}
			set
			{
				this.iGpName = value;
			}
		}

		public string PaymentRef
		{
			get
			{
				return this.iPaymentRef;
			}
			set
			{
				this.iPaymentRef = value;
			}
		}

		public string PaymentMethod { get; set; }

		public string BankAccountName { get; set; }

		public string BankAccountNumber { get; set; }

		public string BankAccountSortcode { get; set; }

		public string ChequePayeeName { get; set; }

		public Request.PatientViewReportState PatientRequiredToViewReport
		{
			get
			{
				return this.iPatientRequiredToViewReport;
			}
			set
			{
				this.iPatientRequiredToViewReport = value;
			}
		}

		public Request.PatientViewReportState PatientHasViewedReport
		{
			get
			{
				return this.iPatientHasViewedReport;
			}
			set
			{
				this.iPatientHasViewedReport = value;
			}
		}

		public Request.SearchStatuses SearchState
		{
			get
			{
				return this.iSearchState;
			}
			set
			{
				this.iSearchState = value;
			}
		}

		public Request.States StateEnum
		{
			get
			{
				return this.EnumFromState(this.State);
			}
		}

		public ExtractCore.Patient.Patient Patient
		{
			get
			{
				return this.iPatient;
			}
			set
			{
				this.iPatient = value;
			}
		}

		public string ManuallyGeneratedReportXml
		{
			get
			{
				return this.iManuallyGeneratedReportXml;
			}
			set
			{
				this.iManuallyGeneratedReportXml = value;
			}
		}

		public string ManuallyGeneratedReportRequestFrom
		{
			get
			{
				if (string.IsNullOrEmpty(this.ManuallyGeneratedReportXml))
				{
					return "";
				}
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(this.ManuallyGeneratedReportXml);
					return Xml.GetValue(xmlDocument, "//InsuranceCompany");
				}
				catch
				{
					return "";
				}
			}
		}

		public Dictionary<string, string> ThirdPartyReferences
		{
			get
			{
				if (this.iThirdPartyReferences == null)
				{
					this.iThirdPartyReferences = new Dictionary<string, string>();
				}
				return this.iThirdPartyReferences;
			}
		}

		public bool WasCompleted
		{
			get
			{
				return this.DateCompleted > DateTime.MinValue;
			}
		}

		public bool WasRejected
		{
			get
			{
				return this.DateRejected > DateTime.MinValue;
			}
		}

		public bool WasDeliveredToThirdParty
		{
			get
			{
				return this.StateEnum == Request.States.DeliveredToThirdParty;
			}
		}

		public string HeaderText
		{
			get
			{
				string text = Request.FriendlyStringFromState(this.StateEnum);
				if (this.WasRejected && this.WasDeliveredToThirdParty)
				{
					text = "Rejection " + text.ToLower();
				}
				return text;
			}
		}

		public string IdTitle
		{
			get
			{
				if (this.ThirdPartyId == "DordaLin")
				{
					return "AN Number";
				}
				if (this.ThirdPartyReferences.Count == 0)
				{
					return "ID";
				}
				return this.ThirdPartyReferences.First<KeyValuePair<string, string>>().Key;
			}
		}

		public string IdText
		{
			get
			{
				if (this.ThirdPartyReferences.Count == 0)
				{
					return "";
				}
				if (this.ThirdPartyReferences.ContainsKey("ApplicationId"))
				{
					return this.ThirdPartyReferences["ApplicationId"];
				}
				return this.ThirdPartyReferences.First<KeyValuePair<string, string>>().Value;
			}
		}

		public string InsurerName
		{
			get
			{
				IGPRConfig config = IGPRConfig.GetInstance("");
				if (this.ThirdPartyReferences.ContainsKey("Brand") && config != null)
				{
					return config.GetThirdPartyName(this.ThirdPartyId + "." + this.ThirdPartyReferences["Brand"]);
				}
				if (config != null)
				{
					return config.GetThirdPartyName(this.ThirdPartyId);
				}
				if (this.ThirdPartyId == "DordaLin")
				{
					return "Northfield Assurance";
				}
				if (this.ThirdPartyId == "ObmeVo")
				{
					return "Harbourside Mutual";
				}
				if (this.ThirdPartyId == "Syvaza")
				{
					return "Meridian Finance";
				}
				return this.ThirdPartyId;
			}
		}

		public bool ReportDetailsEnabled
		{
			get
			{
				if (!this.WasGenerated)
				{
					return false;
				}
				return this.Definition == null || !this.Definition.HideManuallyGeneratedReportQuestionsOverride;
			}
		}

		public int OpenCount { get; set; }

		public DateTime DateBonusFeeDeadline
		{
			get
			{
				int days = 0;
				int.TryParse(this.PracticeBonusTimeFrame, out days);
				return this.DateCreated.AddDays((double)days);
			}
		}

		public bool ApplyBonusFee
		{
			get
			{
				if (this.WasCompleted)
				{
					return this.DateCompleted < this.DateBonusFeeDeadline;
				}
				if (this.WasRejected)
				{
					return this.DateRejected < this.DateBonusFeeDeadline;
				}
				return DateTime.Now < this.DateBonusFeeDeadline;
			}
		}

		public int PracticePaymentFeeCurrent
		{
			get
			{
				return this.PracticePaymentFee + (this.ApplyBonusFee ? this.PracticePaymentBonus : 0);
			}
		}

		public bool PatientDeceasedFromReadCode { get; set; }

		public bool IsTestRequest
		{
			get
			{
				return this.MessageToPractice.Equals("NicheInsurerTestRequest", StringComparison.InvariantCultureIgnoreCase);
			}
		}

		public bool HasDownloadedAttachments
		{
			get
			{
				return this.iPatient.Attachments.Dictionary().Any((KeyValuePair<string, ExtractCore.Patient.Attachment> a) => a.Value.DownloadStatus == ExtractCore.Patient.AttachmentDownloadStatus.AttachmentDownloadStatusComplete || a.Value.DownloadStatus == ExtractCore.Patient.AttachmentDownloadStatus.AttachmentDownloadStatusDownloaded);
			}
		}

		public bool HasBeenOpenedBefore
		{
			get
			{
				bool hasRunOcr = this.HasRunOCR;
				if (this.iPatient == null)
				{
					return false;
				}
				if (hasRunOcr && this.iPatient.Attachments.Dictionary().Any<KeyValuePair<string, ExtractCore.Patient.Attachment>>())
				{
					return true;
				}
				foreach (ExtractCore.Patient.Attachment attachment in this.iPatient.Attachments.Dictionary().Values)
				{
					if (attachment.RedactionXml.Length > 0)
					{
						return true;
					}
				}
				foreach (ExtractCore.Patient.Item item in this.iPatient.Journal.Dictionary().Values)
				{
					if (item.HasRedactions())
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool HasRunOCR
		{
			get
			{
				if (this.iPatient == null)
				{
					return false;
				}
				if (!this.iPatient.Attachments.Dictionary().Any<KeyValuePair<string, ExtractCore.Patient.Attachment>>())
				{
					return true;
				}
				return !this.iPatient.Attachments.Dictionary().Any((KeyValuePair<string, ExtractCore.Patient.Attachment> a) => a.Value.GetExportTag("OcrDone", "false") == "false");
			}
		}

		public string SmartReportData { get; set; }

		public List<Question> Questions { get; set; }

		public string SearchStateText()
		{
			if (ResourceManager.Initialized)
			{
				switch (this.iSearchState)
				{
					case Request.SearchStatuses.Found:
						return ResourceManager.GetResourceString("inbox_list_search_patient_matched", "");
					case Request.SearchStatuses.FoundAndDownloaded:
						return ResourceManager.GetResourceString("inbox_list_search_patient_downloaded", "");
					case Request.SearchStatuses.Failed:
						return ResourceManager.GetResourceString("inbox_list_search_patient_failed_to_download", "");
					case Request.SearchStatuses.NotFound:
						return ResourceManager.GetResourceString("inbox_list_search_patient_patient_not_matched", "");
					case Request.SearchStatuses.MultipleMatches:
						return ResourceManager.GetResourceString("inbox_list_search_patient_multiple_matches", "");
					case Request.SearchStatuses.Mismatched:
						return ResourceManager.GetResourceString("inbox_list_search_patient_mismatched", "");
					default:
						return ResourceManager.GetResourceString("inbox_list_search_patient_not_started", "");
				}
			}
			switch (this.iSearchState)
			{
				case Request.SearchStatuses.Found:
					return "Patient matched";
				case Request.SearchStatuses.FoundAndDownloaded:
					return "Downloaded";
				case Request.SearchStatuses.Failed:
					return "Failed to download";
				case Request.SearchStatuses.NotFound:
					return "Patient not matched";
				case Request.SearchStatuses.MultipleMatches:
					return "Multiple patients matched";
				case Request.SearchStatuses.Mismatched:
					return "Part matched";
				default:
					return "Not started";
			}
		}

		public Request()
		{
			this._dictionaries.Add(TemporaryDictKey, new RequestDictionary("Temporary", false));
			this._dictionaries.Add(LocationDictKey, new RequestDictionary("LocationDictionary", true));
			this._dictionaries.Add(UserDictKey, new RequestDictionary("UserDictionary", false));
		}

		public static Request MakeAndRegisterManualRequest(App.CustomControls.EmbeddedPageChrome.JsonPatient patient, string options, string definitionUrl, string extra)
		{
			Service service = Service.GetService("");
			App.PracticeV3.IPracticeV3 practiceClientV = Service.GetPracticeClientV3(false, false);
			App.CustomControls.EmbeddedPageChrome.JsonReportOptionsWrapper jsonReportOptionsWrapper = JsonConvert.DeserializeObject<App.CustomControls.EmbeddedPageChrome.JsonReportOptionsWrapper>(options);
			Request request = new Request();
			request.ManualDCReport = true;
			request.PatientId = patient.Demographics.ID;
			request.PatientForenames = patient.Demographics.Firstname;
			request.PatientSurname = patient.Demographics.Surname;
			request.PatientNhsNo = patient.Demographics.NHSNumber;
			request.PatientDateOfBirth = patient.Demographics.DOB;
			request.State = States.DeliveredToPractice.ToString();
			request.WasGenerated = true;
			request.DefinitionUrl = definitionUrl;
			request.ReportOptions = options;
			try
			{
				request.ReportOptionsActual = JsonConvert.DeserializeObject<App.CustomControls.EmbeddedPageChrome.JsonReportOptionsWrapper>(options);
			}
			catch
			{
			}
			request.ReportReference = extra;
			Guid requestId = practiceClientV.GetRequestId(service.PracticeId, request.PatientForenames, request.PatientSurname, JsonConvert.SerializeObject(patient.Demographics.Address), request.PatientDateOfBirth, extra, request.DefinitionUrl, options, SystemInfo.GetInstance().ClinicalUsername);
			request.Id = requestId.ToString("b");
			if (!string.IsNullOrEmpty(jsonReportOptionsWrapper.Options.Range))
			{
				DateTime? startDate;
				DateTime? endDate;
				if (jsonReportOptionsWrapper.Options.StartDate != null)
				{
					startDate = jsonReportOptionsWrapper.Options.StartDate;
					if (startDate != DateTime.MinValue)
					{
						startDate = jsonReportOptionsWrapper.Options.StartDate;
						request.StartDate = startDate.Value;
					}
				}
				endDate = jsonReportOptionsWrapper.Options.EndDate;
				if (endDate.HasValue)
				{
					endDate = jsonReportOptionsWrapper.Options.EndDate;
					if (endDate != DateTime.MinValue)
					{
						endDate = jsonReportOptionsWrapper.Options.EndDate;
						request.EndDate = endDate.Value;
					}
				}
				HashSet<RedactionDictionaryCategory> hashSet = new HashSet<RedactionDictionaryCategory>();
				if (options.Contains("DictionaryCategories"))
				{
					if (jsonReportOptionsWrapper.Options.DictionaryCategories.Count > 0)
					{
						foreach (string value in jsonReportOptionsWrapper.Options.DictionaryCategories)
						{
							hashSet.Add((RedactionDictionaryCategory)Enum.Parse(typeof(RedactionDictionaryCategory), value.Trim()));
						}
					}
				}
				else
				{
					hashSet.Add(RedactionDictionaryCategory.Names);
					hashSet.Add(RedactionDictionaryCategory.PracticeDictionary);
					hashSet.Add(RedactionDictionaryCategory.Sensitive);
					hashSet.Add(RedactionDictionaryCategory.ThirdParty);
				}
				request.CreateReportOptions = new CreateReportOptions
				{
					StartDate = request.StartDate,
					EndDate = request.EndDate,
					IncludeAttachments = jsonReportOptionsWrapper.Options.IncludeAttachments,
					DictionaryCategories = hashSet
				};
			}
			return request;
		}

		public Request(bool openedFromXml)
		{
			this.iWasOpenedFromXml = true;
		}

		public void SetRedacter(Redacter redacter)
		{
			this.iRedacter = redacter;
		}

		public void Redact()
		{
			this.iRedacter.Redact(this, false, false);
		}

		public Redacter Redacter
		{
			get
			{
				return this.iRedacter;
			}
		}

		public static string StringFromState(Request.States aState)
		{
			switch (aState)
			{
				case Request.States.Created:
					return "Created";
				case Request.States.DeliveredToPractice:
					return "DeliveredToPractice";
				case Request.States.Retracted:
					return "Retracted";
				case Request.States.Accepted:
					return "Accepted";
				case Request.States.ReadyToSign:
					return "ReadyToSign";
				case Request.States.Rejected:
					return "Rejected";
				case Request.States.Completed:
					return "Completed";
				case Request.States.DeliveredToThirdParty:
					return "DeliveredToThirdParty";
				default:
					throw new ArgumentOutOfRangeException("Invalid state for States enum");
			}
		}

		public static string FriendlyStringFromState(Request.States aState)
		{
			switch (aState)
			{
				case Request.States.Created:
					return "Created";
				case Request.States.DeliveredToPractice:
					return "Delivered";
				case Request.States.Retracted:
					return "Retracted";
				case Request.States.Accepted:
					return "Accepted";
				case Request.States.ReadyToSign:
					return "Ready to send";
				case Request.States.Rejected:
					return "Rejected";
				case Request.States.Completed:
					return "Completed";
				case Request.States.DeliveredToThirdParty:
					return "Delivered to third party";
				default:
					throw new ArgumentOutOfRangeException("Invalid state for States enum");
			}
		}

		public Request.States EnumFromState(string aState)
		{
			switch (aState)
			{
				case "Accepted":
					return Request.States.Accepted;
				case "Created":
					return Request.States.Created;
				case "DeliveredToPractice":
					return Request.States.DeliveredToPractice;
				case "DeliveredToThirdParty":
					return Request.States.DeliveredToThirdParty;
				case "DownloadedFromThirdParty":
					return Request.States.DownloadedFromThirdParty;
				case "Completed":
					return Request.States.Completed;
				case "ReadyToSign":
					return Request.States.ReadyToSign;
				case "Rejected":
					return Request.States.Rejected;
				case "Retracted":
					return Request.States.Retracted;
				default:
					throw new ArgumentOutOfRangeException("Invalid state for States enum");
			}
		}

		public Status UpdateInternalMessage()
		{
			if (this.SupportFile)
			{
				return Status.SuccessStatus();
			}
			if (this.ManualDCReport)
			{
				var service = Service.GetService("V3");
				var client = Service.GetPracticeClientV3(false, false);
				try
				{
					client.UpdateRequestMessage(new App.PracticeV3.UpdateRequestMessageData
					{
						PracticeId = service.PracticeId,
						RequestId = this.Id,
						Message = this.GenerateInternalMessageXml()
					});

					return Status.SuccessStatus();
				}
				catch (Exception exc)
				{
					return new Status(exc);
				}
			}
			return this.Update(this.StateEnum, this.GenerateInternalMessageXml(), true, null, null);
		}

		protected Status UpdateState(Request.States aNewState)
		{
			return this.Update(aNewState, null, false, null, null);
		}

		protected Status UpdateData(Request.States aNewState)
		{
			byte[] aData = Encoding.UTF8.GetBytes(this.Patient.ToXml(null, null));
			return this.Update(aNewState, this.GenerateInternalMessageXml(), true, aData, null);
		}

		protected Status Update(Request.States aNewState, string aInternalMessage, bool aUpdateInternalMessage, byte[] aData, Action<int> aProgressCallback = null)
		{
			Service.ProgressMemoryStream progressMemoryStream = new Service.ProgressMemoryStream();
			Status result;
			try
			{
				string newState = Request.StringFromState(aNewState);
				bool hasData = false;
				if (aData != null && aData.Length != 0)
				{
					progressMemoryStream = new Service.ProgressMemoryStream(aData);
					progressMemoryStream.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
					{
						aProgressCallback?.Invoke(args.ProgressPercentage);
					};
					hasData = true;
				}
				Service service = Service.GetService("");
				IPractice practiceClient = Service.GetPracticeClient(hasData, false);
				if (DemoPracticeService.UsingDemoService)
				{
					practiceClient.UpdateRequest(new RequestUpdate
					{
						InternalMessage = aInternalMessage,
						NewState = newState,
						PracticeId = service.PracticeId,
						RequestId = this.Id,
						UpdateData = hasData,
						UpdateInternalMessage = aUpdateInternalMessage,
						Data = progressMemoryStream
					});
				}
				else
				{
					RemoteService remoteService = practiceClient as RemoteService;
					if (remoteService != null)
					{
						remoteService.UpdateRequest(new RequestUpdate
						{
							InternalMessage = aInternalMessage,
							NewState = newState,
							PracticeId = service.PracticeId,
							RequestId = this.Id,
							UpdateData = hasData,
							UpdateInternalMessage = aUpdateInternalMessage,
							Data = progressMemoryStream
						});
					}
					else
					{
						((PracticeClient)practiceClient).UpdateRequest(aInternalMessage, newState, service.PracticeId, this.Id, hasData, aUpdateInternalMessage, progressMemoryStream);
					}
				}
				Service.ClosePracticeClient(practiceClient);
				progressMemoryStream.Dispose();

				// Deserialize the internal message back and update us
				if (aUpdateInternalMessage)
				{
					this.InternalMessage = aInternalMessage;
					this.ParseInternalMessageXml();
				}

				this.State = newState;
			}
			catch (FaultException<ParameterFault> ex)
			{
				RLog.Log("ParameterFault: " + ex.ToString());
				return new Status(ex, Status.Codes.WebService_Failure_ParameterFault);
			}
			catch (FaultException<PracticeIdFault> ex2)
			{
				RLog.Log("LoginFault: " + ex2.ToString());
				Status first = new Status(ex2, Status.Codes.WebService_Failure_LoginFault);
				return new StatusApp(ex2, StatusApp.Codes.Practice_ID_Incorrect).Wrap(new Status[]
				{
					first
				});
			}
			catch (FaultException<RequestIdFault> ex3)
			{
				RLog.Log("RequestIdFault: " + ex3.ToString());
				return new Status(ex3, Status.Codes.WebService_Failure_RequestIdFault);
			}
			catch (FaultException<NewStateFault> ex4)
			{
				RLog.Log("NewStateFault: " + ex4.ToString());
				return new Status(ex4, Status.Codes.WebService_Failure_NewStateFault);
			}
			catch (FaultException<UpdateStateFault> ex5)
			{
				RLog.Log("UpdateStateFault: " + ex5.ToString());
				return new Status(ex5, Status.Codes.WebService_Failure_UpdateStateFault);
			}
			catch (FaultException ex6)
			{
				RLog.Log("FaultException: " + ex6.ToString());
				return new Status(ex6, Status.Codes.WebService_Error_SoapFault);
			}
			catch (TimeoutException ex7)
			{
				RLog.Log("TimeoutException: " + ex7.ToString());
				return new StatusApp(ex7, StatusApp.Codes.Accept_Send_Timeout);
			}
			catch (CommunicationException ex8)
			{
				RLog.Log("CommunicationException: " + ex8.ToString());
				return new StatusApp(ex8, StatusApp.Codes.Accept_Send_Timeout);
			}
			catch (Exception ex9)
			{
				RLog.Log("Exception: " + ex9.ToString());
				result = new Status(ex9);
				return result;
			}
			finally
			{
				progressMemoryStream.Dispose();
			}
			return new Status(Status.Results.Success, Status.Codes.Success);
		}

		private void UploadProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			Console.WriteLine("Request update:" + e.ProgressPercentage.ToString());
		}

		public Status Reject(RejectionReason aReason, int feeOverride = 0, string referenceOverride = "")
		{
			int fee = this.PracticePaymentFee + this.PracticePaymentBonus;
			if (feeOverride > 0)
			{
				fee = feeOverride;
			}
			else if (this.UseNewPaymentFee)
			{
				fee = this.NewPaymentFee;
			}
			if (aReason.Code == 4 && this.ThirdPartyId == "DordaLin" && ResourceManager.GetResourceInt("prepayment_dlg_dordalin_use_state6", 1) == 1)
			{
				RejectionReason rejectionReason = RejectionReason.FromCode(6);
				if (IGPRConfig.GetInstance("").EnableLandGOtherPaymentDetails)
				{
					rejectionReason.SendPaymentDetails = true;
					rejectionReason.FreeText = aReason.FreeText + " " + ResourceManager.GetResourceString("rejections_dordalin_other_text", "").Replace("%fee%", fee.ToString());
				}
				else if (PracticeConfig.IsBacs)
				{
					ExtractCore.Clinical.Practice practice = TripThread.OrgDetails.Practice;
					rejectionReason.FreeText = aReason.FreeText + " " + ResourceManager.GetResourceString("rejections_dordalin_other_text_bacs", "").Replace("%fee%", fee.ToString()).Replace("%name%", PracticeConfig.BankAccountName.Trim()).Replace("%sort%", PracticeConfig.SortCode.Trim()).Replace("%accno%", PracticeConfig.AccountNumber.Trim()).Replace("%ref%", PracticeConfig.PaymentReference.Trim()).Replace("%address%", practice.Name + ", " + practice.Address.ToString().Replace("\n", ","));
				}
				else
				{
					ExtractCore.Clinical.Practice practice2 = TripThread.OrgDetails.Practice;
					rejectionReason.FreeText = aReason.FreeText + " " + ResourceManager.GetResourceString("rejections_dordalin_other_text_cheque", "").Replace("%fee%", fee.ToString()).Replace("%name%", PracticeConfig.ChequePayeeName.Trim()).Replace("%ref%", PracticeConfig.PaymentReference.Trim()).Replace("%address%", practice2.Name + ", " + practice2.Address.ToString().Replace("\n", ", "));
				}
				aReason = rejectionReason;
			}
			Status status = this.Update(Request.States.Rejected, this.GenerateInternalMessageXml(), true, Encoding.UTF8.GetBytes(aReason.ToXml(fee, referenceOverride)), null);
			if (!status.IsSuccess())
			{
				return status;
			}
			this.LogRequestAction("Rejected");
			return status;
		}

		public Status RejectRaw(string xml)
		{
			try
			{
				Xml.ParseDocument(xml, "");
				return this.Update(Request.States.Rejected, this.GenerateInternalMessageXml(), true, Encoding.UTF8.GetBytes(xml), null);
			}
			catch (Exception ex)
			{
				return new Status(ex);
			}
		}

		private class RedactionMetadataEntry
		{
			public int Count;
			public string Dictionary = string.Empty;
		}

		public bool SaveSync()
		{
			// Compile the xml
			byte[] data = null;
			if (this.Definition.IsInteractive)
			{
				foreach (ExtractCore.Patient.Attachment attachment in Patient.Attachments.Values)
				{
					attachment.DeflateOcrData(false);
				}

				data = Encoding.UTF8.GetBytes(this.ToXml(false));
			}
			else
			{
				foreach (ExtractCore.Patient.Attachment attachment in Patient.Attachments.Values)
				{
					attachment.DeflateOcrData(false);
				}

				data = Encoding.UTF8.GetBytes(this.ToXml(false));
			}

			string password = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, "");

			byte[] encData = null;
			if (!Crypt.AesEncrypt(password, data, out encData).IsSuccess())
			{
				return false;
			}

			if(this.SupportFile)
			{
				return true;
			}

			if (this.WasGenerated)
			{
				// We're updating the manually generated report
				var service = Service.GetService("V3");
				var client = Service.GetPracticeClientV3(true, true);

				using (MemoryStream memoryStream = new MemoryStream(encData))
				{
					try
					{
						client.UpdateRequest(new App.PracticeV3.UpdateRequestData
						{
							PracticeId = service.PracticeId,
							RequestId = this.Id,
							Data = memoryStream,
							UpdateData = true,
							UpdateState = false,
							Message = this.GenerateInternalMessageXml()
						});
					}
					catch (Exception ex)
					{
						Logger.LogError("Error saving manual request back to DC");
						Logger.LogError(ex.ToString());
						throw ex;
					}
				}
			}
			else
			{
				Request.States state = this.StateEnum == Request.States.ReadyToSign ? Request.States.ReadyToSign : Request.States.Accepted;

				if (this.Update(state, this.GenerateInternalMessageXml(), true, encData, null).IsSuccess())
				{
					if (state == Request.States.Accepted)
					{
						this.DateAccepted = DateTime.Now;
					}
					else if (state == Request.States.ReadyToSign)
					{
						this.DateReadyToSign = DateTime.Now;
					}
					this.LogRequestAction("Accepted");
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		public bool SaveBackground(Action<bool> callback)
		{
			try
			{
				System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
				worker.DoWork += (sender, args) =>
				{
					args.Result = this.SaveSync();
				};

				worker.RunWorkerCompleted += (sender, result) =>
				{
					if(result.Error != null)
					{
						Logger.LogError("Error running save callback");
						Logger.LogError(result.Error.ToString());
						callback(false);
						return;
					}

					callback((bool)result.Result);
				};
				worker.RunWorkerAsync();
				return true;
			}
			catch(Exception exc)
			{
				Logger.LogError("Error running save thread");
				Logger.LogError(exc.ToString());
				return false;
			}
		}

		private class RedactionMetadata
		{
			public void AddCode(string code)
			{
				if (this.CodeCounts.ContainsKey(code))
				{
					this.CodeCounts[code]++;
					return;
				}
				this.CodeCounts[code] = 1;
			}

			public void AddTermWord(string word, string dictionary)
			{
				word = word.ToLowerInvariant();
				KeyValuePair<string, string> key = new KeyValuePair<string, string>(word, dictionary);
				if (this.TermWordCounts.ContainsKey(key))
				{
					this.TermWordCounts[key]++;
					return;
				}
				this.TermWordCounts[key] = 1;
			}

			public void AddFreetextWord(string word, string dictionary)
			{
				word = word.ToLowerInvariant();
				KeyValuePair<string, string> key = new KeyValuePair<string, string>(word, dictionary);
				if (this.FreetextWordCounts.ContainsKey(key))
				{
					this.FreetextWordCounts[key]++;
					return;
				}
				this.FreetextWordCounts[key] = 1;
			}

			public void SetStat(string name, int count)
			{
				this.Stats[name] = count;
			}

			public void AddToStat(string name)
			{
				if (this.Stats.ContainsKey(name))
				{
					this.Stats[name]++;
					return;
				}
				this.Stats[name] = 1;
			}

			public string Serialize()
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<RedactionMetadata>");
				stringBuilder.Append("<TermWords>");
				foreach (KeyValuePair<KeyValuePair<string, string>, int> keyValuePair in this.TermWordCounts)
				{
					stringBuilder.Append("<Entry>");
					stringBuilder.Append("<Text>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair.Key.Key));
					stringBuilder.Append("</Text>");
					stringBuilder.Append("<Dict>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair.Key.Value));
					stringBuilder.Append("</Dict>");
					stringBuilder.Append("<Ct>");
					stringBuilder.Append(keyValuePair.Value);
					stringBuilder.Append("</Ct>");
					stringBuilder.Append("</Entry>");
				}
				stringBuilder.Append("</TermWords>");
				stringBuilder.Append("<FreetextWords>");
				foreach (KeyValuePair<KeyValuePair<string, string>, int> keyValuePair2 in this.FreetextWordCounts)
				{
					stringBuilder.Append("<Entry>");
					stringBuilder.Append("<Text>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair2.Key.Key));
					stringBuilder.Append("</Text>");
					stringBuilder.Append("<Dict>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair2.Key.Value));
					stringBuilder.Append("</Dict>");
					stringBuilder.Append("<Ct>");
					stringBuilder.Append(keyValuePair2.Value);
					stringBuilder.Append("</Ct>");
					stringBuilder.Append("</Entry>");
				}
				stringBuilder.Append("</FreetextWords>");
				stringBuilder.Append("<AttachmentWords>");
				foreach (KeyValuePair<KeyValuePair<string, string>, int> keyValuePair3 in this.AttachmentWordCounts)
				{
					stringBuilder.Append("<Entry>");
					stringBuilder.Append("<Text>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair3.Key.Key));
					stringBuilder.Append("</Text>");
					stringBuilder.Append("<Dict>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair3.Key.Value));
					stringBuilder.Append("</Dict>");
					stringBuilder.Append("<Ct>");
					stringBuilder.Append(keyValuePair3.Value);
					stringBuilder.Append("</Ct>");
					stringBuilder.Append("</Entry>");
				}
				stringBuilder.Append("</AttachmentWords>");
				stringBuilder.Append("<Codes>");
				foreach (KeyValuePair<string, int> keyValuePair4 in this.CodeCounts)
				{
					stringBuilder.Append("<Entry>");
					stringBuilder.Append("<Text>");
					stringBuilder.Append(SecurityElement.Escape(keyValuePair4.Key));
					stringBuilder.Append("</Text>");
					stringBuilder.Append("<Ct>");
					stringBuilder.Append(keyValuePair4.Value);
					stringBuilder.Append("</Ct>");
					stringBuilder.Append("</Entry>");
				}
				stringBuilder.Append("</Codes>");
				stringBuilder.Append("<Stats>");
				foreach (KeyValuePair<string, int> keyValuePair5 in this.Stats)
				{
					stringBuilder.Append("<Stat><Name>");
					stringBuilder.Append(keyValuePair5.Key);
					stringBuilder.Append("</Name><Ct>");
					stringBuilder.Append(keyValuePair5.Value);
					stringBuilder.Append("</Ct></Stat>");
				}
				stringBuilder.Append("</Stats>");
				stringBuilder.Append("</RedactionMetadata>");
				return stringBuilder.ToString();
			}

			public Dictionary<KeyValuePair<string, string>, int> AttachmentWordCounts = new Dictionary<KeyValuePair<string, string>, int>();

			public Dictionary<KeyValuePair<string, string>, int> TermWordCounts = new Dictionary<KeyValuePair<string, string>, int>();

			public Dictionary<KeyValuePair<string, string>, int> FreetextWordCounts = new Dictionary<KeyValuePair<string, string>, int>();

			public Dictionary<string, int> Stats = new Dictionary<string, int>();

			public Dictionary<string, int> CodeCounts = new Dictionary<string, int>();
		}

		[LogData("Request.Save")]
		public Status Save(bool aReadyToSign, string aSaveMessage, string aInteractiveData = "")
		{
			byte[] data = null;
			if (this.Definition.IsInteractive)
			{
				data = Encoding.UTF8.GetBytes(this.iInteractiveReport.ToXml(false, aInteractiveData));
			}
			else
			{
				data = Encoding.UTF8.GetBytes(this.ToXml(false));
			}
			string value = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, "");
			if (string.IsNullOrEmpty(value))
			{
				return new Status(Status.Results.Error, Status.Codes.Error);
			}
			byte[] aData = null;
			Status status = Crypt.AesEncrypt(value, data, out aData);
			if (!status.IsSuccess())
			{
				return status;
			}
			Request.States aState = (this.StateEnum == Request.States.ReadyToSign || aReadyToSign) ? Request.States.ReadyToSign : Request.States.Accepted;
			Status status2 = this.Update(aState, this.GenerateInternalMessageXml(), true, aData, null);
			if (status2.IsSuccess())
			{
				if (aState == Request.States.Accepted)
				{
					this.DateAccepted = DateTime.Now;
				}
				else if (aState == Request.States.ReadyToSign)
				{
					this.DateReadyToSign = DateTime.Now;
				}
				string aAction = aReadyToSign ? "ReadyToSign" : "Accepted";
				this.LogRequestAction(aAction);
			}
			return status2;
		}

		public Status UploadPrepaymentData(int fee, byte[] prepaymentData, Action<int> progressCallback)
		{
			this.iNewPaymentFee = fee;
			Service.GetPracticeClientV2(false, false);
			Service service = Service.GetService("");
			Service.ProgressMemoryStream progressMemoryStream = new Service.ProgressMemoryStream();
			Status result;
			try
			{
				if (prepaymentData != null && prepaymentData.Length != 0)
				{
					progressMemoryStream = new Service.ProgressMemoryStream(prepaymentData);
					progressMemoryStream.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
					{
						progressCallback?.Invoke(args.ProgressPercentage);
					};
				}
				App.PracticeV2.IPracticeV2 practiceClientV = Service.GetPracticeClientV2(false, false);
				if (DemoPracticeService.UsingDemoService)
				{
					practiceClientV.RequestPrepayment(new App.PracticeV2.PrepaymentUpdate
					{
						PracticeId = service.PracticeId,
						RequestId = this.Id,
						Data = progressMemoryStream
					});
				}
				else
				{
					practiceClientV.RequestPrepayment(new App.PracticeV2.PrepaymentUpdate
					{
						PracticeId = service.PracticeId,
						RequestId = this.Id,
						Data = progressMemoryStream
					});
				}
				Service.ClosePracticeClientV2(practiceClientV);
				progressMemoryStream.Dispose();
			}
			catch (FaultException<ParameterFault> ex)
			{
				RLog.Log("ParameterFault: " + ex.ToString());
				result = new Status(ex, Status.Codes.WebService_Failure_ParameterFault);
				return result;
			}
			catch (FaultException<PracticeIdFault> ex2)
			{
				RLog.Log("LoginFault: " + ex2.ToString());
				Status first = new Status(ex2, Status.Codes.WebService_Failure_LoginFault);
				result = new StatusApp(ex2, StatusApp.Codes.Practice_ID_Incorrect).Wrap(new Status[]
				{
					first
				});
				return result;
			}
			catch (FaultException<RequestIdFault> ex3)
			{
				RLog.Log("RequestIdFault: " + ex3.ToString());
				result = new Status(ex3, Status.Codes.WebService_Failure_RequestIdFault);
				return result;
			}
			catch (FaultException<NewStateFault> ex4)
			{
				RLog.Log("NewStateFault: " + ex4.ToString());
				result = new Status(ex4, Status.Codes.WebService_Failure_NewStateFault);
				return result;
			}
			catch (FaultException<UpdateStateFault> ex5)
			{
				RLog.Log("UpdateStateFault: " + ex5.ToString());
				result = new Status(ex5, Status.Codes.WebService_Failure_UpdateStateFault);
				return result;
			}
			catch (FaultException ex6)
			{
				RLog.Log("FaultException: " + ex6.ToString());
				result = new Status(ex6, Status.Codes.WebService_Error_SoapFault);
				return result;
			}
			catch (TimeoutException ex7)
			{
				RLog.Log("TimeoutException: " + ex7.ToString());
				result = new StatusApp(ex7, StatusApp.Codes.Accept_Send_Timeout);
				return result;
			}
			catch (CommunicationException ex8)
			{
				RLog.Log("CommunicationException: " + ex8.ToString());
				result = new StatusApp(ex8, StatusApp.Codes.Accept_Send_Timeout);
				return result;
			}
			catch (Exception ex9)
			{
				RLog.Log("Exception: " + ex9.ToString());
				result = new Status(ex9);
				return result;
			}
			finally
			{
				progressMemoryStream.Dispose();
			}
			return new Status(Status.Results.Success, Status.Codes.Success);
		}

		public string GetIGPRMetadataXml(bool includeReportDates = false, IRedactionInterface redactionInterface = null)
		{
			RLog.Debug("Generating iGPR Metadata...");
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("<Metadata>\n", new object[0]);
			this.AddStringNode(stringBuilder, "Version", "3.0");
			this.AddStringNode(stringBuilder, "RequestId", this.Id);
			this.AddStringNode(stringBuilder, "RequestType", this.Type.ToString());
			if (this.Definition != null)
			{
				this.AddStringNode(stringBuilder, "SmartReportType", this.Definition.Type);
				this.AddStringNode(stringBuilder, "SmartReportVersion", this.Definition.Version);
				this.AddStringNode(stringBuilder, "SmartReportUrl", this.DefinitionUrl);
				if (this.WasGenerated && !ManualDCReport)
				{
					RLog.Debug("Report was generated, embedding definition.");
					if (string.IsNullOrEmpty(SmartReportData))
					{
						string definitionXml = string.Empty;
						DownloadManager.GetFile(this.DefinitionUrl, out definitionXml, DownloadManager.FileType.Other, Definition.DefinitionXmlAltUrl);
						AddStringNode(stringBuilder, "SmartReportData", Convert.ToBase64String(Encoding.UTF8.GetBytes(definitionXml)));
					}
					else
					{
						AddStringNode(stringBuilder, "SmartReportData", Convert.ToBase64String(Encoding.UTF8.GetBytes(SmartReportData)));
					}
				}
			}
			else
			{
				RLog.Debug("Request is missing definition? [" + this.DefinitionUrl + "]");
			}
			if (includeReportDates)
			{
				this.AddStringNode(stringBuilder, "ReportConsentAccepted", this.DateAccepted.ToString());
				this.AddStringNode(stringBuilder, "ReportCreated", DateTime.Now.ToString());
			}
			if (this.WasGenerated && this.CreateReportOptions != null)
			{
				RLog.Debug("Saving out CreateReportOptions");
				if (this.StartDate != DateTime.MinValue)
				{
					this.AddStringNode(stringBuilder, "ReportStartDate", this.StartDate.ToShortDateString());
				}
				if (this.EndDate != DateTime.MinValue)
				{
					this.AddStringNode(stringBuilder, "ReportEndDate", this.EndDate.ToShortDateString());
				}
				stringBuilder.Append("<CreateReportOptions>");
				this.AddStringNode(stringBuilder, "IncludeAttachments", this.CreateReportOptions.IncludeAttachments.ToString());
				stringBuilder.Append("<DictionaryCategories>");
				foreach (RedactionDictionaryCategory category in this.CreateReportOptions.DictionaryCategories)
				{
					switch (category)
					{
						case RedactionDictionaryCategory.Names:
							this.AddStringNode(stringBuilder, "Category", "Names");
							break;
						case RedactionDictionaryCategory.PracticeDictionary:
							this.AddStringNode(stringBuilder, "Category", "PracticeDict");
							break;
						case RedactionDictionaryCategory.PracticeManual:
							this.AddStringNode(stringBuilder, "Category", "PracticeManual");
							break;
						case RedactionDictionaryCategory.Sensitive:
							this.AddStringNode(stringBuilder, "Category", "Sensitive");
							break;
						case RedactionDictionaryCategory.ThirdParty:
							this.AddStringNode(stringBuilder, "Category", "ThirdParty");
							break;
					}
				}
				stringBuilder.Append("</DictionaryCategories>");
				stringBuilder.Append("</CreateReportOptions>");
			}
			foreach (KeyValuePair<string, RequestDictionary> keyValuePair in this._dictionaries)
			{
				stringBuilder.Append(keyValuePair.Value.ToXml(redactionInterface));
			}
			if (redactionInterface == null)
			{
				this.OpenCount++;
				stringBuilder.Append("<OpenCount>" + this.OpenCount.ToString() + "</OpenCount>");
				stringBuilder.Append("<ReportStarted>" + this.ReportStarted.ToString() + "</ReportStarted>");
				
				if(!string.IsNullOrEmpty(this._extraMetadata))
				{
					stringBuilder.Append("<ExtraMetadata>");
					stringBuilder.Append(this._extraMetadata);
					stringBuilder.Append("</ExtraMetadata>");
				}
				
				if (!string.IsNullOrEmpty(this.ExtraData))
				{
					stringBuilder.Append("<ExtraData>");
					stringBuilder.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(this.ExtraData)));
					stringBuilder.Append("</ExtraData>");
				}
				if (!string.IsNullOrEmpty(this.InteractiveXml))
				{
					stringBuilder.Append("<InteractiveData>");
					stringBuilder.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(this.InteractiveXml)));
					stringBuilder.Append("</InteractiveData>");
				}
			}
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					XmlWriter xmlWriter = XmlWriter.Create(memoryStream);
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("ExtraFields");
					foreach (ExtraField extraField in this._extraFields)
					{
						extraField.WriteXml(xmlWriter, redactionInterface);
					}
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
					xmlWriter.Close();
					XmlDocument xmlDocument = new XmlDocument();
					memoryStream.Seek(0L, SeekOrigin.Begin);
					xmlDocument.Load(memoryStream);
					XmlNode newChild = xmlDocument.SelectSingleNode("//ExtraFields");
					stringBuilder.Append(newChild.OuterXml);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Exception writing out extra fields");
				Logger.LogError(ex.ToString());
			}
			stringBuilder.AppendFormat("</Metadata>", new object[0]);
			return stringBuilder.ToString();
		}

		public XmlNode GetIGPRMetadataXmlElement(bool includeReportDates, IRedactionInterface redactionInterface)
		{
			XmlDocument xmlDocument = new XmlDocument();
			Stream stream = App.Utility.Helpers.StreamFromString(this.GetIGPRMetadataXml(includeReportDates, redactionInterface));
			xmlDocument.Load(stream);
			return xmlDocument.DocumentElement;
		}

		public XmlNode GetReportDetailsXmlElement()
		{
			if (string.IsNullOrEmpty(this.iManuallyGeneratedReportXml))
			{
				return Xml.ParseDocument("<ManuallyGeneratedReportDetails>\r\n                            <InsuranceCompany></InsuranceCompany>\r\n                            <ReferenceNumber></ReferenceNumber>\r\n                            <ReportBy></ReportBy>\r\n                        </ManuallyGeneratedReportDetails>", "").DocumentElement;
			}
			return Xml.ParseDocument(this.ManuallyGeneratedReportXml, "").DocumentElement;
		}

		public string GetRedactionStatsXml()
		{
			MemoryStream memoryStream = new MemoryStream();
			XmlWriter xmlWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings
			{
				Encoding = new UTF8Encoding(false)
			});
			xmlWriter.WriteStartElement("RedactionStats");
			List<RedactionDictionary> dictionaries = (from kvp in this.iRedacter.RedactionDictionaries
											  select kvp.Value).ToList<RedactionDictionary>();
			Dictionary<IRedactionDictionary, int> redactionCounts = new Dictionary<IRedactionDictionary, int>();
			int manualRedactionCount = 0;
			Dictionary<IRedactionDictionary, Tag> dictionaryTags = new Dictionary<IRedactionDictionary, Tag>();
			using (List<ExtractCore.Patient.Item>.Enumerator enumerator = this.iPatient.Journal.SortedList().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ExtractCore.Patient.Item item = enumerator.Current;
					if (item.HasRedactions())
					{
						using (List<ExtractCore.Utility.Redaction>.Enumerator enumerator2 = item.Term.Redactions.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								ExtractCore.Utility.Redaction redaction = enumerator2.Current;
								if (redaction.IsManual())
								{
									manualRedactionCount++;
								}
								else
								{
									Tag tag = null;
									IRedactionDictionary redactionDictionary = redaction.Dictionary;
									if (redactionDictionary == null)
									{
										redactionDictionary = this.iRedacter.RedactionDictionaries[this.iRedacter.KPracticeDictKey];
									}
									if (dictionaryTags.ContainsKey(redactionDictionary))
									{
										tag = dictionaryTags[redactionDictionary];
									}
									else
									{
										tag = (redactionDictionary.GetTag() as Tag);
										dictionaryTags[redactionDictionary] = tag;
									}
									if (redactionCounts.ContainsKey(redactionDictionary))
									{
										redactionCounts[redactionDictionary]++;
									}
									else
									{
										redactionCounts[redactionDictionary] = 1;
									}
								}
							}
						}
					}
				}
			}
			xmlWriter.WriteStartElement("Stat");
			xmlWriter.WriteElementString("Name", "PracticeManual");
			xmlWriter.WriteElementString("Colour", dictionaries.Where((RedactionDictionary d) => d.Name == "PracticeManual").FirstOrDefault<RedactionDictionary>().RealTag.BackColour.ToRgbaString());
			xmlWriter.WriteElementString("Count", manualRedactionCount.ToString());
			xmlWriter.WriteEndElement();
			foreach (KeyValuePair<IRedactionDictionary, int> keyValuePair in redactionCounts)
			{
				xmlWriter.WriteStartElement("Stat");
				xmlWriter.WriteElementString("Name", keyValuePair.Key.GetName());
				xmlWriter.WriteElementString("Colour", (keyValuePair.Key.GetTag() as Tag).BackColour.ToRgbaString());
				xmlWriter.WriteElementString("Count", keyValuePair.Value.ToString());
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			xmlWriter.Close();
			return Encoding.UTF8.GetString(memoryStream.ToArray());
		}

		public XmlNode GetRedactionStatsXmlNode()
		{
			XmlDocument xmlDocument = new XmlDocument();
			Stream stream = App.Utility.Helpers.StreamFromString(this.GetRedactionStatsXml());
			xmlDocument.Load(stream);
			return xmlDocument.DocumentElement;
		}

		public ExtractCore.Patient.Patient GetPatient()
		{
			return this.iPatient;
		}

		private void AddStringNode(StringBuilder aXml, string aNodeName, string aContents)
		{
			aXml.AppendFormat("   <{0}>{1}</{0}>\n", aNodeName, SecurityElement.Escape(aContents));
		}

		public string LoadAttachmentStateData(string xml)
		{
			RLog.Debug("Loading attachment state data");
			XmlDocument xmlDocument = Xml.ParseDocument(xml, "");
			XmlNode xmlNode = xmlDocument.SelectSingleNode("//AttachmentStates");
			if (xmlNode == null)
			{
				RLog.Debug("Could not find the stub?");
				return "";
			}
			RLog.Debug("Successfully loaded states.");
			return xmlNode.OuterXml;
		}

		public bool LoadReportDetailsFromXml(string xml)
		{
			XmlDocument xmlDocument = Xml.ParseDocument(xml, "");
			XmlNode xmlNode = xmlDocument.SelectSingleNode("//Patient/ManuallyGeneratedReportDetails");
			if (xmlNode == null)
			{
				return false;
			}
			this.iManuallyGeneratedReportXml = xmlNode.OuterXml;
			return true;
		}

		public bool LoadMetadataFromXml(string xml, bool fromiGPR, out string extraManualData)
		{
			extraManualData = string.Empty;
			RLog.Debug("LoadMetadataFromXml");
			XmlDocument xmlDocument = Xml.ParseDocument(xml, "");
			XmlNode metadataNode = xmlDocument.SelectSingleNode("//Patient/Metadata");
			if (metadataNode == null)
			{
				RLog.Debug("Missing metadata node, legacy pre-2.7 iGPR file?");
				return false;
			}
			string smartReportUrl = Xml.GetValue(metadataNode, "SmartReportUrl");
			string requestId = Xml.GetValue(metadataNode, "RequestId");
			this.Id = requestId;
			string version = Xml.GetValue(metadataNode, "Version");
			bool definitionFound = false;
			if (version == "2.0")
			{
				if (this.Definition == null)
				{
					this.Definition = DefinitionManager.GetDefinitionByUrl(smartReportUrl);
					if (this.Definition == null)
					{
						try
						{
							IEnumerable<ReportDefinition> source = from d in DefinitionManager.GetDefinitions()
																   where smartReportUrl.Contains(d.DefinitionXmlUrl)
																   select d;
							if (source.Any<ReportDefinition>())
							{
								this.Definition = source.First<ReportDefinition>();
								if (!this.Definition.IsFullyLoaded())
								{
									this.Definition.LoadFull();
								}
								this.DefinitionUrl = source.First<ReportDefinition>().DefinitionXmlUrl;
								if (string.IsNullOrEmpty(this.DefinitionUrl))
								{
									this.DefinitionUrl = smartReportUrl;
								}
								definitionFound = true;
							}
						}
						catch
						{
						}
					}
					else
					{
						this.DefinitionUrl = this.Definition.DefinitionXmlUrl;
						definitionFound = true;
					}
				}
				if (fromiGPR)
				{
					try
					{
						StringBuilder stringBuilder = new StringBuilder();
						stringBuilder.AppendLine("<ManualMeta>");
						XmlNode manualDetailsNode = xmlDocument.SelectSingleNode("/Patient/ManuallyGeneratedReportDetails");
						if (manualDetailsNode != null)
						{
							stringBuilder.Append(manualDetailsNode.OuterXml);
						}
						if (metadataNode != null)
						{
							stringBuilder.Append(metadataNode.OuterXml);
						}
						stringBuilder.AppendLine("</ManualMeta>");
						extraManualData = stringBuilder.ToString();
					}
					catch (Exception)
					{
						Logger.LogError("Failed to import legacy manual metadata");
					}
				}
				if (this.iRedacter == null)
				{
					this.iRedacter = new Redacter();
					this.iRedacter.SetCurrentRequest(this);
					this.iRedacter.Populate();
				}
				this.OpenCount = 1;
				XmlNode patientNode = xmlDocument.SelectSingleNode("//Patient");
				XmlNodeList consultationNodes = patientNode.SelectNodes("//Consultation");
				XmlNodeList itemNodes = patientNode.SelectNodes("ReadCode|TestResult|Medication|Attachment|Referral|Vaccination|Alert|Problem");
				string[] highlightedFields = new string[]
				{
					"User",
					"Term",
					"FreeText"
				};
				foreach (XmlNode consultationNode in consultationNodes)
				{
					string consultationId = Xml.GetValue(consultationNode, "Id");
					if (string.IsNullOrEmpty(consultationId))
					{
						continue;
					}
					ExtractCore.Patient.Consultation consultation = this.Patient.Consultations.Dictionary()[consultationId];
					if (consultation == null)
					{
						continue;
					}
					List<string> consultationFields = new List<string>();
					consultationFields.AddRange(highlightedFields);
					consultationFields.AddRange(new string[]
					{
						"Location",
						"LocationType"
					});
					bool allFieldsRedacted = true;
					foreach (string field in consultationFields)
					{
						string highlighted = Xml.GetValue(consultationNode, field + "Highlighted");
						if (string.IsNullOrEmpty(highlighted))
						{
							allFieldsRedacted = false;
						}
						else
						{
							RedactableStringValue fieldValue = consultation.GetStringField(field);
							if (!fieldValue.HasRedactions)
							{
								RedactionParserLegacy parser = new RedactionParserLegacy();
								parser.Load(highlighted);
								List<RedactionTag> redactions = parser.Redactions;
								if (!redactions.Any<RedactionTag>())
								{
									allFieldsRedacted = false;
								}
								else
								{
									foreach (RedactionTag tag in redactions)
									{
										if (tag.StartIndex != tag.EndIndex)
										{
											IRedactionDictionary dictionary = tag.GetDictionary(this.iRedacter.RedactionDictionaries.Values);
											fieldValue.AddRedaction(new ExtractCore.Utility.Redaction(tag.StartIndex, tag.EndIndex, "Legacy", null)
											{
												Dictionary = dictionary,
												Who = "Legacy",
												Manual = (dictionary == null || dictionary.GetName().Contains("Manual"))
											});
										}
									}
								}
							}
						}
					}
					if (!consultation.Items.Values.Any<ExtractCore.Patient.Item>())
					{
						if (!allFieldsRedacted)
						{
							continue;
						}
						consultation.Included = false;
						consultation.Who = "Legacy";
						consultation.DictName = (consultation.Items.Values.Any<ExtractCore.Patient.Item>() ? consultation.Items.Values.First<ExtractCore.Patient.Item>().DictName : "Practice");
					}
					bool allItemsExcluded = true;
					foreach (XmlNode itemNode in consultationNode.SelectNodes("ReadCode|TestResult|Medication|Attachment|Referral|Vaccination|Alert|Problem"))
					{
						string itemId = Xml.GetValue(itemNode, "Id");
						if (!string.IsNullOrEmpty(itemId))
						{
							ExtractCore.Patient.Item item = this.Patient.Journal.Dictionary()[itemId];
							if (item != null)
							{
								bool itemFullyRedacted = true;
								IRedactionDictionary redactionDictionary = null;
								foreach (string field in highlightedFields)
								{
									string highlighted = HttpUtility.HtmlDecode(Xml.GetValue(itemNode, field + "Highlighted"));
									if (string.IsNullOrEmpty(highlighted))
									{
										itemFullyRedacted = false;
									}
									else
									{
										RedactableStringValue fieldValue = item.GetStringField(field);
										if (!fieldValue.HasRedactions)
										{
											RedactionParserLegacy parser = new RedactionParserLegacy();
											parser.Load(highlighted);
											if (!parser.CompletelyRedacted)
											{
												itemFullyRedacted = false;
											}
											else
											{
												redactionDictionary = parser.Redactions.First<RedactionTag>().GetDictionary(this.iRedacter.RedactionDictionaries.Values);
											}
											List<RedactionTag> redactions = parser.Redactions;
											if (!redactions.Any<RedactionTag>())
											{
												itemFullyRedacted = false;
											}
											else
											{
												foreach (RedactionTag tag in redactions)
												{
													if (tag.StartIndex != tag.EndIndex)
													{
														IRedactionDictionary dictionary = tag.GetDictionary(this.iRedacter.RedactionDictionaries.Values);
														fieldValue.AddRedaction(new ExtractCore.Utility.Redaction(tag.StartIndex, tag.EndIndex, "Legacy", null)
														{
															Dictionary = dictionary,
															Who = "Legacy",
															Manual = (dictionary == null || dictionary.GetName().Contains("Manual"))
														});
													}
												}
											}
										}
									}
								}
								if (itemFullyRedacted)
								{
									item.Included = false;
									item.Who = "Legacy";
									item.DictName = ((redactionDictionary == null) ? "" : redactionDictionary.GetName());
								}
								else
								{
									allItemsExcluded = false;
								}
							}
						}
					}
					if (allItemsExcluded)
					{
						consultation.Included = false;
						consultation.Who = "Legacy";
						consultation.DictName = (consultation.Items.Values.Any<ExtractCore.Patient.Item>() ? consultation.Items.Values.First<ExtractCore.Patient.Item>().DictName : "");
					}
				}
				foreach (XmlNode itemNode in itemNodes)
				{
					string itemId = Xml.GetValue(itemNode, "Id");
					if (!string.IsNullOrEmpty(itemId))
					{
						ExtractCore.Patient.Item item = this.Patient.Journal.Dictionary()[itemId];
						if (item != null)
						{
							bool itemFullyRedacted = true;
							foreach (string field in highlightedFields)
							{
								string highlighted = Xml.GetValue(itemNode, field + "Highlighted");
								if (string.IsNullOrEmpty(highlighted))
								{
									itemFullyRedacted = false;
								}
								else
								{
									RedactableStringValue fieldValue = item.GetStringField(field);
									if (!fieldValue.HasRedactions)
									{
										RedactionParserLegacy parser = new RedactionParserLegacy();
										parser.Load(highlighted);
										if (!parser.CompletelyRedacted)
										{
											itemFullyRedacted = false;
										}
										List<RedactionTag> redactions = parser.Redactions;
										if (!redactions.Any<RedactionTag>())
										{
											itemFullyRedacted = false;
										}
										else
										{
											foreach (RedactionTag tag in redactions)
											{
												if (tag.StartIndex != tag.EndIndex)
												{
													IRedactionDictionary dictionary = tag.GetDictionary(this.iRedacter.RedactionDictionaries.Values);
													fieldValue.AddRedaction(new ExtractCore.Utility.Redaction(tag.StartIndex, tag.EndIndex, "Legacy", null)
													{
														Dictionary = dictionary,
														Who = "Legacy",
														Manual = (dictionary == null || dictionary.GetName().Contains("Manual"))
													});
												}
											}
										}
									}
								}
							}
							if (itemFullyRedacted)
							{
								item.Included = false;
							}
						}
					}
				}
				foreach (ExtractCore.Patient.Attachment attachment in this.Patient.Attachments.Values)
				{
					attachment.Ticked = true;
					string exportTag = attachment.GetExportTag("ListState", "");
					if (!string.IsNullOrEmpty(exportTag))
					{
						bool anyPageTicked = false;
						XmlDocument stateDocument = Xml.ParseDocument(Encoding.UTF8.GetString(Convert.FromBase64String(exportTag)), "");
						Dictionary<int, OcrPageResults> pageResults = new Dictionary<int, OcrPageResults>();
						AttachmentState attachmentState = AttachmentState.FromXml(stateDocument);
						foreach (KeyValuePair<int, PageState> keyValuePair in attachmentState.PageStates)
						{
							OcrPageResults ocrPageResults = new OcrPageResults
							{
								NameMatch = keyValuePair.Value.NameStatus
							};
							if (keyValuePair.Value.Ticked)
							{
								this.Patient.Attachments.Dictionary()[attachmentState.Id].SetPageTicked(keyValuePair.Key);
								anyPageTicked = true;
							}
							if (keyValuePair.Value.Redacted)
							{
								ocrPageResults.DictionaryCounts[this.iRedacter.RedactionDictionaries["PracticeManual"]] = 1;
							}
							pageResults.Add(keyValuePair.Key, ocrPageResults);
						}
						if (!anyPageTicked && attachmentState.Ticked)
						{
							foreach (KeyValuePair<int, PageState> pageState in attachmentState.PageStates)
							{
								this.Patient.Attachments.Dictionary()[attachmentState.Id].SetPageTicked(pageState.Key);
							}
						}
						attachment.SetTag("page_results", pageResults);
					}
					else
					{
						attachment.DownloadStatus = ExtractCore.Patient.AttachmentDownloadStatus.AttachmentDownloadStatusPending;
					}
					XmlNode redactionXmlNode = patientNode.SelectSingleNode("//Attachment[Id='" + attachment.Id + "']/RedactionXml");
					if (redactionXmlNode != null)
					{
						string innerXml = redactionXmlNode.InnerXml;
						string legacyRedactionXml = Encoding.UTF8.GetString(Convert.FromBase64String(innerXml));
						attachment.RedactionXml = App.Niche.AnnotationData.ConvertLegacy(legacyRedactionXml);
						attachment.InflateRedactionData();
					}
				}
			}
			if (Xml.HasNode(metadataNode, "CreateReportOptions"))
			{
				if (!definitionFound)
				{
					string smartReportData = Xml.GetValue(metadataNode, "SmartReportData");
					if (smartReportData == null)
					{
						RLog.Debug("Missing smartreportdata node");
						return false;
					}
					if (this.Definition == null)
					{
						this.Definition = DefinitionManager.GetDefinitionByUrl(smartReportUrl);
					}
					if (!this.ManualDCReport)
					{
						this.DefinitionUrl = requestId + "_" + smartReportUrl;
						RLog.Debug("Generated temp definition URL - " + this.DefinitionUrl);
						this.SmartReportData = smartReportData;
					}
					else
					{
						this.SmartReportData = string.Empty;
					}
				}
				this.CreateReportOptions = new CreateReportOptions();
				XmlNode optionsNode = metadataNode.SelectSingleNode("CreateReportOptions");
				if (optionsNode != null)
				{
					this.CreateReportOptions.IncludeAttachments = Xml.GetBool(optionsNode, "IncludeAttachments");
					foreach (XmlNode node in optionsNode.SelectNodes("DictionaryCategories/Category"))
					{
						switch (node.InnerText.ToUpper())
						{
							case "NAMES":
								this.CreateReportOptions.DictionaryCategories.Add(RedactionDictionaryCategory.Names);
								break;
							case "PRACTICEDICT":
								this.CreateReportOptions.DictionaryCategories.Add(RedactionDictionaryCategory.PracticeDictionary);
								break;
							case "PRACTICEMANUAL":
								this.CreateReportOptions.DictionaryCategories.Add(RedactionDictionaryCategory.PracticeManual);
								break;
							case "SENSITIVE":
								this.CreateReportOptions.DictionaryCategories.Add(RedactionDictionaryCategory.Sensitive);
								break;
							case "THIRDPARTY":
								this.CreateReportOptions.DictionaryCategories.Add(RedactionDictionaryCategory.ThirdParty);
								break;
							default:
								break;
						}
					}
				}
				this.iWasGenerated = true;
			}
			if (Xml.HasNode(metadataNode, "ExtraMetadata"))
			{
				XmlNode extraMetadataNode = metadataNode.SelectSingleNode("ExtraMetadata");
				this._extraMetadata = extraMetadataNode.InnerXml;
			}
			if (Xml.HasNode(metadataNode, "ExtraData"))
			{
				XmlNode extraDataNode = metadataNode.SelectSingleNode("ExtraData");
				try
				{
					this.ExtraData = Encoding.UTF8.GetString(Convert.FromBase64String(extraDataNode.InnerText));
				}
				catch (Exception exc)
				{
					Logger.LogError("Error loading extradata");
					Logger.LogError(exc.ToString());
				}
			}
			if (Xml.HasNode(metadataNode, "InteractiveData"))
			{
				XmlNode interactiveDataNode = metadataNode.SelectSingleNode("InteractiveData");
				try
				{
					this.InteractiveXml = Encoding.UTF8.GetString(Convert.FromBase64String(interactiveDataNode.InnerText));
				}
				catch (Exception exc)
				{
					Logger.LogError("Error loading interactive data");
					Logger.LogError(exc.ToString());
				}
			}
			if (Xml.HasNode(metadataNode, "OpenCount"))
			{
				this.OpenCount = Xml.GetInt(metadataNode, "OpenCount");
			}
			if (Xml.HasNode(metadataNode, "ReportStarted"))
			{
				this.ReportStarted = Xml.GetDate(metadataNode, "ReportStarted", false);
			}
			if (Xml.HasNode(metadataNode, "RequestDictionary"))
			{
				this._dictionaries[TemporaryDictKey] = RequestDictionary.Inflate(metadataNode.SelectSingleNode("RequestDictionary"));
			}
			else
			{
				this._dictionaries[TemporaryDictKey] = new RequestDictionary("RequestDictionary", false);
			}
			if (Xml.HasNode(metadataNode, "LocationDictionary"))
			{
				this._dictionaries[LocationDictKey] = RequestDictionary.Inflate(metadataNode.SelectSingleNode("LocationDictionary"));
			}
			else
			{
				this._dictionaries[LocationDictKey] = new RequestDictionary("LocationDictionary", true);
			}
			if (Xml.HasNode(metadataNode, "UserDictionary"))
			{
				this._dictionaries[UserDictKey] = RequestDictionary.Inflate(metadataNode.SelectSingleNode("UserDictionary"));
			}
			else
			{
				this._dictionaries[UserDictKey] = new RequestDictionary("UserDictionary", false);
			}
			XmlNode extraFieldsNode = xmlDocument.SelectSingleNode("//ExtraFields");
			if (extraFieldsNode != null)
			{
				foreach (XmlNode extraFieldNode in extraFieldsNode.ChildNodes)
				{
					this.ExtraFields.Add(new ExtraField
					{
						Name = Xml.GetValue(extraFieldNode, "Name"),
						Display = Xml.GetValue(extraFieldNode, "Display"),
						FieldData = Xml.GetRedactableValue(extraFieldNode, "FieldData")
					});
				}
			}
			return true;
		}

		public string ToXml(bool applyRedacter = true, XmlNode attachmentStateData = null, bool skipAttachmentLoad = false)
		{
			XmlDocument xmlDocument = new XmlDocument();
			this.iRedacter.SetHtmlRedact(this.Definition.UseHtmlRedactions);
			if (MainDlg.LowSpecMode && !skipAttachmentLoad)
			{
				this._cache.LoadPatientAttachments(this.Patient);
				foreach (ExtractCore.Patient.Attachment attachment in Patient.Attachments.Dictionary().Values)
				{
					attachment.DeflateOcrData(false);
					attachment.PackRedactionXml();
					attachment.PackOcrPageResults();
				}
			}
			if (applyRedacter)
			{
				xmlDocument.LoadXml(this.Patient.ToXml(this.iRedacter, ""));
			}
			else
			{
				xmlDocument.LoadXml(this.Patient.ToXml(null, ""));
			}
			if (MainDlg.LowSpecMode && !skipAttachmentLoad)
			{
				this._cache.UnloadPatientAttachments(this.Patient);
				foreach (ExtractCore.Patient.Attachment attachment in Patient.Attachments.Dictionary().Values)
				{
					attachment.OcrXml = string.Empty;
				}
			}
			XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Patient");
			XmlNode newChild = xmlDocument.ImportNode(this.GetIGPRMetadataXmlElement(false, (applyRedacter ? this.iRedacter : null)), true);
			elementsByTagName[0].AppendChild(newChild);
			XmlNode newChild2 = xmlDocument.ImportNode(this.GetReportDetailsXmlElement(), true);
			elementsByTagName[0].AppendChild(newChild2);
			if (applyRedacter && !string.IsNullOrEmpty(this.ThirdPartyPayload))
			{
				XmlNode newChild3 = xmlDocument.ImportNode(this.GetThirdPartyPayloadElement(), true);
				elementsByTagName[0].AppendChild(newChild3);
			}
			if (attachmentStateData != null)
			{
				XmlNode newChild4 = xmlDocument.ImportNode(attachmentStateData, true);
				elementsByTagName[0].AppendChild(newChild4);
			}
			return xmlDocument.OuterXml;
		}

		private XmlNode GetThirdPartyPayloadElement()
		{
			return Xml.ParseDocument(this.ThirdPartyPayload, "").DocumentElement;
		}

		public Stream ToXmlStream(bool applyRedacter = true, XmlNode attachmentStateData = null, bool skipAttachmentLoad = false)
		{
			XmlDocument xmlDocument = new XmlDocument();
			if (MainDlg.LowSpecMode && !skipAttachmentLoad)
			{
				this._cache.LoadPatientAttachments(this.Patient);
			}
			Stream stream = null;
			if (applyRedacter)
			{
				stream = this.Patient.ToXmlStream(this.iRedacter, "");
			}
			else
			{
				stream = this.Patient.ToXmlStream(null, "");
			}
			stream.Seek(0L, SeekOrigin.Begin);
			xmlDocument.Load(stream);
			if (MainDlg.LowSpecMode && !skipAttachmentLoad)
			{
				this._cache.UnloadPatientAttachments(this.Patient);
			}
			XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Patient");
			XmlNode newChild = xmlDocument.ImportNode(this.GetIGPRMetadataXmlElement(false, (applyRedacter ? this.iRedacter : null)), true);
			elementsByTagName[0].AppendChild(newChild);
			XmlNode newChild2 = xmlDocument.ImportNode(this.GetReportDetailsXmlElement(), true);
			elementsByTagName[0].AppendChild(newChild2);
			if (applyRedacter && !string.IsNullOrEmpty(this.ThirdPartyPayload))
			{
				XmlNode newChild3 = xmlDocument.ImportNode(this.GetThirdPartyPayloadElement(), true);
				elementsByTagName[0].AppendChild(newChild3);
			}
			if (attachmentStateData != null)
			{
				XmlNode newChild4 = xmlDocument.ImportNode(attachmentStateData, true);
				elementsByTagName[0].AppendChild(newChild4);
			}
			MemoryStream memoryStream = new MemoryStream();
			xmlDocument.Save(memoryStream);
			memoryStream.Seek(0L, SeekOrigin.Begin);
			return memoryStream;
		}

		public void WriteToStream(Stream s, bool applyRedacter = true, XmlNode attachmentStateData = null, bool skipAttachmentLoad = false)
		{
			XmlWriter writer = XmlWriter.Create(s, new XmlWriterSettings
			{
				Encoding = Encoding.UTF8
			});
			XmlNode igprmetadataXmlElement = this.GetIGPRMetadataXmlElement(false, applyRedacter ? this.iRedacter : null);
			XmlNode reportDetailsXmlElement = this.GetReportDetailsXmlElement();
			List<XmlNode> list = new List<XmlNode>();
			if (igprmetadataXmlElement != null)
			{
				list.Add(igprmetadataXmlElement);
			}
			if (reportDetailsXmlElement != null)
			{
				list.Add(reportDetailsXmlElement);
			}
			if (attachmentStateData != null)
			{
				list.Add(attachmentStateData);
			}
			this.Patient.WriteXml(writer, applyRedacter ? this.iRedacter : null, list);
		}

		public string ToComplianceXml(AttachmentCache cache)
		{
			Exception innerException;
			try
			{
				this.iRedacter.SetHtmlRedact(true);
				this.iRedacter.SetComplianceMode(true);
				if (MainDlg.LowSpecMode)
				{
					cache.LoadPatientAttachments(this.iPatient);
				}
				foreach (ExtractCore.Patient.Attachment attachment in this.iPatient.Attachments.Values)
				{
					attachment.PackRedactionXml();
				}
				XmlDocument xmlDocument = new XmlDocument();
				string xmlString = this.iPatient.ToComplianceXml(this.iRedacter, "");
				if (MainDlg.LowSpecMode)
				{
					cache.UnloadPatientAttachments(this.iPatient);
				}
				xmlDocument.LoadXml(xmlString);
				foreach (XmlNode attachmentData in xmlDocument.GetElementsByTagName("Attachment"))
				{
					Ocr.DiscardNonRedactedPages(attachmentData);
				}
				ReportRenderer.ConvertMultipageTiffsCompliance(xmlDocument, this);
				XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Patient");
				XmlNode node = xmlDocument.ImportNode(this.GetIGPRMetadataXmlElement(true, null), true);
				elementsByTagName[0].AppendChild(node);
				XmlNode redactionStatsNode = xmlDocument.ImportNode(this.GetRedactionStatsXmlNode(), true);
				elementsByTagName[0].AppendChild(redactionStatsNode);
				if (this.iWasGenerated || this.ManualDCReport)
				{
					try
					{
						if (!string.IsNullOrEmpty(ReportOptions))
						{
							XmlDocument reportOptionsDocument = JsonConvert.DeserializeXmlNode(ReportOptions);
							elementsByTagName[0].AppendChild(xmlDocument.ImportNode(reportOptionsDocument.DocumentElement, true));
						}
					}
					catch
					{
					}
				}

				this.iRedacter.SetHtmlRedact(false);
				this.iRedacter.SetComplianceMode(false);
				return xmlDocument.OuterXml;
			}
			catch (Exception ex)
			{
				this.iRedacter.SetHtmlRedact(false);
				Logger.LogError("Exception during compliance report prep");
				Logger.LogError(ex.ToString());
				innerException = ex;
			}
			throw new Exception("Error preparing redactions list data", innerException);
		}

		public Status AcceptAndSend(BackgroundWorker worker = null)
		{
			byte[] payload = null;
			if (this.ThirdPartyId == "DordaLin")
			{
				string xmlString = "";
				RLog.Log("AcceptSend: Starting encrypt");
				ThirdPartyEncrypt thirdPartyEncrypt = new ThirdPartyEncrypt(this.iRedacter);
				Status status = thirdPartyEncrypt.Encrypt(this, out xmlString, worker, Functionality.SendXml);
				RLog.Log("AcceptSend: Finished encrypt");
				if (!status.IsSuccess())
				{
					return status;
				}
				payload = Encoding.UTF8.GetBytes(xmlString);
			}
			else
			{
				RLog.Log("AcceptSend: Starting encrypt");
				ThirdPartyEncrypt thirdPartyEncrypt2 = new ThirdPartyEncrypt(this.iRedacter);
				Status status2 = thirdPartyEncrypt2.EncryptGeneric(this, out payload, worker);
				RLog.Log("AcceptSend: Finished encrypt");
				if (!status2.IsSuccess())
				{
					return status2;
				}
			}
			int maxPayload = ThirdPartyEncrypt.KMaxSizePayload;
			if (this.Definition != null && this.Definition.MaxPayloadOverride > 0)
			{
				maxPayload = this.Definition.MaxPayloadOverride;
			}
			if (payload.Length > maxPayload)
			{
				StatusApp tooLarge = new StatusApp(Status.Results.Error, StatusApp.Codes.CompletedRequestTooLarge);
				tooLarge.AddDetail(payload.Length.ToString());
				tooLarge.AddDetail(maxPayload.ToString());
				return tooLarge;
			}

			if (worker != null)
				worker.ReportProgress(4, "Uploading to third party...");

			RLog.Log("AcceptSend: Starting upload");
			Status status3 = Update(States.Completed, GenerateInternalMessageXml(), true, payload, (progress) =>
			{
				worker?.ReportProgress(progress, string.Format("!!{0}% uploaded", progress));
			});
			if (!status3.IsSuccess())
			{
				return status3;
			}
			LogRequestAction("Completed");
			return status3;
		}

		private string GetRedactedValue(RedactableStringValue value, ExtractCore.Utility.Redaction red)
		{
			return value.Value.Substring(red.StartIndex, red.Length);
		}

		public void LogRequestRedactionMetadata(Redacter redacter)
		{
			HashSet<string> set = new HashSet<string>();
			Request.RedactionMetadata redactionMetadata = new Request.RedactionMetadata();
			using (IEnumerator<ExtractCore.Patient.Item> enumerator = this.Patient.Journal.Dictionary().Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ExtractCore.Patient.Item item = enumerator.Current;
					if (item.FullyRedacted())
					{
						redactionMetadata.AddCode(item.Code.Value);
					}
					else
					{
						if (!item.HasRedactions())
						{
							redactionMetadata.AddCode("UnredactedEntries");
						}
						else
						{
							try
							{
								using (List<ExtractCore.Utility.Redaction>.Enumerator enumerator2 = item.Term.Redactions.GetEnumerator())
								{
									while (enumerator2.MoveNext())
									{
										ExtractCore.Utility.Redaction redaction = enumerator2.Current;
										RedactionDictionary redactionDictionary = (RedactionDictionary)redaction.GetRedactionDictionary();
										if (redactionDictionary == null || (redactionDictionary != null && redactionDictionary.Category == RedactionDictionaryCategory.PracticeManual))
										{
											foreach (string word in this.GetRedactedValue(item.Term, redaction).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word, "manual");
											}
										}
										else if (redactionDictionary.Category == RedactionDictionaryCategory.PracticeDictionary)
										{
											foreach (string word2 in this.GetRedactedValue(item.Term, redaction).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word2, "practice");
											}
										}
										else if (redactionDictionary.Category == RedactionDictionaryCategory.Names)
										{
											foreach (string word3 in this.GetRedactedValue(item.Term, redaction).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word3, "names");
											}
										}
										else
										{
											foreach (string word4 in this.GetRedactedValue(item.Term, redaction).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word4, redactionDictionary.Filename);
											}
										}
									}
								}
							}
							catch
							{
								Logger.LogError("Failed to write metadata for " + item.Id + " term");
							}
							try
							{
								using (List<ExtractCore.Utility.Redaction>.Enumerator enumerator3 = item.FreeText.Redactions.GetEnumerator())
								{
									while (enumerator3.MoveNext())
									{
										ExtractCore.Utility.Redaction redaction2 = enumerator3.Current;
										RedactionDictionary redactionDictionary2 = (RedactionDictionary)redaction2.GetRedactionDictionary();
										if (redactionDictionary2 == null || (redactionDictionary2 != null && redactionDictionary2.Category == RedactionDictionaryCategory.PracticeManual))
										{
											foreach (string word5 in this.GetRedactedValue(item.FreeText, redaction2).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word5, "manual");
											}
										}
										else if (redactionDictionary2.Category == RedactionDictionaryCategory.PracticeDictionary)
										{
											foreach (string word6 in this.GetRedactedValue(item.FreeText, redaction2).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word6, "practice");
											}
										}
										else if (redactionDictionary2.Category == RedactionDictionaryCategory.Names)
										{
											foreach (string word7 in this.GetRedactedValue(item.FreeText, redaction2).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word7, "names");
											}
										}
										else
										{
											foreach (string word8 in this.GetRedactedValue(item.FreeText, redaction2).Split(new char[]
											{
												' '
											}))
											{
												redactionMetadata.AddTermWord(word8, redactionDictionary2.Filename);
											}
										}
									}
								}
							}
							catch
							{
								Logger.LogError("Failed to write metadata for " + item.Id + " freetext");
							}
							if (item.User.HasRedactions)
							{
								set.Add(item.User.Value);
							}
							redactionMetadata.SetStat("Attachments", this.Patient.Attachments.Count());
							redactionMetadata.SetStat("AttachmentsImported", this.Patient.Attachments.Dictionary().Values.Count((ExtractCore.Patient.Attachment a) => a.DownloadStatus == ExtractCore.Patient.AttachmentDownloadStatus.AttachmentDownloadStatusComplete));
							redactionMetadata.SetStat("AttachmentsTicked", this.Patient.Attachments.Dictionary().Values.Count((ExtractCore.Patient.Attachment a) => a.Ticked));
							redactionMetadata.SetStat("AttachmentPages", this.Patient.Attachments.Dictionary().Values.Sum((ExtractCore.Patient.Attachment a) => a.PageCount));
							redactionMetadata.SetStat("AttachmentPagesTicked", this.Patient.Attachments.Dictionary().Values.Sum((ExtractCore.Patient.Attachment a) => a.TickedPages().Count<int>()));
							try
							{
								redactionMetadata.SetStat("AttachmentPagesMax", this.Patient.Attachments.Dictionary().Values.Max((ExtractCore.Patient.Attachment a) => a.PageCount));
							}
							catch
							{
								redactionMetadata.SetStat("AttachmentPagesMax", 0);
							}
							try
							{
								redactionMetadata.SetStat("AttachmentPagesMin", (from a in this.Patient.Attachments.Dictionary().Values
																				 where a.PageCount >= 1
																				 select a).Min((ExtractCore.Patient.Attachment a) => a.PageCount));
							}
							catch
							{
								redactionMetadata.SetStat("AttachmentPagesMin", 0);
							}
							redactionMetadata.SetStat("Users", this.UserDictionary.Entries.Count<RequestDictionaryEntry>());
							redactionMetadata.SetStat("UsersTicked", (from l in this.UserDictionary.Entries
																	  where l.Checked
																	  select l).Count<RequestDictionaryEntry>());
							redactionMetadata.SetStat("Locations", this.LocationDictionary.Entries.Count<RequestDictionaryEntry>());
							redactionMetadata.SetStat("LocationsTicked", (from l in this.LocationDictionary.Entries
																		  where l.Checked
																		  select l).Count<RequestDictionaryEntry>());
							redactionMetadata.SetStat("ClinicalCt", this.Patient.Journal.Count());
						}
					}
				}
			}
			PracticeConfig.LogEvent("Metadata", "Redaction", redactionMetadata.Serialize(), null);
		}

		public Status LogRequestAction(string aAction)
		{
			try
			{
				SystemInfo.SetClinicalUser(TripThread.CreateAsyncClinicalSystem(false).GetCurrentUserSync().Username);
				PracticeConfig.LogEventMeta(App.WebService.EventType.ActionReport, aAction, "", this, null);
				return Status.SuccessStatus();
			}
			catch (ExtractCore.ExtractException ex)
			{
				return new Status(ex);
			}
		}

		public Status InflatePatient(out string interactiveXml)
		{
			interactiveXml = "";
			if (this.DataUploaded || this.WasGenerated)
			{
				try
				{
					Service service = Service.GetService("");
					byte[] encryptedData = null;
					if (this.DataUploaded && !this.WasGenerated)
					{
						IPractice practiceClient = Service.GetPracticeClient(false, true);
						Stream stream = practiceClient.GetRequestData(service.PracticeId, this.Id, "Patient");
						using (MemoryStream memoryStream = new MemoryStream())
						{
							stream.CopyTo(memoryStream);
							encryptedData = memoryStream.ToArray();
							memoryStream.Close();
						}
						stream.Close();
						Service.ClosePracticeClient(practiceClient);
					}
					else if (this.WasGenerated)
					{
						App.PracticeV3.IPracticeV3 practiceClientV = Service.GetPracticeClientV3(false, true);
						Stream stream2 = practiceClientV.GetReportData(service.PracticeId, Guid.Parse(this.Id));
						using (MemoryStream memoryStream2 = new MemoryStream())
						{
							stream2.CopyTo(memoryStream2);
							encryptedData = memoryStream2.ToArray();
							memoryStream2.Close();
						}
						stream2.Close();
						try
						{
							practiceClientV.AddManualEvent(service.PracticeId, Guid.Parse(this.Id), 1, SystemInfo.GetInstance().ClinicalUsername);
						}
						catch (Exception ex)
						{
							Logger.LogError("Exception logging manual event");
							Logger.LogError(ex.ToString());
						}
						Service.ClosePracticeClientV3(practiceClientV);
					}
					byte[] decryptedData = null;
					string practiceKey = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeKey, "");
					Status status = Crypt.AesDecrypt(practiceKey.ToLowerInvariant(), encryptedData, out decryptedData);
					if (!status.IsSuccess())
					{
						status = Crypt.AesDecrypt(practiceKey.ToUpperInvariant(), encryptedData, out decryptedData);
						if (!status.IsSuccess())
						{
							return status;
						}
					}
					string patientXml = Encoding.UTF8.GetString(decryptedData);

					this.Patient = new ExtractCore.Patient.Extract.PatientExtract("", null);
					try
					{
						this.Patient.Inflate(patientXml, false);
						if (this.Definition == null)
						{
							DefinitionManager.LoadDefinition(this, true);
						}
						if (this.Definition.IsInteractive)
						{
							interactiveXml = patientXml;
							this.iInteractiveXml = patientXml;
						}
						string extraManualData;
						this.LoadMetadataFromXml(patientXml, false, out extraManualData);
						return Status.SuccessStatus();
					}
					catch (ExtractCore.ExtractException ex2)
					{
						return new Status(ex2);
					}
				}
				catch (FaultException<ParameterFault> ex3)
				{
					RLog.Log("ParameterFault: " + ex3.ToString());
					return new Status(ex3, Status.Codes.WebService_Failure_ParameterFault);
				}
				catch (FaultException<PracticeIdFault> ex4)
				{
					RLog.Log("LoginFault: " + ex4.ToString());
					return new Status(ex4, Status.Codes.WebService_Failure_LoginFault);
				}
				catch (FaultException<RequestIdFault> ex5)
				{
					RLog.Log("RequestIdFault: " + ex5.ToString());
					return new Status(ex5, Status.Codes.WebService_Failure_RequestIdFault);
				}
				catch (FaultException<DownloadStateFault> ex6)
				{
					RLog.Log("DownloadStateFault: " + ex6.ToString());
					return new Status(ex6, Status.Codes.WebService_Failure_DownloadStateFault);
				}
				catch (FaultException<NoDataToDownloadFault> ex7)
				{
					RLog.Log("NoDataToDownloadFault: " + ex7.ToString());
					return new StatusApp(Status.Results.Error, StatusApp.Codes.Practice_ID_Incorrect).Wrap(new Status[]
					{
						new Status(ex7, Status.Codes.WebService_Failure_NoDataToDownloadFault)
					});
				}
				catch (EndpointNotFoundException ex8)
				{
					RLog.Log("EndpointNotFound: " + ex8.ToString());
					return new StatusApp(ex8, StatusApp.Codes.GPR_Server_Problem);
				}
				catch (FaultException ex9)
				{
					RLog.Log("FaultException: " + ex9.ToString());
					return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault).Wrap(new Status[]
					{
						new Status(ex9, Status.Codes.WebService_Error_SoapFault)
					});
				}
				catch (Exception ex10)
				{
					RLog.Log("Exception: " + ex10.ToString());
					return new Status(ex10);
				}
			}
			return new StatusApp(Status.Results.Error, StatusApp.Codes.Report_Not_Uploaded).Wrap(new Status[]
			{
				new Status(new InvalidOperationException("Request not previously uploaded"))
			});
		}

		public Status GetConsent(out byte[] aData)
		{
			aData = null;
			try
			{
				Service service = Service.GetService("");
				IPractice practiceClient = Service.GetPracticeClient(false, true);
				Stream stream = practiceClient.GetRequestData(service.PracticeId, this.Id, "Consent");
				using (MemoryStream memoryStream = new MemoryStream())
				{
					stream.CopyTo(memoryStream);
					aData = memoryStream.ToArray();
					memoryStream.Close();
				}
				stream.Close();
				Service.ClosePracticeClient(practiceClient);
				return new Status(Status.Results.Success, Status.Codes.Success);
			}
			catch (FaultException<ParameterFault> ex)
			{
				RLog.Log("ParameterFault: " + ex.ToString());
				return new Status(ex, Status.Codes.WebService_Failure_ParameterFault);
			}
			catch (FaultException<PracticeIdFault> ex2)
			{
				RLog.Log("LoginFault: " + ex2.ToString());
				return new Status(ex2, Status.Codes.WebService_Failure_LoginFault);
			}
			catch (FaultException<RequestIdFault> ex3)
			{
				RLog.Log("RequestIdFault: " + ex3.ToString());
				return new Status(ex3, Status.Codes.WebService_Failure_RequestIdFault);
			}
			catch (FaultException<DownloadStateFault> ex4)
			{
				RLog.Log("DownloadStateFault: " + ex4.ToString());
				return new Status(ex4, Status.Codes.WebService_Failure_DownloadStateFault);
			}
			catch (FaultException<NoDataToDownloadFault> ex5)
			{
				RLog.Log("NoDataToDownloadFault: " + ex5.ToString());
				return new Status(ex5, Status.Codes.WebService_Failure_NoDataToDownloadFault);
			}
			catch (EndpointNotFoundException ex6)
			{
				RLog.Log("EndpointNotFound: " + ex6.ToString());
				return new StatusApp(ex6, StatusApp.Codes.GPR_Server_Problem);
			}
			catch (FaultException ex7)
			{
				RLog.Log("FaultException: " + ex7.ToString());
				return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault).Wrap(new Status[]
				{
					new Status(ex7, Status.Codes.WebService_Error_SoapFault)
				});
			}
			catch (Exception ex8)
			{
				RLog.Log("Exception: " + ex8.ToString());
				return new Status(ex8);
			}
		}

		public static void GetRejectionDataById(string reportId, out string aReason, out string aFreeText)
		{
			Service service = Service.GetService("");
			byte[] data = null;
			IPractice practiceClient = Service.GetPracticeClient(false, true);
			Stream stream = practiceClient.GetRequestData(service.PracticeId, reportId, "Patient");
			using (MemoryStream memoryStream = new MemoryStream())
			{
				stream.CopyTo(memoryStream);
				data = memoryStream.ToArray();
				memoryStream.Close();
			}
			stream.Close();
			Service.ClosePracticeClient(practiceClient);
			string xml = Encoding.UTF8.GetString(data);
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(xml);
			aReason = xmlDocument.GetSafeText("//RequestRejection/RejectReason", "");
			aFreeText = xmlDocument.GetSafeText("//RequestRejection/Comments", "");
			foreach (RejectionReason rejectionReason in RejectionReason.AllRejectionReasons(null))
			{
				if (rejectionReason.Term == aReason)
				{
					aReason = rejectionReason.DisplayTerm;
					aReason = aReason.TrimEnd(new char[]
					{
						' ',
						'*'
					});
					break;
				}
			}
		}

		public Status GetRejectionData(out string aReason, out string aFreeText)
		{
			aReason = "";
			aFreeText = "";
			try
			{
				if (this.StateEnum != Request.States.Rejected && this.StateEnum != Request.States.DeliveredToThirdParty)
				{
					throw new InvalidOperationException("Request was not rejected");
				}
				Service service = Service.GetService("");
				byte[] data = null;
				IPractice practiceClient = Service.GetPracticeClient(false, true);
				Stream stream = practiceClient.GetRequestData(service.PracticeId, this.Id, "Patient");
				using (MemoryStream memoryStream = new MemoryStream())
				{
					stream.CopyTo(memoryStream);
					data = memoryStream.ToArray();
					memoryStream.Close();
				}
				stream.Close();
				Service.ClosePracticeClient(practiceClient);
				string xml = Encoding.UTF8.GetString(data);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(xml);
				aReason = xmlDocument.GetSafeText("//RequestRejection/RejectReason", "");
				aFreeText = xmlDocument.GetSafeText("//RequestRejection/Comments", "");
				foreach (RejectionReason rejectionReason in RejectionReason.AllRejectionReasons(null))
				{
					if (rejectionReason.Term == aReason)
					{
						aReason = rejectionReason.DisplayTerm;
						aReason = aReason.TrimEnd(new char[]
						{
							' ',
							'*'
						});
						break;
					}
				}
			}
			catch (FaultException<ParameterFault> ex)
			{
				RLog.Log("ParameterFault: " + ex.ToString());
				return new Status(ex, Status.Codes.WebService_Failure_ParameterFault);
			}
			catch (FaultException<PracticeIdFault> ex2)
			{
				RLog.Log("LoginFault: " + ex2.ToString());
				return new Status(ex2, Status.Codes.WebService_Failure_LoginFault);
			}
			catch (FaultException<RequestIdFault> ex3)
			{
				RLog.Log("RequestIdFault: " + ex3.ToString());
				return new Status(ex3, Status.Codes.WebService_Failure_RequestIdFault);
			}
			catch (FaultException<DownloadStateFault> ex4)
			{
				RLog.Log("DownloadStateFault: " + ex4.ToString());
				return new Status(ex4, Status.Codes.WebService_Failure_DownloadStateFault);
			}
			catch (FaultException<NoDataToDownloadFault> ex5)
			{
				RLog.Log("NoDataToDownloadFault: " + ex5.ToString());
				return new Status(ex5, Status.Codes.WebService_Failure_NoDataToDownloadFault);
			}
			catch (EndpointNotFoundException ex6)
			{
				RLog.Log("EndpointNotFound: " + ex6.ToString());
				return new StatusApp(ex6, StatusApp.Codes.GPR_Server_Problem);
			}
			catch (FaultException ex7)
			{
				RLog.Log("FaultException: " + ex7.ToString());
				return new StatusApp(Status.Results.Error, StatusApp.Codes.GPR_Server_Fault).Wrap(new Status[]
				{
					new Status(ex7, Status.Codes.WebService_Error_SoapFault)
				});
			}
			catch (Exception ex8)
			{
				RLog.Log("Exception: " + ex8.ToString());
				return new Status(ex8);
			}
			return new Status(Status.Results.Success, Status.Codes.Success);
		}

		internal Status ParseTypeXml()
		{
			Status result = new Status(Status.Results.Success, Status.Codes.Success);
			string aText = "";
			string aText2 = "";
			string aText3 = "";
			if (this.TypeXml.Length > 0)
			{
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(this.TypeXml);
					this.iTypeString = xmlDocument.GetSafeText("//Request/Type", "").ToUpperInvariant();
					string text = this.iTypeString;
					this.iType = ((text == "SAR") ? Request.Types.SAR : ((text == "SMARTREPORT") ? Request.Types.SmartReport : Request.Types.NotKnown));
					aText = xmlDocument.GetSafeText("//Request/StartDate", "");
					aText2 = xmlDocument.GetSafeText("//Request/EndDate", "");
					aText3 = xmlDocument.GetSafeText("//Request/UploadAttachments", "");
					this.iMessageToPractice = xmlDocument.GetSafeText("//Request/MessageToPractice", "");
					this.iDefinitionUrl = xmlDocument.GetSafeText("//Request/DefinitionUrl", "");
					this.Questions = ReportDefinition.QuestionsFromNode(xmlDocument.SelectNodes("//Question"));
				}
				catch (Exception ex)
				{
					result = new Status(ex);
				}
			}
			this.iUploadAttachments = !aText3.Equals("false", StringComparison.CurrentCultureIgnoreCase);
			if (!DateTime.TryParse(aText, out this.iStartDate))
			{
				this.iStartDate = DateTime.MinValue;
			}

			if (!DateTime.TryParse(aText2, out this.iEndDate))
			{
				this.iEndDate = DateTime.MaxValue;
			}
			if (this.iEndDate == DateTime.MinValue)
			{
				this.iEndDate = DateTime.MaxValue;
			}
			return result;
		}

		internal Status ParseThirdPartyReference()
		{
			Status result = new Status(Status.Results.Success, Status.Codes.Success);
			this.iThirdPartyReferences = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(this.ThirdPartyReference))
			{
				return result;
			}
			string referenceXml = "<ThirdPartyReference>" + this.ThirdPartyReference + "</ThirdPartyReference>";
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(referenceXml);
				string xpath = "//*";
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes(xpath);
				if (xmlNodeList != null)
				{
					foreach (XmlNode node in xmlNodeList)
					{
						if (!node.HasChildNodes)
						{
							foreach (XmlAttribute xmlAttribute in node.Attributes)
							{
								this.iThirdPartyReferences.Add(node.Name, xmlAttribute.Value);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				result = new Status(ex);
			}
			return result;
		}

		internal Status ParseInternalMessageXml()
		{
			Status result = new Status(Status.Results.Success, Status.Codes.Success);
			this.PatientForenames = this.PatientForenames.Trim();
			this.PatientSurname = this.PatientSurname.Trim();
			this.PatientNhsNo = this.PatientNhsNo.Trim();
			this.PatientTitle = this.PatientTitle.Trim();
			this.iPatientRequiredToViewReport = Request.PatientViewReportState.NotAvailable;
			this.iPatientHasViewedReport = Request.PatientViewReportState.NotAvailable;
			if (this.InternalMessage.Length > 0)
			{
				try
				{
					this.OldSavedMessages.Clear();
					XmlDocument xmlDocument = new XmlDocument();
					string xml = this.InternalMessage.Replace("L&G", "L&amp;G");
					xmlDocument.LoadXml(xml);
					XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//Message");
					foreach (XmlNode xmlNode in xmlNodeList)
					{
						App.WebService.ReportNote item = new App.WebService.ReportNote
						{
							Message = xmlNode.GetSafeText("Content", ""),
							User = xmlNode.GetSafeText("User", ""),
							Timestamp = Xml.GetDate(xmlNode, "Timestamp", false)
						};
						this.OldSavedMessages.Add(item);
					}
					this.iGpName = xmlDocument.GetSafeText("//data/GpName", "");
					this.iPaymentRef = xmlDocument.GetSafeText("//data/PaymentRef", "");
					this.iAssignedTo = xmlDocument.GetSafeText("//data/AssignedTo", "");
					this.iReportState = xmlDocument.GetSafeText("//data/ReportState", "");
					this.iReportStateUpdated = Xml.GetDate(xmlDocument, "//data/ReportStateUpdated", false);
					this.iReportStateUpdateUser = xmlDocument.GetSafeText("//data/ReportStateUpdateUser", "");
					this.iPatientForenamesOverride = xmlDocument.GetSafeText("//data/Overrides/Forename", "").Trim();
					this.iPatientSurnameOverride = xmlDocument.GetSafeText("//data/Overrides/Surname", "").Trim();
					this.iPatientDOBOverride = Xml.GetDate(xmlDocument, "//data/Overrides/DOB", false);
					XmlNode extraDataNode = xmlDocument.SelectSingleNode("//data/ExtraData");
					if (extraDataNode != null)
					{
						this.iExtraData = extraDataNode.OuterXml;
					}
					this.iNewPaymentFee = xmlDocument.GetSafeInt("//data/PaymentFeeNegotation/NewPaymentFee", 0);
					if (this.NewPaymentFee != 0)
					{
						this.iUseNewPaymentFee = true;
					}
					this.iPatientRequiredToViewReport = xmlDocument.GetSafeEnum<Request.PatientViewReportState>("//data/PatientRequiredToViewReport", Request.PatientViewReportState.NotAsked);
					this.iPatientHasViewedReport = xmlDocument.GetSafeEnum<Request.PatientViewReportState>("//data/PatientHasViewedReport", Request.PatientViewReportState.No);
				}
				catch (Exception exc)
				{
					Logger.LogError("Error parsing internal message");
					Logger.LogError(exc.ToString());
					result = new Status(exc);
				}
			}
			return result;
		}

		protected bool AssignTo(string person, int state)
		{
			if (!WasGenerated)
			{
				return true;
			}
			try
			{
				var service = Service.GetService("V3");

				var client = Service.GetPracticeClientV3(true, false);
				client.AssignRequest(service.PracticeId, Guid.Parse(this.Id), person, state);
				this.AssignedTo = person;
				client.AddManualEvent(service.PracticeId, Guid.Parse(this.Id), 3, SystemInfo.GetInstance().ClinicalUsername);

				return true;
			}
			catch (Exception ex)
			{
				Logger.LogError("Exception assigning request");
				Logger.LogError(ex.ToString());
				return false;
			}
		}

		protected bool Clear()
		{
			try
			{
				var service = Service.GetService("V3");

				var client = Service.GetPracticeClientV3(true, false);
				client.AddManualEvent(service.PracticeId, Guid.Parse(this.Id), 5, SystemInfo.GetInstance().ClinicalUsername);
				return client.ClearRequest(service.PracticeId, Guid.Parse(this.Id));
			}
			catch (Exception exc)
			{
				Logger.LogError("Error clearing request (" + this.Id + ")");
				Logger.LogError(exc.ToString());
				return false;
			}
		}

		protected string GenerateInternalMessageXml()
		{
			var message = new System.Text.StringBuilder();

			message.AppendLine("<data>");
			message.AppendLine("  <savemessage>");
			foreach (App.WebService.ReportNote msg in OldSavedMessages)
			{
				message.AppendLine("<Message>");
				message.AppendLine("<Content>" + SecurityElement.Escape(msg.Message) + "</Content>");
				message.AppendLine("<User>" + SecurityElement.Escape(msg.User) + "</User>");
				message.AppendLine("<Timestamp>" + msg.Timestamp.ToString() + "</Timestamp>");
				message.AppendLine("</Message>");
			}
			message.AppendLine("  </savemessage>");
			message.Append("  <GpName>");
			message.Append(SecurityElement.Escape(this.iGpName));
			message.AppendLine("</GpName>");
			message.Append(" <ReportState>");
			message.Append(System.Security.SecurityElement.Escape(this.iReportState));
			message.AppendLine("</ReportState>");
			message.Append(" <ReportStateUpdated>");
			message.Append(this.iReportStateUpdated.ToString());
			message.AppendLine(" </ReportStateUpdated>");
			message.Append(" <ReportStateUpdateUser>");
			message.Append(System.Security.SecurityElement.Escape(this.iReportStateUpdateUser));
			message.AppendLine(" </ReportStateUpdateUser>");
			message.Append("  <AssignedTo>");
			message.Append(System.Security.SecurityElement.Escape(this.iAssignedTo));
			message.AppendLine("</AssignedTo>");
			if (!this.WasGenerated)
			{
				message.Append("  <PaymentRef>");
				message.Append(System.Security.SecurityElement.Escape(this.iPaymentRef));
				message.AppendLine("</PaymentRef>");
				message.Append("  <PatientRequiredToViewReport>");
				message.Append(this.PatientRequiredToViewReport.ToString());
				message.AppendLine("</PatientRequiredToViewReport>");
				message.Append("  <PatientHasViewedReport>");
				message.Append(this.PatientHasViewedReport.ToString());
				message.AppendLine("  </PatientHasViewedReport>");

				if (!string.IsNullOrEmpty(this.iPatientForenamesOverride) || !string.IsNullOrEmpty(this.iPatientSurnameOverride))
				{
					message.AppendLine("<Overrides>");

					if (!string.IsNullOrEmpty(this.iPatientForenamesOverride))
					{
						message.AppendLine("<Forename>");
						message.AppendLine(this.iPatientForenamesOverride);
						message.AppendLine("</Forename>");
					}

					if (!string.IsNullOrEmpty(this.iPatientSurnameOverride))
					{
						message.AppendLine("<Surname>");
						message.AppendLine(this.iPatientSurnameOverride);
						message.AppendLine("</Surname>");
					}

					if (this.iPatientDOBOverride != DateTime.MinValue)
					{
						message.AppendLine("<DOB>");
						message.AppendLine(this.iPatientDOBOverride.ToString());
						message.AppendLine("</DOB>");
					}

					message.AppendLine("</Overrides>");
				}

				message.AppendLine("<PaymentFeeNegotation>");
				message.AppendLine(string.Format("<NewPaymentFee>{0}</NewPaymentFee>", this.NewPaymentFee));

				if (this.PaymentFeeRejectionAmount > 0)
				{
					message.AppendLine(string.Format("<NewPaymentFeeRejectionAmount>{0}</NewPaymentFeeRejectionAmount>", this.PaymentFeeRejectionAmount));
				}

				message.AppendLine("</PaymentFeeNegotation>");
			}
			
			message.AppendLine("</data>");
			return message.ToString();
		}

		public bool SetNewFee(int fee)
		{
			if (this.Definition != null && fee <= this.Definition.MaximumPaymentFee)
			{
				this.iNewPaymentFee = fee;
				this.LogRequestAction(string.Format("New fee ({0}) requested and accepted.", fee));
				this.UpdateInternalMessage();
				return true;
			}
			return false;
		}

		public void ResetSaveMessages()
		{
			this.OldSavedMessages.Clear();
		}

		public bool DictionaryApplicable(RedactionDictionary dictionary)
		{
			if (!this.iWasGenerated)
			{
				return true;
			}
			if (this.iWasGenerated && this.iCreateReportOptions == null)
			{
				return true;
			}
			return this.iCreateReportOptions.DictionaryCategories.Contains(dictionary.Category);
		}

		public List<Question> AllQuestions()
		{
			List<Question> list = new List<Question>();
			if (this.Definition != null)
			{
				list.AddRange(this.Definition.GetAllQuestions());
			}
			if (this.Questions != null)
			{
				list.AddRange(this.Questions);
			}
			return list;
		}

		public bool IsQuestion(ExtractCore.Patient.Item aItem)
		{
			using (List<Question>.Enumerator enumerator = this.AllQuestions().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.Code == aItem.Code.Value)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsAdditionalInfo(ExtractCore.Patient.Item aItem)
		{
			return aItem.Code.Value == "_ADDITIONALINFO";
		}

		public static Request FromManualReport(App.PracticeV3.ManualReport report)
		{
			Request result = new Request
			{
				ManualDCReport = true,
				Id = report.ReportId.ToString("b"),
				PatientForenames = report.PatientForename,
				PatientSurname = report.PatientSurname,
				PatientNhsNo = string.Empty,
				PatientTitle = string.Empty,
				PatientAddress = report.PatientAddress,
				PatientDateOfBirth = report.PatientDateOfBirth.Value,
				DateCreated = report.DateCreated.Value
			};
			if (report.DateCompleted.HasValue)
			{
				result.DateCompleted = report.DateCompleted.Value;
			}
			result.DateToExpire = result.DateCreated.AddDays((double)report.ExpiryTime);
			if (report.DateUpdated.HasValue)
			{
				result.DateUpdated = report.DateUpdated.Value;
				result.DateToExpire = result.DateUpdated.AddDays((double)report.ExpiryTime);
			}
			result.DefinitionUrl = report.ReportType;
			result.ReportOptions = report.ReportOptions;
			try
			{
				result.ReportOptionsActual = JsonConvert.DeserializeObject<App.CustomControls.EmbeddedPageChrome.JsonReportOptionsWrapper>(report.ReportOptions);
			}
			catch(Exception exc)
			{
				Logger.LogError("Error deserializing report options:");
				Logger.LogError(exc.ToString());
			}

			result.ReportReference = report.ReportReference;
			result.GpName = report.CreatedBy;
			result.State = Request.States.Accepted.ToString();
			result.ThirdPartyId = string.Empty;
			result.ThirdPartyReference = string.Empty;
			result.InternalMessage = report.InternalMessage;
			if (result.InternalMessage == null)
			{
				result.InternalMessage = string.Empty;
			}
			result.ParseInternalMessageXml();
			result.WasGenerated = true;
			return result;
		}

		public static Request FromBatchReport(App.CustomControls.EmbeddedPageChrome.BatchReportData batch)
		{
			Request result = new Request
			{
				Id = batch.Id,
				PatientForenames = batch.Patient.Demographics.Firstname,
				PatientSurname = batch.Patient.Demographics.Surname,
				PatientDateOfBirth = batch.Patient.Demographics.DOB,
				BatchReport = true,
				ManualDCReport = true,
				WasGenerated = true,
				DefinitionUrl = batch.DefinitionUrl,
				ReportOptions = batch.Options,
				ExtraData = batch.Extra
			};
			return result;
		}

		public static Request FromRequestV2(App.PracticeV2.Request request)
		{
			return new Request
			{
				Id = request.Id,
				State = request.State,
				TypeXml = request.TypeXml,
				ThirdPartyId = request.ThirdPartyId,
				ThirdPartyReference = request.ThirdPartyReference,
				ThirdPartyKey = request.ThirdPartyKey,
				PatientForenames = request.PatientForenames,
				PatientSurname = request.PatientSurname,
				PatientTitle = request.PatientTitle,
				PatientDateOfBirth = request.PatientDateOfBirth,
				PatientNhsNo = request.PatientNhsNo,
				PracticePaymentFee = request.PracticePaymentFee,
				PracticePaymentBonus = request.PracticePaymentBonus,
				PracticeBonusTimeFrame = request.PracticeBonusTimeFrame,
				InternalMessage = request.InternalMessage,
				DateCreated = request.DateCreated,
				DateDeliveredToPractice = request.DateDeliveredToPractice,
				DateRetracted = request.DateRetracted,
				DateAccepted = request.DateAccepted,
				DateReadyToSign = request.DateReadyToSign,
				DateRejected = request.DateRejected,
				DateCompleted = request.DateCompleted,
				DateToExpire = request.DateToExpire,
				DatePrepaymentRequested = request.DatePrepaymentRequested,
				DatePrepaymentCompleted = request.DatePrepaymentCompleted,
				PrepaymentState = request.PrepaymentState,
				RequestV2 = true
			};
		}

		public static Request FromRequestV3(App.PracticeV3.Request request)
		{
			return new Request
			{
				Id = request.Id,
				State = request.State,
				TypeXml = request.TypeXml,
				ThirdPartyId = request.ThirdPartyId,
				ThirdPartyReference = request.ThirdPartyReference,
				ThirdPartyKey = request.ThirdPartyKey,
				PatientForenames = request.PatientForenames,
				PatientSurname = request.PatientSurname,
				PatientTitle = request.PatientTitle,
				PatientDateOfBirth = request.PatientDateOfBirth,
				PatientNhsNo = request.PatientNhsNo,
				PracticePaymentFee = request.PracticePaymentFee,
				PracticePaymentBonus = request.PracticePaymentBonus,
				PracticeBonusTimeFrame = request.PracticeBonusTimeFrame,
				InternalMessage = request.InternalMessage,
				DateCreated = request.DateCreated,
				DateRetracted = request.DateRetracted,
				DateAccepted = request.DateAccepted,
				DateReadyToSign = request.DateReadyToSign,
				DateRejected = request.DateRejected,
				DateCompleted = request.DateCompleted,
				DateToExpire = request.DateToExpire,
				DatePaid = request.DatePaid,
				DateDeliveredToPractice = request.DateDeliveredToPractice,
				DatePrepaymentRequested = request.DatePrepaymentRequested,
				DatePrepaymentCompleted = request.DatePrepaymentCompleted,
				PrepaymentState = (App.PracticeV2.PrepaymentState)request.PrepaymentState,
				RequestV2 = true
			};
		}

		public static App.PracticeV3.Request FromPublicRequest(App.PracticePublic.Request request)
		{
			return new App.PracticeV3.Request
			{
				Id = request.Id,
				State = request.State,
				TypeXml = request.TypeXml,
				ThirdPartyId = request.ThirdPartyId,
				ThirdPartyReference = request.ThirdPartyReference,
				ThirdPartyKey = request.ThirdPartyKey,
				PatientForenames = request.PatientForenames,
				PatientSurname = request.PatientSurname,
				PatientTitle = request.PatientTitle,
				PatientDateOfBirth = request.PatientDateOfBirth,
				PatientNhsNo = request.PatientNhsNo,
				PracticePaymentFee = request.PracticePaymentFee,
				PracticePaymentBonus = request.PracticePaymentBonus,
				PracticeBonusTimeFrame = request.PracticeBonusTimeFrame,
				InternalMessage = request.InternalMessage,
				DateCreated = request.DateCreated,
				DateRetracted = request.DateRetracted,
				DateAccepted = request.DateAccepted,
				DateReadyToSign = request.DateReadyToSign,
				DateRejected = request.DateRejected,
				DateCompleted = request.DateCompleted,
				DateToExpire = request.DateToExpire,
				DatePaid = request.DatePaid,
				DateDeliveredToPractice = request.DateDeliveredToPractice,
				DatePrepaymentRequested = request.DatePrepaymentRequested,
				DatePrepaymentCompleted = request.DatePrepaymentCompleted,
				PrepaymentState = (App.PracticeV3.PrepaymentState)request.PrepaymentState
			};
		}

		public enum ManualEventType
		{
			GetAll,
			Download,
			Created,
			Assigned,
			Updated,
			Cleared
		}

		public enum PatientViewReportState
		{
			Yes = 3,
			No = 2,
			NotAsked = 1,
			NotAvailable = 0
		}
	}
}
