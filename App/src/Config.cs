/*
 * Keeps the application's settings in a password-protected LiteDB file, scoped per practice, and
 * gathers static helpers that read clinical-system details from local files and derive remote
 * service addresses. A lazily created singleton opens the database, and its password comes from a
 * random key kept in a per-user file protected with DPAPI. After construction, Initialize imports
 * any encrypted legacy XML config into the same store and then deletes that file. Typed Get/Set
 * pairs each use their own collection and map an empty practice to a shared default name, and
 * GetString checks process-wide overrides before the database. Reinitialize wipes the database and
 * key files, so the next instance starts with a new key and an empty store.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using ExtractCore.Utility;
using System.Security.Cryptography;
using System.Text;
using LiteDB;
using System.Management;

namespace App
{
    public class Config : IConfig
    {
        /// <summary>
        /// Rows written or read with a null or empty practice are stored under this name, so "no
        /// practice" and "__main" refer to the same settings.
        /// </summary>
        private const string DefaultPracticeName = "__main";

        /// <summary>
        /// Relative folder under the user's application data directories, with a trailing
        /// separator; the database and key file names below are combined with it.
        /// </summary>
        private const string DefaultPath = "Niche\\iGPR\\";
        /// <summary>
        /// File name of the DPAPI-protected random key; ImportLegacyConfig also uses this file to
        /// decrypt the legacy XML config.
        /// </summary>
        private const string DefaultKeyPath = "user.key.igpr";
        private const string DefaultDatabasePath = "settings.db";

        /// <summary>
        /// Starts empty and is filled by GenerateOrLoadKey as the hex form of the key before the
        /// database is opened.
        /// </summary>
        private string _databasePassword = string.Empty;
        private string _databasePath = string.Empty;
        private string _keyPath = string.Empty;

        /// <summary>
        /// Stays null if every attempt to open or recreate the database in the constructor fails.
        /// </summary>
        private LiteDatabase _database; 

        /// <summary>
        /// Checked first by UsingRemote, so setting it forces remote mode without any database
        /// lookup.
        /// </summary>
        public static bool ForceRemote = false;
        public static string RemoteCdb = string.Empty;
        public static string RemoteToken = string.Empty;
        public static string RemoteTempToken = string.Empty;
        public static bool SystmOneTestSystem = false;
        public static bool RemoteTestSystem = false;
        /// <summary>
        /// Defaults to true; the constructor uses it to choose the trip server, and UsingRemote
        /// treats false as remote.
        /// </summary>
        public static bool HSCNAccess = true;
        public static bool IsFederated = false;
        public static string CurrentPractice { get; set; } = string.Empty;
        /// <summary>
        /// Raw 32-byte key that GenerateOrLoadKey sets after decrypting the key file.
        /// </summary>
        public static byte[] UserKey = null;

        /// <summary>
        /// Process-wide and keyed by name only, so an override applies to every practice; only
        /// GetString reads it.
        /// </summary>
        private static Dictionary<string, string> _overrides = new Dictionary<string, string>();

        /// <summary>
        /// Set by Initialize and cleared by Reinitialize; Instance creates it on first use.
        /// </summary>
        private static Config _instance = null;

        /// <summary>
        /// Values are fixed explicitly, and Unknown is 0, so it is also the enum's default.
        /// </summary>
        public enum ClinicalSystemType
        {
            Unknown = 0,
            Web = 1,
            PCS = 2,
            Vision = 3,
            SystmOne = 4,
            LocalFile = 5,
            RemoteEmis = 6,
        }

        public static string W3TripUrl
        {
            get
            {
                Uri u;
                if (RemoteTestSystem)
                {
                    u = new Uri(WebService.Service.TestRemoteUrl);
                }
                else
                {
                    u = new Uri(WebService.Service.LiveRemoteUrl);
                }
                return $"{u.Scheme}://{u.Host}:{u.Port}/";
            }
        }

        /// <summary>
        /// Same scheme, host and port reduction as W3TripUrl, followed by a fixed home-view path.
        /// </summary>
        public static string W3HomeUrl
        {
            get
            {
                Uri u;
                if (RemoteTestSystem)
                {
                    u = new Uri(WebService.Service.TestRemoteUrl);
                }
                else
                {
                    u = new Uri(WebService.Service.LiveRemoteUrl);
                }
                return $"{u.Scheme}://{u.Host}:{u.Port}/igpr_homeview";
            }
        }

        /// <summary>
        /// Same scheme, host and port reduction as W3TripUrl, followed by a fixed report-view path.
        /// </summary>
        public static string W3ReportUrl
        {
            get
            {
                Uri u;
                if (RemoteTestSystem)
                {
                    u = new Uri(WebService.Service.TestRemoteUrl);
                }
                else
                {
                    u = new Uri(WebService.Service.LiveRemoteUrl);
                }
                return $"{u.Scheme}://{u.Host}:{u.Port}/igpr_reportview";
            }
        }

        /// <summary>
        /// Returns the relative folder only; callers prepend a special folder themselves.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                return DefaultPath;
            }
        }


        /// <summary>
        /// _instance is assigned before the legacy import runs, so the Instance calls inside
        /// ImportLegacyConfig get this object back instead of building a second one.
        /// </summary>
        public static void Initialize()
        {
            if (_instance == null)
            {
                _instance = new Config();
                _instance.TryImportLegacyConfig();
            }            
        }

        /// <summary>
        /// Does nothing if no instance was ever created; otherwise it replaces the store and key
        /// with fresh ones.
        /// </summary>
        public static void Reinitialize()
        {
            if (_instance != null)
            {
                // Disposes the database first, so its file handle is released before the file is
                // deleted.
                _instance.Close();
                _instance = null;
                try
                {
                    // The log file next to the database is not part of this deletion; only the
                    // database and key files are removed.
                    string ad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DefaultPath);
                    string databasePath = Path.Combine(ad, DefaultDatabasePath);
                    string keyPath = Path.Combine(ad, DefaultKeyPath);
                    // Deleting the key makes the next constructor generate a new random key, which
                    // gives a new database password.
                    File.Delete(databasePath);
                    File.Delete(keyPath);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to remove old DB files");
                    Logger.LogError(ex.ToString());
                }
                // Builds the replacement instance, which also re-runs the legacy import if a
                // legacy config file is still present.
                Initialize();
            }
        }

        /// <summary>
        /// Every access goes through Initialize, so reading this property can construct the
        /// database and run the legacy import.
        /// </summary>
        public static Config Instance
        {
            get
            {
                Initialize();                
                return _instance;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive on the member names, so "web", null or any
        /// unlisted text gives Unknown.
        /// </summary>
        public static ClinicalSystemType ClinicalSystemFromString(string value)
        {
            if (value == "Web")
            {
                return ClinicalSystemType.Web;
            }
            else if (value == "PCS")
            {
                return ClinicalSystemType.PCS;
            }
            else if (value == "Vision")
            {
                return ClinicalSystemType.Vision;
            }
            else if (value == "SystmOne")
            {
                return ClinicalSystemType.SystmOne;
            }
            else if (value == "LocalFile")
            {
                return ClinicalSystemType.LocalFile;
            }
            else if (value == "RemoteEmis")
            {
                return ClinicalSystemType.RemoteEmis;
            }

            return ClinicalSystemType.Unknown;
        }

        /// <summary>
        /// Reads the stored clinical system name for CurrentPractice; an empty practice falls back
        /// to the default practice row.
        /// </summary>
        public static ClinicalSystemType ClinicalSystem()
        {
            return ClinicalSystemFromString(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, ""));
        }

        /// <summary>
        /// Compares the raw stored string, case-sensitively, against the given names; an empty
        /// argument list or a missing setting gives false.
        /// </summary>
        public static bool IsClinicalSystem(params string[] aSystems)
        {
            string s = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalSystem, "");
            return new List<string>(aSystems).Contains(s);
        }

        /// <summary>
        /// True only when the stored system is one of the three names listed.
        /// </summary>
        public static bool AreUserAccessPermissionsManaged()
        {
            return IsClinicalSystem(new string[] { "PCS", "Vision", "SystmOne" });
        }

        /// <summary>
        /// Reads a cluster reference attribute from a shared XML registry file by text search, not
        /// XML parsing; on any exception it logs and returns an empty string.
        /// </summary>
        public static string EmisWebGetCDB()
        {
            String sCdb = "";
            try
            {
                string sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SDS\Version6\PatchRegistry\PatchRegistryFile.Xml";
                sCdb = File.ReadAllText(sPath);
                string sName = "clusterReference";
                // iStart points at the attribute name; the value starts at iStart + name length +
                // 2, just after the opening quote.
                int iStart = sCdb.IndexOf(sName + "=\"");
                if (iStart != -1)
                {
                    // Looks for the closing quote, starting one character past the opening quote.
                    int iEnd = sCdb.IndexOf("\"", iStart + sName.Length + "=\"".Length + 1);
                    if (iStart != -1 && iEnd != -1)
                    {
                        // Example: for clusterReference="12345A", the length is the distance from
                        // just after the opening quote to the closing quote, so cdb is "12345A".
                        String cdb = sCdb.Substring(iStart + sName.Length + 2, iEnd - sName.Length - iStart - 2);
                        // A non-digit last character is removed: "12345A" becomes "12345", while
                        // "12345" is kept as it is.
                        char lastChar = cdb.Substring(cdb.Length - 1, 1)[0];
                        if (lastChar < '0' || lastChar > '9')
                        {
                            // On EMIS Web, the last character is removed from the CDB number in the config file to generated the CDB number 
                            cdb = cdb.Substring(0, cdb.Length - 1);
                        }
                        return cdb;
                    }
                }
            }
            catch (Exception ex)
            {
                RLog.Log("Unable to read EMIS Web CDB number from config file");
                RLog.Log(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Searches several possible INI locations in order and returns the value of the first line
        /// starting with "cdbno" that has a non-empty value after '='; it returns an empty string
        /// if none is found.
        /// </summary>
        public static string PcsGetCdbNumber()
        {
            try
            {
                // Paths are added in priority order, and the same folder may appear more than
                // once; a second read of it only repeats the same search.
                List<string> pathsToConfig = new List<string>();
                String clientIni = "";
                try
                {
                    string config = @"\ESP\Data\Clientinfo.ini";
                    // This might not be in the appropriate place as we use the Program Files (x86) config and return it but in the user settings 
                    // config we only check the bits of config relevant to the clinical system the user account is using, therefore this config will only be relevant to scotland.

                    // Get the names of all known possible locations of the Practice PCS config path.
                    // First we add all expected locations assuming the C drive and assuming it is in the standard position for 32 bit and 64 bit systems, 
                    // also assume the default installation path also.
                    pathsToConfig.Add($"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}{config}");
                    // On a 32-bit system the x86 special folder can resolve to the same path as
                    // ProgramFiles, which only duplicates an entry.
                    pathsToConfig.Add($"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}{config}");

                    // Now we add all the same paths ment for 32 bit on the HDD's letter 
                    var drive = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)[0];
                    // Rebuilds both standard folder names on the drive letter of the Program Files
                    // folder, for installs where the special folders point elsewhere.
                    pathsToConfig.Add($@"{drive}:\Program Files{config}");
                    pathsToConfig.Add($@"{drive}:\Program Files (x86){config}");
                }
                catch (Exception e)
                {
                    RLog.Log("Error when adding Scotland PCS INI paths: " + e.Message);
                }

                // The prefix match is case-sensitive, so "CDBNO=..." is not recognised.
                clientIni = "cdbno";
                        
                // A missing or unreadable file only skips to the next path; the first match ends
                // the whole search.
                foreach (var path in pathsToConfig)
                {
                    // Stop iterating over possile configuration paths if we have the required CDB number.
                    // Read in the Clientinfo.ini file one line at a time in other code readability is poor
                    string[] lines;
                    try
                    {
                        lines = File.ReadAllLines(path);
                    }
                    catch (IOException)
                    {
                        // carry on hggt that you can get the CDB number from somewhere else!
                        continue;
                    }
                    catch (Exception e)
                    {
                        RLog.Log($"Failure when attempting to read PCS INI file, path: {path} error: {e.Message}");
                        continue;
                    }

                    foreach (string line in lines)
                    {
                        if (line.StartsWith(clientIni))
                        {
                            // Example: "cdbno=4021" gives "4021", and "cdbno=" gives an empty
                            // value so the search goes on; a line with no '=' throws, which the
                            // outer catch turns into an empty result.
                            string cdbNo = line.Split('=')[1];
                            if (!string.IsNullOrEmpty(cdbNo))
                            {
                                Console.WriteLine(path + " " + cdbNo);
                                return cdbNo;
                            }                            
                        }
                    }
                }
                // If we made it to here its because we haven't found the config file and so couldn't extract the CDB number.
                // We'll silently fail for now because we've called this function hoping to find and extract CDB number 
                // and the code in App.xaml.cs will handle things gracefully if its null.
                RLog.Log("Unable to read EMIS PCS CDB not present in INI file");
            }
            catch (Exception ex)
            {
                RLog.Log("Unable to read EMIS PCS CDB number from INI file");
                RLog.Log(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Reads an INI file in the 32-bit system folder: the "Current=" line names a section, and
        /// the first "IP=" line after that section's header is returned. For Current=Main followed
        /// later by [Main] and IP=host1, the result is "host1".
        /// </summary>
        public static string PcsGetServer()
        {
            try
            {
                string[] lines = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + @"\EmisConfig.ini");
                string server = "";
                bool inServer = false;
                foreach (string line in lines)
                {
                    // Only the first "Current=" line counts, and its value is wrapped in brackets
                    // to form the section header to look for.
                    if (server == "" && line.StartsWith("Current=", StringComparison.OrdinalIgnoreCase))
                    {
                        server = "[" + line.Split('=')[1] + "]";
                    }
                    // inServer is never reset, so if the chosen section has no IP line, an IP line
                    // in a later section is returned.
                    if (server != "" && line.Equals(server, StringComparison.OrdinalIgnoreCase))
                    {
                        inServer = true;
                    }
                    // IP lines that come before the chosen section's header are ignored because
                    // inServer is still false there.
                    if (inServer && line.StartsWith("IP=", StringComparison.OrdinalIgnoreCase)) 
                    {
                        return line.Split('=')[1];
                    }
                }
            }
            catch (Exception ex)
            {
                RLog.Log("Unable to read EMIS PCS server from INI file");
                RLog.Log(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Can be called more than once; after the first call _database is null and later calls do
        /// nothing.
        /// </summary>
        public void Close()
        {
            if (_database != null)
            {
                _database.Dispose();
                _database = null;
            }
        }

        /// <summary>
        /// Checks only for the legacy config file; ImportLegacyConfig also needs the key file and
        /// exits quietly without it.
        /// </summary>
        public void TryImportLegacyConfig()
        {
            var ad = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            var configPath = Path.Combine(Path.Combine(ad, DefaultPath), "general.config.igpr");

            if (!File.Exists(configPath))
            {
                return;
            }
            else
            {
                ImportLegacyConfig();
            }
        }

        /// <summary>
        /// Creates the folder on each access, which does nothing if it already exists, and returns
        /// the path with a trailing backslash.
        /// </summary>
        public static string WritebackTmpDir 
        {
            get
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Config.AppDataDirectory + "\\" + "WritebackTmp" + "\\";
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Short-circuits in this order, so the two database lookups run only when ForceRemote is
        /// false and HSCNAccess is true; a non-empty remote CDB setting alone is enough to give
        /// true.
        /// </summary>
        public static bool UsingRemote()
        {
            return Config.ForceRemote || 
                !Config.HSCNAccess || 
                Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.ClinicalSSO, false) ||
                !string.IsNullOrEmpty(Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalRemoteCdb, ""));
        }


        /// <summary>
        /// Order matters: the key must be loaded before the connection string is built, because the
        /// password is taken from it.
        /// </summary>
        public Config()
        {
            var ad = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            _databasePath = Path.Combine(ad, DefaultPath, DefaultDatabasePath);
            _keyPath = Path.Combine(ad, DefaultPath, DefaultKeyPath);

            // _databasePassword is only set inside GenerateOrLoadKey, so this branch runs on every
            // construction.
            if (string.IsNullOrEmpty(_databasePassword))
            {
                try
                {
                    GenerateOrLoadKey();
                }
                catch
                {
                    // If the key file cannot be read or unprotected, for example because it
                    // belongs to another user profile, it is deleted and a new key is made; a
                    // second failure is not caught here.
                    File.Delete(_keyPath);

                    GenerateOrLoadKey();
                }
            }

            try
            {
                try
                {
                    // Opens in shared mode with the current password. An IOException leads to a
                    // read-only retry; any other failure, including one caused by a regenerated
                    // key that no longer matches the database, goes to the outer catch.
                    _database = new LiteDatabase(GetConnectionString(), null);
                    // The five-minute timeout controls how long operations wait on the shared
                    // file's lock.
                    _database.Timeout = TimeSpan.FromMinutes(5);
                }
                catch (IOException)
                {
                    // It might be locked read only mode but can still be used for reading
                    _database = new LiteDatabase(GetConnectionString(true));
                }
            }
            catch
            {
                // Something went wrong. Attempt to remove the database and log file if it exists
                try
                {
                    // Removes the existing database so a new, empty one can be created with the
                    // current password.
                    File.Delete(_databasePath);

                    // LiteDB keeps a "-log.db" file beside the database, and it is removed as well
                    // so a new database does not pick up entries from the old one.
                    var path = Path.Combine(ad, DefaultPath, System.IO.Path.GetFileNameWithoutExtension(_databasePath) + "-log.db");
                    File.Delete(path);

                    try
                    {
                        // Attempt to write locked
                        _database = new LiteDatabase(GetConnectionString(), null);
                    }
                    catch (IOException)
                    {
                        // It might be locked read only mode but can still be used for reading
                        _database = new LiteDatabase(GetConnectionString(true));
                    }
                }
                catch
                {
                    // Give up here. Probably can't create file
                }
            }
            

            // The database and key are opened before this check, so it only matters when neither
            // step created the folder.
            if (!Directory.Exists(Path.Combine(ad, DefaultPath)))
            {                
                Directory.CreateDirectory(Path.Combine(ad, DefaultPath));
            }

            // Don't use the 'Test' server on the HSCN
            if (Config.HSCNAccess)
            {
                // With HSCNAccess set, the trip server is one of two fixed addresses chosen by
                // MainDlg.DevMode; otherwise it is taken from W3TripUrl. This setting is
                // overwritten on every construction.
                if (MainDlg.DevMode)
                {
                    SetString(CurrentPractice, ConfigKeys.TripServer, "https://test-server.example");
                }
                else
                {
                    SetString(CurrentPractice, ConfigKeys.TripServer, "https://service.example");
                }
            }
            else
            {
                // The value is stored under CurrentPractice as it is at construction time, and an
                // empty value means the default practice.
                SetString(CurrentPractice, ConfigKeys.TripServer, W3TripUrl);
            }
        }

        /// <summary>
        /// With readOnly set, the same shared connection string is used with ReadOnly=true added,
        /// for use when write access fails.
        /// </summary>
        private string GetConnectionString(bool readOnly = false)
        {
            // The password is the hex string from GenerateOrLoadKey, so the database only opens
            // with the key from this user's key file.
            string connectionString = "Filename=\"" + _databasePath + "\";Mode=Shared;Password=" + _databasePassword;

            if (readOnly)
            {
                connectionString += ";ReadOnly=true";
            }

            return connectionString;
        }

        /// <summary>
        /// On first run it writes 32 random bytes protected for the current user. The key is then
        /// always read back from the file and unprotected, so a new key and an existing one follow
        /// the same path.
        /// </summary>
        private void GenerateOrLoadKey()
        {
            byte[] key;
            if (!File.Exists(_keyPath))
            {
                // The 32 bytes give a 64-character hex password after conversion.
                byte[] rndKey = new byte[32];
                RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
                rngCsp.GetBytes(rndKey);

                // Now we protect the key using CryptProtectData API so the key can only be decrypted on
                // specific machine or by a user account

                byte[] encryptedKey = ProtectedData.Protect(rndKey, null, DataProtectionScope.CurrentUser);
                // Creates the application folder the first time a key is written, before the
                // database is opened.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(_keyPath));
                File.WriteAllBytes(_keyPath, encryptedKey);
            }

            // Throws if the file was protected for another user or is damaged; the constructor
            // handles this by deleting the key and trying once more.
            key = ProtectedData.Unprotect(File.ReadAllBytes(_keyPath), null, DataProtectionScope.CurrentUser);

            UserKey = key;

            // BitConverter gives uppercase pairs such as "0A-FF", and removing the dashes makes
            // "0AFF".
            _databasePassword = BitConverter.ToString(key).Replace("-", string.Empty);
        }

        /// <summary>
        /// A notification counts as shown when a logged entry for the practice has the same
        /// ReportId, Type and From.
        /// </summary>
        public bool NotificationDisplayed(string practice, NotificationManager.NotificationDisplayLog log)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var list = _database.GetCollection<ConfigNotificationLogItem>();

            // The collection name comes from the item type, because GetCollection is called
            // without a name.
            var res = list.FindOne(l => l.Practice == practice && l.Notification.ReportId == log.ReportId && l.Notification.Type == log.Type && l.Notification.From == log.From);
            
            if (res == null)
            {
                return false;
            }
            else 
            {
                return true;
            }
        }

        /// <summary>
        /// Always inserts a new row, so logging the same notification twice stores two entries.
        /// </summary>
        public void AddDisplayedNotification(string practice, NotificationManager.NotificationDisplayLog notification)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var items = _database.GetCollection<ConfigNotificationLogItem>();
            // The whole NotificationDisplayLog is stored as an embedded document in the row.
            items.Insert(new ConfigNotificationLogItem { Notification = notification, Practice = practice });
        }

        /// <summary>
        /// Returns every logged notification for the practice and report, duplicates included; no
        /// match gives an empty list.
        /// </summary>
        public List<NotificationManager.NotificationDisplayLog> GetDisplayedNotifications(string practice, string reportId)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var list = _database.GetCollection<ConfigNotificationLogItem>();

            var values = list.Find(l => l.Practice == practice && l.Notification.ReportId == reportId);

            return values.Select(n => n.Notification).ToList();
        }

        /// <summary>
        /// A null or empty reportId clears every entry for the practice; otherwise it clears only
        /// that report's entries.
        /// </summary>
        public void ClearDisplayedNotifications(string practice, string reportId)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            if (string.IsNullOrEmpty(reportId))
            {
                _database.GetCollection<ConfigNotificationLogItem>().DeleteMany(l => l.Practice == practice);
            }
            else
            {
                _database.GetCollection<ConfigNotificationLogItem>().DeleteMany(l => l.Practice == practice && l.Notification.ReportId == reportId);
            }
        }

        /// <summary>
        /// The bool, int and string getters each read their own collection, so the same key name
        /// can hold separate values of each type.
        /// </summary>
        public bool GetBool(string practice, string name, bool defaultValue = false)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            // BsonAutoId.Int32 makes LiteDB assign integer ids to inserted rows.
            var collection = _database.GetCollection<ConfigBoolValue>("boolValues", BsonAutoId.Int32);

            var value = collection.FindOne(c => c.Practice == practice && c.Key == name);

            if (value == null)
            {
                return defaultValue;
            }

            return value.Value;
        }

        /// <summary>
        /// A missing row gives defaultValue, and 0 if none is passed.
        /// </summary>
        public int GetInt(string practice, string name, int defaultValue = 0)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigIntValue>("intValues", BsonAutoId.Int32);

            var value = collection.FindOne(c => c.Practice == practice && c.Key == name);

            if (value == null)
            {
                return defaultValue;
            }

            return value.Value;
        }

        /// <summary>
        /// Overrides come first and ignore the practice; next the row for practice and key is
        /// looked up; no row gives defaultValue, and a row with a null value gives an empty string.
        /// </summary>
        [LogData("Config.GetString")]
        public string GetString(string practice, string name, string defaultValue = "")
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            // An override applies even when the database has no row or holds a different value.
            if (_overrides.ContainsKey(name))
            {
                return _overrides[name];
            }

            // Some keys have several rows from AddString, and FindOne returns only one of them.
            var collection = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32);

            var value = collection.FindOne(c => c.Practice == practice && c.Key == name);

            if (value == null) 
            {
                return defaultValue;
            }

            if (value.Value != null) 
            {
                return value.Value;
            } 
            else 
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes only string settings, and uses practice as given without the mapping to the
        /// default name.
        /// </summary>
        public void Reset(string practice)
        {
            var collection = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32);
            collection.DeleteMany(i => i.Practice == practice);
        }

        /// <summary>
        /// Updates the first matching row if there is one, otherwise inserts, so each practice and
        /// key pair keeps a single bool row.
        /// </summary>
        public void SetBool(string practice, string name, bool value)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigBoolValue>("boolValues", BsonAutoId.Int32);

            // Matches on practice and key together, so the same key set for two practices gives
            // two rows.
            var v = collection.FindOne(c => c.Practice == practice && c.Key == name);

            if (v != null)
            {
                v.Value = value;
                collection.Update(v);
                return;
            }

            // The id is assigned on insert because the collection uses BsonAutoId.Int32.
            collection.Insert(new ConfigBoolValue { Practice = practice, Key = name, Value = value });
        }

        public void SetInt(string practice, string name, int value)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigIntValue>("intValues", BsonAutoId.Int32);

            var v = collection.FindOne(c => c.Practice == practice && c.Key == name);

            if (v != null)
            {
                v.Value = value;
                collection.Update(v);
                return;
            }

            collection.Insert(new ConfigIntValue { Practice = practice, Key = name, Value = value });
        }

        /// <summary>
        /// Updates or inserts like SetBool; with several rows for one key from AddString, only the
        /// first one found is changed.
        /// </summary>
        public void SetString(string practice, string name, string value)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32);

            var v = collection.FindOne(c => c.Practice == practice && c.Key == name);

            if (v != null) 
            {
                v.Value = value;
                collection.Update(v);
                return;
            }

            collection.Insert(new ConfigStringValue { Practice = practice, Key = name, Value = value });
        }

        /// <summary>
        /// Always appends a row, which lets one key hold a list of values that GetStrings reads
        /// back.
        /// </summary>
        public void AddString(string practice, string name, string value)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32);

            // No check for an existing value, so adding the same text twice stores it twice.
            collection.Insert(new ConfigStringValue { Practice = practice, Key = name, Value = value });
        }

        /// <summary>
        /// Collects every row for the practice and key in the order the database returns them; no
        /// rows gives an empty list, and null values are kept.
        /// </summary>
        public List<string> GetStrings(string practice, string name)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32);

            var items = collection.Find(i => i.Practice == practice && i.Key == name);

            var list = new List<string>();

            foreach (var item in items) 
            {
                list.Add(item.Value);
            }

            return list;
        }

        /// <summary>
        /// Removes every string row for the key, including all list entries added through
        /// AddString.
        /// </summary>
        public void ClearValues(string practice, string name)
        {
            if (string.IsNullOrEmpty(practice))
            {
                practice = DefaultPracticeName;
            }

            var collection = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32);

            collection.DeleteMany(i => i.Practice == practice && i.Key == name);
        }

        /// <summary>
        /// One row per string setting; Practice and Key together identify the setting, and Id is
        /// only the database key.
        /// </summary>
        public class ConfigStringValue
        {
            [BsonId]
            public int Id { get; set; }
            public string Practice { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Same layout as ConfigStringValue, but stored in the "boolValues" collection.
        /// </summary>
        public class ConfigBoolValue
        {
            [BsonId]
            public int Id { get; set; }
            public string Practice { get; set; }
            public string Key { get; set; }
            public bool Value { get; set; }
        }

        /// <summary>
        /// Same layout as ConfigStringValue, but stored in the "intValues" collection.
        /// </summary>
        public class ConfigIntValue
        {
            [BsonId]
            public int Id { get; set; }
            public string Practice { get; set; }
            public string Key { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// Connects one displayed notification to a practice; several rows can hold the same
        /// notification.
        /// </summary>
        public class ConfigNotificationLogItem
        {
            [BsonId]
            public int Id { get; set; }
            public string Practice { get; set; }
            public NotificationManager.NotificationDisplayLog Notification { get; set; }
        }

        /// <summary>
        /// Returns every stored practice in the "practices" collection, which is separate from the
        /// per-practice settings rows.
        /// </summary>
        public List<FederatedWorkingConfig> GetFederatedPractices()
        {
            var collection = _database.GetCollection<FederatedWorkingConfig>("practices", BsonAutoId.Int32);

            return collection.FindAll().ToList();
        }

        /// <summary>
        /// Replaces the stored list: the old rows are deleted, the new ones inserted, and then each
        /// practice gets the default practice's trip server and is marked as set up.
        /// </summary>
        public void UpdateFederatedPractices(List<FederatedWorkingConfig> configs)
        {
            var collection = _database.GetCollection<FederatedWorkingConfig>("practices", BsonAutoId.Int32);

            // Clear out
            collection.DeleteAll();

            // Insert all
            collection.InsertBulk(configs);

            // Set server and setup complete for each.
            foreach (var c in configs)
            {
                // Default to using main DB value (which should be stored by the old IGPRSync with the CDB at the top level).
                SetString(c.PracticeId, ConfigKeys.TripServer, GetString(string.Empty, ConfigKeys.TripServer, ""));
                // Each PracticeId is used as the practice name for its own settings rows.
                SetBool(c.PracticeId, ConfigKeys.SetupComplete, true);

            }
        }

        /// <summary>
        /// Dictionary.Add throws if the name is already present, so each override name can be set
        /// only once per process.
        /// </summary>
        public static void SetOverride(string name, string value)
        {
            _overrides.Add(name, value);
        }

        /// <summary>
        /// Returns false without changes if either the legacy config or the key file is missing;
        /// otherwise it copies every known key, fixes the trip server, marks setup as done and
        /// deletes the legacy file.
        /// </summary>
        public static bool ImportLegacyConfig()
        {
            var ad = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            var configPath = ad + "\\Niche\\iGPR\\general.config.igpr";
            var keyPath = ad + "\\Niche\\iGPR\\user.key.igpr";

            if (!File.Exists(configPath))
            {
                return false;
            }

            if (!File.Exists(keyPath))
            {
                return false;
            }

            // This is the same DPAPI-protected key file that supplies the database password, and a
            // failure here is not caught in this method.
            var key = ProtectedData.Unprotect(File.ReadAllBytes(keyPath), null, DataProtectionScope.CurrentUser);
             
            // Errors while decrypting or parsing come out of this call and are not caught here.
            var xmlDoc = LoadDirect(configPath, key);

            // Every public static field of ConfigKeys is treated as a setting name, and the
            // field's value is the name looked up in the XML.
            Type t = typeof(ConfigKeys);
            FieldInfo[] fieldInfos = t.GetFields(BindingFlags.Public | BindingFlags.Static);

            Logger.LogDebug("Importing legacy config");

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                try
                {
                    // A field with a null value throws here, and the empty catch below skips that
                    // field.
                    var value = fieldInfo.GetValue(null).ToString();

                    // A name such as "A.B" becomes the XPath "//A/B"; a missing node gives an
                    // empty string, and nothing is stored for it.
                    var setting = GetStringFromXml(value, xmlDoc);

                    // Only lowercase "true" or "false" is stored as a bool, and such values are
                    // not also stored as strings.
                    if (setting == "true" || setting == "false")
                    {
                        var boolValue = bool.Parse(setting);
                        Instance.SetBool(string.Empty, value, boolValue);
                        Logger.LogDebug($"Setting {value}={boolValue} (bool)");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(setting))
                        {
                            int intValue;
                            // A numeric value such as "42" is stored both as an int and as a
                            // string, except for the two practice id and key settings, which are
                            // kept as strings only.
                            if (Int32.TryParse(setting, out intValue))
                            {
                                if (value != ConfigKeys.TripPracticeId && value != ConfigKeys.TripPracticeKey) 
                                {
                                    // Set as int value
                                    Instance.SetInt(string.Empty, value, intValue);
                                    Logger.LogDebug($"Setting {value}={intValue} (int)");
                                }
                            }

                            // Always set as a string too just in case
                            Instance.SetString(string.Empty, value, setting);
                            Logger.LogDebug($"Setting {value}={setting} (string)");

                        }
                    }
                } catch {}
            }


            // Check old server value
            var tripServer = Config.Instance.GetString(string.Empty, ConfigKeys.TripServer, "");
            // The comparison ignores case and checks for a substring, so any stored value
            // containing that address is replaced.
            if (!string.IsNullOrEmpty(tripServer) && tripServer.ToLowerInvariant().Contains("https://webservice.example"))
            {
                // Update to webservice2 since that will have been the version that this existing install has been using if it's in the legacy config.
                Config.Instance.SetString(string.Empty, ConfigKeys.TripServer, "https://webservice2.example/");
            }

            // Set read state to not be first install since they have a config file
            Instance.SetBool(string.Empty, ConfigKeys.SetupComplete, true);

            // Delete config file
            try 
            {
                // Deleting the file makes the import run only once; if the delete fails, the
                // import runs again on the next start.
                File.Delete(configPath);
            } catch {}

            return true;
        }

        /// <summary>
        /// True only when the node exists and its text equals "true" in any letter case; a missing
        /// node or invalid XPath gives false.
        /// </summary>
        public static bool GetBoolFromXml(string aName, XmlDocument doc)
        {
            try
            {
                string val = "";
                // Dots in the name become path steps under a search from the root, so "A.B"
                // selects the first B element under any A.
                string path = "//" + aName.Replace('.', '/');
                XmlNode node = doc.SelectSingleNode(path);
                if (node != null)
                {
                    val = node.InnerText;
                }
                // A missing node leaves val empty, which gives false.
                if (val.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception) {}

            return false;
        }

        /// <summary>
        /// Returns the InnerText of the first matching node, which includes the text of its child
        /// elements; a missing node or any exception gives an empty string.
        /// </summary>
        public static string GetStringFromXml(string aName, XmlDocument doc)
        {
            try
            {
                string valueStr = "";
                string path = "//" + aName.Replace('.', '/');
                XmlNode node = doc.SelectSingleNode(path);
                if (node != null)
                {
                    valueStr = node.InnerText;
                }
                return valueStr;
            }
            catch (Exception) {}

            return string.Empty;
        }

        /// <summary>
        /// Reads the whole file, passes it with the key to Crypt.AesDecrypt, and parses the output
        /// as UTF-8 XML.
        /// </summary>
        public static XmlDocument LoadDirect(string path, byte[] key)
        {
            var fileData = System.IO.File.ReadAllBytes(path);

            byte[] decrypted;

            // The returned value of AesDecrypt is not checked; the output parameter is used
            // directly.
            Crypt.AesDecrypt(key, fileData, out decrypted);

            XmlDocument doc = new XmlDocument();

            // A byte order mark at the start of the decrypted bytes would stay in the string that
            // LoadXml receives.
            string xml = Encoding.UTF8.GetString(decrypted);
            
            doc.LoadXml(xml);

            return doc;
        }

        /// <summary>
        /// Writes one line per setting in the form practice|key|value, under a heading for each
        /// type.
        /// </summary>
        public string DumpConfig()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Config Values:");

            sb.AppendLine("\tString:");
            // String values are filtered by CurrentPractice as it is, with no mapping to the
            // default name, while the int and bool sections list every practice.
            var ss = _database.GetCollection<ConfigStringValue>("stringValues", BsonAutoId.Int32).Find(p => p.Practice == Config.CurrentPractice, 0, int.MaxValue);

            foreach (var s in ss)
            {
                // Any key containing "password", in any letter case, is shown as asterisks instead
                // of its value.
                if (s.Key.ToLower().Contains("password")) 
                {
                    sb.AppendLine($"\r\n{s.Practice}|{s.Key}|******");
                } 
                else 
                {
                    sb.AppendLine($"\r\n{s.Practice}|{s.Key}|{s.Value}");
                }
            }

            sb.AppendLine("\tInt:");
            // Int and bool values are written without masking.
            var ints = _database.GetCollection<ConfigIntValue>("intValues", BsonAutoId.Int32).FindAll();

            foreach (var i in ints)
            {
                sb.AppendLine(string.Format("\r\n{0}|{1}|{2}", i.Practice, i.Key, i.Value));
            }

            sb.AppendLine("\tBools:");
            var bools = _database.GetCollection<ConfigBoolValue>("boolValues", BsonAutoId.Int32).FindAll();

            foreach (var b in bools)
            {
                sb.AppendLine(string.Format("\r\n{0}|{1}|{2}", b.Practice, b.Key, b.Value));
            }

            return sb.ToString();
        }
    }			                                  
}
