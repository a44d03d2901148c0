/*
 * Carries one attachment progress notification: the event kind, the attachment, and whether to
 * skip the progress update.
 */
using ExtractCore.Patient;

namespace App
{
    public class AttachmentThreadProgress
    {
        public AttachmentProgressEvent EventType = AttachmentProgressEvent.Unknown;
        public bool SkipProgressUpdate;
        public Attachment Attachment = null;
    }
}
