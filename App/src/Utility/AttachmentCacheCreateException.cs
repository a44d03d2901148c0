using System;

namespace App.Utility
{
    /// <summary>
    /// The attachment cache could not create a page file.
    /// </summary>
    public class AttachmentCacheCreateException : AttachmentCacheException
    {
        public AttachmentCacheCreateException(Exception inner) : base("Attachment cache create failed: " + inner.Message, inner)
        {
        }
    }
}
