/*
 * Checks a web service for a newer release of the application and launches an installer that is
 * expected to be already saved at DOWNLOAD_FNAME. A caller builds an Updater with the service URL,
 * clinical system and practice ID, uses CanCheckForUpdate as a gate, then calls CheckForUpdate,
 * which fetches and deserialises an XML VersionResponse. When that response carries a Release,
 * RunInstaller verifies the file's SHA-256 against Release.Checksum, starts the installer and
 * exits the application. If the start throws, RunInstallerFallback relaunches the installer from a
 * folder under the application base directory. CleanupInstallers removes leftovers, and the static
 * path fields are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using App.WebService;
using ExtractCore.Utility;
using Microsoft.Win32;
using Exception = System.Exception;

namespace App.WebService
{
    /// <summary>
    /// Client object for communicating with Trip Update web service. Handles
    /// checking and downloading update.
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Per-user local application data folder with a trailing backslash; the other paths are
        /// built by plain string concatenation, so that separator must stay.
        /// </summary>
        public static readonly string DOWNLOAD_DIR = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Niche\\";
        /// <summary>
        /// Single fixed location for the installer: RunInstaller checks it, GetUpdaterSha256Hash
        /// hashes it and CleanupInstallers deletes it.
        /// </summary>
        public static readonly string DOWNLOAD_FNAME = DOWNLOAD_DIR + "iGPR-Next.exe";
        public static readonly string DOWNLOAD_PREV_FOLDER = DOWNLOAD_DIR + "iGPR-Prev";
        /// <summary>
        /// Empty until RunInstallerFallback assigns a path under the application base directory;
        /// being static, the value is kept across Updater instances.
        /// </summary>
        public static string DOWNLOAD_FALLBACK_FNAME = "";
        public static string DOWNLOAD_FALLBACK_PREV_FOLDER = "";
        public static string DOWNLOAD_FALLBACK_SWITCH_FNAME = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Niche\\iGPR\\fallback.txt";

        /// <summary>
        /// Available update states
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Member names must match the service's Code text exactly, because CodeState parses
            /// Code with the case-sensitive Enum.TryParse.
            /// </summary>
            UpToDate,
            Outdated,
            TooNew,
            Invalid
        }

        /// <summary>
        /// XmlSerializer matches these element names case-sensitively, so they must match the
        /// service's XML exactly or the fields stay at their defaults.
        /// </summary>
        [XmlRoot(ElementName = "Release")]
        public class Release
        {
            [XmlElement(ElementName = "ChangeLog")]
            public string ChangeLog { get; set; }
            [XmlElement(ElementName = "ClinicalSystem")]
            public string ClinicalSystem { get; set; }
            [XmlElement(ElementName = "Checksum")]
            public string Checksum { get; set; }
            [XmlElement(ElementName = "Critical")]
            public bool Critical { get; set; }
            /// <summary>
            /// A List combined with XmlElement collects every repeated URL element directly under
            /// Release, with no wrapping list element.
            /// </summary>
            [XmlElement(ElementName = "URL")]
            public List<string> URL { get; set; }
            [XmlElement(ElementName = "Version")]
            public string Version { get; set; }
        }

        [XmlRoot(ElementName = "VersionResponse")]
        public class VersionResponse
        {
            [XmlElement(ElementName = "Code")]
            public string Code { get; set; }
            [XmlElement(ElementName = "Error")]
            public string Error { get; set; }
            [XmlElement(ElementName = "Release")]
            public Release Release { get; set; }

            /// <summary>
            /// Ease-of-use property for getting state from response body
            /// </summary>
            public State CodeState
            {
                get
                {
                    State s;
                    // Null, empty or unknown text gives Invalid. Enum.TryParse also accepts
                    // numeric text, so "1" yields Outdated.
                    if (!Enum.TryParse(Code, out s))
                    {
                        return State.Invalid;
                    }

                    return s;
                }
            }
        }

        /// <summary>
        /// URL for Version check
        /// </summary>
        private string TripUrl { get; set; }

        /// <summary>
        /// Clinical system this is being checked from
        /// </summary>
        private string ClinicalSystem { get; set; }

        /// <summary>
        /// Practice code
        /// </summary>
        private string PracticeId { get; set; }

        private bool UseFallback { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aTripUrl">Url where the Trip SVC is running</param>
        /// <param name="aClinicalSystem">Name of clinical system run as part of User-Agent</param>
        /// <param name="aPracticeId">Practice ID</param>
        public Updater(string aTripUrl, string aClinicalSystem, string aPracticeId)
        {
            // Values are stored as given; CanCheckForUpdate is what rejects a null or empty one.
            this.TripUrl = aTripUrl;
            this.ClinicalSystem = aClinicalSystem;
            this.PracticeId = aPracticeId;
        }

        /// <summary>
        /// Removes the previous installer and the previous installation folder. A failure to create
        /// the folder is ignored, but each delete failure returns an error Status at once, so if
        /// the file delete fails the folder delete is not attempted.
        /// </summary>
        public Status CleanupInstallers()
        {
            Status s = Status.SuccessStatus();

            // Make temp directory for downloads.
            try
            {
                if (!Directory.Exists(DOWNLOAD_DIR))
                {
                    Directory.CreateDirectory(DOWNLOAD_DIR);
                }
            }
            catch (Exception)
            {
                // No handling here. this operation would not prevent iGPR from working.
            }
            // Cleanup old download files
            try
            {
                if (File.Exists(DOWNLOAD_FNAME))
                {
                    File.Delete(DOWNLOAD_FNAME);
                    RLog.Log("Deleted old installer at: " + DOWNLOAD_FNAME);
                }
            }
            catch (Exception e)
            {
                return new Status(e)
                    .AddDetail("Failed to delete update installer file")
                    .AddDetail(DOWNLOAD_FNAME);
            }
            try
            {
                if (Directory.Exists(DOWNLOAD_PREV_FOLDER))
                {
                    // The recursive flag is needed because a non-recursive Directory.Delete throws
                    // on a folder that still holds files.
                    Directory.Delete(DOWNLOAD_PREV_FOLDER, true);
                    RLog.Log("Deleted old installation directory at: " + DOWNLOAD_PREV_FOLDER);
                }
            }
            catch (Exception e)
            {
                return new Status(e)
                   .AddDetail("Failed to delete old installation directory")
                   .AddDetail(DOWNLOAD_PREV_FOLDER);
            }

            return s;
        }

        /// <summary>
        /// Do required info exist to do update check?
        /// </summary>
        /// <returns>Whether client can perform version check</returns>
        public bool CanCheckForUpdate()
        {
            // Don't bother checking in these circumstances
            if (String.IsNullOrEmpty(this.ClinicalSystem)
                || Config.IsClinicalSystem(new[] { "LocalFile" }) // No network
                || DemoPracticeService.UsingDemoService) // Test workspace
            {
                // A null or empty clinical system, the LocalFile system or the demo service all
                // skip the check.
                return false;
            }

            // These should have been provided
            if (string.IsNullOrEmpty(this.PracticeId))
            {
                return false;
            }

            // Have we a URL to check?
            if (String.IsNullOrEmpty(this.TripUrl))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get latest version status from the Trip SVC. Sets aVersionResponse to last response.
        /// </summary>
        /// <param name="aVersionResponse">Response from Version service (if succesful)</param>
        /// <returns>Status object defining success/failure</returns>
        public Status CheckForUpdate(out VersionResponse aVersionResponse)
        {
            aVersionResponse = null;
            Status s = Status.SuccessStatus();
            // TripUrl should not end with a slash, or the path gets a double slash before Version.
            // The app version comes from SystemInfo at call time.
            string getUrl = String.Format("{0}/Version/?version={1}&clinicalsystem={2}&practiceid={3}",
                TripUrl,
                SystemInfo.GetInstance().AppVersion,
                ClinicalSystem,
                PracticeId);

            string xmlResp = null;
            try
            {
                // No need for custom headers here, this is a GET request sent as a query params.
                var wc = new GZipWebClient();

                // Any network or HTTP error returns an error Status whose details include the URL,
                // and aVersionResponse stays null.
                xmlResp = wc.DownloadString(getUrl);
            }
            catch (Exception e)
            {
                return new Status(e)
                    .AddDetail("Failed to download message from update URL")
                    .AddDetail(getUrl);
            }

            try
            {
                var sr = new StringReader(xmlResp);
                XmlSerializer serializer = new XmlSerializer(typeof(VersionResponse));
                // If the XML root is not VersionResponse or the body is malformed, Deserialize
                // throws and the catch below returns the raw body in the Status details.
                aVersionResponse = serializer.Deserialize(sr) as VersionResponse;
            }
            catch (Exception e)
            {
                return new Status(e)
                    .AddDetail("Failed to deserialise update response message")
                    .AddDetail(getUrl)
                    .AddDetail(xmlResp);
            }
            
            // This marker file means the current run is the first one after an update. It is only
            // checked after a response has been downloaded and deserialised, so the first-run
            // handling waits for a reachable service.
            string successFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Niche", "iGPR", "update_success.txt");

            // This update was run successfully and this is the new app
            if (File.Exists(successFilePath))
            {
                // Set on the calling thread before the worker starts, so callers see it as soon as
                // this method returns.
                MainDlg.updateSuccess = true;

                // Cleanup and logging run on a background thread, so CheckForUpdate returns
                // without waiting, and its returned Status never reflects their outcome.
                BackgroundWorker successLogWorker = new BackgroundWorker();
                successLogWorker.DoWork += (a, b) =>
                {
                    // Clear log file
                    try
                    {
                        RLog.Log("First run after successful update");

                        // The marker is deleted before the Updates folder, so a failed folder
                        // delete does not cause this first-run branch to run again. If the marker
                        // delete throws, the folder delete is skipped.
                        File.Delete(successFilePath);

                        // Remove device specific updated files
                        RLog.Log("Clearing up update data");
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Niche", "iGPR", "Updates"), true);
                    }
                    catch (Exception)
                    {
                        // Suppress
                    }

                    // Log success in Lite db
                    try
                    {
                        // Kept in its own try so the success event is still logged when the file
                        // cleanup above fails.
                        PracticeConfig.LogEventMeta(EventType.Update, "Success", "", (System.Xml.Linq.XElement)null, null);
                    }
                    catch (Exception)
                    {
                        // Suppress
                    }
                };
                successLogWorker.RunWorkerAsync();
            }

            return s;
        }

        /// <summary>
        /// Get compressed update installer executable from the Trip SVC, write it to the
        /// %LOCALAPPDATA%\Niche folder and then run this executable.
        /// </summary>
        /// <param name="aUrl">URL where update resource exists</param>
        /// <param name="aRelease">Metadata about release (e.g. checksum, change-log)</param>
        /// <returns>Status object defining success/failure</returns>
        public Status RunInstaller(string aUrl, Release aRelease)
        {
            var s = Status.SuccessStatus();

            // Check for the executable
            if (!File.Exists(DOWNLOAD_FNAME))
            {
                // The installer must already exist at DOWNLOAD_FNAME; a missing file returns an
                // error without hashing or launching.
                return new Status(Status.Results.Error, Status.Codes.Error)
                    .AddDetail("Updater does not exist")
                    .AddDetail(DOWNLOAD_FNAME);
            }


            // Check the checksum
            string hash;
            s = GetUpdaterSha256Hash(out hash);
            if (!s.IsSuccess())
            {
                return s;
            }
            // aRelease and its Checksum must be non-null, since this line is outside any try. Only
            // spaces are removed, and the comparison below is ordinal and case-sensitive while the
            // computed hash is uppercase hex, so a checksum "ab 01" becomes "ab01" and does not
            // equal "AB01".
            var expected = aRelease.Checksum.Replace(" ", "").Trim();
            if (hash != expected)
            {
                try
                {
                    string extraData = String.Format("<Data><Pc>{0}</Pc><User>{1}</User><Url>{2}</Url><ExpectedChecksum>{3}</ExpectedChecksum><ActualChecksum>{4}</ActualChecksum></Data>",
                        System.Environment.MachineName,
                        System.Environment.UserName,
                        aUrl,
                        expected,
                        hash
                    );
                } catch(Exception)
                {
                    
                }

                // On a mismatch the event is logged with the URL and both checksums, and an error
                // is returned without launching; the file stays at DOWNLOAD_FNAME.
                PracticeConfig.LogEventMeta(EventType.Update, "ChecksumMismatch", "", (System.Xml.Linq.XElement)null, new[] {
                        new Tuple<string, string>("Url", aUrl),
                        new Tuple<string, string>("ExpectedChecksum", expected),
                        new Tuple<string, string>("ActualChecksum", hash)
                    });
                return new Status(Status.Results.Error, Status.Codes.Error)
                    .AddDetail("Update checksum mismatch")
                    .AddDetail("URL: " + aUrl)
                    .AddDetail("Expected checksum: " + expected)
                    .AddDetail("Actual checksum: " + hash);
            }

            // Run the new installation!
            try
            {
                // The working directory is set to the download folder, so the installer resolves
                // relative paths there.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = DOWNLOAD_FNAME
                };

                var folder = Path.GetDirectoryName(DOWNLOAD_FNAME);

                startInfo.WorkingDirectory = folder;


                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception)
            {
                // Any exception while starting the installer switches to the fallback launch.
                UseFallback = true;
                Status fallbackStatus = RunInstallerFallback(false);
                if (fallbackStatus.IsSuccess())
                {
                    // The application exits only when the fallback reports success; otherwise its
                    // error Status is returned and the application keeps running.
                    Program.ExitApplication();
                }
                return fallbackStatus;
            }

            // Process.Start does not wait for the installer, so the application exits right after
            // the launch.
            Program.ExitApplication();
            return s;
        }

        /// <summary>
        /// Moves the installer into an Updates folder under the application base directory, creates
        /// a marker file in roaming application data and starts the installer from its new
        /// location. Each call recomputes and overwrites the static fallback path fields.
        /// </summary>
        private Status RunInstallerFallback(bool requiresDownload)
        {
            try
            {
                RLog.Log("Update: Using fallback updater");
                if (File.Exists(Updater.DOWNLOAD_FNAME))
                {
                    var basename = String.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory) ? Assembly.GetEntryAssembly().Location : AppDomain.CurrentDomain.BaseDirectory;

                    // Both fallback paths are derived from the base directory on every call, so
                    // they follow wherever the running application is installed.
                    Updater.DOWNLOAD_FALLBACK_FNAME = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates", "iGpr-Next.exe");
                    Updater.DOWNLOAD_FALLBACK_PREV_FOLDER = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates", "iGpr-Prev");

                    var path = Path.GetDirectoryName(Updater.DOWNLOAD_FALLBACK_FNAME);

                    if (!Directory.Exists(path))
                    {
                        RLog.Log("Update: Creating fallback path");
                        Directory.CreateDirectory(path);
                    }

                    // File.Move throws when the destination already exists, so an earlier copy is
                    // deleted first.
                    if (File.Exists(DOWNLOAD_FALLBACK_FNAME))
                    {
                        RLog.Log("Update: Previous update already exists, deleting");
                        File.Delete(DOWNLOAD_FALLBACK_FNAME);
                        RLog.Log("Update: Successfully deleted");
                    }

                    RLog.Log("Update: Moving " + Updater.DOWNLOAD_FNAME + " to " + Updater.DOWNLOAD_FALLBACK_FNAME);
                    File.Move(Updater.DOWNLOAD_FNAME, Updater.DOWNLOAD_FALLBACK_FNAME);

                    // The marker file sits at the same path as DOWNLOAD_FALLBACK_SWITCH_FNAME.
                    File.Create(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Niche\\iGPR\\fallback.txt");

                    // Workaround for Win 10 for running correct execution file
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = DOWNLOAD_FALLBACK_FNAME,
                        WorkingDirectory = path
                    });
                }

                return Status.SuccessStatus();
            }
            catch (Exception e)
            {
                // Folder creation, delete, move or start failures all land here. If the move
                // already happened, the installer is now at the fallback path and no longer at
                // DOWNLOAD_FNAME.
                return new Status(e)
                    .AddDetail("Failed to start fallback iGPR update installer")
                    .AddDetail(DOWNLOAD_FNAME);
            }
        }

        /// <summary>
        /// Hashes the installer file at DOWNLOAD_FNAME and returns it through aHash for
        /// RunInstaller's checksum comparison.
        /// </summary>
        private Status GetUpdaterSha256Hash(out string aHash)
        {
            var s = Status.SuccessStatus();
            aHash = null;

            try
            {
                using (FileStream fs = File.OpenRead(DOWNLOAD_FNAME))
                {
                    var hash = new SHA256Managed().ComputeHash(fs);
                    // BitConverter writes uppercase hex pairs joined by dashes, which are removed:
                    // bytes 0xAB and 0x01 give "AB-01" and then "AB01", 64 characters for a full
                    // SHA-256.
                    aHash = BitConverter.ToString(hash).Replace("-", string.Empty);
                }
            }
            catch (Exception e)
            {
                // aHash stays null here, and RunInstaller returns this Status before comparing
                // anything.
                s = new Status(e).AddDetail("Failed to generate SHA256 hash of downloaded update");
            }

            return s;
        }
    }
}
