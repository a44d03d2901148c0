using System;

namespace App.Utility
{
    /// <summary>
    /// The attachment cache could not delete a page file.
    /// </summary>
    public class AttachmentCacheDeleteException : AttachmentCacheException
    {
        public AttachmentCacheDeleteException(Exception inner) : base("Attachment cache delete failed: " + inner.Message, inner)
        {
        }
    }
}
