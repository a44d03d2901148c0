/*
 * Sends mail with file attachments over SMTP using the ActiveUp library, with STARTTLS and
 * CRAM-MD5 login. The constructor fixes the server, port and credentials. SendMail then validates
 * every address, builds the message, renames temporary attachment files, connects, authenticates
 * and sends, reporting the outcome as a MailError instead of throwing. SendMailAsync runs SendMail
 * on a BackgroundWorker and passes the MailError to the caller's completion handler. The static
 * helpers check address syntax and that a password is present, without contacting any server.
 */
using ActiveUp.Net.Mail;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using Message = ActiveUp.Net.Mail.Message;

namespace App
{
    public class NHSMail
    {
        /// <summary>
        /// The outcome of SendMail: None on success, otherwise the stage that failed. Unknown
        /// covers any exception outside the address, login and send steps.
        /// </summary>
        public enum MailError
        {
            None,
            Unknown,
            Authentication,
            Send,
            Addresses
        }

        public static bool ValidateEmail(string email)
        {
            try
            {
                // MailAddress throws on null, empty or malformed input; the catch turns any such
                // exception into false.
                new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Validate(string user, string password)
        {
            // Only checks that a password is present and that the user is a well-formed address;
            // no server is contacted.
            if (string.IsNullOrEmpty(password))
                return false;

            return ValidateEmail(user);
        }

        private string _smtpServer = "send.nhs.net";
        private int _smtpPort = 587;

        private string _smtpUser = string.Empty;

        private string _smtpPassword = string.Empty;

        /// <summary>
        /// Server precedence: an explicit server wins. Otherwise certain user domains select a
        /// fixed server and force port 587, overriding any port passed in; failing that, the
        /// default server is kept. A non-zero port then replaces the default of 587. For example,
        /// an empty server, port 25 and a user in one of those domains gives port 587. When server
        /// is empty, user must not be null, since Contains is called on it.
        /// </summary>
        public NHSMail(string user, string password, string server = "", int port = 0)
        {
            _smtpUser = user;
            _smtpPassword = password;
            if (!string.IsNullOrEmpty(server))
            {
                _smtpServer = server;
            }

            if (string.IsNullOrEmpty(server) && (user.Contains("@talvevo.co.uk") || user.Contains("nhs.scot")))
            {
                _smtpServer = "smtp.office365.com";
                port = 587;
            }
            else if (string.IsNullOrEmpty(server) && user.Contains("@nhs.net"))
            {
                _smtpServer = "send.nhs.net";
                port = 587;
            }

            if (port != 0)
            {
                _smtpPort = port;
            }

            _smtpServer = _smtpServer.Trim();


            // Applied after trimming, so a configured override replaces every earlier choice and
            // is used exactly as stored.
            if (ResourceManager.ResourceExists("nhs_mail_server_override"))
            {
                _smtpServer = ResourceManager.GetResourceString("nhs_mail_server_override", "");
            }
        }

        /// <summary>
        /// SendMail is called with a null handler, so finishedHandler fires once, from
        /// RunWorkerCompleted. The MailError arrives as UserState of the event args; because
        /// SendMail reports failures as MailError values, read UserState rather than Error.
        /// RunWorkerCompleted runs on the starting thread's synchronization context when one
        /// exists, such as a UI thread.
        /// </summary>
        public void SendMailAsync(string toAddress, string bccAddresses, string subject, string body, List<string> attachments, SendCompletedEventHandler finishedHandler)
        {
            var mailSender = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
            };


            mailSender.DoWork += (sender, args) =>
            {
                var result = SendMail(toAddress, bccAddresses, subject, body, attachments, null);
                args.Result = result;
            };

            mailSender.RunWorkerCompleted += (sender, args) =>
            {
                finishedHandler(sender, new AsyncCompletedEventArgs(args.Error, args.Cancelled, args.Error == null ? args.Result : null));
            };

            mailSender.RunWorkerAsync();
        }

        /// <summary>
        /// When finishedHandler is given, it is called with null event args, and only after a
        /// successful send. partOverride renames a lone attachment to a numbered report part.
        /// </summary>
        public MailError SendMail(string toAddress, string bccAddress, string subject, string body, List<string> attachments, SendCompletedEventHandler finishedHandler, int partOverride = -1)
        {
            try
            {
                // Sets TLS 1.2 for the whole process through the static ServicePointManager, not
                // just for this message.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var toAddresses = new List<string>();
                var bccAddresses = new List<string>();

                // A list is split on ';' and each part trimmed, while a single address is used as
                // given. A trailing separator yields an empty entry: two addresses followed by ';'
                // give three entries, the last one empty, which fails validation below and returns
                // Addresses.
                if (toAddress.Contains(';'))
                {
                    var splitToAddresses = toAddress.Split(';');
                    foreach (var address in splitToAddresses)
                    {
                        toAddresses.Add(address.Trim());
                    }
                }
                else
                    toAddresses.Add(toAddress);

                if (!string.IsNullOrEmpty(bccAddress))
                {
                    if (bccAddress.Contains(";"))
                    {
                        var splitCcAddresses = bccAddress.Split(';');
                        foreach (var address in splitCcAddresses)
                        {
                            bccAddresses.Add(address.Trim());
                        }
                    }
                    else
                        bccAddresses.Add(bccAddress);
                }

                // Only checks syntax: the MailAddress objects are built and discarded, and any
                // failure among the sender, To or Bcc entries returns Addresses before anything is
                // sent.
                try
                {
                    var from = new MailAddress(_smtpUser);
                    foreach (var address in toAddresses)
                    {
                        var to = new MailAddress(address);
                    }
                    var ccAddresses = new List<MailAddress>();
                    if (bccAddresses != null)
                    {
                        foreach (string ccAddress in bccAddresses)
                        {
                            ccAddresses.Add(new MailAddress(ccAddress));
                        }
                    }
                }
                catch
                {
                    RLog.Log("Invalid from, to or cc address");
                    return MailError.Addresses;
                }

                var mail = new Message();
                mail.From.Email = _smtpUser;
                foreach (var address in toAddresses)
                {
                    mail.To.Add(address);
                }
                if (bccAddresses.Any())
                {
                    if (mail.Bcc == null)
                        mail.Bcc = new AddressCollection();
                    foreach (var address in bccAddresses)
                    {
                        mail.Bcc.Add(address);
                    }
                }
                // Every subject is prefixed with '[SECURE] '.
                mail.Subject = "[SECURE] " + subject;
                mail.BodyText.Text = body;
                mail.ReplyTo.Email = _smtpUser;
                if (attachments != null)
                {
                    int counter = 1;
                    foreach (var attachment in attachments)
                    {
                        // Each file is read whole into memory; a missing or unreadable file throws
                        // to the outer catch and gives Unknown.
                        byte[] file = File.ReadAllBytes(attachment);
                        var fileName = Path.GetFileName(attachment);
                        // Temporary files are renamed to .pdf. Names that begin with "tmp" get a
                        // friendly name, numbered by position when there is more than one
                        // attachment, e.g. the second of three becomes "talveVo Report Part
                        // 2.pdf".
                        if (Path.GetExtension(fileName).Contains("tmp"))
                        {
                            fileName = Path.GetFileNameWithoutExtension(fileName) + ".pdf";
                        }
                        if (fileName.StartsWith("tmp"))
                        {
                            if (attachments.Count > 1)
                            {
                                fileName = "talveVo Report Part " + counter.ToString() + ".pdf";
                            }
                            else
                            {
                                fileName = "talveVo Report.pdf";
                            }
                        }
                        // With exactly one attachment and partOverride set, the name is replaced
                        // whatever it was; for example, partOverride 3 gives a name ending 'Part
                        // 3.pdf'. counter advances for every attachment, so part numbers follow
                        // list position.
                        if (attachments.Count == 1 && partOverride != -1)
                        {
                            fileName = "talveVo Report Part " + partOverride.ToString() + ".pdf";
                        }
                        mail.Attachments.Add(new ActiveUp.Net.Mail.MimePart(file, fileName));
                        counter++;
                    }
                }
                var MailClient = new ActiveUp.Net.Mail.SmtpClient();
                // Connects with STARTTLS to the configured server and port; the third argument is
                // true only when the server name contains 'office365'.
                MailClient.ConnectStartTls(_smtpServer, _smtpPort, _smtpServer.Contains("office365"));
                try
                {
                    // A login failure is logged and returned as Authentication; no other mechanism
                    // is tried.
                    MailClient.Authenticate(_smtpUser, _smtpPassword, ActiveUp.Net.Mail.SaslMechanism.CramMd5);
                }
                catch (Exception ex)
                {
                    RLog.Log("Authentication error while trying to send mail.");
                    RLog.Log(ex.ToString());
                    return MailError.Authentication;
                }
                try
                {
                    // The envelope is sent in this order: sender, To recipients, Bcc recipients,
                    // then the MIME text of the message. Any failure at this stage returns Send.
                    MailClient.MailFrom(mail.From);
                    MailClient.RcptTo(mail.To);
                    MailClient.RcptTo(mail.Bcc);
                    MailClient.Data(mail.ToMimeString());
                }
                catch (Exception ex)
                {
                    RLog.Log("Authentication error while trying to send mail.");
                    RLog.Log(ex.ToString());
                    return MailError.Send;
                }
                // Reached only after the message data is sent, since each error path above returns
                // before this call.
                MailClient.Disconnect();

                if (finishedHandler != null)
                    finishedHandler(this, null);

                return MailError.None;
            }
            catch (Exception ex)
            {
                // Anything the inner handlers do not catch, such as connection or file errors, is
                // logged and reported as Unknown.
                RLog.Log("Exception while trying to send mail.");
                RLog.Log(ex.ToString());
                return MailError.Unknown;
            }
        }
    }
}
