using System;
using System.IO;
using System.Linq;
using System.Xml;
using ExtractCore.Patient.Extract;
using Xunit;

namespace Tests.Shell
{
    /// <summary>
    /// The resources the program ships: the demo patients of test requests (TripThread).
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
    }
}
