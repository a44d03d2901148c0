using System;

namespace App.Utility
{
    /// <summary>
    /// A failure of the encrypted attachment page cache (AttachmentCache).
    /// </summary>
    public class AttachmentCacheException : Exception
    {
        public AttachmentCacheException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
