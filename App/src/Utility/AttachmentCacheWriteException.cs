using System;

namespace App.Utility
{
    /// <summary>
    /// The attachment cache could not write a page file.
    /// </summary>
    public class AttachmentCacheWriteException : AttachmentCacheException
    {
        public AttachmentCacheWriteException(Exception inner) : base("Attachment cache write failed: " + inner.Message, inner)
        {
        }
    }
}
