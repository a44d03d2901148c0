namespace App
{
    /// <summary>
    /// The kind of progress an AttachmentThread reports for an attachment.
    /// </summary>
    public enum AttachmentProgressEvent
    {
        Unknown,
        None,
        DownloadStarted,
        DownloadFinished
    }
}
