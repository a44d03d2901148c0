using System.Collections.Generic;
using System.IO;
using App;
using Xunit;

namespace Tests.Processing
{
    /// <summary>Sending a report by mail (NHSMail over the ActiveUp stand-in) to an SMTP server on this machine.</summary>
    public class NHSMailTests
    {
        [Fact]
        public void SendsReportToRecipientsWithBccInTheEnvelopeOnly()
        {
            string report = Path.Combine(Path.GetTempPath(), "tmp" + Path.GetRandomFileName().Replace(".", "") + ".tmp");
            File.WriteAllBytes(report, new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34 });
            try
            {
                using (var sink = new SmtpSink("secret"))
                {
                    var mail = new NHSMail("gp.surgery@nhs.net", "secret", "127.0.0.1", sink.Port);
                    NHSMail.MailError result = mail.SendMail("insurer@nhs.net; agent@nhs.net", "audit@nhs.net", "Report 123", "Please find the report attached.", new List<string> { report }, null);

                    Assert.Equal(NHSMail.MailError.None, result);
                    Assert.Equal("gp.surgery@nhs.net", sink.AuthenticatedUser);
                    Assert.Equal(new[] { "<insurer@nhs.net>", "<agent@nhs.net>", "<audit@nhs.net>" }, sink.Recipients);
                    Assert.Contains("Subject: [SECURE] Report 123", sink.Data);
                    Assert.Contains("talveVo Report.pdf", sink.Data);
                    Assert.Contains("Please find the report attached.", sink.Data);
                    Assert.DoesNotContain("audit@nhs.net", sink.Data);
                }
            }
            finally
            {
                File.Delete(report);
            }
        }

        [Fact]
        public void MailErrors()
        {
            // A wrong password is refused by the server.
            using (var sink = new SmtpSink("secret"))
            {
                var mail = new NHSMail("gp.surgery@nhs.net", "wrong", "127.0.0.1", sink.Port);
                Assert.Equal(NHSMail.MailError.Authentication, mail.SendMail("insurer@nhs.net", null, "Report", "Body", null, null));
                Assert.Null(sink.Data);
            }

            // A bad address (here the empty entry a trailing ';' leaves) stops before any connection.
            var offline = new NHSMail("gp.surgery@nhs.net", "secret", "127.0.0.1", 1);
            Assert.Equal(NHSMail.MailError.Addresses, offline.SendMail("insurer@nhs.net;", null, "Report", "Body", null, null));
            Assert.False(NHSMail.Validate("gp.surgery@nhs.net", ""));
        }
    }
}
