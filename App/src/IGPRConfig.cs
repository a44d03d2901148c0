/*
 * Loads a remote XML configuration from the TRIP server into a process-wide singleton and uses it
 * to decide which inbox notifications should fire. GetInstance builds the single IGPRConfig on its
 * first call. The constructor downloads the XML and parses templates before notifications, so each
 * Notification.Parse can resolve its template by id. It then reads feature flags, IM1 settings,
 * third-party names and deceased codes. An exception outside the per-entry deceased-code handling
 * is logged and stops parsing, leaving later fields at their initializer defaults.
 * DisplayNotifications matches open requests against each rule, and UpdateDisplayed records each
 * display so the display interval can throttle repeats.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.PracticeV3;
using App.Properties;
using App.WebService;
using ExtractCore.Utility;
using Thread = System.Threading.Thread;

namespace App
    {
    /// <summary>
    /// One notification rule: which request states it watches, how old or how near expiry a request
    /// must be, how many requests must match, and how often it may be shown.
    /// </summary>
    public class Notification
        {
        public string Id = string.Empty;

        /// <summary>
        /// Integer values of Request.States that this rule reacts to; DisplayNotifications compares
        /// them against (int)req.StateEnum.
        /// </summary>
        public List<int> RequestStates = new List<int>();
        /// <summary>
        /// The initializer of 1 applies only to instances not built by Parse, because Parse passes
        /// 0 as the fallback.
        /// </summary>
        public int MinimumRequestCount = 1;
        /// <summary>
        /// Hours that must pass after a request's state date before the request matches; converted
        /// with TimeSpan.FromHours.
        /// </summary>
        public int MinimumTime;
        /// <summary>
        /// Minutes that must pass after the last display before the rule is evaluated again.
        /// </summary>
        public int DisplayInterval;
        /// <summary>
        /// Hours before expiry within which a request matches; zero or a negative value turns the
        /// expiry check off.
        /// </summary>
        public int TimeUntilExpiry;
        public int Priority;
        public NotificationTemplate Template;

        /// <summary>
        /// Builds a Notification from one Notification element. The config must already hold the
        /// templates, because the template is resolved by id at parse time.
        /// </summary>
        public static Notification Parse(System.Xml.XmlNode notificationNode, IGPRConfig config)
            {
            Notification notification = new Notification();

            notification.Id = notificationNode.GetSafeText("Id");
            foreach (System.Xml.XmlNode requestState in notificationNode.SelectNodes("RequestState"))
                {
                // Each RequestState child is read with -1 as the fallback, and -1 is then dropped,
                // so -1 can never be a listed state.
                int reqState = requestState.GetSafeInt(".", -1);
                if (reqState != -1)
                    {
                    notification.RequestStates.Add(reqState);
                    }
                }
            notification.MinimumTime = notificationNode.GetSafeInt("MinimumTime");
            notification.TimeUntilExpiry = notificationNode.GetSafeInt("TimeUntilExpiry");
            notification.DisplayInterval = notificationNode.GetSafeInt("DisplayInterval");
            // With no MinimumRequestCount element the fallback of 0 applies, so the rule can fire
            // even when no requests match.
            notification.MinimumRequestCount = notificationNode.GetSafeInt("MinimumRequestCount", 0);
            notification.Priority = notificationNode.GetSafeInt("Priority");
            string templateId = notificationNode.GetSafeText("TemplateId");
            NotificationTemplate template = config.GetNotificationTemplate(templateId);
            // A missing template only logs a warning; the notification is still returned with
            // Template left null, so code that shows it must cope with a null Template.
            if (template == null)
                {
                RLog.Log("Warning: Notification [" + notification.Id + "] references not existant template [" + templateId +"]");
                }
            else
                {
                notification.Template = template;
                }
            return notification;
            }
        }

    /// <summary>
    /// One of up to two buttons on a notification template, with its label, colours and the action
    /// taken on click.
    /// </summary>
    public class NotificationTemplateButton
        {
        public string Text = string.Empty;
        public int Index;
        public NotificationTemplateButtonEvent Action;
        public string ActionUrl = string.Empty;
        public bool Enabled;

        /// <summary>
        /// These defaults stay in place unless the config gives a valid R,G,B string.
        /// </summary>
        public Color BackgroundColor = Color.FromArgb(42, 110, 187);
        public Color ForegroundColor = Color.White;

        /// <summary>
        /// Parses "r,g,b" into color; for example "42,110,187" yields the default background. A
        /// wrong component count, a non-integer, or a component outside 0–255 (Color.FromArgb
        /// throws) returns false and leaves color unchanged.
        /// </summary>
        private static bool ColorFromString(string text, ref Color color)
            {
            string[] colorComponents = text.Split(new char[] { ',' });
            if (colorComponents.Length != 3)
                {
                return false;
                }
            try
                {
                int r = int.Parse(colorComponents[0]);
                int g = int.Parse(colorComponents[1]);
                int b = int.Parse(colorComponents[2]);

                color = Color.FromArgb(r, g, b);
                return true;
                }
            catch
                {
                return false;
                }
            }

        /// <summary>
        /// Parses a Button element. The action string picks the event kind in a fixed order: an
        /// http prefix first, then an .exe suffix, then one of the named keywords.
        /// </summary>
        public static NotificationTemplateButton Parse(System.Xml.XmlNode buttonNode)
            {
            NotificationTemplateButton button = new NotificationTemplateButton();
            button.Enabled = buttonNode.GetSafeBool("Enabled");
            button.Index = buttonNode.GetSafeInt("Index");
            button.Text = buttonNode.GetSafeText("Text");

            string backgroundCol = buttonNode.GetSafeText("BackgroundColor");
            string foregroundCol = buttonNode.GetSafeText("ForegroundColor");
            if (!string.IsNullOrEmpty(backgroundCol))
                {
                // The return value is ignored, so a malformed colour string leaves the initializer
                // colour in place.
                ColorFromString(backgroundCol, ref button.BackgroundColor);
                }
            if (!string.IsNullOrEmpty(foregroundCol))
                {
                ColorFromString(foregroundCol, ref button.ForegroundColor);
                }

            string action = buttonNode.GetSafeText("Action");
            if (action.StartsWith("http"))
                {
                button.Action = NotificationTemplateButtonEvent.Url;
                button.ActionUrl = action;
                }
            else if (action.EndsWith(".exe"))
                {
                // The suffix match is case-sensitive, so ".EXE" falls through to the keyword
                // switch. Placeholders are replaced with the current user's special folder paths;
                // e.g. "{{desktop}}\tool.exe" becomes the desktop folder path followed by
                // \tool.exe.
                button.Action = NotificationTemplateButtonEvent.Exe;
                button.ActionUrl = action
                    .Replace("{{appdata}}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
                    .Replace("{{localappdata}}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
                    .Replace("{{programfiles}}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))
                    .Replace("{{programfilesx86}}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86))
                    .Replace("{{desktop}}", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                }
            else
                {
                // Keywords match in any letter case; any other value leaves Action at the enum's
                // default value and ActionUrl empty.
                switch (action.ToLower())
                    {
                    case "none":
                        button.Action = NotificationTemplateButtonEvent.None;
                        break;

                    case "cancel":
                        button.Action = NotificationTemplateButtonEvent.Cancel;
                        break;

                    case "inbox":
                        button.Action = NotificationTemplateButtonEvent.Inbox;
                        break;

                    case "settings":
                        button.Action = NotificationTemplateButtonEvent.Settings;
                        break;
                    }
                }

            return button;
            }
        }

    /// <summary>
    /// Display text and up to two buttons, shared by every notification that references this Id.
    /// </summary>
    public class NotificationTemplate
        {
        public string Id = string.Empty;
        public string Title = string.Empty;
        public string Content = string.Empty;
        public bool AllowCancel = true;
        public string CancelText = "Cancel";

        public NotificationTemplateButton Button1;
        public NotificationTemplateButton Button2;

        public static NotificationTemplate Parse(System.Xml.XmlNode templateNode)
            {
            NotificationTemplate template = new NotificationTemplate();

            template.Id = templateNode.GetSafeText("Id");
            template.Title = templateNode.GetSafeText("Title");
            template.Content = templateNode.GetSafeText("Content");

            // Searches all descendant Button elements. Only Index 1 and 2 are kept, and a later
            // button with the same index replaces an earlier one.
            foreach (System.Xml.XmlNode buttonNode in templateNode.SelectNodes(".//Button"))
                {
                NotificationTemplateButton button = NotificationTemplateButton.Parse(buttonNode);
                if (button.Index == 1)
                    {
                    template.Button1 = button;
                    }
                if (button.Index == 2)
                    {
                    template.Button2 = button;
                    }
                }
            template.AllowCancel = templateNode.GetSafeBool(".//Buttons/AllowCancel");
            // Falls back to "Cancel" when the element is absent, matching the field initializer.
            template.CancelText = templateNode.GetSafeText(".//Buttons/CancelText", "Cancel");

            return template;
            }
        }

    /// <summary>
    /// Result of evaluating one notification against the inbox: the rule itself, the count of open
    /// requests seen, and the requests that met its time conditions.
    /// </summary>
    public class NotificationEvent
        {
        public Notification Notification;
        /// <summary>
        /// Counts every request that is not Retracted, DeliveredToThirdParty, Completed or
        /// Rejected, whether or not its state matches the rule.
        /// </summary>
        public int TotalRequestCount = 0;
        public List<WebService.Request> MatchingRequests = new List<WebService.Request>();
        }

    /// <summary>
    /// The initial values equal the fallbacks the constructor passes, so a missing
    /// StartupRandomization node and missing child elements give the same times.
    /// </summary>
    public class StartupRandomizationSettings
        {
        public bool Enabled = true;

        public int StartHour = 7;
        public int StartMin = 30;
        public int EndHour = 9;
        public int EndMin = 30;

        public int OffsetHour = 11;
        public int OffsetMin = 30;
        }

    public class ThirdPartyMapEntry
        {
        public string Id = string.Empty;
        public string Name = string.Empty;
        public string ReferenceField = string.Empty;
        }
    /// <summary>
    /// Code, scheme and term from one DeceasedCode element, collected into DeceasedCodes.
    /// </summary>
    public class DeceasedCode
        {
        public string Code = string.Empty;
        public string Scheme = string.Empty;
        public string Term = string.Empty;
        }
    /// <summary>
    /// Singleton holding settings parsed from the remote config XML, plus practice settings fetched
    /// from the web service.
    /// </summary>
    public class IGPRConfig
		{
		/// <summary>
		/// Appended to the TRIP server address to form the config download address.
		/// </summary>
		const string CONFIG_URL = "/resources/config.xml";

        /// <summary>
        /// Created once by GetInstance; static helpers such as UpdateDisplayed and
        /// TryGetRemoteSettingsValue read it directly.
        /// </summary>
        private static IGPRConfig _instance;

        private bool _enableErrorLogging = true;
        public bool EnableLandGOtherPaymentDetails => _enableLandGOtherPaymentDetails;
        private bool _enableConsultRedactions = true;
        /// <summary>
        /// The default of 150 equals the fallback the constructor passes for PagesPerPdf.
        /// </summary>
        private int _pagesPerPdf = 150;
       
        private Dictionary<string, Notification> _notifications = new Dictionary<string, Notification>();
        private Dictionary<string, NotificationTemplate> _notificationTemplates = new Dictionary<string, NotificationTemplate>();
        /// <summary>
        /// Maps a notification id to the local time it was last shown; set by UpdateDisplayed and
        /// compared against DisplayInterval.
        /// </summary>
        private Dictionary<string, DateTime> _notificationLastDisplayed = new Dictionary<string, DateTime>();
        /// <summary>
        /// Ids held here are withheld by DisplayNotifications until UpdateDisplayed removes them or
        /// ClearNotificationQueue empties the set.
        /// </summary>
        private HashSet<string> _notificationQueue = new HashSet<string>();
        /// <summary>
        /// Stays true unless a successful parse reads Notifications/Enable as false.
        /// </summary>
        private bool _enableNotifications = true;
        private string _resourceIndexUrl = string.Empty;

        public bool EnableRedactionMeta => _enableRedactionMeta;
		private string __manualRedactionAttachmentColour = "#F1AB46";

		private StartupRandomizationSettings _startupRandomizationSettings = new StartupRandomizationSettings();

        private Dictionary<string, string> _thirdPartyMap = new Dictionary<string, string>();
        /// <summary>
        /// Returns the configured display name, or the id itself when it is unknown; a null id
        /// makes Dictionary.ContainsKey throw.
        /// </summary>
        public string GetThirdPartyName(string thirdPartyId)
            {
            if (_thirdPartyMap.ContainsKey(thirdPartyId))
                {
                return _thirdPartyMap[thirdPartyId];
                }
            return thirdPartyId;
            }
        /// <summary>
        /// Settings fetched per practice from the web service; each refresh replaces the whole
        /// list.
        /// </summary>
        public List<PracticeSettingItem> RemoteSettings { get; set; } = new List<PracticeSettingItem>();

        public string SystmOneIM1TestKey { get; set; } = string.Empty;
        public string SystmOneIM1LiveKey { get; set; } = string.Empty;

        public bool SystmOneUseIM1 { get; set; }

        public string EmisWebIm1Certificate { get; set; } = string.Empty;
        public string EmisWebIm1Password { get; set; } = string.Empty;

        public bool EmisWebUseIm1 { get; set; } 

        private List<DeceasedCode> _deceasedCodes = new List<DeceasedCode>();
        private bool _enableRedactionMeta = true;

        public bool EnableConsultRedactions => _enableConsultRedactions;
        public bool EnableErrorLogging => _enableErrorLogging;
        public int PagesPerPdf => _pagesPerPdf;

        public string ManualRedactionAttachmentColour => __manualRedactionAttachmentColour;

		public List<DeceasedCode> DeceasedCodes => _deceasedCodes;

		public string ResourceIndexUrl => _resourceIndexUrl;

		/// <summary>
		/// Returns null for an unknown id, which Notification.Parse treats as a warning.
		/// </summary>
		public NotificationTemplate GetNotificationTemplate(string id)
            {
            if (_notificationTemplates.ContainsKey(id))
                {
                return _notificationTemplates[id];
                }
            return null;
            }

        private bool _enableLandGOtherPaymentDetails;



        /// <summary>
        /// Creates the instance on the first call only, so tripServer takes effect only then. An
        /// empty value means the address stored under ConfigKeys.TripServer for the current
        /// practice. Later calls return the existing instance whatever is passed.
        /// </summary>
        public static IGPRConfig GetInstance(string tripServer = "")
            {
            if (_instance == null)
                {
                _instance = new IGPRConfig(tripServer == "" ? Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "") : tripServer);
                }
            return _instance;
            }

        /// <summary>
        /// Requires GetInstance to have run, because _instance is read without a null check. Stamps
        /// the display time so DisplayInterval throttles the next check, and removes the id from
        /// the queue.
        /// </summary>
        public static void UpdateDisplayed(NotificationEvent notifyEvent)
            {
            _instance._notificationLastDisplayed[notifyEvent.Notification.Id] = DateTime.Now;
            if (_instance._notificationQueue.Contains(notifyEvent.Notification.Id))
                {
                _instance._notificationQueue.Remove(notifyEvent.Notification.Id);
                }
            }

        // Use static methods to check for optional settings
        // This stops the need for lots of null checking at each call site.
        // If there are no remote settings at all, or this particular key isn't found,
        // the action is not invoked and the caller carries on.
        public static void TryGetRemoteSettingsValue(string name, Action<string> success)
            {
            if (_instance == null) return;
            if (_instance?.RemoteSettings == null) return;

            // The first item whose Name equals name exactly (case-sensitive) supplies the value,
            // and later duplicates are ignored; success runs synchronously before this method
            // returns.
            if (_instance.RemoteSettings.Any(i => i.Name == name))
                {
                success.Invoke(_instance.RemoteSettings.Where(i => i.Name == name).First().Value);
                }
            }

        public StartupRandomizationSettings StartupRandomizationSettings => _startupRandomizationSettings;

        /// <summary>
        /// True when EmisWebUseIm1 came from the config, or when the remote UseIM1 setting is
        /// "true" in any letter case. Without that setting, the local "false" stands.
        /// SystmOneUseIM1 does not feed in.
        /// </summary>
        public bool UsingIM1
            {
            get
                {
                string retVal = "false";
                TryGetRemoteSettingsValue("UseIM1", (val) => retVal = val);
                return EmisWebUseIm1 || retVal.ToLower() == "true";
                }
            }

        /// <summary>
        /// Exceptions from the download and the parse are caught and logged, so the object is still
        /// built, with defaults for anything not reached.
        /// </summary>
        public IGPRConfig(string tripServer)
			{
            try
                {
                string url = tripServer + "/" + CONFIG_URL;
                // In demo mode the throw skips all parsing and goes straight to the catch, so demo
                // runs keep every default and log the download error.
                if (WebService.DemoPracticeService.UsingDemoService)
                    {
                    throw new NotSupportedException();
                    }
                else
                    {
                    WebService.GZipWebClient cli = new WebService.GZipWebClient();
                    string xmlStr = cli.DownloadString(url);
                    var doc = Xml.ParseDocument(xmlStr);
                    // Falls back to resources/index.xml when the ResourceIndex element has no
                    // usable text.
                    _resourceIndexUrl = doc.SelectSingleNode("//ResourceIndex").GetSafeText(".", "resources/index.xml");                    
                    // Templates must be loaded before notifications so the lookup in
                    // Notification.Parse finds them. Dictionary.Add throws on a repeated Id, and
                    // the outer catch then ends the rest of the parse.
                    foreach (System.Xml.XmlNode templateNode in doc.SelectNodes("//Template"))
                        {
                        NotificationTemplate template = NotificationTemplate.Parse(templateNode);
                        _notificationTemplates.Add(template.Id, template);
                        }
                    foreach (System.Xml.XmlNode notificationNode in doc.SelectNodes("//Notification"))
                        {
                        Notification notification = Notification.Parse(notificationNode, this);
                        _notifications.Add(notification.Id, notification);
                        }

                    _enableNotifications = doc.SelectSingleNode("//iGPRConfig/Notifications/Enable").GetSafeBool(".", true);
                    // The presence of this element alone disables consult redactions; its content
                    // is not read.
                    _enableConsultRedactions = !doc.HasNode("//iGPRConfig/DisableConsultRedactions");
                    _enableErrorLogging = doc.GetSafeBool("//iGPRConfig/EnableErrorLogging", true);
                    _enableLandGOtherPaymentDetails = doc.GetSafeBool("//iGPRConfig/EnableLandGOtherPaymentDetails");
                    _enableRedactionMeta = doc.GetSafeBool("//iGPRConfig/RedactionMeta", true);
                    __manualRedactionAttachmentColour = doc.GetSafeText("//iGPRConfig/ManualRedactionAttachmentColour", "#F1AB46");

                    var startupRandomizationNode = doc.SelectSingleNode("//iGPRConfig/StartupRandomization");
                    // Without this node the StartupRandomizationSettings keep their initializer
                    // values.
                    if (startupRandomizationNode != null)
                    {
                        _startupRandomizationSettings.Enabled = startupRandomizationNode.GetBool("Enabled");
                        _startupRandomizationSettings.StartHour = startupRandomizationNode.GetSafeInt("StartHour", 7);
                        _startupRandomizationSettings.StartMin = startupRandomizationNode.GetSafeInt("StartMin", 30);
                        _startupRandomizationSettings.EndHour = startupRandomizationNode.GetSafeInt("EndHour", 9);
                        _startupRandomizationSettings.EndMin = startupRandomizationNode.GetSafeInt("EndMin", 30);
                        _startupRandomizationSettings.OffsetHour = startupRandomizationNode.GetSafeInt("OffsetHour", 11);
                        _startupRandomizationSettings.OffsetMin = startupRandomizationNode.GetSafeInt("OffsetMin", 30);
                    }

                    this.SystmOneUseIM1 = doc.GetSafeBool("//SystmOneUseIM1");
                    this.SystmOneIM1TestKey = doc.GetSafeText("//SystmOneIM1TestKey");
                    this.SystmOneIM1LiveKey = doc.GetSafeText("//SystmOneIM1LiveKey");

                    this.EmisWebUseIm1 = doc.GetSafeBool("//EmisWebUseIm1");
                    this.EmisWebIm1Certificate = doc.GetSafeText("//EmisWebIm1Certificate");
                    this.EmisWebIm1Password = doc.GetSafeText("//EmisWebIm1Password");

                    _pagesPerPdf = doc.GetSafeInt("//iGPRConfig/PagesPerPdf", 150);

                    var thirdPartiesNode = doc.SelectSingleNode("//iGPRConfig/ThirdParties");
                    if (thirdPartiesNode != null)
                        {
                        foreach (System.Xml.XmlNode thirdParty in thirdPartiesNode.SelectNodes("ThirdParty"))
                            {
                            string id = thirdParty.GetValue("Id");
                            string name = thirdParty.GetValue("Name");
                            // A duplicate ThirdParty Id throws from Add and ends parsing here, so
                            // the deceased codes after it are not loaded.
                            _thirdPartyMap.Add(id, name);
                            }
                        }
                    foreach (System.Xml.XmlNode deceasedCode in doc.SelectNodes("//DeceasedCode"))
                        {
                        // Per-entry catch: an entry whose read throws is skipped, and the
                        // remaining codes still load.
                        try
                            {
                            DeceasedCode deceased = new DeceasedCode();
                            deceased.Code = deceasedCode.GetValue("Code");
                            deceased.Scheme = deceasedCode.GetValue("Scheme");
                            deceased.Term = deceasedCode.GetValue("Term");
                            _deceasedCodes.Add(deceased);
                            }
                        catch { }
                        }
                    }
                }
            catch (Exception ex)
                {
                ExtractCore.Utility.Logger.LogError("Exception downloading iGPR Config file. Likely the client cannot connect to the configured TRIP server");
                ExtractCore.Utility.Logger.LogError(ex.ToString());
                }

            // Runs whether or not the config download succeeded, but only when HSCN access is
            // configured.
            if (App.Config.HSCNAccess)
                {
                RefreshRemoteSettings();
                }
			}

        /// <summary>
        /// Replaces RemoteSettings with the current practice's items; if the fetch throws before
        /// Clear, the previous list stays.
        /// </summary>
        public void RefreshRemoteSettings()
            {
            try
                {
                WebService.Service service = App.WebService.Service.GetService("V3");
                PracticeSettingItem[] searchResults = App.WebService.Service.GetPracticeClientV3().GetPracticeSettingItems(service.PracticeId);
                RemoteSettings.Clear();
                RemoteSettings.AddRange(searchResults);
                }
            catch (Exception ex)
                {
                ExtractCore.Utility.Logger.LogError("Exception downloading remote settings");
                ExtractCore.Utility.Logger.LogError(ex.ToString());
                }
            }

        /// <summary>
        /// Same fetch as RefreshRemoteSettings, but it also returns the items as a new list; any
        /// exception returns an empty list without logging.
        /// </summary>
        public List<PracticeSettingItem> GetPracticeSettings()
            {
            try
                {
                WebService.Service service = App.WebService.Service.GetService("V3");
                PracticeSettingItem[] searchResults = App.WebService.Service.GetPracticeClientV3().GetPracticeSettingItems(service.PracticeId);
                RemoteSettings.Clear();
                RemoteSettings.AddRange(searchResults);
                return searchResults.ToList();
                }
            catch
                {
                return new List<PracticeSettingItem>();
                }
            }

        /// <summary>
        /// Fetches settings for the practice id built from a Web clinical system and the given cdb,
        /// then overwrites RemoteSettings, so TryGetRemoteSettingsValue afterwards answers for that
        /// cdb.
        /// </summary>
        public List<PracticeSettingItem> GetPracticeSettingsForCDB(string cdb)
        {
            try
            {
                string identifierString = WebService.Service.MakePracticeId(Config.ClinicalSystemType.Web, cdb);
                PracticeSettingItem[] searchResults = App.WebService.Service.GetPracticeClientV3().GetPracticeSettingItems(identifierString);
                RemoteSettings.Clear();
                RemoteSettings.AddRange(searchResults);
                return searchResults.ToList();
            }
            catch
            {
                return new List<PracticeSettingItem>();
            }
        }

        public void ClearNotificationQueue()
            {
            _notificationQueue.Clear();
            }

        /// <summary>
        /// Returns the notifications that should fire now without showing or recording them, so
        /// throttling starts only once the caller passes each shown event to UpdateDisplayed.
        /// </summary>
        public List<NotificationEvent> DisplayNotifications(WebService.RequestList requestList)
            {
            List<NotificationEvent> events = new List<NotificationEvent>();
            if (!_enableNotifications)
                {
                RLog.Debug("Skipping notifications due to disabled");
                return events;
                }
            if (requestList == null || !requestList.Any())
                {
                RLog.Debug("Skipping notifications due to no inbox requests");
                return events;
                }

            foreach (Notification notification in _notifications.Values)
                {
                NotificationEvent notificationEvent = new NotificationEvent();
                notificationEvent.Notification = notification;
                bool notify = false;

                TimeSpan mintime = TimeSpan.FromHours(notification.MinimumTime);
                TimeSpan intv = TimeSpan.FromMinutes(notification.DisplayInterval);
                bool untilExpiry = false;
                // MinValue is only a placeholder; the expiry comparison reads it only when
                // untilExpiry is true, and in that case the value has been replaced.
                TimeSpan hrsTillExpiry = TimeSpan.MinValue;

                if (notification.TimeUntilExpiry > 0)
                    {
                    hrsTillExpiry = TimeSpan.FromHours(notification.TimeUntilExpiry);
                    untilExpiry = true;
                    }

                // A notification shown less than DisplayInterval minutes ago is skipped with no
                // event; with an interval of 60, a display 20 minutes ago skips it.
                if (_notificationLastDisplayed.ContainsKey(notification.Id))
                    {
                    TimeSpan sl = DateTime.Now.Subtract(_notificationLastDisplayed[notification.Id]);
                    if (sl < intv)
                        {
                        ExtractCore.Utility.RLog.Debug(string.Format("Skipping notification [{0}] due to timespan {1} < {2} (mins)", notification.Id, sl.Minutes, intv.Minutes));
                        continue;
                        }
                    }

                foreach (WebService.Request req in requestList)
                    {
                    // Requests in these four states are ignored entirely, counts included.
                    if (req.StateEnum != WebService.Request.States.Retracted &&
                        req.StateEnum != WebService.Request.States.DeliveredToThirdParty &&
                        req.StateEnum != WebService.Request.States.Completed &&
                        req.StateEnum != WebService.Request.States.Rejected)
                        {
                        notificationEvent.TotalRequestCount++;

                        // check if request state matches
                        if (notification.RequestStates.Contains((int)req.StateEnum))
                            {
                            DateTime dateState = DateTime.MinValue;
                            // Only these four states carry a date; any other listed state keeps
                            // DateTime.MinValue and can match only through the expiry branch.
                            switch (req.StateEnum)
                                {
                                case WebService.Request.States.DeliveredToPractice:
                                    dateState = req.DateDeliveredToPractice;
                                    break;
                                case WebService.Request.States.Created:
                                    dateState = req.DateCreated;
                                    break;
                                case WebService.Request.States.Accepted:
                                    dateState = req.DateAccepted;
                                    break;
                                case WebService.Request.States.ReadyToSign:
                                    dateState = req.DateReadyToSign;
                                    break;
                                }
                            // check if the minimum time has passed since the state date
                            if ((DateTime.Now.Subtract(dateState) > mintime) && dateState != DateTime.MinValue)
                                {
                                notificationEvent.MatchingRequests.Add(req);
                                }
                            else if (untilExpiry && req.DateToExpire > DateTime.Now && req.DateToExpire.Subtract(DateTime.Now) < hrsTillExpiry)
                                {
                                notificationEvent.MatchingRequests.Add(req);
                                }
                            }
                        }
                    }

                // A MinimumRequestCount of 0 lets the event through with no matches, and a queued
                // id is suppressed even when enough requests match.
                if (notificationEvent.MatchingRequests.Count() >= notification.MinimumRequestCount && !_notificationQueue.Contains(notification.Id))
                    {
                    notify = true;
                    }
                if (notify)
                    {
                    events.Add(notificationEvent);
                    }
                }
            return events;
            }
		}
    }
