/*
 * Loads and caches the practice details, user list and current user for the clinical system, with
 * refresh state kept in static fields shared by every instance. Populate decides what to do. While
 * a refresh is running, a caller's callback either runs at once (if an earlier refresh has
 * finished) or waits in a queue. If the last refresh is older than MinRefreshTime, a background
 * task reloads everything and then runs the queued callbacks. Otherwise only a missing Users or
 * Practice is filled in, synchronously. On the web clinical system with IM1 in use, users and
 * practice come from the online practice configuration instead of the clinical system.
 */
using ExtractCore;
using ExtractCore.Clinical;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace App
{
    public class OrganizationDetails
    {
        public List<PracticeV3.PracticeSettingItem> RemoteSettings = new List<PracticeV3.PracticeSettingItem>();
		public OrganizationDetails()
		{

		}

		public Practice Practice { get; set; }

		public UserList Users { get; private set; }

		public User CurrentUser { get; private set; }

		/// <summary>
		/// Shared by all instances; MinValue means no refresh has completed yet, and only a
		/// successful background refresh updates it.
		/// </summary>
		private static DateTime LastRefreshed = DateTime.MinValue;

		/// <summary>
		/// Starts at 15 minutes and can be changed by SetRefreshTime.
		/// </summary>
		private static TimeSpan MinRefreshTime = TimeSpan.FromMinutes(15);

		/// <summary>
		/// True from the start of a background load until it succeeds or fails; while true,
		/// Populate queues callbacks instead of starting another load.
		/// </summary>
		public static bool Refreshing = false;

		/// <summary>
		/// Callbacks waiting for the running refresh; ExecuteDoneCallbacks empties it.
		/// </summary>
		private static List<Action> RefreshDoneCallbacks = new List<Action>();

		/// <summary>
		/// Becomes true only once all three values are loaded; a failed refresh can leave it false.
		/// </summary>
		public bool Populated
		{
			get
			{
				return Practice != null && Users != null && CurrentUser != null;
			}
		}

        [ExtractCore.Utility.LogData("SetRefreshTime")]
        public static void SetRefreshTime(int minutes)
        {
			// Zero keeps the current interval. A negative value makes the elapsed-time test in
			// Populate always true, so every call reloads.
			if (minutes == 0)
				return;

			MinRefreshTime = TimeSpan.FromMinutes(minutes);
            Logger.LogVerbose($"Set refresh time to {minutes} minutes");
        }

		private void ExecuteDoneCallbacks()
		{
			// The list is copied and cleared before invoking, so a callback that calls Populate
			// again queues itself for the next drain rather than changing the list being iterated.
			var cbs = RefreshDoneCallbacks.ToList();
			RefreshDoneCallbacks.Clear();

			foreach (var cb in cbs)
				cb?.Invoke();
		}

        [ExtractCore.Utility.LogData("PopulateUsersFromPracticeConfig")]
        private void PopulateUsersFromPracticeConfig()
        {
            Users = new ExtractCore.Patient.Extract.UserListExtract();
            foreach (var u in App.WebService.PracticeConfig.GetUsers())
            {
                Users.Add(new UserExtract(u.Username));
            }
        }

        public bool UsingEmisIM1()
        {
            // The local config flag wins; the remote "UseIM1" setting is consulted only when it is
            // false and matches after trimming and lowercasing, e.g. " True " gives true. If the
            // callback is never invoked, the result stays false.
            bool useIm1 = IGPRConfig.GetInstance().EmisWebUseIm1;
            if (!useIm1)
            {
                IGPRConfig.TryGetRemoteSettingsValue("UseIM1", val => useIm1 = val.Trim().ToLower() == "true");
            }
            return useIm1;
        }

        [ExtractCore.Utility.LogData("Populate")]
        public void Populate(ClinicalSystemAsync async, Action done)
        {
            // A null clinical system returns without invoking done.
            if (async == null)
                return;

			if (Refreshing)
			{
				// A refresh has finished before, so the caller gets the current cached data now
				// rather than waiting for the running load.
				if (LastRefreshed != DateTime.MinValue)
				{
					done?.Invoke();
					return;
				}
				RefreshDoneCallbacks.Add(done);
				return;
			}

            if (async == null)
            {
                RefreshDoneCallbacks.Add(done);
                return;
            }

            // With the default 15 minutes, a refresh finished 20 minutes ago reloads, while one
            // finished 10 minutes ago takes the else branch.
            if (LastRefreshed == DateTime.MinValue || (DateTime.Now - LastRefreshed) > MinRefreshTime)
			{
				// Set before the task starts so calls arriving during the load are queued instead
				// of starting a second load.
				Refreshing = true;

				Task.Factory.StartNew(() =>
				{
					try
					{
                        if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && UsingEmisIM1())
                        {
                            PopulateUsersFromPracticeConfig();
                            PopulatePracticeFromConfig();
                        }
                        else
                        {
                            Users = async.GetUsersSync();
                            Practice = async.GetPracticeDetailsSync();
                        }
						// The current user always comes from the clinical system, even on the IM1
						// path.
						CurrentUser = async.GetCurrentUserSync();

						// Timestamp and flag are set before callbacks run, so a callback that
						// calls Populate sees a finished refresh.
						LastRefreshed = DateTime.Now;
						Refreshing = false;

						// done is added last, so it runs after callbacks queued during the load.
						RefreshDoneCallbacks.Add(done);
						ExecuteDoneCallbacks();
					}
					catch (Exception ex)
					{
						// LastRefreshed is left unchanged, so the next call judges staleness by
						// the previous success; fields assigned before the exception keep their
						// new values.
						Refreshing = false;
						Logger.Log("OrgDetails refresh failed: " + ex);

						RefreshDoneCallbacks.Add(done);
						ExecuteDoneCallbacks();
					}
				});
			}
			else
			{
				Logger.LogVerbose("Skipping OrgDetails refresh because timespan between now and LastRefreshed < MinRefreshTime");

				// Runs on the caller's thread and fills only what is missing; CurrentUser is not
				// reloaded here.
				if (Users == null)
                {
                    if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && UsingEmisIM1())
                    {
                        PopulateUsersFromPracticeConfig();
                    }
                    else
                    {
                        Users = async.GetUsersSync();
                    }
				}

				if (Practice == null)
                {
                    if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && UsingEmisIM1())
                    {
                        PopulatePracticeFromConfig();
                    }
                    else
                    {
                        Practice = async.GetPracticeDetailsSync();
                    }
				}

				RefreshDoneCallbacks.Add(done);
				ExecuteDoneCallbacks();
			}
		}

		public void RefreshPractice()
		{
            // Always reads from the online configuration, whatever the clinical system type;
            // RefreshPracticeSync makes that choice.
            PopulatePracticeFromConfig();
		}

        public void RefreshUsers()
        {
            PopulateUsersFromPracticeConfig();
        }

		public void RefreshPracticeSync()
		{
            if (Config.ClinicalSystem() == Config.ClinicalSystemType.Web && UsingEmisIM1())
            {
                PopulatePracticeFromConfig();
            }
            else
            {
                // Creates a new clinical system connection for each call.
                Practice = TripThread.CreateAsyncClinicalSystem().GetPracticeDetailsSync();
            }
		}

		public void RefreshCurrentUserSync()
		{
			CurrentUser = TripThread.CreateAsyncClinicalSystem().GetCurrentUserSync();

			if (MainDlg.Instance().EngineerAccess)
			{
				Logger.Log("Resynced user: " + CurrentUser.Username);
			}
		}

		public void RefreshCurrentUser(Action callback)
		{
			// Runs on a background thread; a failure is logged and the callback is still invoked.
			Task.Factory.StartNew(() =>
			{
				try
				{
					RefreshCurrentUserSync();
				}
				catch (Exception ex)
				{
					Logger.Log("Current user refresh failed: " + ex);
				}
				callback?.Invoke();
			});
		}

        /// <summary>
        /// Builds practice details from the payment name and address in the online configuration.
        /// Id and HouseNo stay empty. Values are escaped for XML. Any failure is logged
        /// and leaves Practice as it was before the call.
        /// </summary>
        private void PopulatePracticeFromConfig()
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"<Surgery>");
                sb.AppendLine($"<Id></Id>");
                // Escape turns XML special characters into entities, e.g. "Smith & Jones" becomes
                // "Smith &amp; Jones"; a null value gives an empty element.
                sb.AppendLine($"<Name>{System.Security.SecurityElement.Escape(App.WebService.PracticeConfig.PaymentPracticeName)}</Name>");
                sb.AppendLine($"<Address>");
                sb.AppendLine($"<HouseNo></HouseNo>");
                sb.AppendLine($"<HouseName>{System.Security.SecurityElement.Escape(App.WebService.PracticeConfig.PaymentAddress1)}</HouseName>");
                sb.AppendLine($"<Road>{System.Security.SecurityElement.Escape(App.WebService.PracticeConfig.PaymentAddress2)}</Road>");
                sb.AppendLine($"<Village>{System.Security.SecurityElement.Escape(App.WebService.PracticeConfig.PaymentAddress3)}</Village>");
                sb.AppendLine($"<Town>{System.Security.SecurityElement.Escape(App.WebService.PracticeConfig.PaymentAddress4)}</Town>");
                sb.AppendLine($"<PostCode>{System.Security.SecurityElement.Escape(App.WebService.PracticeConfig.PaymentPostCode)}</PostCode>");
                sb.AppendLine($"</Address>");
                sb.AppendLine($"</Surgery>");
                var practice = new PracticeExtract(sb.ToString());
                practice.Inflate();
                Practice = practice;
            }
            catch (Exception ex)
            {
                Logger.Log("Failed to build practice details from config: " + ex);
            }
        }
	}
}
