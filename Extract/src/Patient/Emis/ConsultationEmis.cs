using System;
using System.Xml;

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents an Emis consultation.
    /// </summary>
    /// <remarks>In Emis speak, an <see cref="Extract.Patient.Encounter"/>  is known as a Consultation.</remarks>
    public class ConsultationEmis : Consultation
    {
        /// <summary>
        /// Other metadata assigned to the consultation but not used within Extract.
        /// </summary>
        private string _guid;

        /// <summary>
        /// This is other metadata not used within Extract.
        /// </summary>
        public string Guid
        {
            get 
            {
                return _guid;
            }
        }

        /// <summary>
        /// Initialises an encounter that has been serialized in the Emis patient data xml schema.
        /// </summary>
        /// <param name="patient">The patient for whom the encounter applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized encounter</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            PatientEmis emisPatient = (PatientEmis)patient;
            
            // The base inflate runs first so the id and GUID set below override anything it
            // assigns.
            base.Inflate(patient, node);
                // The "C" prefix separates consultation ids from item ids that may share the same
                // RefID.
                _id = "C" + Xml.GetValue(node, "RefID");
                _guid = Xml.GetValue(node, "GUID");

            _user.Value = emisPatient.LookupPerson(Xml.GetValue(node, "UserID/RefID"));

            emisPatient.InflateBasicDate(this, node);
            _location.Value = emisPatient.LookupLocation(Xml.GetValue(node, "LocationID/RefID"));
            _locationType.Value = emisPatient.LookupLocationType(Xml.GetValue(node, "LocationTypeID/RefID"));
            // All child items are read from the ElementList element; the event type filters split
            // events so types 10, 11 and 13 become alerts, allergies and vaccinations, and every
            // other type becomes a read code.
            XmlNode list = node.SelectSingleNode("ElementList");

            _items.Inflate(patient, typeof(AlertEmis), list, "ConsultationElement/Alert");
            _items.Inflate(patient, typeof(AlertEmis), list, "ConsultationElement/Event[EventType=10]");
            _items.Inflate(patient, typeof(AllergyEmis), list, "ConsultationElement/Allergy");
            _items.Inflate(patient, typeof(AllergyEmis), list, "ConsultationElement/Event[EventType=11]");
            _items.Inflate(patient, typeof(AttachmentEmis), list, "ConsultationElement/Attachment");
            _items.Inflate(patient, typeof(MedicationEmis), list, "ConsultationElement/Medication");
            _items.Inflate(patient, typeof(MedicationEmis), list, "ConsultationElement/Issue");
            _items.Inflate(patient, typeof(ReadCodeEmis), list, "ConsultationElement/Event[EventType!=10 and EventType!=11 and EventType!=13]");
            _items.Inflate(patient, typeof(ReferralEmis), node.SelectSingleNode("ElementList"), "ConsultationElement/Referral");
            _items.Inflate(patient, typeof(TestResultEmis), node.SelectSingleNode("ElementList"),  "ConsultationElement/Investigation");
            _items.Inflate(patient, typeof(TestResultEmis), node.SelectSingleNode("ElementList"),  "ConsultationElement/TestRequest/EDIOrderList/EDIOrder/TestRequestList/TestRequest");
            // Test request headers are inflated after their nested test requests, which are parsed
            // separately as test results.
            _items.Inflate(patient, typeof(TestRequestHeaderEmis), node.SelectSingleNode("ElementList"),  "ConsultationElement/TestRequest");
            _items.Inflate(patient, typeof(VaccinationEmis), node.SelectSingleNode("ElementList"), "ConsultationElement/Event[EventType=13]");
            
            // The consultation joins the journal after its items, which were inflated first.
            patient.Journal.Add(this);

        }


    }
}
