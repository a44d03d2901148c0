/*
 * Builds a referral from a Referral node. A node without a RefID is skipped. Otherwise shared
 * details come from PatientEmis.InflateBasicDetails, and then the specialty, request type, sender,
 * reason and direction are read. Problem links are collected, and the referral is added to the
 * patient's Journal and Referrals.
 */
using System;
using System.Xml;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class ReferralEmis : Referral
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientEmis emisPatient = (PatientEmis)patient;
            _id = Utility.Xml.GetValue(node, "RefID");
            if (string.IsNullOrEmpty(_id))
            {
                return;
            }
            emisPatient.InflateBasicDetails(this, node);

            _recipient.Value = Utility.Xml.GetValue(node, "Speciality/Term");
            // Request types 1 to 7 map to fixed labels; any other number, e.g. 9, becomes "Unknown
            // (9)".
            int requestType = Utility.Xml.GetInt(node, "RequestType");
            switch (requestType)
            {
                case 1:
                    _type.Value = "Outpatient";
                    break;
                case 2:
                    _type.Value = "Admission";
                    break;
                case 3:
                    _type.Value = "Day Case";
                    break;
                case 4:
                    _type.Value = "Investigation";
                    break;
                case 5:
                    _type.Value = "Domiciliary";
                    break;
                case 6:
                    _type.Value = "Self Referral";
                    break;
                case 7:
                    _type.Value = "Community";
                    break;
                default:
                    _type.Value = String.Format("Unknown ({0})", requestType);
                    break;
            }
            // The Provider RefID is resolved through the patient's people list, and an unknown id
            // gives an empty sender.
            _sender.Value = emisPatient.LookupPerson(Utility.Xml.GetValue(node, "Provider/RefID"));

            _reason.Value = Utility.Xml.GetValue(node, "ReferralReason");
            // Direction 2 marks the referral as incoming; any other value counts as not incoming.
            _incoming = (Utility.Xml.GetInt(node, "Direction") == 2);

            emisPatient.ParseProblemLinkages(this, node);
            patient.Journal.Add(this);
            patient.Referrals.Add(this);
        }
    }
}
