using System;
using System.Reflection;
using System.Threading;
using Notifications;
using ProtectionRuntime;

namespace Licensing
{
	/// <summary>
	/// The limits a licence turns on, and how many of them are passed; shared by the monitors.
	/// </summary>
	internal class LicenseCounters
	{
		internal int EnabledLimits;
		internal int ExceededLimits;
	}

	/// <summary>
	/// Watches one limit of a running licence on its timer. When the limit is passed it counts it,
	/// and ends the licence by the rule ResolveLicense applies at start: with AllowCopy only once
	/// every enabled limit is passed, without it at the first.
	/// </summary>
	internal abstract class LimitMonitor
	{
		internal LicenseCounters Counters;
		internal Timer CheckTimer;
		protected readonly ProtectedLicenseProvider.LicenseData2 Settings;
		protected readonly ProtectedLicenseProvider.LicenseData Usage;
		private readonly Type owner;

		protected LimitMonitor(ProtectedLicenseProvider.LicenseData2 settings, ProtectedLicenseProvider.LicenseData usage, Type owner)
		{
			Settings = settings;
			Usage = usage;
			this.owner = owner;
		}

		/// <summary>
		/// Updates the usage for this tick and tells whether the limit is passed.
		/// </summary>
		protected abstract bool LimitPassed();

		/// <summary>
		/// The message to show when the licence ends here, or null for none.
		/// </summary>
		protected abstract string ExpiryMessage();

		internal void OnTick(object state)
		{
			try
			{
				if (!LimitPassed()) return;
				Stop();
				Counters.ExceededLimits++;
				if (Settings.AllowCopy && Counters.ExceededLimits < Counters.EnabledLimits) return;
				LicenseRuntime.GetInstance().SetStatus(Settings.AllowDowngrade ? LicenseError.LicenseExpired : LicenseError.TrialExpired);
				string message = ExpiryMessage();
				if (message != null)
				{
					if (Settings.AllowEdit)
					{
						try
						{
							ProtectedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
						}
						catch
						{
						}
					}
					ProtectedLicenseProvider.ShowMessage(message);
				}
				if (Settings.AllowEdit) ProtectedLicenseProvider.TerminateProcess(ProtectedLicenseProvider.GetCurrentProcess(), 1);
			}
			catch
			{
			}
		}

		internal void Stop()
		{
			if (CheckTimer != null) CheckTimer.Dispose();
			CheckTimer = null;
		}

		protected void SaveUsage()
		{
			ProtectedLicenseProvider.LicenseData usage = Usage;
			ProtectedLicenseProvider.SaveLicense(ref usage, owner, true, null);
		}
	}

	/// <summary>
	/// The limit on minutes of use over all runs (AllowTelemetry), counted in usage.Seats.
	/// </summary>
	internal class ExpirationMonitor : LimitMonitor
	{
		internal static ExpirationMonitor Current;

		internal ExpirationMonitor(ProtectedLicenseProvider.LicenseData2 settings, ProtectedLicenseProvider.LicenseData usage, Type type, byte[] key, byte[] iv) : base(settings, usage, type)
		{
		}

		protected override bool LimitPassed()
		{
			Usage.Seats++;
			SaveUsage();
			LicenseRuntime.GetInstance().SetUsedGlobalTime(Usage.Seats);
			return Usage.Seats >= Settings.CheckIntervalMinutes;
		}

		protected override string ExpiryMessage()
		{
			if (!Settings.AllowNotifications) return null;
			return Settings.SupportEmail.Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyMi, Usage.Seats.ToString()).Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyMj, Settings.CheckIntervalMinutes.ToString()).Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyMa, "0");
		}
	}

	/// <summary>
	/// The limit on minutes in one run (AllowLogging); its timer fires once, when they are up.
	/// </summary>
	internal class ProcessMonitor : LimitMonitor
	{
		internal static ProcessMonitor Current;

		internal ProcessMonitor(ProtectedLicenseProvider.LicenseData2 settings, Assembly assembly) : base(settings, null, null)
		{
		}

		protected override bool LimitPassed()
		{
			return true;
		}

		protected override string ExpiryMessage()
		{
			return Settings.AllowApi ? Settings.SalesEmail : null;
		}
	}

	/// <summary>
	/// The expiry date (AllowRemoteDesktop).
	/// </summary>
	internal class UsageMonitor : LimitMonitor
	{
		internal static UsageMonitor Current;

		internal UsageMonitor(ProtectedLicenseProvider.LicenseData2 settings, ProtectedLicenseProvider.LicenseData usage, Type type, byte[] key, byte[] iv) : base(settings, usage, type)
		{
		}

		protected override bool LimitPassed()
		{
			return DateTime.Now >= Settings.TrialEndDate;
		}

		protected override string ExpiryMessage()
		{
			if (!Settings.AllowPlugins) return null;
			return Settings.ContactPhone.Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyMc, Settings.TrialEndDate.ToString()).Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyMd, DateTime.Now.ToString());
		}
	}

	/// <summary>
	/// The limit on days of use (AllowVirtualMachine): each new day the program runs into adds
	/// the days since the last one to usage.Level, as ResolveLicense does at start.
	/// </summary>
	internal class LicenseWatcher : LimitMonitor
	{
		internal static LicenseWatcher Current;

		internal LicenseWatcher(ProtectedLicenseProvider.LicenseData2 settings, ProtectedLicenseProvider.LicenseData usage, Type type, byte[] key, byte[] iv) : base(settings, usage, type)
		{
		}

		protected override bool LimitPassed()
		{
			DateTime today = DateTime.Today;
			if (today > Usage.ExpiryDate)
			{
				Usage.Level += (today - Usage.ExpiryDate).Days;
				Usage.ExpiryDate = today;
				SaveUsage();
				LicenseRuntime.GetInstance().SetUsedDays(Usage.Level);
			}
			return Usage.Level > Settings.ReminderDays;
		}

		protected override string ExpiryMessage()
		{
			if (!Settings.AllowExportData) return null;
			return Settings.ContactName.Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyLy, Usage.Level.ToString()).Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyMb, Settings.ReminderDays.ToString()).Replace(ProtectedLicenseProvider.LicenseConstants.FieldKeyLz, "0");
		}
	}
}
