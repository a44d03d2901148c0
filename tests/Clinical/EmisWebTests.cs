using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ClinicalHosts;
using ExtractCore;
using ExtractCore.Clinical;
using Extract.Clinical;
using Xunit;

namespace Tests.Clinical
{
    /// <summary>
    /// The EMIS Web driver with a file-backed PatientAccess handed in through SetPatientAccess,
    /// in place of the COM object it creates on a practice machine.
    /// </summary>
    public class EmisWebTests : IDisposable
    {
        const string Ns = "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "emis_" + Guid.NewGuid().ToString("N"));

        public EmisWebTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "Organisation.xml"),
                "<Organisation " + Ns + "><NationalPracticeCode>A81001</NationalPracticeCode><Name>High Street Surgery</Name>" +
                "<Address><Street>1 High St</Street><PostCode>LS1 1AA</PostCode></Address>" +
                "<UserList><User><GUID>U1</GUID><Mnemonic>JBLOGGS</Mnemonic><FirstNames>Joe</FirstNames><LastName>Bloggs</LastName>" +
                "<Category><Description>Practice Manager</Description></Category><ActiveEMISUser>Y</ActiveEMISUser></User>" +
                "<User><GUID>U2</GUID><Mnemonic>GONE</Mnemonic><ActiveEMISUser>N</ActiveEMISUser></User></UserList></Organisation>");
            File.WriteAllText(Path.Combine(_folder, "MedicalRecord_501.xml"),
                "<MedicalRecord " + Ns + "><Registration><RefID>501</RefID><FirstNames>Jane Ann</FirstNames><FamilyName>Smith</FamilyName>" +
                "<DateOfBirth>05/03/1980</DateOfBirth><Sex>F</Sex><NhsNumber>9434765919</NhsNumber></Registration>" +
                "<ConsultationList><Consultation><RefID>10</RefID><AssignedDate>2021-02-03</AssignedDate><ElementList><ConsultationElement>" +
                "<Event><RefID>11</RefID><EventType>1</EventType><AssignedDate>2021-02-03</AssignedDate><Code><Value>H33</Value><Scheme>READ2</Scheme></Code>" +
                "<DisplayTerm>Asthma</DisplayTerm><Problem><ProblemStatus>1</ProblemStatus><Significance>1</Significance></Problem></Event>" +
                "</ConsultationElement></ElementList></Consultation></ConsultationList></MedicalRecord>");
            File.WriteAllText(Path.Combine(_folder, "MedicalRecord_502.xml"),
                "<MedicalRecord " + Ns + "><Registration><RefID>502</RefID><FirstNames>John</FirstNames><FamilyName>Smith</FamilyName>" +
                "<DateOfBirth>1950-01-01</DateOfBirth><NhsNumber>4010232137</NhsNumber></Registration></MedicalRecord>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        Emis Driver()
        {
            var emis = new Emis("server", "", "", "api-key");
            emis.SetPatientAccess(new FilePatientAccess(_folder));
            return emis;
        }

        [Fact]
        public void DriverSearchesReadsAndFilesARecord()
        {
            var emis = Driver();

            var list = emis.GetPatientList(new ClinicalSystem.PatientSearchOptions() { Forename = "Jane", Surname = "Smith", DateOfBirth = new DateTime(1980, 3, 5) });
            var found = list.Single();
            Assert.Equal("501", found.Id);
            Assert.Equal("Ann", found.Middlenames.Value);

            var patient = emis.GetPatient(found.Id);
            Assert.Equal("9434765919", patient.NHSNumber.Value);
            Assert.Equal("11", patient.Consultations.Dictionary()["C10"].Items.Dictionary().Keys.Single(k => k == "11"));
            Assert.Equal("Asthma", patient.Problems.Dictionary()["P11"].Term.Value);

            Assert.Equal("JBLOGGS", emis.GetUsers().Single().Username);
            Assert.Equal("A81001", emis.GetPracticeDetails().Id);

            Assert.True(emis.Writeback("501", "<MedicalRecord/>", ""));
            Assert.Equal("<MedicalRecord/>", File.ReadAllText(Directory.GetFiles(Path.Combine(_folder, "Filed")).Single()));
            Assert.False(emis.Writeback("999", "<MedicalRecord/>", ""));
        }

        /// <summary>
        /// The Dead flag marks the patient deceased, whatever patient type RegistrationStatus gives.
        /// </summary>
        [Fact]
        public void DeadPatientReadsAsDeceased()
        {
            File.WriteAllText(Path.Combine(_folder, "MedicalRecord_503.xml"),
                "<MedicalRecord " + Ns + "><Registration><RefID>503</RefID><FamilyName>Smith</FamilyName><Dead>1</Dead></Registration>" +
                "<RegistrationStatus><CurrentStatus><PatientType><Value>4</Value></PatientType></CurrentStatus></RegistrationStatus></MedicalRecord>");

            var patient = Driver().GetPatient("503");

            Assert.Equal("Deceased", patient.RegistrationStatus());
            Assert.False(patient.IsRegistered());
        }

        /// <summary>
        /// With no match, the driver's own mode throws its exception; the service's mode (Aggregating)
        /// raises a fault the App receives.
        /// </summary>
        [Fact]
        public void NoMatchThrowsByExceptionMode()
        {
            var emis = Driver();
            var search = new ClinicalSystem.PatientSearchOptions() { NHSNumber = "1111111111" };

            Assert.Throws<EmisNoPatientsFoundException>(() => emis.GetPatientList(search));
            emis.ExceptionMode = ClinicalSystem.ExceptionType.Aggregating;
            var fault = Assert.Throws<FaultException>(() => emis.GetPatientList(search));
            Assert.Equal("NoPatientsFound", fault.Code.Name);
        }
    }
}
