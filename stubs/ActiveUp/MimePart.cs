// Stand-in for ActiveUp.Net.Mail.MimePart and AttachmentCollection (file attachments of a Message).
using System.Collections.Generic;

namespace ActiveUp.Net.Mail
{
    public class MimePart
    {
        public MimePart(byte[] data, string filename)
        {
            Data = data;
            Filename = filename;
        }

        public byte[] Data { get; private set; }
        public string Filename { get; private set; }
    }

    public class AttachmentCollection : List<MimePart>
    {
    }
}
