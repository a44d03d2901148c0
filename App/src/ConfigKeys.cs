/*
 * The configuration keys are dotted strings under which settings are stored, grouped by prefix
 * into Local, Clinical, Trip, Redact and Attachments, alongside default values for some of those
 * settings. Both structs hold only static members and serve as name holders.
 */
namespace App
{
    /// <summary>
    /// Each value is the stored key text, so changing one leaves settings saved under the old text
    /// unread by code using the new key.
    /// </summary>
    public struct ConfigKeys
    {
        public static readonly string SetupComplete = "Local.SetupComplete";

        public static readonly string ClinicalSystem = "Clinical.System";

        public static readonly string ClinicalSSO = "Clinical.UseSSO";

        public static readonly string ClinicalFilter = "Clinical.Filter";

        public static readonly string ClinicalRegion = "Clinical.Region";

        public static readonly string ClinicalWebServer = "Clinical.Web.Server";

        public static readonly string ClinicalWebOrgId = "Clinical.Web.OrgId";

        public static readonly string ClinicalWebUsername = "Clinical.Web.Username";

        public static readonly string ClinicalWebPassword = "Clinical.Web.Password";

        public static readonly string ClinicalWebIm1Ods = "Clinical.Web.Im1.ODS";

        public static readonly string ClinicalWebIm1User = "Clinical.Web.Im1.User";

        public static readonly string ClinicalWebIm1Server = "Clinical.Web.Im1.Server";

        public static readonly string ClinicalRemoteCdb = "Clinical.Remote.CDB";

        public static readonly string ClinicalRemoteToken = "Clinical.Remote.Token";

        public static readonly string ClinicalRemoteRememberDetails = "Clinical.Remote.RememberDetails";

        public static readonly string ClinicalRemoteNotificationSetting = "Clinical.Remote.Notification";

        public static readonly string ClinicalPcsServer = "Clinical.Pcs.Server";

        public static readonly string ClinicalPcsDatabase = "Clinical.Pcs.Database";

        public static readonly string ClinicalPcsUsername = "Clinical.Pcs.Username";

        public static readonly string ClinicalPcsPassword = "Clinical.Pcs.Password";

        public static readonly string ClinicalTppDeviceId = "Clinical.TPP.DeviceId";

        public static readonly string ClinicalMailUsername = "Clinical.Mail.Username";

        public static readonly string ClinicalMailPassword = "Clinical.Mail.Password";

        public static readonly string ClinicalMailServer = "Clinical.Mail.Server";

        public static readonly string ClinicalMailPort = "Clinical.Mail.Port";

        /// <summary>
        /// The General keys carry a Clinical.General prefix in their text, not a General prefix.
        /// </summary>
        public static readonly string GeneralDefaultSaveLocation = "Clinical.General.DefaultSaveLocation";

        public static readonly string GeneralPdfRenderMultiplier = "Clinical.General.PDFRenderMultiplier";

        public static readonly string GeneralAttachmentImportDpi = "Clinical.General.AttachmentDpi";

        public static readonly string GeneralAttachmentImportQuality = "Clinical.General.AttachmentQuality";

        public static readonly string GeneralAttachmentExportDpi = "Clinical.General.AttachmentExportDpi";

        public static readonly string GeneralAttachmentExportQuality = "Clinical.General.AttachmentExportQuality";

        public static readonly string GeneralAttachmentExportJpegQuality = "Clinical.General.AttachmentExportJpegQuality";

        public static readonly string LocalNotificationsOverride = "Local.NotificationsOverride";

        public static readonly string LocalConfigVersion = "Local.Version";

        public static readonly string LocalForceLowMemory = "Local.ForceLowMemory";

        public static readonly string LocalDisablePracticeDetailsReminder = "Local.DisablePracticeDetailsReminder";

        public static readonly string LocalFederatedWorkingEnabled = "Local.FederatedWorking.Enable";

        public static readonly string LocalFederatedWorkingConfig = "Local.FederatedWorking.Config";

        public static readonly string LocalAttachmentViewerShowNextPrev = "Local.AttachmentViewer.ShowNextPrev";

        public static readonly string LocalAttachmentViewerResetZoom = "Local.AttachmentViewer.ResetZoom";

        public static readonly string LocalAttachmentViewerZoomHotkey = "Local.AttachmentViewer.ZoomHotkey";

        public static readonly string LocalAttachmentViewerPanHorizHotkey = "Local.AttachmentViewer.PanHorizHotkey";

        public static readonly string LocalAttachmentViewerPanVertHotkey = "Local.AttachmentViewer.PanVertHotkey";

        public static readonly string LocalLastViewedMotd = "Local.Motd.LastViewed";

        public static readonly string LocalDisableMotd = "Local.Motd.Disable";

        public static readonly string LocalPdfOutputAutomaticallySplit = "Local.PdfOutput.AutoSplit";

        public static readonly string LocalPdfOutputSplitSize = "Local.PdfOutput.SplitSize";

        public static readonly string LocalInboxShowManualMatchAlerts = "Local.Inbox.ShowManualMatchAlerts";

        public static readonly string LocalInboxShowReportPopups = "Local.Inbox.ShowReportPopups";

        public static readonly string TripPracticeId = "Trip.PracticeId";

        public static readonly string TripPracticeKey = "Trip.PracticeKey";

        public static readonly string TripServer = "Trip.Server";

        public static readonly string TripTimeout = "Trip.Timeout";

        public static readonly string TripSyncFreq = "Trip.SyncFreq";

        public static readonly string TripInboxFilter = "Trip.InboxFilter";

        public static readonly string RedactNamesDictionary = "Redact.NamesDictionary";

        public static readonly string UnredactAllRedactions = "Redact.UnredactAllRedactions";

        /// <summary>
        /// Read by AttachmentThread, which defaults OcrLowRes to false and OcrOnDownload to true;
        /// manual report options override both there.
        /// </summary>
        public static readonly string OcrLowRes = "Attachments.OcrLowRes";

        public static readonly string OcrOnDownload = "Attachments.OcrOnDownload";

        public static readonly string ForceLegacyNotifications = "Local.ForceLegacyNotifications";
    }

    /// <summary>
    /// Defaults named after the ConfigKeys fields they pair with; keys without an entry here take
    /// their default at the call site, as AttachmentThread does for the OCR settings.
    /// </summary>
    public struct ConfigDefaults
    {
        public static readonly bool ClinicalRemoteRememberDetails = false;

        public static readonly bool LocalAttachmentViewerResetZoom = true;

        public static readonly bool LocalAttachmetnViewerShowNextPrev = false;

        public static readonly int LocalAttachmentViewerZoomHotkey = 1;

        public static readonly int LocalAttachmentViewerPanHorizHotkey = 3;

        public static readonly int LocalAttachmentViewerPanVertHotkey = 2;

        /// <summary>
        /// Unlike the other defaults this field is not readonly, so it can be reassigned at run
        /// time.
        /// </summary>
        public static bool LocalDisableMotd = false;

        public static readonly bool LocalPdfOutputAutomaticallySplit = true;

        public static readonly int LocalPdfOutputSplitSize = 150;

        public static readonly bool LocalInboxShowManualMatchAlerts = true;

        public static readonly bool LocalInboxShowReportPopups = true;

        public static readonly bool RedactNamesDictionary = true;

        public static readonly bool UnredactAllRedactions = false;
    }
}
