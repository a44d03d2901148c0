/*
 * Fetches XSLT and definition files from, in order, a local override folder, an in-memory cache,
 * an alternative URL, a demo directory or the configured trip server, and keeps text results in a
 * static dictionary keyed by the requested name. The string GetFile walks those sources in that
 * order and writes demo or server results back into the cache; the byte GetFile downloads directly
 * with no caching. LoadFile seeds entries that Clear keeps, while Clear drops every other entry
 * and re-registers the four predefined XSLT names with empty data, so the next GetXslt fetches
 * them again. All of this state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ExtractCore.Utility;
using System.Text;
using System.Xml.Schema;

namespace App
{
    public class DownloadManager
    {
        /// <summary>
        /// Values are used as indexes into iXsltPredefined, so the member order must match that
        /// array's order.
        /// </summary>
        public enum XsltType
        {
            SarFull,
            SarHeader,
            SarHtmlOnly,
            GprFull,
        }

        public enum FileType
        {
            Xslt,
            Other
        }

        /// <summary>
        /// Indexed by casting an XsltType to int; e.g. XsltType.SarHtmlOnly is 2 and maps to
        /// "SarHtmlOnly.xsl", so a new type needs its file name at the same position.
        /// </summary>
        static string[] iXsltPredefined = 
        {
            "SarFull.xsl",
            "SarHeader.xsl",
            "SarHtmlOnly.xsl",
            "Gpr.xsl",
        };

        /// <summary>
        /// One cache entry: iUrlStem is the name appended to the server or local path, iData is the
        /// cached text (empty means not fetched yet), and iPersistent marks entries that Clear must
        /// keep.
        /// </summary>
        struct FileData
        {
            public string iUrlStem;
            public string iData;
            public bool iPersistent;
        }

        /// <summary>
        /// Starts with the four predefined XSLT names, each non-persistent with empty data, so the
        /// first request for each goes past the cache to a real source.
        /// </summary>
        static Dictionary<string, FileData> iDownloadedFiles = new Dictionary<string, FileData>
        {
            {iXsltPredefined[(int)XsltType.SarFull], new FileData{iUrlStem = iXsltPredefined[(int)XsltType.SarFull], iData = "", iPersistent = false}},
            {iXsltPredefined[(int)XsltType.SarHeader], new FileData{iUrlStem = iXsltPredefined[(int)XsltType.SarHeader], iData = "", iPersistent = false}},
            {iXsltPredefined[(int)XsltType.SarHtmlOnly], new FileData{iUrlStem = iXsltPredefined[(int)XsltType.SarHtmlOnly], iData = "", iPersistent = false}},
            {iXsltPredefined[(int)XsltType.GprFull], new FileData{iUrlStem = iXsltPredefined[(int)XsltType.GprFull], iData = "", iPersistent = false}},
        };

        /// <summary>
        /// Returns only the file name; GetFile adds the server or local path.
        /// </summary>
        public static string GetPredefinedUrl(XsltType aType)
        {
            return iXsltPredefined[(int)aType];
        }
        
        /// <summary>
        /// Used by tools to keep generated xslt in memory
        /// </summary>
        /// <param name="name">Name of file to hold the data</param>
        /// <param name="data">Data to be stored in the file</param>
        public static void LoadFile(string name, string data)
        {
            var f = new FileData { iUrlStem = name, iData = data, iPersistent = true };

            // A name already present is left unchanged, so a second LoadFile for the same name, or
            // for a predefined XSLT name, has no effect.
            if (!iDownloadedFiles.ContainsKey(name))
            {
                iDownloadedFiles.Add(name, f);
            }
        }

        /// <summary>
        /// Downloads a file from the iScrape web service (xslt or definitions sub folder).
        /// </summary>
        /// <param name="dataUrl">Path+Filename to a definition file (dataUrl if a dealer key has, or queried from websvc)</param>
        /// <param name="outputData">Downloaded data</param>
        /// <param name="dataType">File type (i.e. Xslt)</param>
        /// <returns>Status indication the result of the actions performed by this method</returns>
        [LogData("GetFile")]
        public static Status GetFile(string dataUrl, out byte[] outputData, FileType dataType)
        {
            // Callers get an empty array rather than null on failure, and also in demo mode, where
            // nothing is downloaded yet success is returned.
            outputData = new byte[0];
            string url = "";

            try
            {
                if (!WebService.DemoPracticeService.UsingDemoService)
                {
                    var suffix = ResourceManager.GetResourceString("definition_dir_suffix");
                    // A trailing slash on the configured server is trimmed so the joined path has
                    // a single separator.
                    var configUrl = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/');
                    var webService = new WebService.GZipWebClient();
                    if (dataType == FileType.Xslt)
                    {
                        // url is set before the download so the catch block can log which address
                        // failed.
                        url = configUrl + "/xslt" + suffix + "/" + dataUrl;
                        outputData = webService.DownloadData(configUrl + "/xslt" + suffix + "/" + dataUrl);
                    }
                    else
                    {
                        url = configUrl + "/definitions" + suffix + "/" + dataUrl;
                        outputData = webService.DownloadData(configUrl + "/definitions" + suffix + "/" + dataUrl);
                    }
                }

                return Status.SuccessStatus();
            }
            catch (Exception ex)
            {
                RLog.Debug("Failed to get: " + url);
                RLog.Log(ex.ToString());

                return new Status(ex);
            }
        }

        /// <summary>
        /// Sources are tried in order: a file under the user's application data folder, the cached
        /// text, altDataUrl, then the demo directory or the trip server; a failed altDataUrl
        /// download is swallowed and falls through to the next source.
        /// </summary>
        public static Status GetFile(string dataUrl, out string outputData, FileType dataType, string altDataUrl = "")
        {
            outputData = "";

            FileData f;

            // Unknown names get a fresh non-persistent entry so later writes by key find it.
            if (!iDownloadedFiles.ContainsKey(dataUrl))
            {
                // FileData is a struct, so values set on f later reach the dictionary only where
                // f is explicitly written back.
                f = new FileData { iUrlStem = dataUrl, iData = "" };
                iDownloadedFiles.Add(dataUrl, f);
            }
            else
            {
                f = iDownloadedFiles[dataUrl];
            }

            // A file here takes precedence over every other source and is read on each call
            // without being cached.
            string localFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Config.AppDataDirectory + f.iUrlStem;
            string url, definitionSuffix;

            try
            {
                if (File.Exists(localFile))
                {
                    outputData = File.ReadAllText(localFile);

                    return new Status(Status.Results.Success, Status.Codes.Success);
                }
            }
            catch (Exception ex)
            {
                var status = new StatusApp(Status.Results.Failure, StatusApp.Codes.Xslt_Failure_UnableToLoadFromFile).Wrap(new Status(ex));
                status.Details.Add(localFile);
                return status;
            }


            // Cached text is used only when non-empty, so an entry holding empty data always leads
            // to a fresh fetch.
            if (f.iData.Length > 0)
            {
                outputData = f.iData;

                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            if (!string.IsNullOrEmpty(altDataUrl))
            {
                try
                {
                    var webService = new WebService.GZipWebClient();
                    f.iData = webService.DownloadString(altDataUrl);

                    outputData = f.iData;

                    return new Status(Status.Results.Success, Status.Codes.Success);
                }
                catch (Exception)
                {
                }
            }

            // With no suffix the path is server/Xslt/name; a suffix goes between folder and name,
            // e.g. TripServer "srv/" and suffix "_v2" give "srv/Xslt_v2/Gpr.xsl".
            definitionSuffix = ResourceManager.GetResourceString("definition_dir_suffix");
            if (string.IsNullOrEmpty(definitionSuffix))
        	{
                if (dataType == FileType.Xslt)
                {
                    url = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/Xslt/" + f.iUrlStem;
                }
                else
                {
                    url = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/definitions/" + f.iUrlStem;
                }
        	}
        	else
        	{
                if (dataType == FileType.Xslt)
                {
                    url = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/Xslt" + definitionSuffix + "/" + f.iUrlStem;
                }
                else
                {
                    url = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.TripServer, "").TrimEnd('/') + "/definitions" + definitionSuffix + "/" + f.iUrlStem;
                }
        	}

            // In demo mode the server URL built above is discarded and the same folder layout is
            // read from the Remote subfolder of the demo base directory.
            if (WebService.DemoPracticeService.UsingDemoService)
            {
                if (dataType == FileType.Xslt)
                {
                    url = Path.Combine(WebService.DemoPracticeService.DemoBaseDirectory, "Remote", "Xslt", f.iUrlStem);
                }
                else
                {
                    url = Path.Combine(WebService.DemoPracticeService.DemoBaseDirectory, "Remote", "definitions", f.iUrlStem);
                }

                try
                {
                    outputData = File.ReadAllText(url);
                }
                catch (Exception ex)
                {
                    var status = new StatusApp(Status.Results.Failure, StatusApp.Codes.Xslt_Failure_UnableToLoadFromFile).Wrap(new Status(ex));
                    status.Details.Add(url);
                    return status;
                }
                // Writing the copy back into the dictionary is what makes the new data visible to
                // later calls.
                f.iData = outputData;
                iDownloadedFiles[dataUrl] = f;

                return new Status(Status.Results.Success, Status.Codes.Success);
            }

            try
            {
                var webService = new WebService.GZipWebClient();
                f.iData = webService.DownloadString(url);
                iDownloadedFiles[dataUrl] = f;

                outputData = f.iData;
            }
            catch (Exception ex)
            {
                // The failure status carries the attempted URL in Details.
                var status = new StatusApp(Status.Results.Failure, StatusApp.Codes.Xslt_Failure_UnableToDownload).Wrap(new Status(ex));
                status.Details.Add(url);
                return status;
            }
            
            return new Status(Status.Results.Success, Status.Codes.Success);
        }

        /// <summary>
        /// Always passes an empty alternative URL, so predefined XSLT comes from the local file,
        /// cache, demo folder or server.
        /// </summary>
        public static Status GetXslt(XsltType aType, out string aXml)
        {
            return GetFile(iXsltPredefined[(int)aType], out aXml, FileType.Xslt, "");
        }

        public static void Clear()
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            List<string> keysToRemove = new List<string>();

            foreach (var kvp in iDownloadedFiles)
            {
                if (kvp.Value.iPersistent == false)
                    keysToRemove.Add(kvp.Key);
            }

            foreach (var key in keysToRemove)
            {
                iDownloadedFiles.Remove(key);
            }

            // Predefined entries are never persistent, so all of them were just removed and Add
            // hits no duplicate key.
            for (int index = 0; index < iXsltPredefined.Length; ++index)
            {
                iDownloadedFiles.Add(iXsltPredefined[index], new FileData { iUrlStem = iXsltPredefined[index], iData = string.Empty, iPersistent = false });  
            }
        }
    }
}
