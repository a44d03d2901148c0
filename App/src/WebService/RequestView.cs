/*
 * Presents a Request to callers, including COM clients, as get-only properties and as a single
 * JSON document. The constructor resolves a missing definition from its URL so that DefinitionLogo
 * and ListType can read it. ToJson first tidies the redactions on the User, Term and Freetext
 * fields of each journal item, in place on the request's patient. It then writes the request
 * fields, the report options, the extra fields and the patient. ToString returns the same JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using App.PracticeV2;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace App.WebService
{
    [ComVisible(true)]
    public class RequestView
    {
        /// <summary>
        /// The looked-up definition is stored back on the request, so later views of the same
        /// request skip the lookup once it has succeeded. If the lookup gives null, the
        /// definition-based properties return empty strings.
        /// </summary>
        public RequestView(Request r) 
        {
            _r = r;
            if (_r.Definition == null)
            {
                _r.Definition = DefinitionManager.GetDefinitionByUrl(_r.DefinitionUrl);
            }
        }

        public string Id
        {
            get { return _r.Id; }
        }

        public string AssignedTo
        {

            get { return _r.AssignedTo; }
        }
        
        public string InternalMessage{ get { return _r.InternalMessage; } }

        public string TypeXml
        {
            get { return _r.TypeXml; }
        }

        public int Fee
        {
            get
            {
                return _r.RealPaymentFee;
            }
        }

        /// <summary>
        /// PolicyNumber reads the request's IdText.
        /// </summary>
        public string PolicyNumber
        {
            get { return _r.IdText; }
        }

        public string PatientForenames
        {
            get { return _r.PatientForenames; }
        }

        public string PatientForenamesOverride
        {
            get { return _r.PatientForenamesOverride; }
        }

        public string PatientSurname
        {
            get { return _r.PatientSurname; }
        }

        public string PatientSurnameOverride
        {
            get { return _r.PatientSurnameOverride; }
        }

        /// <summary>
        /// These flags are exposed as bool.ToString text, True or False, and are written to JSON as
        /// those strings.
        /// </summary>
        public string PatientRequiredToViewReport
        {
            get { return _r.PatientRequiredToViewReport.ToString(); }
        }

        public string PatientHasViewedReport
        {
            get { return _r.PatientHasViewedReport.ToString(); }
        }
        
        public string ReportState
        {
            get { return _r.ReportState; }
        }
        
        public DateTime ReportStateUpdated
        {
            get { return _r.ReportStateUpdated; }
        }
        
        public string ReportStateUpdateUser
        {
            get { return _r.ReportStateUpdateUser; }
        }      
        
        public DateTime PatientDateOfBirth
        {
            get { return _r.PatientDateOfBirth; }
        }

        public string PatientAddress
        {
            get { return _r.PatientAddress; }
        }

        public DateTime PatientDateOfBirthOverride
        {
            get { return _r.PatientDOBOverride; }
        }

        public string DefinitionUrl
        {
            get { return _r.DefinitionUrl; }
        }

        /// <summary>
        /// Gives an empty string rather than null when no definition could be resolved.
        /// </summary>
        public string DefinitionLogo
        {
            get
            {
                if (_r.Definition != null)
                {
                    return _r.Definition.Logo;
                }
                return string.Empty;
            }
        }

        public string ListType
        {
            get
            {
                if (_r.Definition != null)
                {
                    return _r.Definition.ListType;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True whenever ThirdPartyId holds any non-empty text, including whitespace only.
        /// </summary>
        public bool ThirdParty
        {
            get { return string.IsNullOrEmpty(_r.ThirdPartyId) ? false : true; }
        }

        public string ThirdPartyId
        {
            get { return _r.ThirdPartyId; }
        }

        public DateTime DateCreated
        {
            get { return _r.DateCreated; }
        }

        public DateTime DateAccepted
        {
            get { return _r.DateAccepted; }
        }

        public DateTime DateReadyToSign
        {
            get { return _r.DateReadyToSign; }
        }

        public DateTime DateDelivered
        {
            get { return _r.DateDeliveredToPractice; }
        }

        public DateTime DateCompleted
        {
            get { return _r.DateCompleted; }
        }

        public DateTime DatePrepaymentRequested
        {
            get { return _r.DatePrepaymentRequested; }
        }

        public DateTime DatePrepaymentCompleted
        {
            get { return _r.DatePrepaymentCompleted; }
        }

        public DateTime DatePaid
        {
            get { return _r.DatePaid; }
        }

        public string MessageToPractice
        {
            get { return _r.MessageToPractice; }
        }

        public List<ReportNote> SavedMessages
        {
            get { return _r.OldSavedMessages; }
        }

        public DateTime DateUpdated
        {
            get { return _r.DateUpdated; }
        }

        public DateTime DateRejected
        {
            get { return _r.DateRejected; }
        }

        public DateTime DateToExpire
        {
            get { return _r.DateToExpire; }
        }

        public bool WasGenerated
        {
            get { return _r.WasGenerated; }
        }

        public bool ManualDCReport
        {
            get { return _r.ManualDCReport; }
        }

        public bool BatchReport
        {
            get { return _r.BatchReport; }
        }

        public string ReportOptions
        {
            get { return _r.ReportOptions; }
        }

        public string ReportReference
        {
            get
            {
                return _r.ReportReference;
            }
        }

        public string State
        {
            get { return _r.State; }
        }

        public string SearchState
        {
            get { return _r.SearchState.ToString(); }
        }

        public PracticeV2.PrepaymentState PrepaymentState
        {
            get { return _r.PrepaymentState; }
        }

        public string CreatedBy
        {
            get { return _r.GpName; }
        }

        public Patient Patient
        {
            get { return _r.Patient; }
        }

        public bool HasBeenOpenedBefore
        {
            get
            {
                return _r.HasBeenOpenedBefore;
            }
        }

        public int OpenCount
        {
            get { return _r.OpenCount; }
        }

        public DateTime ReportStarted
        {
            get
            {
                return _r.ReportStarted;
            }
        }


        public CreateReportOptions CreateReportOptions { get { return _r.CreateReportOptions; } }

        public List<ExtraField> ExtraFields
        {
            get
            {
                return _r.ExtraFields;
            }
        }

		/// <summary>
		/// Changes the patient's journal before writing, so every call to ToJson or ToString
		/// rewrites the stored redactions of the three text fields of each item.
		/// </summary>
		public string ToJson()
		{
			StringBuilder stringBuilder = new StringBuilder();
			StringWriter stringWriter = new StringWriter(stringBuilder);
            // The patient is read once; when it is null, the tidying pass is skipped and the JSON
            // gets an empty Patient object.
            var patient = this.Patient;
		    if (patient != null)
		    {
                // Both passes handle the same three field names, and GetStringField is expected to
                // return a value for each, because its Redactions list is used directly.
                foreach (var item in patient.Journal.Values)
                {
                    foreach (var fieldName in new string[] {"User", "Term", "Freetext"})
                    {
                        RedactableStringValue str = item.GetStringField(fieldName);
                        // The sorted copy is taken before the field's list is cleared, so the
                        // field is rebuilt only from rs.
                        List<Redaction> rs = str.Redactions.OrderBy(r => r.GetStartIndex()).ToList();
                        str.Redactions.Clear();
                        if (rs.Any())
                        {
                            List<Redaction> newRs = new List<Redaction>();
                            for (int i = 0; i < rs.Count; ++i)
                            {
                                // Ranges whose start equals their end cover nothing and are
                                // dropped; for example, 15 to 15.
                                if (rs[i].StartIndex != rs[i].EndIndex)
                                {
                                    newRs.Add(rs[i]);
                                }
                            }

                            rs = newRs;
                            newRs = new List<Redaction>();

                            // When every range was empty the field is left with no redactions,
                            // because its list was already cleared above.
                            if (!rs.Any())
                            {
                                continue;
                            }

                            // Ranges merge while the next one starts at or before the current end:
                            // 2-5, 4-9, 9-12 and 20-22 become 2-12 and 20-22. The merged range
                            // keeps the Who and Dictionary of its first member.
                            Redaction current = rs.First();
                            for (int i = 1; i < rs.Count; ++i)
                            {
                                Redaction next = rs[i];
                                if (current.EndIndex >= next.StartIndex)
                                {
                                    // The end takes the larger of the two ends, so a range nested
                                    // inside another, such as 2-12 followed by 4-6, leaves 2-12
                                    // unchanged.
                                    current = new Redaction(current.StartIndex,
                                                         Math.Max(current.EndIndex, next.EndIndex),
                                                         current.Who, current.Dictionary);
                                }
                                else
                                {
                                    newRs.Add(current);
                                    current = next;
                                }
                            }
                            // The last open range is added after the loop, since the loop adds a
                            // range only when a gap follows it.
                            newRs.Add(current);

                            foreach (var r in newRs)
                            {
                                str.AddRedaction(r);
                            }
                        }
                    }

                    // The second pass stores each field's ranges in descending start order, so
                    // 2-12 and 20-22 are added back as 20-22 and then 2-12.
                    foreach (var fieldName in new string[] { "User", "Term", "Freetext" })
                    {
                        RedactableStringValue str = item.GetStringField(fieldName);
                        List<Redaction> rs = str.Redactions.OrderByDescending(r => r.GetStartIndex()).ToList();
                        str.ClearRedactions();
                        foreach (var r in rs)
                        {
                            str.AddRedaction(r);
                        }
                    }
                }
		        
		    }
			// Disposing the writer at the end of this block flushes it before the builder is read
			// below.
			using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
			{
				jsonWriter.WriteStartObject();
				jsonWriter.WritePropertyNameValue("Id", this.Id);
				jsonWriter.WritePropertyNameValue("AssignedTo", this.AssignedTo);
                jsonWriter.WritePropertyNameValue("ReportStateUpdateUser", this._r.ReportStateUpdateUser);
				jsonWriter.WritePropertyNameValue("InternalMessage", this.InternalMessage);
				jsonWriter.WritePropertyNameValue("TypeXml", this.TypeXml);
				jsonWriter.WritePropertyNameValue("Fee", this.Fee);
				// ShowRequestNewFee has no property of its own and is read straight from the
				// request.
				jsonWriter.WritePropertyNameValue("ShowRequestNewFee", this._r.ShowRequestNewFee);
				jsonWriter.WritePropertyNameValue("PolicyNumber", this.PolicyNumber);
				jsonWriter.WritePropertyNameValue("PatientForenames", this.PatientForenames);
				jsonWriter.WritePropertyNameValue("PatientForenamesOverride", this.PatientForenamesOverride);
				jsonWriter.WritePropertyNameValue("PatientSurname", this.PatientSurname);
				jsonWriter.WritePropertyNameValue("PatientSurnameOverride", this.PatientSurnameOverride);
                jsonWriter.WritePropertyNameValue("PatientRequiredToViewReport", this.PatientRequiredToViewReport);
                jsonWriter.WritePropertyNameValue("PatientHasViewedReport", this.PatientHasViewedReport);
				jsonWriter.WritePropertyNameValue("ReportState", this.ReportState);
				// Dates here go through DateTime.ToString, so their text follows the current
				// culture.
				jsonWriter.WritePropertyNameValue("PatientDateOfBirth", this.PatientDateOfBirth.ToString());
				jsonWriter.WritePropertyNameValue("DefinitionUrl", this.DefinitionUrl);
				jsonWriter.WritePropertyNameValue("DefinitionLogo", this.DefinitionLogo);
                jsonWriter.WritePropertyNameValue("ListType", this.ListType);
				jsonWriter.WritePropertyNameValue("ThirdParty", this.ThirdParty);
				jsonWriter.WritePropertyNameValue("ThirdPartyId", this.ThirdPartyId);
				jsonWriter.WritePropertyNameValue("DateCreated", this.DateCreated.ToString());
				jsonWriter.WritePropertyNameValue("DateAccepted", this.DateAccepted.ToString());
				jsonWriter.WritePropertyNameValue("DateReadyToSign", this.DateReadyToSign.ToString());
				jsonWriter.WritePropertyNameValue("DateDelivered", this.DateDelivered.ToString());
				jsonWriter.WritePropertyNameValue("DateCompleted", this.DateCompleted.ToString());
                jsonWriter.WritePropertyNameValue("DatePaid", this.DatePaid.ToString());
                // A null MessageToPractice is written the same way as the other string fields.
                jsonWriter.WritePropertyNameValue("MessageToPractice", this.MessageToPractice);
				jsonWriter.WritePropertyNameValue("DatePrepaymentRequested", this.DatePrepaymentRequested.ToString());
				jsonWriter.WritePropertyNameValue("DatePrepaymentCompleted", this.DatePrepaymentCompleted.ToString());
                jsonWriter.WritePropertyNameValue("DateUpdated", this.DateUpdated.ToString());
				jsonWriter.WritePropertyNameValue("DateRejected", this.DateRejected.ToString());
				jsonWriter.WritePropertyNameValue("DateToExpire", this.DateToExpire.ToString());
				jsonWriter.WritePropertyNameValue("WasGenerated", this.WasGenerated);
				jsonWriter.WritePropertyNameValue("ManualDCReport", this.ManualDCReport);
				jsonWriter.WritePropertyNameValue("BatchReport", this.BatchReport);
				jsonWriter.WritePropertyNameValue("ReportOptions", this.ReportOptions);
                jsonWriter.WritePropertyNameValue("ReportReference", this.ReportReference);
				jsonWriter.WritePropertyNameValue("CreatedBy", this.CreatedBy);
				jsonWriter.WritePropertyNameValue("State", this.State);
				jsonWriter.WritePropertyNameValue("OpenCount", this.OpenCount);
				jsonWriter.WritePropertyNameValue("ReportStarted", this.ReportStarted.ToString());
				jsonWriter.WritePropertyNameValue("PrepaymentState", this.PrepaymentState);
				jsonWriter.WritePropertyNameValue("HasBeenOpenedBefore", this.HasBeenOpenedBefore);
				
				// CreateReportOptions is left out entirely when the request has none, instead of
				// being written as null.
				if (CreateReportOptions != null)
				{
				    jsonWriter.WritePropertyName("CreateReportOptions");
				    CreateReportOptions.WriteJson(jsonWriter);
				}

                // ExtraFields is always written, so it is expected to be a list, possibly empty;
                // each entry writes its own object.
                jsonWriter.WritePropertyName("ExtraFields");
                jsonWriter.WriteStartArray();
                foreach (var ef in this.ExtraFields)
                {
                    ef.WriteJson(jsonWriter);
                }
                jsonWriter.WriteEndArray();

				jsonWriter.WritePropertyName("Patient");
				// A missing patient is written as an empty object, so the Patient property is
				// always present.
				if (this.Patient == null)
				{
					jsonWriter.WriteStartObject();
					jsonWriter.WriteEndObject();
				}
				else
				{
					this.Patient.WriteJson(jsonWriter);
				}
				jsonWriter.WriteEndObject();
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Set once by the constructor; every property reads through it.
		/// </summary>
		private Request _r;
        /// <summary>
        /// Returns the full JSON, so ToString has the same effect on the redactions as ToJson.
        /// </summary>
        public override string ToString()
        {
            return ToJson();
        }
	}
}
