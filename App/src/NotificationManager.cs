/*
 * Queues notification requests and shows them only after the user has been active recently,
 * choosing per item between a native toast, an external notifier process and a WPF dialog.
 * QueueNotification lazily builds the singleton, checks the WPF markup, drops typed reports
 * already recorded in Config and appends the rest to Queue. A timer started in the constructor
 * polls every 30 seconds. When input happened within the last 30 seconds, it calls
 * DisplayRequests, which snapshots and clears Queue and shows the items one by one on a background
 * task. Native toasts go through a notifier assembly reached by reflection and loaded once by
 * Initialise.
 */
using App.Dialogs;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Forms = System.Windows.Forms;
using CefSharp;
using System.Timers;
using System.IO;
using System.Diagnostics;
using MS.WindowsAPICodePack.Internal;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace App
{
	public class NotificationManager
	{
		public enum ToastTemplateType
		{
			ToastImageAndText01,
			ToastImageAndText02,
			ToastImageAndText03,
			ToastImageAndText04,
			ToastText01,
			ToastText02,
			ToastText03,
			ToastText04
		}

		/// <summary>
		/// Only Enabled (0) is compared with the int returned by the notifier's ToastsEnabled
		/// method; every other value counts as disabled.
		/// </summary>
		public enum NotificationSetting
		{
			Enabled = 0,
			DisabledForApplication = 1,
			DisabledForUser = 2,
			DisabledByGroupPolicy = 3,
			DisabledByManifest = 4
		};

		[StructLayout(LayoutKind.Sequential)]
		internal struct LASTINPUTINFO
		{
			public uint cbSize;

			public uint dwTime;
		}

		[DllImport("User32.dll")]
		private static extern bool GetLastInputInfo(ref MainDlg.LASTINPUTINFO plii);

		/// <summary>
		/// Created by Initialise on the first QueueNotification call; from then on the
		/// constructor's timer keeps polling.
		/// </summary>
		public static NotificationManager Instance = null;
		/// <summary>
		/// Full type name looked up in the notifier assembly for both the ToastsEnabled and
		/// ShowToast reflection calls, each of which also receives TagName as its first argument.
		/// </summary>
		private readonly string AssemblyName = "talveVoNotifier.Program";
		private readonly string TagName = "talveVo";
		private readonly int DefaultInputPollInterval = 30000;

		public List<NotificationQueueItem> Queue = new List<NotificationQueueItem>();
		private static Assembly NotifierAssembly = null;
		/// <summary>
		/// Set when loading the notifier assembly fails. Windows10NotificationsEnabled then returns
		/// false, sending non-fallback items to the WPF dialog.
		/// </summary>
		private static bool UseFallback = false;
		/// <summary>
		/// Static guard that lets only one display pass run at a time; it is cleared when a pass
		/// starts and restored in that pass's finally block.
		/// </summary>
		static bool CanDisplayAgain = true;

		public enum NotificationSourceType
		{
			talveVo = 0,
			Webservice = 1
		}

		public class NotificationQueueItem
		{
			public string ReportId { get; set; }
			public string Type { get; set; }
			public string WpfContent { get; set; }
			public string ToastContent { get; set; }
			public bool Fallback { get; set; }
			public NotificationSourceType From { get; set; }
			public CefSharp.IJavascriptCallback Callback { get; set; }
		}

		public class NotificationDisplayLog
		{
			public string ReportId { get; set; }
			public string Type { get; set; }
			public DateTime When { get; set; }
			public NotificationSourceType From { get; set; }

			public NotificationDisplayLog() { }

			public NotificationDisplayLog(NotificationQueueItem queueItem, DateTime when)
			{
				ReportId = queueItem.ReportId;
				Type = queueItem.Type;
				When = when;
				From = queueItem.From;
			}
		}

		public NotificationManager()
		{
			var inputPollTimer = new System.Timers.Timer();
			inputPollTimer.Interval = DefaultInputPollInterval;
			inputPollTimer.Elapsed += InputPollCheck;
			inputPollTimer.Start();
		}

		// Show queued notifications when there has been user input in the last 30 seconds
		[LogData()]
		void InputPollCheck(object sender, ElapsedEventArgs e)
		{
			// The 30-second window matches the timer interval, so items queued while the user is
			// idle wait until a poll sees fresh input.
			if (Queue.Any() && LastInputTimeAgo() < TimeSpan.FromSeconds(30))
			{
				if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
				{
					Logger.LogDebug("Notifications: Mouse input in last 30secs, displaying queued notifications");
				}
				DisplayRequests();
			}
		}

		public void DisplayRequests()
		{
			// While a pass is still running this call does nothing, and the queued items stay for
			// a later poll.
			if (CanDisplayAgain)
			{
				CanDisplayAgain = false;
				// Copying then clearing hands the current items to this pass; items queued while
				// it runs stay in Queue.
				NotificationQueueItem[] items = Queue.ToArray();
				Queue.Clear();
				// Processing of notification files has to happen on a background thread to support having to wait inbetween notifications
				Task.Factory.StartNew(() =>
				{
					try
					{
						// An exception from any item ends the loop, and the rest of the snapshot
						// is not shown because it was already removed from Queue; finally still
						// re-enables display.
						foreach (NotificationQueueItem item in items)
						{
							DisplayNotification(item);
						}
					}
					finally
					{
						CanDisplayAgain = true;
					}
				});
			}
		}

		[LogData()]
		void DisplayNotification(NotificationQueueItem item)
		{
			if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
			{
				Logger.LogDebug("Notifications: Checking if windows 10 notifications are enabled or disabled");
			}

			// Above Windows 7, items flagged Fallback that carry toast XML go to the external
			// notifier whatever the toast setting. Otherwise toast XML is shown natively when
			// toasts are enabled, and everything else falls through to the WPF dialog.
			if (!IsWindows7OrLower && item.Fallback && !String.IsNullOrEmpty(item.ToastContent))
			{
				ShowToastAlternative(item.ToastContent);
			}
			else if (Windows10NotificationsEnabled() && !String.IsNullOrEmpty(item.ToastContent))
			{
				if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
				{
					Logger.LogDebug("Notifications: Displaying win10: " + item.ReportId + ", type: " + item.Type);
				}
				ShowToast(item.ToastContent, item.Callback);
			}
			else
			{
				Logger.LogDebug("Notifications: Windows 7 or notifications disabled");
				// Dispatcher.Invoke is synchronous, so the flag is already false when the loop
				// starts. This background thread then checks every 500 ms until the dialog's
				// Closed handler sets it, which makes legacy dialogs appear one at a time.
				bool continueShowing = true;
				MainWindow.Instance.Dispatcher.Invoke(new System.Action(() =>
				{
					continueShowing = false;
					if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
					{
						Logger.LogDebug("Notifications: Displaying legacy: " + item.ReportId + ", type: " + item.Type);
					}
					// In Windows 7 write in window
					NotificationDlgWpf dlg = new NotificationDlgWpf(item.WpfContent, item.Callback);
					dlg.Show();

					dlg.Closed += (sender2, e2) =>
					{
						continueShowing = true;
					};
				}));
				while (!continueShowing)
				{
					System.Threading.Thread.Sleep(500);
				}
			}
		}

		static void Initialise()
		{
			// The assembly is loaded at most once and only above Windows 7; a load failure is
			// swallowed and switches later items to the fallback path.
			if (!IsWindows7OrLower && NotifierAssembly == null)
			{
				try
				{
					NotifierAssembly = Assembly.LoadFrom("Resources/talveVoNotifier.exe");
				} catch
				{
					UseFallback = true;
				}
			}

			if (Instance == null)
			{
				Instance = new NotificationManager();
			}
		}

		static bool IsWindows7OrLower
		{
			get
			{
				var sysInfo = SystemInfo.GetInstance();
				// Server editions are always treated as Windows 7 or lower, which turns off both
				// toast paths for them.
				if (sysInfo.WindowsServer) // Just to show that the server functions separately
				{
					return true;
				}
				else // Check for windows 10 or older
				{
					int versionMajor = Environment.OSVersion.Version.Major;
					int versionMinor = Environment.OSVersion.Version.Minor;
					// Major plus minor over ten: Windows 7 reports 6.1 and gives 6.1, so the
					// result is true, while 6.2 gives 6.2 and the result is false.
					double systemVersion = versionMajor + ((double)versionMinor / 10);
					return systemVersion <= 6.1;
				}
			}
		}

		static TimeSpan LastInputTimeAgo()
        {
			try
			{
				MainDlg.LASTINPUTINFO info = new MainDlg.LASTINPUTINFO();
				info.cbSize = (uint)Marshal.SizeOf(info);
				GetLastInputInfo(ref info);
				// TickCount minus dwTime is the milliseconds since the last input; with TickCount
				// 100000 and dwTime 95000 the result is about 5 seconds. If the call throws, a
				// zero TimeSpan is returned, which the poll treats as recent input.
				return DateTime.Now.Subtract(DateTime.Now.AddMilliseconds(-(Environment.TickCount - info.dwTime)));
			}
			catch(Exception ex)
			{
				Logger.LogError("GetLastInputInfo call failed:");
				Logger.LogError(ex.ToString());
				return default(TimeSpan);
			}
        }

		[LogData()]
		bool Windows10NotificationsEnabled()
		{
			if (IsWindows7OrLower)
			{
				return false;
			}
			else if (UseFallback)
			{
				return false;
			}
			else
			{
				Logger.LogDebug("Calling with tagname: " + TagName);
				try
				{
					// Any exception here, including a missing type or method, is logged and
					// reported as disabled.
					int setting = (int)
						NotifierAssembly.GetType(AssemblyName)
							.GetMethod("ToastsEnabled", new Type[] { typeof(string) })
							.Invoke(null, new object[] { TagName });
					if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
					{
						Logger.Log(String.Format("Windows 10 notification enable state: {0}", setting));
					}
					return setting == (int)NotificationSetting.Enabled;
				} catch (Exception e)
				{
					Logger.LogError("Error: " + e);
					return false;
				}
			}
		}

		[LogData()]
		void ShowToastAlternative(string payload)
        {
			if (IsWindows7OrLower)
			{
				Logger.LogDebug("Windows 7, skipping");
				return;
			}

			// Runs the notifier executable as a separate process rather than through reflection,
			// so this path does not need NotifierAssembly to have loaded.
			string fileName = Path.Combine(Environment.CurrentDirectory, "Resources/talveVoNotifier.exe");
			if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
			{
				Logger.LogDebug("Using \"" + fileName + "\" for notifying");
			}

			//See if file exists
			if (File.Exists(fileName))
			{
				try
				{
					if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
					{
						Logger.LogDebug("File exists, creating the PSI");
					}
					var procStart = new ProcessStartInfo(fileName);

					// Presume 2nd node is message for win10 toasts
					XmlDocument doc = Xml.ParseDocument(payload, "");
					XmlNodeList textNodes = doc.SelectNodes("//text");
					// Up to three quoted arguments are built in order: the first text node, the
					// second text node, then the action's content attribute when non-empty, for
					// example "t1" "t2" "url".
					if (textNodes.Count > 0)
					{
						procStart.Arguments += "\"" + EscapeArgument(textNodes[0].InnerText) + "\"";
					}
					if (textNodes.Count > 1)
					{
						procStart.Arguments += " \"" + EscapeArgument(textNodes[1].InnerText) + "\"";
					}
					if (doc.SelectSingleNode("//action") != null)
					{
						string launchUrl = Xml.TryGetAttributeValue(
							doc.SelectSingleNode("//action"),
							"content");
						if (!String.IsNullOrEmpty(launchUrl))
						{
							procStart.Arguments += " \"" + EscapeArgument(launchUrl) + "\"";
						}
					}

					Logger.LogDebug("Arguments: " + procStart.Arguments);
					procStart.CreateNoWindow = true;
					procStart.UseShellExecute = true;
					Process.Start(procStart);
				}
				catch (Exception ex)
				{
					Logger.LogError("Failed to run notifier");
					Logger.LogError(ex.ToString());
				}
			}
			else
			{
				Logger.Log("File missing, skipping");
			}
		}

		// Escapes quotes and trailing backslashes so the value stays a single quoted argument
		private static string EscapeArgument(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return value;
			}
			// Backslashes before a quote are doubled and the quote is escaped, so a"b becomes
			// a\"b. Trailing backslashes are doubled so they cannot escape the closing quote,
			// turning dir\ into dir\\.
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
		}

		private void ShowToast(string payload, CefSharp.IJavascriptCallback callback)
		{
			// Safety for running toast from windows 7
			if (IsWindows7OrLower)
			{
				return;
			}

			// Reached only after Windows10NotificationsEnabled returned true, which requires
			// NotifierAssembly to have loaded.
			Type classType = NotifierAssembly.GetType(AssemblyName);

			string logoImagePath = Path.GetFullPath("Resources/toast-icon.png");
			XmlDocument toastXML = new XmlDocument();
			toastXML.LoadXml(payload);
			XmlNode toastImageNode = toastXML.SelectSingleNode("//image");
			// When the toast has an image node, the first one gets a src attribute holding the
			// bundled icon's full path, and the payload is reserialized.
			if (toastImageNode != null)
			{
				XmlAttribute src = toastXML.CreateAttribute("src");
				src.InnerText = logoImagePath;
				toastImageNode.Attributes.Append(src);
				payload = toastXML.OuterXml;
			}

			MethodInfo showToastMethod = classType.GetMethod("ShowToast", new Type[] { typeof(string), typeof(string), typeof(Action<string>) });
			// Handed to the reflected ShowToast; any string it receives is written to the console
			// and forwarded to the JavaScript callback when one was given and can still execute.
			var callbackAction = new Action<string>(arg => {
				Console.WriteLine(arg);
				if (callback != null && callback.CanExecute)
				{
					callback.ExecuteAsync(arg);
				}
			});
			// A non-empty returned string is treated as an error message and logged.
			string err = (string)showToastMethod.Invoke(null, new object[] { TagName, payload, callbackAction });
			if (!String.IsNullOrEmpty(err))
			{
				Logger.LogError("Error showing toast");
				Logger.LogError(err);
			}
		}

		[LogData()]
		public static void QueueNotification(string reportId, string type, string wpfContent, string toastContent, bool fallback, CefSharp.IJavascriptCallback callback)
		{
			try
			{
				if (Instance == null)
				{
					Initialise();
				}

				if (Config.Instance.GetBool(Config.CurrentPractice, "Local.LogNotifications", false))
				{
					Logger.LogDebug("ReportId: " + reportId + ", type: " + type);
				}

				// No matter how many times we parse it -
				// throws exception to see if string is valid xml
				// If we don't do this, there is the opportunity for a crash later when
				// displaying (long after it is queued)
				XmlDocument payloadXml = Xml.ParseDocument(wpfContent, "");

				// Only items with a non-empty type are deduplicated; untyped items are always
				// queued.
				bool reportHasType = false;
				if (!String.IsNullOrEmpty(type))
				{
					reportHasType = true;
				}

				NotificationQueueItem item = new NotificationQueueItem
				{
					ReportId = reportId,
					Type = type,
					WpfContent = wpfContent,
					ToastContent = toastContent,
					Callback = callback,
					Fallback = fallback
				};

				if (reportHasType)
				{
					NotificationDisplayLog log = new NotificationDisplayLog(item, DateTime.Now);
					// A typed report already recorded in Config for the current practice is
					// dropped. Otherwise it is recorded now, at queue time, before it is
					// displayed.
					if (Config.Instance.NotificationDisplayed(Config.CurrentPractice, log))
					{
						return;
					}
					Config.Instance.AddDisplayedNotification(Config.CurrentPractice, log);
				}
				Instance.Queue.Add(item);
			}
			catch (Exception)
			{
				// Prevent weird crash
				Logger.LogError("Failed to queue notification [" + reportId + "," + type + "," + wpfContent + "]");
				return;
			}
		}

		internal class ShortCutCreator
		{
			/// <summary>
			/// Builds the shortcut path under the roaming AppData Start Menu programs folder. An
			/// existing shortcut is deleted and rebuilt by a recursive call, and that branch
			/// returns false whatever the rebuild's outcome.
			/// </summary>
			internal static bool TryCreateShortcut(string appId, string appName)
			{
				String shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
				   "\\Microsoft\\Windows\\Start Menu\\Programs\\" + appName + ".lnk";

				// if we didn't find our shortcut, create it
				if (!System.IO.File.Exists(shortcutPath))
				{
					try
					{
						InstallShortcut(appId, shortcutPath);
						return true;
					}
					catch (Exception)
					{
						return false;
					}
				}
				else
				{
					try
					{
						System.IO.File.Delete(shortcutPath);
						TryCreateShortcut(appId, appName);
						return false;
					} catch
					{
						return false;
					}
				}
			}

			static void InstallShortcut(string appId, string shortcutPath)
			{
				// find the path to the current executable
				String exePath = Process.GetCurrentProcess().MainModule.FileName;
				// The shortcut gets the running executable's path, empty arguments and the
				// executable's folder as working directory. The AppUserModel ID is committed to
				// its property store before the file is saved.
				IShellLinkW newShortcut = (IShellLinkW)new CShellLink();

				// Create a shortcut to the exe
				VerifySucceeded(newShortcut.SetPath(exePath));
				VerifySucceeded(newShortcut.SetArguments(""));
				VerifySucceeded(newShortcut.SetWorkingDirectory(Path.GetDirectoryName(exePath)));

				// Open the shortcut property store, set the AppUserModelId property
				IPropertyStore newShortcutProperties = (IPropertyStore)newShortcut;

				using (PropVariant appIdPropVar = new PropVariant(appId))
				{
					PropertyKey appUserModelIdKey = SystemProperties.System.AppUserModel.ID;
					VerifySucceeded(newShortcutProperties.SetValue(ref appUserModelIdKey, appIdPropVar));
					VerifySucceeded(newShortcutProperties.Commit());
				}

				// Commit the shortcut to disk
				IPersistFile newShortcutSave = (IPersistFile)newShortcut;
				VerifySucceeded(newShortcutSave.Save(shortcutPath, true));
			}

			private static void VerifySucceeded(uint hresult)
			{
				// Values 0 and 1 (S_OK and S_FALSE) pass. Failure HRESULTs have the high bit set,
				// so as uint they exceed 1 and throw with the code in hex.
				if (hresult > 1)
				{
					throw new Exception("Failed with HRESULT: " + hresult.ToString("X"));
				}
			}
		}
	}
}
