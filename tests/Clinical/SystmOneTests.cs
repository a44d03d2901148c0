using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ClinicalHosts;
using ExtractCore;
using ExtractCore.Clinical;
using ExtractCore.Patient.Extract;
using Extract.Clinical;
using Xunit;

namespace Tests.Clinical
{
    /// <summary>
    /// The SystmOne driver against the stand-in client-integration host on 127.0.0.1:40700. The
    /// tests share the port, so they sit in one class and run one after another.
    /// </summary>
    public class SystmOneTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "s1_" + Guid.NewGuid().ToString("N"));

        public SystmOneTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Patients"));
            Directory.CreateDirectory(Path.Combine(_folder, "Documents"));
            Session("Patient Record");
            File.WriteAllText(Path.Combine(_folder, "Organisation.xml"),
                "<Organisation><ODSCode>B82005</ODSCode><Name>Park Surgery</Name><Address><Town>York</Town><Postcode>YO1 7HH</Postcode></Address>" +
                "<Users><User><UserName>jbloggs</UserName><FirstName>Joe</FirstName><Surname>Bloggs</Surname><Role>GP</Role></User>" +
                "<User><UserName>admin</UserName><FirstName>Ann</FirstName><Surname>Admin</Surname>" +
                "<AccessRights><Access>System Administrator</Access></AccessRights></User></Users></Organisation>");
            File.WriteAllText(Path.Combine(_folder, "Patients", "1.xml"),
                "<Patient><Identity><NHSNumber>9434765919</NHSNumber></Identity>" +
                "<Demographics><Title>Mrs</Title><FirstName>Jane</FirstName><Surname>Smith</Surname><DateOfBirth>1980-03-05</DateOfBirth>" +
                "<Sex>F</Sex><RegistrationType>GMS</RegistrationType></Demographics>" +
                "<Clinical><Event EventUID=\"E1\" DoneBy=\"Dr Joe Bloggs (GP)\" DoneAt=\"Park Surgery\" DateTime=\"2021-02-03T10:00:00\">" +
                "<Narrative><Line>S: wheezy at night</Line><Line>P: inhaler</Line></Narrative>" +
                "<ClinicalCode><Code Code=\"H33..\" Term=\"Asthma\" Scheme=\"CTV3\" /><ProblemUID>PR1</ProblemUID>" +
                "<StartDate>2021-02-03</StartDate><ProblemSeverity>Major</ProblemSeverity></ClinicalCode>" +
                "<Reminder><Type>Alert</Type><Text>Needs an interpreter</Text></Reminder>" +
                "<Medication><Drug ProductID=\"1\" Name=\"Salbutamol\" /><StartDate>2021-02-03</StartDate></Medication>" +
                "<Medication><Drug ProductID=\"2\" Name=\"Amoxicillin\" /><StartDate>2021-02-03</StartDate><EndDate>2021-02-10</EndDate><EndReason>Course complete</EndReason></Medication>" +
                "<Attachment><DocumentUID>D1</DocumentUID><FileName>letter.pdf</FileName><Comments>Clinic letter</Comments><LinkedProblemUID>PR1</LinkedProblemUID></Attachment>" +
                "</Event></Clinical></Patient>");
            File.WriteAllText(Path.Combine(_folder, "Documents", "D1"), "%PDF-letter");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        void Session(string activity)
        {
            File.WriteAllText(Path.Combine(_folder, "Session.xml"), "<Session><UserName>jbloggs</UserName><Activity>" + activity + "</Activity></Session>");
        }

        [Fact]
        public void ServiceReadsPatientFromSystmOne()
        {
            using (var host = new SystmOneHost(_folder))
            {
                host.Start();
                var service = new ClinicalSystemService();
                service.Initialize("systmone", "api-key", "device-1", "");

                Assert.True(ClinicalSystemAsync.ClientStatusFromString(service.GetCurrentStatus()).HasFlag(ClinicalSystem.ClientStatus.LoggedIn));
                Assert.Equal("jbloggs", UserExtract.Inflate(service.GetCurrentUser()).Username);
                var users = new UserListExtract();
                users.Inflate(service.GetUsers());
                Assert.True(users.Single(u => u.Username == "admin").IsAdmin);
                var practice = new PracticeExtract(service.GetPracticeDetails());
                practice.Inflate();
                Assert.Equal("B82005", practice.Id);

                var list = new PatientListExtract(service.GetPatientList(new ClinicalSystem.PatientSearchOptions()
                    { Forename = "jan", Surname = "Smi", DateOfBirth = new DateTime(1980, 3, 5) }));
                list.Inflate();
                Assert.Equal("NHS9434765919", list.Single().Id);

                var patient = new PatientExtract(null, null);
                patient.Inflate(service.GetPatient("NHS9434765919", false), false);
                Assert.Equal("Jane", patient.Firstname.Value);
                Assert.True(patient.IsRegistered());
                var consultation = patient.Consultations.Dictionary()["CE1"];
                Assert.Equal("Dr Joe Bloggs", consultation.User.Value);
                Assert.Contains(consultation.Items.Dictionary().Values, i => i.Term.Value == "Plan" && i.FreeText.Value == "inhaler");
                var problem = patient.Problems.Dictionary()["PR1"];
                Assert.True(problem.IsMajor);
                Assert.Equal("Needs an interpreter", patient.Alerts.Dictionary().Values.Single().FreeText.Value);
                // A medication stopped with a reason is no longer current; one without an end is.
                Assert.Equal(new[] { "Amoxicillin:False", "Salbutamol:True" }, patient.Medications.Dictionary().Values.Select(m => m.Term.Value + ":" + m.IsCurrent).OrderBy(t => t));
                var attachment = patient.Attachments.Dictionary().Values.Single();
                Assert.Equal("D1", attachment.DocumentId);
                Assert.Contains(problem.Items.Dictionary().Values, i => i.Id == attachment.Id);

                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(_folder, "Documents", "D1"))), service.GetAttachment("NHS9434765919", "D1"));
                Assert.True(service.Writeback("NHS9434765919", "<Identity>\r\n<NhsNumber>9434765919</NhsNumber>\r\n</Identity>\r\n<Clinical/>\r\n", ""));
                Assert.Single(Directory.GetFiles(Path.Combine(_folder, "Filed")));
            }
        }

        /// <summary>
        /// "Lock Out Security" is SystmOne's locked screen: the user is not counted as logged in.
        /// </summary>
        [Fact]
        public void LockedOutSessionIsNotLoggedIn()
        {
            Session("Lock Out Security");
            using (var host = new SystmOneHost(_folder))
            {
                host.Start();
                var service = new ClinicalSystemService();
                service.Initialize("systmone", "api-key", "device-1", "");

                var status = ClinicalSystemAsync.ClientStatusFromString(service.GetCurrentStatus());

                Assert.False(status.HasFlag(ClinicalSystem.ClientStatus.LoggedIn));
                Assert.True(status.HasFlag(ClinicalSystem.ClientStatus.Running));
            }
        }

        /// <summary>
        /// The service gives the driver the Aggregating mode, which reports failures as faults;
        /// the driver's own default throws its exceptions.
        /// </summary>
        [Fact]
        public void ExceptionModeChoosesFaultOrException()
        {
            var service = new ClinicalSystemService();
            service.Initialize("systmone", "api-key", "device-1", "");

            var fault = Assert.Throws<FaultException>(() => service.GetCurrentStatus());
            Assert.Equal("SystmOneConnection", fault.Code.Name);
            Assert.Throws<SystmOneConnectException>(() => new SystmOne("api-key", "device-1").GetCurrentStatus());
        }

        /// <summary>
        /// An ErrorMessage in the host's reply becomes the driver's response error, and a search
        /// without results is a no-patients error.
        /// </summary>
        [Fact]
        public void HostErrorsAndEmptySearchesThrow()
        {
            using (var host = new SystmOneHost(_folder))
            {
                host.Start();
                var systmOne = new SystmOne("api-key", "device-1");

                var error = Assert.Throws<SystmOneResponseErrorException>(() => systmOne.GetPatient("NHS1111111111"));
                Assert.Contains("Patient not found", error.Message);
                Assert.Throws<SystmOneNoPatientsFoundException>(() => systmOne.GetPatientList(new ClinicalSystem.PatientSearchOptions() { Surname = "Nobody" }));
            }
        }
    }
}
