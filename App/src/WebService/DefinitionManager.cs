/*
 * Keeps an in-memory catalog of report definitions and their tiles, filled by Load from an index
 * XML fetched from the configured server (or read from a local file in demo mode), and offers
 * filtered views of it. The lists are static and shared by every caller, so the query methods only
 * see what the last successful Load put there plus any definitions added by full loads; Load must
 * run first. LoadDefinition attaches a catalog entry to a Request or InteractiveReport by matching
 * URLs. LoadFullDefinition then downloads and parses that definition's own XML through
 * DownloadManager and adds it to the catalog if its URL is new. IsSupported decides, from a
 * comma-separated allow/deny prefix list, whether a definition applies to the running version.
 */
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace App.WebService
{
    /// <summary>
    /// Provides methods for requesting and processing report definition indicies and definition files
    /// </summary>
    public class DefinitionManager
    {
        /// <summary>
        /// Catalog in index document order; Load clears and refills it, and the LoadFullDefinition
        /// overloads may append to it.
        /// </summary>
        private static List<ReportDefinition> iReportList = new List<ReportDefinition>();
        /// <summary>
        /// One tile per definition that has a Tile node; each tile holds a reference to its
        /// ReportDefinition in iReportList.
        /// </summary>
        private static List<ReportDefinitionTile> iTileList = new List<ReportDefinitionTile>();
        private static List<string> iReportTypeList = null;
        /// <summary>
        /// Base folder combined with the relative demo index path in Load.
        /// </summary>
        private static string iDemoBaseDirectory = String.Empty;
        /// <summary>
        /// Set only after a whole index has been processed, so repeated Load calls return at once
        /// unless forced.
        /// </summary>
        private static bool iLoaded = false;
        /// <summary>
        /// The definition whose Url matches the index's SarUrl; Load only assigns it on a match and
        /// never resets it.
        /// </summary>
        private static ReportDefinition iSarDefinition;

        #region Public Methods

        /// <summary>
        /// Returns false for a null request, a request without a definition, or when no SAR
        /// definition is known; otherwise compares URLs with case-sensitive ==.
        /// </summary>
        public static bool IsSarDefinition(Request r)
        {
            if (r == null)
                return false;
            if (r.Definition == null)
                return false;
            if (iSarDefinition == null)
                return false;

            return r.Definition.DefinitionXmlUrl == iSarDefinition.DefinitionXmlUrl;
        }

        public static ReportDefinition GetSarDefinition()
        {
            return iSarDefinition;
        }

        /// <summary>
        /// Case-insensitive URL match; returns the first hit in index order, or null.
        /// </summary>
        public static ReportDefinition GetDefinitionByUrl(string url)
        {
            var def = iReportList.Where(d => d.DefinitionXmlUrl.Equals(url, StringComparison.InvariantCultureIgnoreCase));
            if (def.Any())
                return def.First();
            return null;
        }

        public static ReportDefinition GetDefinition(CreateRequestType reportType)
        {
            return GetSarDefinition();
        }

        /// <summary>
        /// IsSupported here reflects the version check made for the running client during Load.
        /// </summary>
        public static IEnumerable<ReportDefinition> GetManualDefinitions()
        {
            return iReportList.Where(x => x.IsSupported && x.IsManualReport);
        }

        public static IEnumerable<ReportDefinition> GetEgprDefinitions()
        {
            return iReportList.Where(x => x.IsSupported && x.IsEgprReport);
        }

        public static List<string> GetFilterTypes()
        {
            if (iReportTypeList == null)
            {
                // Built on first call and cached; the sorted list of distinct non-empty filter
                // types is rebuilt only after Load reloads the index.
                iReportTypeList = iReportList.Where(a => !string.IsNullOrEmpty(a.FilterType)).Select(a => a.FilterType).Distinct().ToList();
                iReportTypeList.Sort();
            }
            return iReportTypeList;
        }

        public static IEnumerable<ReportDefinition> GetDefinitions()
        {
            return iReportList;
        }

        public static IEnumerable<ReportDefinition> GetInteractiveDefinitions()
        {
            return iReportList.Where(x => x.IsSupported && x.IsInteractive);
        }

        public static IEnumerable<ReportDefinition> GetPatientOnlineDefinitions()
        {
            return iReportList.Where(x => x.IsSupported && x.IsPolReport);
        }

        /// <summary>
        /// Exact, case-sensitive match on the definition's Type; the first matching tile in index
        /// order wins, null if none.
        /// </summary>
        public static ReportDefinitionTile CheckReportTilePath(string path)
        {
            foreach (var tile in iTileList)
                if (tile.Definition.Type == path)
                    return tile;
            return null;
        }

        /// <summary>
        /// A tile is drawn if the index marks it visible, or if Functionality allows its report
        /// type even when it is hidden.
        /// </summary>
        public static IEnumerable<ReportDefinitionTile> GetDrawableTiles()
        {
            return iTileList.Where(tile => tile.Visible || Functionality.ReportAllowed(tile.Definition.Type));
        }

        public static IEnumerable<ReportDefinitionTile> GetReportTiles()
        {
            return iTileList;
        }

        /// <summary>
        /// Returns success without any work once loaded, unless aForce is set.
        /// </summary>
        public static Status Load(bool aForce = false)
        {
            Status ret = Status.SuccessStatus();

            if (iLoaded && !aForce)
                return ret;

            // Round-trips ProductVersion through Version, so each part is a plain integer; for
            // example "01.2" becomes "1.2". This string is used both in the URL and in the support
            // checks.
            string version = Version.Parse(Application.ProductVersion).ToString();

            // Both settings default to empty when missing for the current practice.
            string tripServer = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "");
            string pid = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripPracticeId, "");
            // Generate definition to download
            string customIndex = ResourceManager.GetResourceString("definition_index", "");
            // With server "srv/" and no custom index, the trailing slash is trimmed, giving
            // "srv/definitions/index.xml?pid=P&ver=V"; a custom index replaces only the file name
            // and is not escaped.
            string urlToDownload = "";
            if (string.IsNullOrEmpty(customIndex))
                urlToDownload = string.Format("{0}/definitions/index.xml?pid={1}&ver={2}", tripServer.TrimEnd('/'), Uri.EscapeDataString(pid), Uri.EscapeDataString(version));
            else
                urlToDownload = string.Format("{0}/definitions/{3}?pid={1}&ver={2}", tripServer.TrimEnd('/'), Uri.EscapeDataString(pid), Uri.EscapeDataString(version), customIndex);

            // Demo mode replaces the whole URL with a relative path and drops the query string.
            if (DemoPracticeService.UsingDemoService)
                urlToDownload = @"definitions\index.xml";

            // Download
            try
            {
                string data;

                if (DemoPracticeService.UsingDemoService)
                    data = System.IO.File.ReadAllText(System.IO.Path.Combine(iDemoBaseDirectory, urlToDownload));
                else
                    data = new GZipWebClient().DownloadString(urlToDownload);

                // The XML is parsed before the lists are cleared, so a download or parse failure
                // leaves the previous catalog in place.
                var _xml = new XmlDocument();
                _xml.LoadXml(data);

                iReportList.Clear();
                iTileList.Clear();
                iReportTypeList = null;

                // Takes the first SarUrl element anywhere in the document; without one, sarUrl
                // stays empty.
                var xpath = "//SarUrl";
                string sarUrl = "";
                var xn = _xml.SelectSingleNode(xpath);
                if (xn != null)
                    sarUrl = xn.InnerXml;

                // Iterate, build list
                xpath = "//Definition";
                var xnl = _xml.SelectNodes(xpath);
                foreach (XmlNode xnReport in xnl)
                {
                    var report = new ReportDefinition()
                    {
                        RawType = xnReport.GetSafeText("Name", ""),
                        DefinitionXmlUrl = xnReport.GetSafeText("Url", ""),
                        DefinitionXmlAltUrl = xnReport.GetSafeText("AltUrl", ""),
                        Logo = xnReport.GetSafeText("Logo", ""),
                        Description = xnReport.GetSafeText("Description", ""),
                        SupportedClientVersions = xnReport.GetSafeText("SupportedClientVersions", ""),
                    };
                    // Support is worked out once here against the running version, not on each
                    // query.
                    report.IsSupported = IsSupported(report.SupportedClientVersions, version);
                    report.IsManualReport = xnReport.GetSafeBool("IsManualReport", false);
                    report.IsPolReport = xnReport.GetSafeBool("IsPolReport", false);
                    report.IsEgprReport = xnReport.GetSafeBool("IsEgprReport", false);
                    report.IsInteractive = xnReport.GetSafeBool("IsInteractiveReport", false);
                    report.IsPremium = xnReport.GetSafeBool("IsPremium", false);
                    report.FilterType = xnReport.GetSafeText("FilterType", "");
                    // Prepayment is on unless the index turns it off, unlike the other flags,
                    // which default to false.
                    report.EnablePrepayment = xnReport.GetSafeBool("EnablePrepayment", true);
                    report.DisablePayment = xnReport.GetSafeBool("DisablePayment", false);
                    report.ListType = xnReport.GetSafeText("ListType", "");

                    // If several definitions match the SAR URL, the last one in the index wins.
                    if (report.DefinitionXmlUrl.Equals(sarUrl, StringComparison.InvariantCultureIgnoreCase))
                        iSarDefinition = report;

                    // Only the first Tile child is read; its background colour is fixed rather
                    // than taken from the XML.
                    if (xnReport.HasNode("Tile"))
                    {
                        var xnTile = xnReport.SelectSingleNode("Tile");

                        var tile = new ReportDefinitionTile()
                        {
                            Title = xnTile.GetSafeText("Title", ""),
                            Description = xnTile.GetSafeText("Description", ""),
                            ImageBase64 = xnTile.GetSafeText("ImageBase64", ""),
                            BackgroundColor = System.Drawing.Color.Green,
                            Enabled = xnTile.GetSafeBool("Enabled", false),
                            Visible = xnTile.GetSafeBool("Visible", false),
                            Definition = report,
                        };

                        // Tiles and reports are added to lists that were cleared once the index
                        // parsed, and iReportTypeList is rebuilt on its next call.
                        iTileList.Add(tile);
                    }

                    iReportList.Add(report);
                }

                iLoaded = true;
            }
            catch (Exception ex)
            {
                // On failure the exception is wrapped and the attempted URL is added to the
                // details; iLoaded keeps its previous value.
                ret = new StatusApp(Status.Results.Failure, StatusApp.Codes.DefinitionList_Failure_UnableToDownload).Wrap(new Status(ex));
                ret.Details.Add(urlToDownload);
            }

            return ret;
        }

        public static bool IsSupported(string aAllowList, string aAppVersion)
        {
            if (String.IsNullOrWhiteSpace(aAllowList))
                return true;

            //Break out the list of allowed stuff
            var allowedArray = aAllowList.Split(',');
            // Trimming lets entries such as " -5.1" after a comma be recognised as denies.
            for (int i = 0; i < allowedArray.Length; i++)
                allowedArray[i] = allowedArray[i].Trim();

            bool ret = false;
            //Enable things according to the list
            foreach (var s in allowedArray.Where(x => !x.StartsWith("-")))
            {
                if (aAppVersion.StartsWith(s.Trim('+')))
                {
                    ret = true;
                    break;
                }
            }

            //If we still don't have, its not supported
            if (!ret)
                return false;

            foreach (var s in allowedArray.Where(x => x.StartsWith("-")))
            {
                if (aAppVersion.StartsWith(s.Trim('-')))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// A request that already has a Definition succeeds without any check; otherwise the first
        /// case-insensitive URL match in the catalog is attached.
        /// </summary>
        public static Status LoadDefinition(Request aRequest, bool aForceDownloadIfMissing = false)
        {
            if (aRequest.Definition == null)
            {
                RLog.Debug("Request missing definition, attempting to connect up to index");
                var defs = iReportList.Where(x => x.DefinitionXmlUrl.Equals(aRequest.DefinitionUrl, StringComparison.InvariantCultureIgnoreCase));
                if (!defs.Any())
                {
                    RLog.Debug("Unable to find any requests with definition url: " + aRequest.DefinitionUrl);
                    // Forcing falls through to a full download, which calls back into this
                    // overload without forcing, so the two cannot loop.
                    if (aForceDownloadIfMissing)
                        return LoadFullDefinition(aRequest);
                    else
                        return new StatusApp(Status.Results.Error, StatusApp.Codes.Definition_Failure_UnableToDownload).AddDetail(aRequest.DefinitionUrl);
                }
                aRequest.Definition = defs.First();
            }
            return Status.SuccessStatus();
        }

        /// <summary>
        /// Hands the raw XML to DownloadManager under the given URL.
        /// </summary>
        public static void LoadFromXml(string url, string xml)
        {
            DownloadManager.LoadFile(url, xml);
        }

        /// <summary>
        /// Already fully loaded definitions return at once. Otherwise the XML is fetched, with the
        /// alternate URL passed to DownloadManager, and parsed into this same object.
        /// </summary>
        public static Status LoadFullDefinition(ReportDefinition definition)
        {
            if (definition.IsFullyLoaded())
                return Status.SuccessStatus();

            string data;
            Status downloadStatus = DownloadManager.GetFile(definition.DefinitionXmlUrl, out data, DownloadManager.FileType.Other, definition.DefinitionXmlAltUrl);
            if (!downloadStatus.IsSuccess())
                return new StatusApp(Status.Results.Error, StatusApp.Codes.Definition_Failure_UnableToDownload).Wrap(downloadStatus);

            definition.LoadFromXml(data);
            // Adds to the catalog only when no entry has the same URL, compared case-sensitively
            // here.
            if (!iReportList.Any(r => r.DefinitionXmlUrl == definition.DefinitionXmlUrl))
                iReportList.Add(definition);

            // Reaching this point means the download succeeded, so its status is returned as the
            // overall result.
            return downloadStatus;
        }

        [LogData("LoadFullDefinition")]
        public static Status LoadFullDefinition(Request aRequest)
        {
            LoadDefinition(aRequest);
            if (aRequest.Definition != null && aRequest.Definition.IsFullyLoaded())
            {
                RLog.Debug("Definition already loaded, skipping");
                return Status.SuccessStatus();
            }

            if (aRequest.Definition == null)
            {
                aRequest.Definition = new ReportDefinition();
                aRequest.Definition.DefinitionXmlUrl = aRequest.DefinitionUrl;
            }
            // Requests without a URL fall back to "smartreport.xml" for the download.
            if (string.IsNullOrEmpty(aRequest.DefinitionUrl))
                aRequest.DefinitionUrl = "smartreport.xml";

            string data;
            Status downloadStatus = DownloadManager.GetFile(aRequest.DefinitionUrl, out data, DownloadManager.FileType.Other, aRequest.Definition.DefinitionXmlAltUrl);
            if (!downloadStatus.IsSuccess())
                return new StatusApp(Status.Results.Error, StatusApp.Codes.Definition_Failure_UnableToDownload).Wrap(downloadStatus);

            aRequest.Definition.LoadFromXml(data);
            if (!iReportList.Any(r => r.DefinitionXmlUrl == aRequest.Definition.DefinitionXmlUrl))
                iReportList.Add(aRequest.Definition);

            return downloadStatus;
        }

        /// <summary>
        /// Unlike the Request overload, this needs exactly one match, so duplicate URLs in the
        /// catalog count as not found.
        /// </summary>
        public static Status LoadDefinition(Reports.InteractiveReport aRequest, bool aForceDownloadIfMissing = false)
        {
            if (aRequest.Definition == null)
            {
                var defs = iReportList.Where(x => x.DefinitionXmlUrl.Equals(aRequest.DefinitionUrl, StringComparison.InvariantCultureIgnoreCase));
                if (defs.Count() != 1)
                {
                    if (aForceDownloadIfMissing)
                        return LoadFullDefinition(aRequest);
                    else
                        return new StatusApp(Status.Results.Error, StatusApp.Codes.Definition_Failure_UnableToDownload).AddDetail(aRequest.DefinitionUrl);
                }
                aRequest.Definition = defs.First();
            }
            return Status.SuccessStatus();
        }

        /// <summary>
        /// Same flow as the Request overload. When the report has no URL it first borrows the
        /// definition's URL, and only uses "smartreport.xml" if that is empty too.
        /// </summary>
        public static Status LoadFullDefinition(Reports.InteractiveReport report)
        {
            LoadDefinition(report);
            if (report.Definition != null && report.Definition.IsFullyLoaded())
                return Status.SuccessStatus();

            if (report.Definition == null)
            {
                report.Definition = new ReportDefinition();
                report.Definition.DefinitionXmlUrl = report.DefinitionUrl;
            }
            if (string.IsNullOrEmpty(report.DefinitionUrl))
            {
                if (!String.IsNullOrEmpty(report.Definition.DefinitionXmlUrl))
                    report.DefinitionUrl = report.Definition.DefinitionXmlUrl;
                else
                    report.DefinitionUrl = "smartreport.xml";
            }

            string data;
            Status downloadStatus = DownloadManager.GetFile(report.DefinitionUrl, out data, DownloadManager.FileType.Other, report.Definition.DefinitionXmlAltUrl);
            if (!downloadStatus.IsSuccess())
                return new StatusApp(Status.Results.Error, StatusApp.Codes.Definition_Failure_UnableToDownload).Wrap(downloadStatus);

            report.Definition.LoadFromXml(data);
            if (!iReportList.Any(r => r.DefinitionXmlUrl == report.Definition.DefinitionXmlUrl))
                iReportList.Add(report.Definition);

            return downloadStatus;
        }
        #endregion
    }
}
