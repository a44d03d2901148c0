using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using ExtractCore.Patient.Extract;
using Xunit;

namespace Tests.Shell
{
    /// <summary>
    /// The resources the program ships: the demo patients of test requests (TripThread), the CDA
    /// stylesheet (Ocr).
    /// </summary>
    public class ResourceTests
    {
        public static TheoryData<string> DemoPatients()
        {
            return new TheoryData<string>
            {
                App.Properties.Resources.patient_anne_brown,
                App.Properties.Resources.patient_michelle_gordon,
                App.Properties.Resources.patient_linda_foster,
                App.Properties.Resources.patient_john_test,
                App.Properties.Resources.patient_jane_test
            };
        }

        /// <summary>
        /// TripThread inflates the demo record, shifts every Date/DateEntered so that the first
        /// journal entry falls today, and inflates it again.
        /// </summary>
        [Theory]
        [MemberData(nameof(DemoPatients))]
        public void DemoPatientInflatesWithDatedJournal(string xml)
        {
            var patient = new PatientExtract("", null);
            patient.Inflate(xml, false);

            Assert.True(patient.Inflated);
            Assert.False(string.IsNullOrEmpty(patient.Surname.ToString()));
            var first = patient.Journal.SortedList().First();
            Assert.NotEqual(DateTime.MinValue, first.Date.Value);

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.All(doc.SelectNodes("//Date|//DateEntered").Cast<XmlNode>(),
                n => Assert.NotEqual(default(DateTime), DateTime.Parse(n.InnerText)));
        }

        [Fact]
        public void CdaStylesheetTurnsACdaDocumentIntoHtml()
        {
            var transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(new StringReader(App.Properties.Resources.CDAX_XSL)));
            var cda = "<ClinicalDocument xmlns=\"urn:hl7-org:v3\"><title>Discharge summary</title>"
                + "<recordTarget><patientRole><patient><name><given>Anne</given><family>Brown</family></name><birthTime value=\"19580314\"/></patient></patientRole></recordTarget>"
                + "<component><structuredBody><component><section><title>Medication</title><text><paragraph>Ramipril 5mg</paragraph></text></section></component></structuredBody></component>"
                + "</ClinicalDocument>";

            var html = new StringWriter();
            transform.Transform(XmlReader.Create(new StringReader(cda)), null, html);

            Assert.Contains("<h1>Discharge summary</h1>", html.ToString());
            Assert.Contains("Anne Brown", html.ToString());
            Assert.Contains("14/03/1958", html.ToString());
            Assert.Contains("<p>Ramipril 5mg</p>", html.ToString());
        }
    }
}
