/*
 * Gathers facts about the application, runtime and machine once, through a lazily created shared
 * instance, and turns them into XML for reporting. Load reads build data from the executable and
 * from the ExtractCore assembly beside it, memory and CPU from WMI, the display size, OS and .NET
 * versions, the Internet Explorer version from the registry, and whether Windows is a server
 * edition. Many of these lookups catch their own errors and fall back to zeros, "Unknown" or
 * MinValue. ToXmlString wraps the machine, Windows user and clinical user around ToXml, and fills
 * in the clinical user from the organization details when it is still "Unknown".
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Deployment.Application;
using System.Reflection;
using System.Xml.Linq;

namespace App
{
	public class SystemInfo
	{
        public SystemInfo()
        {
        }

        /// <summary>
        /// Created and loaded on the first GetInstance call; the static helpers and ToXmlString
        /// read and write through it.
        /// </summary>
        private static SystemInfo Instance;

		public string AppLocation { get; private set; }

		public string AppVersion { get; private set; }

		public string AppBuildRevision { get; private set; }

		public DateTime AppBuildDate { get; private set; }

		public string AppBuildType { get; private set; }

		public bool ClickOnceEnabled { get; private set; }

		public string ClickOnceVersion { get; private set; }

		public string ExtractLocation { get; private set; }

		public string SyncVersion { get; private set; }

		public DateTime SyncBuildDate { get; private set; }

        /// <summary>
        /// A fixed value, not detected at run time.
        /// </summary>
        public string BuildArch { get; } = "64-bit";

        /// <summary>
        /// The memory figures are in megabytes once Load has divided the WMI values.
        /// </summary>
        public long MemoryPhysicalTotal { get; private set; }

		public long MemoryPhysicalFree { get; private set; }

		public long MemoryVirtualTotal { get; private set; }

		public long MemoryVirtualFree { get; private set; }

		public string CpuName { get; private set; }

		public uint CpuPhysicalCoreCount { get; private set; }

		public uint CpuLogicalCoreCount { get; private set; }

		public uint CpuMaxClockSpeed { get; private set; }

		public int DisplayResolutionWidth { get; private set; }

		public int DisplayResolutionHeight { get; private set; }

		public string WindowsVersion { get; private set; }

		public string WindowsVersionNumber { get; private set; }

		public string DotNetVersion { get; private set; }

		public bool Net452OrAbove { get; private set; }

		public string LatestDotNetVersion { get; private set; }

		public string InternetExplorerVersion { get; private set; }

		public bool Is64BitOS { get; private set; }

		public string MachineName { get; private set; }

		public string UserStore { get; private set; }

		public string UserLoggedOn { get; private set; }

		/// <summary>
		/// Load sets this to "Unknown", and ToXmlString treats that value as not yet known.
		/// </summary>
		public string ClinicalUsername { get; set; }

		public bool ClinicalUsernameSet { get; set; }
        
		public bool WindowsServer { get; set; }

		public void Load()
		{
			AppLocation = Application.ExecutablePath;
			AppVersion = Application.ProductVersion;
            // Uses the location of the assembly that called Load.
            AppBuildDate = RetrieveLinkerTimestamp(Assembly.GetCallingAssembly().Location);
            AppBuildRevision = GetGitVersion();
            AppBuildType = "Release";
			ClickOnceEnabled = ApplicationDeployment.IsNetworkDeployed;
			// This default text is replaced by the deployment version only when the app is
			// network-deployed.
			ClickOnceVersion = "Not running as ClickOnce";
			if (ClickOnceEnabled)
			{
				ClickOnceVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
			}
            // Expects ExtractCore.dll beside that assembly; if it is missing, the version falls
            // back to "Unknown" and the build date to MinValue.
            ExtractLocation = System.IO.Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + "/ExtractCore.dll";
			SyncVersion = DllVersion(ExtractLocation);
			SyncBuildDate = RetrieveLinkerTimestamp(ExtractLocation);

			// A WMI failure leaves the memory fields at whatever was set before it, zero if
			// nothing was.
			try
			{
				ManagementObjectSearcher memManager = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
				foreach (var i in memManager.Get())
				{
					// TotalPhysicalMemory is in bytes, so 17179869184 / 1048576 gives 16384 MB.
					MemoryPhysicalTotal = long.Parse(i["TotalPhysicalMemory"].ToString()) / 1048576;
				}
				memManager = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
				foreach (ManagementObject m in memManager.Get())
				{
					// These WMI values are in kilobytes, so 8388608 / 1024 gives 8192 MB.
					MemoryPhysicalFree = long.Parse(m["FreePhysicalMemory"].ToString()) / 1024;
					MemoryVirtualTotal = long.Parse(m["TotalVirtualMemorySize"].ToString()) / 1024;
					MemoryVirtualFree = long.Parse(m["FreeVirtualMemory"].ToString()) / 1024;
				}
			}
			catch { }

			try
			{
				ManagementObjectSearcher cpuManager = new ManagementObjectSearcher($"select Name, Caption, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed from Win32_Processor");
				// Each processor overwrites the fields, so on a multi-socket machine the last one
				// reported wins.
				foreach (var item in cpuManager.Get())
				{
					// WMI returns these counts as boxed UInt32, so the direct cast matches; any
					// other type throws and is swallowed, leaving the remaining fields unset.
					CpuLogicalCoreCount = (uint)item["NumberOfLogicalProcessors"];
					CpuPhysicalCoreCount = (uint)item["NumberOfCores"];
                    CpuName = $"{item["Name"]} - {item["Caption"]}";
					CpuMaxClockSpeed = (uint)item["MaxClockSpeed"];
				}
			}
			catch { }

            // Display resolution
            DisplayResolutionWidth = Screen.PrimaryScreen.Bounds.Width;
            DisplayResolutionHeight = Screen.PrimaryScreen.Bounds.Height;

            WindowsVersion = Environment.OSVersion.VersionString;
            WindowsVersionNumber = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();
			DotNetVersion = Environment.Version.Major.ToString() + "." + Environment.Version.Minor.ToString();
			LatestDotNetVersion = LatestDotNetVersionAfter45();
			try
			{
				// A missing key makes OpenSubKey return null, and the exception falls through to
				// "Unknown".
				var part1 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer").GetValue("Version");
				var version = part1 == null ? "" : part1.ToString();

				var part2 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer").GetValue("svcVersion");
				var serviceVersion = part2 == null ? "" : part2.ToString();

                InternetExplorerVersion = version;
				// svcVersion, when present, takes precedence over Version.
				if (!string.IsNullOrEmpty(serviceVersion))
				{
					InternetExplorerVersion = serviceVersion;
				}
				// Only the major part is kept, e.g. "11.0.9600.19180" becomes "11".
				InternetExplorerVersion = InternetExplorerVersion.Split(new char[] { '.' })[0];
			}
			catch
			{
				InternetExplorerVersion = "Unknown";
			}
			Is64BitOS = Environment.Is64BitOperatingSystem;
			MachineName = Environment.MachineName;
			UserStore = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			UserLoggedOn = WindowsIdentity.GetCurrent().Name;
			ClinicalUsername = "Unknown";
			// RtlGetVersion needs the structure size filled in before the call.
			var osInfo = new Utility.Window.OSVERSIONINFOEX { OSVersionInfoSize = Marshal.SizeOf(typeof(Utility.Window.OSVERSIONINFOEX)) };
			try
			{
				Utility.Window.RtlGetVersion(ref osInfo);
				// WindowsServer stays false for workstation editions or if the call fails.
				if (osInfo.ProductType == Utility.Window.ProductType.Server)
					WindowsServer = true;
			}
			catch { }
            
		}

		/// <summary>
		/// Load runs only on first use; later calls return the same populated instance.
		/// </summary>
		public static SystemInfo GetInstance()
		{
			if (Instance == null)
			{
				Instance = new SystemInfo();
				Instance.Load();
            }
			return Instance;
		}

		private DateTime RetrieveLinkerTimestamp(string filePath)
		{
			// Only the first 2048 bytes are read, enough for the PE header in a normal executable;
			// an unreadable file yields MinValue.
			byte[] b = new byte[2048];
			Stream stream = null;

			try
			{
				stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				stream.Read(b, 0, 2048);
			}
			catch { return DateTime.MinValue; }
			finally
			{
				if (stream != null)
					stream.Close();
			}

			// In the PE format, offset 60 holds the position of the PE header, and the linker
			// timestamp sits 8 bytes after it.
			int i = BitConverter.ToInt32(b, 60);
			int secondsSince1970 = BitConverter.ToInt32(b, i + 8);
			// The timestamp counts seconds since the Unix epoch in UTC and is converted to local
			// time.
			DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			dt = dt.AddSeconds(secondsSince1970);
			dt = dt.ToLocalTime();
			return dt;
		}

		private string DllVersion(string filePath)
		{
			try
			{
				// Reflection-only loading reads the assembly name and version without running its
				// code; any failure gives "Unknown".
				var info = System.Reflection.Assembly.ReflectionOnlyLoadFrom(filePath).GetName();
				return info.Version.ToString();
			}
			catch { return "Unknown"; }
		}

		public static string GetCleanVersion()
		{
			// A build string such as "21.4.1+abc-3" is first cut at '-' to "21.4.1+abc", then its
			// first two dot parts give "21.4"; an empty build string gives "".
			string gitVersion = GetGitVersion().Split('-')[0].Trim();

			//e.g. 20.2.0+ to 20.2
			var splitgitver = gitVersion.Split('.');

			string cleanVersion = "";
			for (int i = 0; i < splitgitver.Length && i < 2; i++)
			{
				if (i != 0)
					cleanVersion += ".";

				cleanVersion += splitgitver[i].ToString();
			}

			return cleanVersion;
		}

		public static string GetGitVersion()
		{
            var build = string.Empty;
            try
            {
                // The build string comes from the embedded resource App.version.txt; if it is
                // absent or unreadable the result is empty.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("App.version.txt"))
                {
                    if (stream == null) return string.Empty;
                    using (var reader = new StreamReader(stream))
                        build = reader.ReadToEnd();
                }
            }
            catch { }
			return build;
		}

		private string LatestDotNetVersionAfter45()
		{
			string registryKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
			try
			{
				// Reads the 32-bit registry view of the .NET Framework 4 setup key.
				using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryKey))
				{
					if (ndpKey != null && ndpKey.GetValue("Release") != null)
					{
						int releaseKey = (int)ndpKey.GetValue("Release");
						// Thresholds are tested from highest to lowest and the first match wins,
						// e.g. 394802 gives "4.6.2" and sets Net452OrAbove, while 378675 gives
						// "4.5.1" and leaves it false.
						if (releaseKey >= 460798)
						{
							Net452OrAbove = true;
							return ">= 4.7";
						}
						if (releaseKey >= 394802)
						{
							Net452OrAbove = true;
							return "4.6.2";
						}
						if (releaseKey >= 394254)
						{
							Net452OrAbove = true;
							return "4.6.1";
						}
						if (releaseKey >= 393295)
						{
							Net452OrAbove = true;
							return "4.6";
						}
						if ((releaseKey >= 379893))
						{
							Net452OrAbove = true;
							return "4.5.2";
						}
						if ((releaseKey >= 378675))
						{
							return "4.5.1";
						}
						if ((releaseKey >= 378389))
						{
							return "4.5";
						}
					}
				}
			}
			catch { return "Could not determine version"; }
			// Reached when the key or its Release value is missing, or the value is below every
			// threshold.
			return "< 4.5";
		}

		public static void SetClinicalUser(string clinicalUser)
		{
			GetInstance().ClinicalUsername = clinicalUser;
		}

		public static void SetClinicalUserIfNotSet(string clinicalUser)
		{
			SystemInfo si = GetInstance();
			// Assigns whenever the stored name differs from the one given.
			if (si.ClinicalUsername != clinicalUser)
			{
				si.ClinicalUsername = clinicalUser;
			}
		}

		public string ToXmlString()
		{
			// Reads the shared instance, not this object, so its values are what get written.
			SystemInfo info = GetInstance();

            if(info.ClinicalUsername == "Unknown")
            {
                // A cached current user is used first; otherwise a synchronous refresh is tried,
                // but only once the async clinical system is initialized.
                if(App.TripThread.OrgDetails.CurrentUser != null)
                {
                    info.ClinicalUsername = App.TripThread.OrgDetails.CurrentUser.Username;
                }
                else if(App.TripThread.AsyncInitialized)
                {
                    // Blocks the caller while the clinical system is queried; if the user is still
                    // null, the catch leaves "Unknown".
                    App.TripThread.OrgDetails.RefreshCurrentUserSync();

                    try
                    {
                        info.ClinicalUsername = App.TripThread.OrgDetails.CurrentUser.Username;
                    }
                    catch(Exception)
                    {
                        
                    }
                }
            }

			return new XElement("Data",
							new XElement("Pc", info.MachineName),
							new XElement("User", Environment.UserName),
							new XElement("ClinicalUser", info.ClinicalUsername),
							info.ToXml()).ToString();
		}

		public XElement ToXml()
		{
			// Free memory, application version and ExtractCore details are loaded but not included
			// here.
			return new XElement("SystemInformation",
							new XElement("WindowsVersion", WindowsVersion),
                            new XElement("WindowsVersionNumber", WindowsVersionNumber),
							new XElement("DotNetVersion", DotNetVersion),
							new XElement("LatestDotNetVersion", LatestDotNetVersion),
							new XElement("InternetExplorerVersion", InternetExplorerVersion),
							new XElement("Is64BitOS", Is64BitOS),
							new XElement("WindowsServer", WindowsServer),
							new XElement("ClickOnceEnabled", ClickOnceEnabled),
							new XElement("DisplayResolutionWidth", DisplayResolutionWidth),
							new XElement("DisplayResolutionHeight", DisplayResolutionHeight),
							new XElement("MemoryPhysicalTotal", MemoryPhysicalTotal),
							new XElement("MemoryVirtualTotal", MemoryVirtualTotal),
							new XElement("CpuName", CpuName),
							new XElement("CpuMaxClockSpeed", CpuMaxClockSpeed),
							new XElement("CpuLogicalCoreCount", CpuLogicalCoreCount),
							new XElement("CpuPhysicalCoreCount", CpuPhysicalCoreCount),
							new XElement("Build", AppBuildRevision)
							);
		}
    }
}
