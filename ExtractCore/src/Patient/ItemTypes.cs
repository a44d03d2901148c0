using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
	/// <summary>
	/// Markup shows redactable parts, Redacted hides them, and InsurerRedacted applies the insurer
	/// rules.
	/// </summary>
	public enum RedactionMode { Markup, Redacted, InsurerRedacted, RedactedHash }

	/// <summary>
	/// How much of a date is known, from full date down to none. The other names are those the
	/// drivers and the App use for the same precisions; XML and JSON carry the words of
	/// ExtensionMethods.ToString(DateFormat), never the enum name.
	/// </summary>
	public enum DateFormat { Full, MonthYear, Year, NotKnown, HH_mm__dd_MMM_yyyy = Full, Day = Full, DateOnly = Full, Month = MonthYear, Y = NotKnown }

	/// <summary>
	/// Lifecycle of an attachment, from excluded or not started through to imported. The other
	/// names are those the App uses for the same stages: waiting, downloading, file data present
	/// (downloaded, whether or not processing then failed), and data that needed no download.
	/// </summary>
	public enum AttachmentDownloadStatus
	{
		Excluded, NotStarted, InProgress, Downloaded, Imported,
		WAITING_TO_DOWNLOAD = NotStarted, AttachmentDownloadStatusPending = NotStarted, NotDownloaded = NotStarted, Unknown = NotStarted,
		DOWNLOADING = InProgress, Retrieving = InProgress,
		DOWNLOADED = Downloaded, AttachmentDownloadStatusDownloaded = Downloaded, AttachmentDownloadStatusComplete = Downloaded,
		COMPLETED_SUCCESS = Downloaded, FullyDownloaded = Downloaded, AllDownloaded = Downloaded, ManualDownload = Downloaded,
		IndexDownloaded = Downloaded, OcrComplete = Downloaded, Cached = Downloaded, FailedDownload = Downloaded,
		DownloadedButFailedProcessing = Downloaded,
		NotRequired = Imported
	}
}

namespace ExtractCore.Utility
{
    /// <summary>
    /// Describes one redaction dictionary: its tag, fill character, length, name and source file.
    /// </summary>
    public interface IRedactionDictionary
    {
        object GetTag();
        string GetRedactionChar();
        int GetRedactionLength();
        /// <summary>
        /// When true, redactions use the fixed length from GetRedactionLength.
        /// </summary>
        bool FixedRedactionLengthRedaction();
        string GetName();
        string GetFilename();
    }

    /// <summary>
    /// Decides how values are redacted when records are prepared for insurers.
    /// </summary>
    public interface IRedactionInterface
    {
        #region Methods

        bool IsComplianceMode();

        string InsurerRedacted(RedactableStringValue highlighted, Item item);

        string InsurerRedacted(RedactableIntValue highlighted, Item item);

        string InsurerRedacted(RedactableDateTimeValue highlighted, Item item);

        bool EntireItemRedacted(Item item);

        /// <summary>
        /// Unlike InsurerRedacted, this overload set redacts the value whatever its marking,
        /// including a plain bool.
        /// </summary>
        string ForceInsurerRedaction(RedactableStringValue normal, Item item);

        string ForceInsurerRedaction(RedactableIntValue normal, Item item);

        string ForceInsurerRedaction(RedactableDateTimeValue normal, Item item);

        string ForceInsurerRedaction(bool normal, Item item);

        bool IsCodeRemoved(Item item);
        /// <summary>
        /// When true, attachments the user did not tick are still included.
        /// </summary>
        bool ShouldIncludeUntickedAttachments();

        #endregion
    }
}
