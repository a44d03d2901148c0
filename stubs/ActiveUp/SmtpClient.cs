// Stand-in for ActiveUp.Net.Mail.SmtpClient: SMTP with STARTTLS through MailKit. MailKit sends a
// whole transaction at once, so MailFrom and RcptTo collect the envelope and Data sends it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace ActiveUp.Net.Mail
{
    public enum SaslMechanism
    {
        CramMd5
    }

    public class SmtpClient
    {
        private readonly MailKit.Net.Smtp.SmtpClient iClient = new MailKit.Net.Smtp.SmtpClient();
        private MailboxAddress iSender;
        private readonly List<MailboxAddress> iRecipients = new List<MailboxAddress>();

        // aRequireTls: the server must offer STARTTLS (otherwise it is used when offered).
        public void ConnectStartTls(string host, int port, bool aRequireTls)
        {
            iClient.Connect(host, port, aRequireTls ? SecureSocketOptions.StartTls : SecureSocketOptions.StartTlsWhenAvailable);
        }

        public void Authenticate(string username, string password, SaslMechanism mechanism)
        {
            iClient.Authenticate(new SaslMechanismCramMd5(new NetworkCredential(username, password)));
        }

        public void MailFrom(Address address)
        {
            iSender = address.ToMailbox();
            iRecipients.Clear();
        }

        public void RcptTo(AddressCollection addresses)
        {
            if (addresses == null)
            {
                return;
            }
            foreach (var address in addresses)
            {
                iRecipients.Add(address.ToMailbox());
            }
        }

        public void Data(string mimeText)
        {
            if (iSender == null || iRecipients.Count == 0)
            {
                throw new InvalidOperationException("MAIL FROM and RCPT TO must come before DATA");
            }
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(mimeText)))
            {
                var message = MimeMessage.Load(ms);
                iClient.Send(message, iSender, iRecipients);
            }
        }

        public void Disconnect()
        {
            iClient.Disconnect(true);
        }
    }
}
