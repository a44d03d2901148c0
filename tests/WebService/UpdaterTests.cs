using System.IO;
using System.Xml.Serialization;
using App.WebService;
using Xunit;

namespace Tests.WebService
{
    /// <summary>
    /// The update check reads the practice server's /Version/ answer into a VersionResponse with
    /// the XmlSerializer (CheckForUpdate itself also flags MainDlg, whose WPF fields Mono cannot
    /// load, so the answer is read here as CheckForUpdate reads it).
    /// </summary>
    public class UpdaterTests
    {
        private static Updater.VersionResponse Read(string xml)
        {
            return new XmlSerializer(typeof(Updater.VersionResponse)).Deserialize(new StringReader(xml)) as Updater.VersionResponse;
        }

        [Fact]
        public void VersionAnswerGivesTheReleaseOnOfferAndItsState()
        {
            var response = Read("<VersionResponse><Code>Outdated</Code><Release><Version>2.0.0.0</Version><Checksum>AB CD</Checksum>" +
                                "<Critical>true</Critical><URL>https://127.0.0.1/a.exe</URL><URL>https://127.0.0.1/b.exe</URL></Release></VersionResponse>");

            Assert.Equal(Updater.State.Outdated, response.CodeState);
            Assert.Equal("2.0.0.0", response.Release.Version);
            Assert.Equal("AB CD", response.Release.Checksum);
            Assert.True(response.Release.Critical);
            Assert.Equal(new[] { "https://127.0.0.1/a.exe", "https://127.0.0.1/b.exe" }, response.Release.URL.ToArray());

            Assert.Equal(Updater.State.UpToDate, Read("<VersionResponse><Code>UpToDate</Code></VersionResponse>").CodeState);
            Assert.Equal(Updater.State.Invalid, Read("<VersionResponse><Code>Later</Code></VersionResponse>").CodeState);
            Assert.Equal(Updater.State.Invalid, Read("<VersionResponse><Error>down</Error></VersionResponse>").CodeState);
        }
    }
}
