using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Xml;

namespace Extract.Patient.SystmOne
{
    /// <summary>
    /// An alert read from a SystmOne "Reminder" element of an event.
    /// </summary>
    public class AlertSystmOne : Alert
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);
            _term.Value = Xml.GetValue(node, "Type");
            _freeText.Value = Xml.GetValue(node, "Text");
            _severity.Value = Xml.GetValue(node, "Priority");

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Alerts.Add(this);
        }
    }
}
