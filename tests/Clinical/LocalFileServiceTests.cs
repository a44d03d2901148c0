using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ExtractCore;
using ExtractCore.Clinical;
using ExtractCore.Patient.Extract;
using Extract.Clinical;
using Xunit;

namespace Tests.Clinical
{
    /// <summary>
    /// The helper's service initialised for "local": the practice, users, patient list and record
    /// come from the files of the folder LocalFile reads, and go back to the App as XML.
    /// </summary>
    public class LocalFileServiceTests
    {
        // The folder as LocalFile names it (Windows separators; the same name is used here).
        static readonly string Folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Corvane\iGPR\Local\";

        const string PatientDemographics =
            "<Demographics><ID>P1</ID><Title>Mrs</Title><Firstname>Ann</Firstname><Surname>Smith</Surname>" +
            "<DOB>1970-05-01T00:00:00</DOB><NHSNumber>9434765919</NHSNumber></Demographics>";

        [Fact]
        public void ServiceAnswersFromTheLocalFiles()
        {
            Directory.CreateDirectory(Folder);
            var files = new[]
            {
                Folder + "GetPracticeDetails.xml", Folder + "GetUsers.xml", Folder + "GetCurrentUser.xml",
                Folder + "GetPatientList.xml", Path.Combine(Folder, "GetPatient_P1.xml")
            };
            const string users = "<UserList><User><Id>U1</Id><Username>jbloggs</Username><Firstname>Joe</Firstname><Surname>Bloggs</Surname></User></UserList>";
            File.WriteAllText(files[0], "<Practice><Surgery><Id>A81001</Id><Name>Local Surgery</Name></Surgery><Address><PostCode>LS1 1AA</PostCode></Address></Practice>");
            File.WriteAllText(files[1], users);
            File.WriteAllText(files[2], users);
            File.WriteAllText(files[3], "<PatientList><Patient><Id>P1</Id>" + PatientDemographics + "</Patient>" +
                "<Patient><Id>P2</Id><Demographics><ID>P2</ID><Firstname>Bob</Firstname><Surname>Jones</Surname></Demographics></Patient></PatientList>");
            File.WriteAllText(files[4], "<Patient>" + PatientDemographics +
                "<Consultation><Id>C1</Id><Date>2020-03-04T09:05:00</Date><Term>Surgery</Term>" +
                "<ReadCode><Id>R1</Id><Date>2020-03-04T09:05:00</Date><Code>H33</Code><Term>Asthma</Term></ReadCode></Consultation></Patient>");
            try
            {
                var service = new ClinicalSystemService();
                service.Initialize("local", "", "", "");

                var status = ClinicalSystemAsync.ClientStatusFromString(service.GetCurrentStatus());
                Assert.True(status.HasFlag(ClinicalSystem.ClientStatus.LoggedIn));

                var list = new PatientListExtract(service.GetPatientList(new ClinicalSystem.PatientSearchOptions() { SearchString = "smi" }));
                list.Inflate();
                Assert.Equal("P1", list.Single().Id);

                var patient = new PatientExtract(null, null);
                patient.Inflate(service.GetPatient("P1", false), false);
                Assert.Equal("9434765919", patient.NHSNumber.Value);
                Assert.Equal("R1", patient.Consultations.Dictionary()["C1"].Items.Dictionary().Keys.Single());

                var userList = new UserListExtract();
                userList.Inflate(service.GetUsers());
                Assert.Equal("jbloggs", userList.Single().Username);
                Assert.Equal("jbloggs", UserExtract.Inflate(service.GetCurrentUser()).Username);

                var practice = new PracticeExtract(service.GetPracticeDetails());
                practice.Inflate();
                Assert.Equal("A81001", practice.Id);
                Assert.Equal("LS1 1AA", practice.Address.PostCode.Value);
            }
            finally
            {
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Failures reach the App as faults: a name the service does not know, and a call before
        /// any system is initialised.
        /// </summary>
        [Fact]
        public void UnknownSystemAndUninitialisedCallsFault()
        {
            var service = new ClinicalSystemService();

            Assert.Throws<FaultException>(() => service.Initialize("nonsense", "", "", ""));
            var fault = Assert.Throws<FaultException>(() => service.GetUsers());
            Assert.Equal("UnknownException", fault.Code.Name);
        }
    }
}
