/*
 * Turns one test request XML node into a journal entry. A node without a RefID is ignored.
 * Otherwise the author is resolved through the patient's person lookup, dates are filled by the
 * patient's shared helper, the code, term and specimen type are copied, and the request joins the
 * patient's journal.
 */
using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Xml;

namespace Extract.Patient.Emis
{
    public class TestRequestEmis : ExtractCore.Patient.TestRequest
    {
        public override void Inflate(
            ExtractCore.Patient.Patient patient,
            XmlNode node
        )
        {
            _id = Xml.GetValue(node, "RefID");

            if (string.IsNullOrEmpty(_id) == false)
            {
                var p = patient as PatientEmis;

                _user.Value = p.LookupPerson(Xml.GetValue(node, "AuthorID/RefID"));

                p.InflateBasicDate(this, node);

                _code.Value = Xml.GetValue(node, "Code/Value");
                _term.Value = Xml.GetValue(node, "DisplayTerm");
                _freeText.Value = Xml.GetValue(node, "SpecimenType");
                // The header term is read from a Header element beside this node, under its
                // parent, not from the node itself.
                _header.Value = Xml.GetValue(node, "../Header/Term");

                _lastStatusDate.Value = Xml.GetDate(node, "LastStatusDate", false);

                patient.Journal.Add(this);
            }
        }
    }
}
