/*
 * Builds a test request header from XML and records it in both the patient's journal and its
 * header list. The header is skipped when the node has no RefID. Status codes and the numeric NHS
 * and Priority fields become readable text. Every TestRequest under EDIOrderList is inflated as a
 * child request, and its date is forced from the header's creation date.
 */
using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Xml;

namespace Extract.Patient.Emis
{
    public class TestRequestHeaderEmis : ExtractCore.Patient.TestRequestHeader
    {
        private readonly string[] NHS_TYPES =
            new string[] { "NHS", "Private", "Other" };

        private readonly string[] PRIORITY_TYPES =
            new string[] { "Normal", "Soon", "Urgent" };

        public override void Inflate(
            ExtractCore.Patient.Patient patient,
            XmlNode node
        )
        {
            _id = Xml.GetValue(node, "RefID");

            if (string.IsNullOrEmpty(_id) == false)
            {
                var p = patient as PatientEmis;

                _user.Value = p.LookupPerson(Xml.GetValue(node, "Requestor/RefID"));

                _date.Value = Xml.GetDate(node, "DateCreated", false);

                _freeText.Value = Xml.GetValue(node, "ClinicalInformation");
                _header.Value = Xml.GetValue(node, "../Header/Term");

                _dateForTest.Value = Xml.GetDate(node, "DateForTest", false);
                _lastStatusDate.Value = Xml.GetDate(node, "LastStatusDate", false);

                _requestStatus.Value = Xml.GetValue(node, "Status");
                // Only the exact text "1" sets a flag; any other value, including an empty one,
                // leaves it false.
                _innoculationRisk = Xml.GetValue(node, "InnoculationRisk") == "1";
                _fasted = Xml.GetValue(node, "Fasted") == "1";
                _pregnant = Xml.GetValue(node, "Pregnant") == "1";

                // A status code not listed here is kept in its raw form.
                switch (_requestStatus.Value)
                {
                    case "R":
                        _requestStatus.Value = "Requested";
                        break;
                    case "S":
                        _requestStatus.Value = "Sampled";
                        break;
                    case "F":
                        _requestStatus.Value = "Complete";
                        break;
                    case "C":
                        _requestStatus.Value = "Completed";
                        break;
                    case "N":
                        _requestStatus.Value = "Outstanding";
                        break;
                }

                var nhs = Xml.GetInt(node, "NHS");
                // The number is used as an index. For example, 1 gives "Private", while a negative
                // or too-large value leaves _NHS unchanged.
                if (nhs >= 0 && nhs < NHS_TYPES.Length)
                {
                    _NHS.Value = NHS_TYPES[nhs];
                }

                var priority = Xml.GetInt(node, "Priority");
                if (priority >= 0 && priority < PRIORITY_TYPES.Length)
                {
                    _priority.Value = PRIORITY_TYPES[priority];
                }

                var i = 0;
                // The double slash matches TestRequest descendants at any depth below
                // EDIOrderList. Each child's own Inflate also adds it to the patient journal when
                // it has a RefID.
                foreach (XmlNode child in node.SelectNodes("EDIOrderList//TestRequest"))
                {
                    var testRequest = new TestRequestEmis();

                    testRequest.Inflate(patient, child);
                    // Each child is stepped back one second further than the one before it. The
                    // first gets the header date, the second that date minus 1s, the third minus
                    // 2s. This overrides whatever date the child's Inflate set.
                    testRequest.Date.Value = _date.Value.AddSeconds(-i++);

                    _testRequests.Add(testRequest);
                }

                p.ParseProblemLinkages(this, node);

                patient.Journal.Add(this);
                patient.TestRequestHeaders.Add(this);
            }
        }
    }
}
