/*
 * Builds a diary recall from a Diary node. A node without a RefID is skipped; otherwise shared
 * details, the recall date and problem links are read, and the recall joins the patient's Journal
 * and Recalls.
 */
using System.Xml;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class RecallEmis : Recall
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
            // RecallDate is read from AssignedDate alone, without AssignedTime.
            _recallDate.Value = Utility.Xml.GetDate(node, "AssignedDate");
            emisPatient.ParseProblemLinkages(this, node);
            patient.Journal.Add(this);
            patient.Recalls.Add(this);
        }
    }
}
