using System.IO;
using System.Linq;
using System.Xml;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ExtractCore
{
    /// <summary>
    /// A patient record in the Extract XML form, parsed by PatientExtract and written back with
    /// ToXml and WriteJson, as the helper and the App hand records to each other.
    /// </summary>
    public class PatientExtractTests
    {
        const string RecordXml =
            "<Patient>" +
            "<Demographics><ID>P1</ID><Title>Mrs</Title><Firstname>Ann</Firstname><Surname>Smith</Surname>" +
            "<DOB>1970-05-01T00:00:00</DOB><NHSNumber>9434765919</NHSNumber><Sex>F</Sex>" +
            "<Address><Road>1 High St</Road><PostCode>AB1 2CD</PostCode></Address>" +
            "<RegistrationStatus>Registered</RegistrationStatus></Demographics>" +
            "<Consultation><Id>C1</Id><Date>2020-03-04T09:05:00</Date><Term>Surgery</Term><Location>Main</Location>" +
            "<ReadCode><Id>R1</Id><Date>2020-03-04T09:05:00</Date><Code>H33</Code><Term>Asthma</Term><Header>Tests &amp; results</Header></ReadCode>" +
            "<ReadCode><Id>R2</Id><Date>2020-03-04T09:05:00</Date><Code>1B1</Code><Term>Low mood</Term><Header>Mood</Header><Included>False</Included></ReadCode>" +
            "</Consultation>" +
            "<ReadCode><Id>R3</Id><Date>2019-06-01T00:00:00</Date><DateFormat>MonthYearOnly</DateFormat><Code>22K</Code><Term>BMI</Term>" +
            "<NumericValue>24</NumericValue></ReadCode>" +
            "<ReadCode><Id>R4</Id><Date>2018-01-01T00:00:00</Date><Code>X99</Code><Term>Removed entry</Term><Removed>True</Removed></ReadCode>" +
            "<ReadCode><Id>R5</Id><Date>2017-01-01T00:00:00</Date><Code>SECRET</Code><Term>Code the practice removes</Term></ReadCode>" +
            "</Patient>";

        static PatientExtract Parse(string xml)
        {
            var patient = new PatientExtract(null, null);
            patient.Inflate(xml, false);
            return patient;
        }

        [Fact]
        public void RecordSurvivesXmlAndJsonExport()
        {
            var patient = Parse(RecordXml);
            Assert.True(patient.Inflated);

            var again = Parse(patient.ToXml(null, null));

            Assert.True(again.Inflated);
            Assert.Equal("P1", again.Id);
            Assert.Equal("Ann", again.Firstname.Value);
            Assert.Equal("9434765919", again.NHSNumber.Value);
            Assert.Equal("AB1 2CD", again.Address.PostCode.Value);
            Assert.True(again.IsRegistered());
            var consultation = again.Consultations.Dictionary()["C1"];
            Assert.Equal(new[] { "R1", "R2" }, consultation.Items.Dictionary().Keys.OrderBy(k => k));
            Assert.False(again.ReadCodes.Dictionary()["R2"].Included);
            Assert.True(again.ReadCodes.Dictionary()["R4"].Removed);
            var bmi = again.ReadCodes.Dictionary()["R3"];
            Assert.Equal("24", bmi.NumericValue.Value);
            Assert.Equal(bmi.Date.Value, bmi.DateEntered.Value);
            Assert.Equal(DateFormat.MonthYear, bmi.DateFormat);

            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                again.WriteJson(writer);
            }
            var json = JObject.Parse(text.ToString());
            Assert.Equal("Smith", (string)json["Demographics"]["Surname"]["Value"]);
            Assert.Equal("C1", (string)json["Consultations"].Single()["Id"]);
            var unlinked = json["Unlinked"].ToDictionary(i => (string)i["Id"]);
            Assert.Equal(new[] { "R3", "R4", "R5" }, unlinked.Keys.OrderBy(k => k));
            Assert.Equal("MonthYearOnly", (string)unlinked["R3"]["DateFormat"]);
        }

        [Fact]
        public void RedactedExportGoesThroughTheRedactor()
        {
            var patient = Parse(RecordXml);

            var redacted = patient.ToXml(new MaskingRedactor(), null);

            var doc = new XmlDocument();
            doc.LoadXml(redacted);
            Assert.Equal("XXXXX", doc.SelectSingleNode("/Patient/Demographics/Surname").InnerText);
            Assert.Equal("XXXXXXXXXX", doc.SelectSingleNode("/Patient/Demographics/NHSNumber").InnerText);
            Assert.Null(doc.SelectSingleNode("/Patient/Demographics/RegistrationStatus"));
            Assert.Equal("Asthma", doc.SelectSingleNode("//ReadCode[Id='R1']/Term").InnerText);
            Assert.Equal("XXXXXXXX", doc.SelectSingleNode("//ReadCode[Id='R2']/Term").InnerText);
            Assert.Equal(new string('X', 19), doc.SelectSingleNode("//ReadCode[Id='R2']/Date").InnerText);
            Assert.Equal("XXXX", doc.SelectSingleNode("//ReadCode[Id='R2']/Header").InnerText);
            Assert.Equal("Tests & results", doc.SelectSingleNode("//ReadCode[Id='R1']/Header").InnerText);
            Assert.Null(doc.SelectSingleNode("//ReadCode[Id='R4']"));
            Assert.Null(doc.SelectSingleNode("//ReadCode[Id='R5']"));
            Assert.Contains("Smith", patient.ToXml(null, null));
        }

        /// <summary>
        /// The compliance record holds only what was redacted or removed: the excluded entry
        /// under its consultation, and the removed one.
        /// </summary>
        [Fact]
        public void ComplianceExportHoldsOnlyRedactedAndRemovedItems()
        {
            var patient = Parse(RecordXml);

            var doc = new XmlDocument();
            doc.LoadXml(patient.ToComplianceXml(new MaskingRedactor(), null));

            Assert.Equal(new[] { "R2" }, doc.SelectNodes("/Patient/Consultation[Id='C1']/ReadCode/Id").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal(new[] { "R4" }, doc.SelectNodes("/Patient/ReadCode/Id").Cast<XmlNode>().Select(n => n.InnerText));

            // The full mode writes every entry of the consultation.
            var full = new StringWriter();
            using (var writer = XmlWriter.Create(full, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                patient.Consultations.Dictionary()["C1"].WriteComplianceXml(writer, new MaskingRedactor());
            }
            doc.LoadXml(full.ToString());
            Assert.Equal(new[] { "R1", "R2" }, doc.SelectNodes("/Consultation/ReadCode/Id").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void CarePlanJsonKeepsItsInstructionLinks()
        {
            var patient = Parse("<Patient><Demographics><ID>P1</ID></Demographics><Consultation><Id>C1</Id>" +
                "<Instruction><Id>I1</Id></Instruction><CarePlan><Id>CP1</Id><InstructionId>I1</InstructionId></CarePlan>" +
                "</Consultation></Patient>");

            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                patient.CarePlans.Dictionary()["CP1"].WriteJson(writer);
            }
            Assert.Equal(new[] { "I1" }, JObject.Parse(text.ToString())["InstructionIds"].Select(i => (string)i));
        }

        /// <summary>
        /// A relationship the user excluded keeps its address out of the redacted export, like its
        /// type and telephone; an excluded instruction keeps out its last-completed date.
        /// </summary>
        [Fact]
        public void ExcludedRelationshipAddressAndInstructionDateGoThroughTheRedactor()
        {
            var patient = Parse("<Patient><Demographics><ID>P1</ID></Demographics><Consultation><Id>C1</Id>" +
                "<Relationship><Id>L1</Id><Type>Carer</Type><Included>False</Included><Address><Road>2 Low St</Road></Address></Relationship>" +
                "<Instruction><Id>I1</Id><Included>False</Included><LastCompleted>2020-01-02T03:04:05</LastCompleted></Instruction>" +
                "</Consultation></Patient>");

            var doc = new XmlDocument();
            doc.LoadXml(patient.ToXml(new MaskingRedactor(), null));

            Assert.Equal("XXXXXXXX", doc.SelectSingleNode("//Relationship/Address/Road").InnerText);
            Assert.Equal(new string('X', 19), doc.SelectSingleNode("//Instruction/LastCompleted").InnerText);
        }

        /// <summary>
        /// A numeric value carrying its own redaction is masked, though its read code is included.
        /// </summary>
        [Fact]
        public void RedactedNumericValueGoesThroughTheRedactor()
        {
            var patient = Parse("<Patient><Demographics><ID>P1</ID></Demographics>" +
                "<ReadCode><Id>R1</Id><Code>22K</Code><Term>BMI</Term>" +
                "<NumericValue><Value>24</Value><Redaction StartIndex=\"0\" EndIndex=\"2\" On=\"true\" /></NumericValue><NumericUnits>kg/m2</NumericUnits></ReadCode></Patient>");

            var doc = new XmlDocument();
            doc.LoadXml(patient.ToXml(new MaskingRedactor(), null));

            Assert.Equal("XX", doc.SelectSingleNode("//ReadCode/NumericValue").InnerText);
            Assert.Equal("kg/m2", doc.SelectSingleNode("//ReadCode/NumericUnits").InnerText);
        }

        /// <summary>
        /// A consultation whose only change is a removed entry is still written to the compliance
        /// record, with that entry under it.
        /// </summary>
        [Fact]
        public void ComplianceExportKeepsAConsultationWithOnlyARemovedEntry()
        {
            var patient = Parse("<Patient><Demographics><ID>P1</ID></Demographics><Consultation><Id>C1</Id>" +
                "<ReadCode><Id>R1</Id><Code>H33</Code><Term>Asthma</Term><Removed>True</Removed></ReadCode>" +
                "</Consultation></Patient>");

            var doc = new XmlDocument();
            doc.LoadXml(patient.ToComplianceXml(new MaskingRedactor(), null));

            Assert.Equal("R1", doc.SelectSingleNode("/Patient/Consultation[Id='C1']/ReadCode/Id").InnerText);
        }

        [Theory]
        [InlineData("<Patient><ReadCode><Id>R1</Id></ReadCode></Patient>")]
        [InlineData("<Patient><Demographics>")]
        public void RecordWithoutDemographicsIsNotInflated(string xml)
        {
            var patient = Parse(xml);

            Assert.False(patient.Inflated);
        }

        /// <summary>
        /// Stands where the program hands in its Redacter: masks the demographics, any item the
        /// user excluded and any text with a redaction, and removes the code "SECRET".
        /// </summary>
        class MaskingRedactor : IRedactionInterface
        {
            static string Mask(string value, Item item)
            {
                return item == null || !item.Included ? new string('X', value.Length) : value;
            }

            public bool IsComplianceMode() { return false; }
            public string InsurerRedacted(RedactableStringValue highlighted, Item item) { return highlighted.HasRedactions ? new string('X', highlighted.Value.Length) : Mask(highlighted.Value, item); }
            public string InsurerRedacted(RedactableIntValue highlighted, Item item) { return Mask(highlighted.Value.ToString(), item); }
            public string InsurerRedacted(RedactableDateTimeValue highlighted, Item item) { return Mask(highlighted.ToString("s"), item); }
            public bool EntireItemRedacted(Item item) { return !item.Included; }
            public string ForceInsurerRedaction(RedactableStringValue normal, Item item) { return new string('X', normal.Value.Length); }
            public string ForceInsurerRedaction(RedactableIntValue normal, Item item) { return "X"; }
            public string ForceInsurerRedaction(RedactableDateTimeValue normal, Item item) { return "X"; }
            public string ForceInsurerRedaction(bool normal, Item item) { return "X"; }
            public bool IsCodeRemoved(Item item) { return item.Code.Value == "SECRET"; }
            public bool ShouldIncludeUntickedAttachments() { return false; }
        }
    }
}
