/*
 * Builds a test result from an Investigation or other result node. Missing user and date values
 * are filled from elements higher in the XML tree. Lab comments are merged into free text, and
 * each sub-event becomes a ReadCodeEmis result that takes the parent's date and user when it has
 * none of its own. The result is then linked to problems, attached to a matching consultation, and
 * added to the patient's journal and test result list.
 */
using ExtractCore.Patient;
using ExtractCore.Utility;
using System;
using System.Xml;

namespace Extract.Patient.Emis
{
    public class TestResultEmis : ExtractCore.Patient.TestResult
    {
        public override void Inflate(
            ExtractCore.Patient.Patient patient,
            XmlNode node
        )
        {
            // This is a direct cast, so a patient that is not a PatientEmis throws
            // InvalidCastException here.
            PatientEmis p = (PatientEmis)patient;

            _id = Xml.GetValue(node, "RefID");

            if (string.IsNullOrEmpty(_id) == false)
            {
                p.InflateBasicDetails(this, node);

                // do this in reverse order so that if we can't find the details from the current node
                // we can fetch them from further up the hierarchy.
                if (string.IsNullOrEmpty(_user.Value))
                {
                    _user.Value = p.LookupPerson(Xml.GetValue(node, "../../../../CurrentOwner/RefID"));
                }
                // If the node's own details give no date, the InvestigationPerformedDateTime is
                // tried next, then the SampleDateTime two levels up.
                if (_date.Value == DateTime.MinValue)
                {
                    _date.Value = Xml.GetDate(node, "InvestigationPerformedDateTime", false);
                }
                if (_date.Value == DateTime.MinValue)
                {
                    _date.Value = Xml.GetDate(node, "../../SampleDateTime", false);
                }
                _resultIndicator.Value = Xml.GetValue(node, "DescriptiveText");

                // Lab comments are joined with newlines. UserComment is then appended with no
                // separator before the text is cleaned.
                foreach (XmlNode c in node.SelectNodes("LabSpecifiedCommentList/EDIComment/FTX"))
                {
                    if (string.IsNullOrEmpty(_freeText.Value) == false)
                    {
                        _freeText.Value += "\n";
                    }

                    _freeText.Value += c.InnerText;
                }
                _freeText.Value += Xml.GetValue(node, "UserComment");
                _freeText.Value = PatientEmis.CleanText(_freeText.Value);

                var subTestPath = "PathologyEventList/PathologyEvent";
                // Investigation nodes keep their sub-tests under EventList; other nodes use
                // PathologyEventList.
                if (node.Name == "Investigation")
                {
                    subTestPath = "EventList/Event";
                }
                foreach (XmlNode c in node.SelectNodes(subTestPath))
                {
                    var e = new ReadCodeEmis();
                    e.Inflate(patient, c);
                    // This must run after the parent's date and user fallbacks, so events inherit
                    // the resolved values.
                    if (e.Date.Value == DateTime.MinValue)
                    {
                        e.Date.Value = _date.Value;
                    }
                    if (string.IsNullOrEmpty(e.User.Value))
                    {
                        e.User.Value = _user.Value;
                    }
                    foreach (XmlNode comment in c.SelectNodes("LabSpecifiedCommentList/EDIComment/FTX"))
                    {
                        if (string.IsNullOrEmpty(e.FreeText.Value) == false)
                        {
                            e.FreeText.Value += "\n";
                        }
                        e.FreeText.Value += comment.InnerText.Trim();
                    }
                    e.FreeText.Value = PatientEmis.CleanText(e.FreeText.Value);

                    _results.Add(e);
                }

                p.ParseProblemLinkages(this, node);

                // The consultation reference sits four levels above the result node.
                var consultIndex = Xml.GetValue(node, "../../../../ConsultationRef");
                if (string.IsNullOrEmpty(consultIndex) == false)
                {
                    RegisterConsultation(patient, consultIndex);
                }

                patient.Journal.Add(this);
                patient.TestResults.Add(this);
            }
        }

        /// <summary>
        /// Attaches this result to the patient's consultation whose Guid equals the first '|' field
        /// of the reference. A reference that does not split into exactly three fields is ignored.
        /// For example, "g1|a|b" matches Guid "g1". Only the first match receives the item.
        /// </summary>
        void RegisterConsultation(ExtractCore.Patient.Patient patient, string consultRef)
        {
            var tokens = consultRef.Split('|');
            if (tokens.Length != 3)
            {
                return;
            }

            foreach (var item in patient.Consultations.Dictionary().Values)
            {
                var consult = item as ConsultationEmis;
                if (consult != null &&
                    consult.Guid == tokens[0])
                {
                    consult.Items.Add(this);
                    break;
                }
            }
        }
    }
}
