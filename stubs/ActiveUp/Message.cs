// Stand-in for ActiveUp.Net.Mail.Message (the mail being built). Only the members NHSMail calls.
// ToMimeString builds the message with MimeKit; Bcc stays out of the headers (envelope only).
using System.IO;
using MimeKit;

namespace ActiveUp.Net.Mail
{
    public class Message
    {
        public Address From { get; set; } = new Address();
        public AddressCollection To { get; set; } = new AddressCollection();
        public AddressCollection Bcc { get; set; } = new AddressCollection();
        public Address ReplyTo { get; set; } = new Address();
        public string Subject { get; set; } = string.Empty;
        public MimeBody BodyText { get; } = new MimeBody();
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        public string ToMimeString()
        {
            var message = new MimeMessage();
            message.From.Add(From.ToMailbox());
            foreach (var address in To)
            {
                message.To.Add(address.ToMailbox());
            }
            if (!string.IsNullOrEmpty(ReplyTo.Email))
            {
                message.ReplyTo.Add(ReplyTo.ToMailbox());
            }
            message.Subject = Subject;

            var builder = new BodyBuilder { TextBody = BodyText.Text ?? string.Empty };
            foreach (var part in Attachments)
            {
                builder.Attachments.Add(part.Filename, part.Data);
            }
            message.Body = builder.ToMessageBody();

            using (var ms = new MemoryStream())
            {
                message.WriteTo(ms);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }

    public class MimeBody
    {
        public string Text { get; set; } = string.Empty;
    }
}
