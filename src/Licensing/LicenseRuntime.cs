using System;
using System.Collections.Generic;
using System.IO;
using Licensing;
using Notifications;
using Utilities;

namespace Notifications
{
	internal enum LicenseError
	{
		None,
		Licensed,
		Trial,
		TrialExpired,
		LicenseExpired,
		LicenseNotFound,
		InvalidLicense,
		HardwareMismatch,
		ActivationPending,
		VerificationFailed,
		LicenseRejected,
		LicenseCheckFailed
	}
}

namespace ProtectionRuntime
{
	internal enum LicenseSource
	{
		None,
		Inbuilt,
		HDD,
		ExternalAssembly
	}

	/// <summary>
	/// What the last licence resolve found: its status per source, where the licence came from,
	/// and the limits and hardware switches it carries.
	/// </summary>
	internal class LicenseRuntime
	{
		internal delegate void CheckHandler();
		/// <summary>
		/// Raised after each resolve, for those waiting on a check.
		/// </summary>
		internal static event CheckHandler CheckRequested;
		internal static bool Initialized;
		internal static bool LicenseCheckStarted;
		private static readonly LicenseRuntime instance = new LicenseRuntime();

		internal int Executions;
		internal DateTime ExpirationDate;
		internal int ExpirationDays;
		internal int GlobalTime;
		internal int Instances;
		internal int Runtime;
		internal string LicenseServer = "";
		internal bool FloatingLicense;
		internal string HardwareID = "";
		private LicenseError status;
		private LicenseError assemblyStatus;
		private LicenseError fileStatus;
		private LicenseSource source;
		private readonly Dictionary<string, string> additionalInfo = new Dictionary<string, string>();
		private bool trialEnabled, executionsEnabled, expirationDateEnabled, expirationDaysEnabled, globalTimeEnabled, instancesEnabled, runtimeEnabled;
		private bool serverCheckEnabled, hardwareLockEnabled, allowTransfer, requireActivation, showSplash, allowRegistration, allowReset, showAbout, allowBackup;
		private int usedExecutions, usedDays, usedGlobalTime, hardwareComponents;
		private string productName = "";

		internal static LicenseRuntime GetInstance()
		{
			return instance;
		}

		internal static void OnLicenseResolved()
		{
			CheckRequested?.Invoke();
		}

		/// <summary>
		/// At design time, keeps the licence found in a file beside the plug-in, with a note of the
		/// file and its hash, where ResolveLicense looks for a saved licence.
		/// </summary>
		internal static void RegisterLicenseFile(byte[] data, string path)
		{
			try
			{
				string name = ProtectedLicenseProvider.ToHexHash(ResourceStrings.dr(668));
				ProtectedLicenseProvider.WriteAllBytes(ProtectedLicenseProvider.GetLicenseFilePath(name), data);
				File.WriteAllLines(ProtectedLicenseProvider.GetLicenseCachePath(name), new string[] { path, Convert.ToBase64String(ResourceStrings.dn(File.ReadAllBytes(path))) });
			}
			catch
			{
			}
		}

		internal Dictionary<string, string> GetAdditionalInfo() { return additionalInfo; }
		internal LicenseError GetStatus() { return status; }
		internal LicenseSource GetSource() { return source; }
		internal void SetStatus(LicenseError value) { status = value; }
		internal void SetAssemblyStatus(LicenseError value) { assemblyStatus = value; }
		internal void SetFileStatus(LicenseError value) { fileStatus = value; }
		internal void SetSource(LicenseSource value) { source = value; }
		internal void SetTrialEnabled(bool value) { trialEnabled = value; }
		internal void SetExecutionsEnabled(bool value) { executionsEnabled = value; }
		internal void SetExpirationDateEnabled(bool value) { expirationDateEnabled = value; }
		internal void SetExpirationDaysEnabled(bool value) { expirationDaysEnabled = value; }
		internal void SetGlobalTimeEnabled(bool value) { globalTimeEnabled = value; }
		internal void SetInstancesEnabled(bool value) { instancesEnabled = value; }
		internal void SetRuntimeEnabled(bool value) { runtimeEnabled = value; }
		internal void SetUsedExecutions(int value) { usedExecutions = value; }
		internal void SetUsedDays(int value) { usedDays = value; }
		internal void SetUsedGlobalTime(int value) { usedGlobalTime = value; }
		internal void SetServerCheckEnabled(bool value) { serverCheckEnabled = value; }
		internal void SetProductName(string value) { productName = value; }
		internal void SetHardwareLockEnabled(bool value) { hardwareLockEnabled = value; }
		internal void SetAllowTransfer(bool value) { allowTransfer = value; }
		internal void SetRequireActivation(bool value) { requireActivation = value; }
		internal void SetShowSplash(bool value) { showSplash = value; }
		internal void SetAllowRegistration(bool value) { allowRegistration = value; }
		internal void SetAllowReset(bool value) { allowReset = value; }
		internal void SetShowAbout(bool value) { showAbout = value; }
		internal void SetHardwareComponents(int value) { hardwareComponents = value; }
		internal void SetAllowBackup(bool value) { allowBackup = value; }
	}
}
