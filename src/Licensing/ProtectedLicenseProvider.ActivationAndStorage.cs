/*
 * Loads, activates and saves license records for this provider. Activation builds a request packet
 * holding a fresh random 8-byte nonce and a machine key. It sends the packet either through
 * LicenseCipher or over a WCF NetTcp channel, checks the reply's status byte and echoed nonce,
 * then starts a timer-driven LicenseRefresher or ActivationSession using the returned interval.
 * CheckLicense reads stored records from the registry, files beside the assembly, lettered folders
 * on drives and common application data, keeping the one with the highest MachineCode, and writes
 * a regenerated record back to all of them when none is usable. Failures go to
 * HandleInvalidLicense or HandleExpiredLicense unless the caller suppresses them.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.ServiceModel;

namespace Licensing
{

	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Returns one bit per call from a 32-bit xorshift word, true when the bit is 0. keyVersion
		/// acts as the mask, and 1 means the current word is used up. A fresh word comes from the
		/// four-state xorshift128 step (shifts 11, 19, 8) and is kept in rngSpare, and the mask
		/// resets to the top bit. Later calls shift the mask right one place, so each word yields
		/// 32 bits, top to bottom. The mask must start at 1 for the first call to draw a word.
		/// </summary>
		internal bool NextRandomBit()
		{
			uint e, s;
			if (keyVersion == 1)
			{
				e = rngStateA ^ (rngStateA << 11);
				rngStateA = rngStateB;
				rngStateB = rngStateC;
				rngStateC = rngStateD;
				ProtectedLicenseProvider x = this;
				rngStateD = s = rngStateD ^ (rngStateD >> 19) ^ (e ^ (e >> 8));
				x.rngSpare = s;
				keyVersion = 0x80000000;
				return (rngSpare & keyVersion) == 0;
			}
			uint by = rngSpare;
			keyVersion = s = (keyVersion >> 1);
			return (by & s) == 0;
		}


		private void EmptyHook() { }

		/// <summary>
		/// FILETIME values count 100 ns units, so 10000000 is one second. A tick that arrives less
		/// than a second after the last recorded time ends the process with exit code 1; otherwise
		/// the time is recorded for the next tick.
		/// </summary>
		private static void OnClockTick(object e, System.Timers.ElapsedEventArgs s)
		{
			if (Math.Abs(DateTime.Now.ToFileTimeUtc() - ProtectedLicenseProvider.lastCheck.ToFileTimeUtc()) < 10000000) ProtectedLicenseProvider.TerminateProcess(ProtectedLicenseProvider.GetCurrentProcess(), 1);
			ProtectedLicenseProvider.lastCheck = DateTime.Now;
		}

		private static bool BytesMatchAt(byte[] e, byte[] s, int x, int y, int @as)
		{
			if ((x + @as) > e.Length) return false;
			if ((y + @as) > s.Length) return false;
			for (int by = 0; by < @as; by++)
			{
				if (e[x + by] != s[y + by]) return false;
			}
			return true;
		}

		/// <summary>
		/// Handles a failed or unverifiable check. With AllowDiagnostics the ActivationUrl text is
		/// shown as the message. With AllowEdit the main window is disabled first and the process
		/// is ended after the message.
		/// </summary>
		private static void HandleInvalidLicense(LicenseData2 y)
		{
			if (y.AllowDiagnostics)
			{
				string s = y.ActivationUrl;
				if (y.AllowEdit)
				{
					// The timer is held in a static field so it stays referenced after this method
					// returns. It first fires after LicenseLevel milliseconds and then every 30
					// seconds.
					if (ProtectedLicenseProvider.IsLicensed)
						ProtectedLicenseProvider.TimerHost.ReminderTimer = new Timer(new TimerCallback(new ProtectedLicenseProvider.TimerHost().RemindRestart), null, ProtectedLicenseProvider.LicenseLevel, 30000);
					try
					{
						// Errors here are ignored so the message still appears when the window
						// cannot be disabled.
						ProtectedLicenseProvider.EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false); // EN: Disable the window.
					}
					catch { }
				}
				ProtectedLicenseProvider.ShowMessage(s); // EN: Visual indication of error
			}

			if (y.AllowEdit)
			{
				try
				{
					ProtectedLicenseProvider.TerminateProcess(ProtectedLicenseProvider.GetCurrentProcess(), 1);
				}
				catch { }
			}
		}

		/// <summary>
		/// Does the same as HandleInvalidLicense for a rejected license, but it is gated by
		/// AllowCustomization and shows ErrorMessage instead.
		/// </summary>
		private static void HandleExpiredLicense(LicenseData2 y)
		{
			if (y.AllowCustomization)
			{
				string s = y.ErrorMessage;
				if (y.AllowEdit)
				{
					if (ProtectedLicenseProvider.IsLicensed)
						ProtectedLicenseProvider.TimerHost.ReminderTimer = new Timer(new TimerCallback(new ProtectedLicenseProvider.TimerHost().RemindRestart), null, ProtectedLicenseProvider.LicenseLevel, 30000);
					try
					{
						ProtectedLicenseProvider.EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false); // EN: Disable the window.
					}
					catch { }
				}
				ProtectedLicenseProvider.ShowMessage(s); // EN: Visual indication of error
			}
			if (y.AllowEdit)
			{
				try
				{
					ProtectedLicenseProvider.TerminateProcess(ProtectedLicenseProvider.GetCurrentProcess(), 1);
				}
				catch { }
			}
		}

		internal static bool TryActivateLocal(byte[] e, byte[] s, byte[] x, LicenseData2 y, LicenseData2 @as, ref Notifications.LicenseError by, bool db)
		{
			try
			{
				System.Security.Cryptography.RandomNumberGenerator rv = System.Security.Cryptography.RandomNumberGenerator.Create();
				byte[] de = new byte[8];
				rv.GetBytes(de);
				ulong @do = BitConverter.ToUInt64(de, 0);
				// A 29-character key encodes to 58 bytes in UTF-16. A non-empty marker that
				// differs from dr(612) replaces it.
				byte[] gk = Encoding.Unicode.GetBytes(BuildKeyTertiary(true, true, true, true, true, true, true));
				string hg = GetLicenseMarker();
				if (hg != null && hg.Length > 0 && hg != Utilities.ResourceStrings.dr(612)) gk = Encoding.Unicode.GetBytes(hg);
				byte[] rw = BitConverter.GetBytes(x.Length);
				// Packet layout: byte 0 is 0, bytes 1-8 are the nonce, byte 9 is the key length,
				// bytes 10-13 are the payload length, then the key, then the payload. With a
				// 58-byte key and a 100-byte payload the array is 172 bytes and the payload starts
				// at 72. Convert.ToByte throws for keys over 255 bytes.
				byte[] @if = new byte[14 + gk.Length + x.Length];
				@if[0] = 0;
				Array.Copy(de, 0, @if, 1, 8);
				@if[9] = Convert.ToByte(gk.Length);
				Array.Copy(rw, 0, @if, 10, 4);
				Array.Copy(gk, 0, @if, 14, gk.Length);
				Array.Copy(x, 0, @if, 14 + gk.Length, x.Length);
				byte[] @in = (new LicenseCipher(y.ProductName)).ActivateBytes(@if);

				// A reply whose first byte is 1 is a rejection. A null or empty reply is a failed
				// check.
				if (@in != null && @in.Length > 0 && @in[0] == 1)
				{
					by = Notifications.LicenseError.LicenseRejected;
					if (!db) ProtectedLicenseProvider.HandleExpiredLicense(@as);
					return false;
				}
				else if (@in == null || @in.Length == 0)
				{
					by = Notifications.LicenseError.LicenseCheckFailed;
					if (!db) ProtectedLicenseProvider.HandleInvalidLicense(@as);
					return false;
				}
				byte[] @is = new byte[0];
				using (System.Security.Cryptography.SymmetricAlgorithm ls = Utilities.ResourceStrings.CreateCipher())
				{
					ls.Mode = System.Security.Cryptography.CipherMode.CBC;
					// The reply is decrypted in CBC mode with the given key and IV.
					// FlushFinalBlock removes the padding, so a tampered or wrongly keyed reply
					// throws into the catch.
					System.Security.Cryptography.ICryptoTransform on = ls.CreateDecryptor(e, s);
					using (MemoryStream or = new MemoryStream())
					{
						using (System.Security.Cryptography.CryptoStream ry = new System.Security.Cryptography.CryptoStream(or, on, System.Security.Cryptography.CryptoStreamMode.Write))
						{
							ry.Write(@in, 0, @in.Length);
							ry.FlushFinalBlock();
							@is = or.ToArray();
						}
					}
				}
				// The plaintext is a 4-byte length N, N bytes that are only skipped here, then the
				// body. The body holds a 0 status byte, the echoed nonce (bytes 1-8), a Guid
				// (9-24), an int (25-28) and the refresh interval in seconds (29-32). A body
				// shorter than 33 bytes throws and counts as a failed check.
				if (@as.ValidateLicenseFile(@is))
				{
					MemoryStream pn = new MemoryStream(@is);
					BinaryReader rz = new BinaryReader(pn);
					pn.Position = 0;
					byte[] pt = rz.ReadBytes(rz.ReadInt32());
					byte[] pv = rz.ReadBytes((int)pn.Length - 4 - pt.Length);
					rz.Close();

					if (pv.Length > 0 && pv[0] == 0)
					{
						// A nonce that differs from the one sent means the reply does not answer
						// this request.
						if (BytesMatchAt(de, pv, 0, 1, 8))
						{
							byte[] qo = new byte[16];
							Array.Copy(pv, 9, qo, 0, 16);
							Guid qp = new Guid(qo);
							int qt = BitConverter.ToInt32(pv, 25);
							int ro = BitConverter.ToInt32(pv, 29);
							// Any running refresher is stopped so only the newest one keeps
							// refreshing. An interval of 60 gives a due time and period of 60000
							// ms.
							if (LicenseRefresher.Current != null) LicenseRefresher.Current.StopRefresh();
							LicenseRefresher.Current = new LicenseRefresher(@do, gk, qp, qt, y.ProductName, ro, @as);
							LicenseRefresher.Current.RefreshTimer = new Timer(new TimerCallback(LicenseRefresher.Current.Refresh), null, ro * 1000, ro * 1000);
							return true;
						}
						else
						{
							by = Notifications.LicenseError.LicenseCheckFailed;
							if (!db) ProtectedLicenseProvider.HandleInvalidLicense(@as);
							return false;
						}
					}
					else
					{
						by = Notifications.LicenseError.LicenseRejected;
						if (!db) ProtectedLicenseProvider.HandleExpiredLicense(@as);
						return false;
					}
				}
				else
				{
					by = Notifications.LicenseError.LicenseCheckFailed;
					if (!db) ProtectedLicenseProvider.HandleInvalidLicense(@as);
					return false;
				}
			}
			catch (Exception)
			{
				by = Notifications.LicenseError.LicenseCheckFailed;
				if (!db) ProtectedLicenseProvider.HandleInvalidLicense(@as);
				return false;
			}
		}

		/// <summary>
		/// Tells every registered session on shutdown. Errors are ignored because the process is
		/// exiting anyway.
		/// </summary>
		private static void OnProcessExit(object e, EventArgs s)
		{
			try { ProtectedLicenseProvider.ActivationSession.NotifyAll(true); }
			catch { }
		}

		internal static bool TryActivateOverService(byte[] e, byte[] s, LicenseData2 x, LicenseData2 y, ref Notifications.LicenseError @as, bool by, bool db, out string de, System.ServiceModel.SecurityMode @do
			, global::System.Net.NetworkCredential gk)
		{
			de = "";
			try
			{
				// The flag makes the exit handler subscribe only once per process, however many
				// activations run.
				if (!ProtectedLicenseProvider.hasCache)
				{
					ProtectedLicenseProvider.hasCache = true;
					AppDomain.CurrentDomain.ProcessExit += new System.EventHandler(OnProcessExit);
				}

				System.Security.Cryptography.RandomNumberGenerator sb = System.Security.Cryptography.RandomNumberGenerator.Create();
				byte[] hg = new byte[8];
				sb.GetBytes(hg);
				ulong @if = BitConverter.ToUInt64(hg, 0);

				byte[] @in = Encoding.Unicode.GetBytes(BuildKeyTertiary(true, true, true, true, true, true, true));

				string @is = GetLicenseMarker();
				if (@is != null && @is.Length > 0 && @is != Utilities.ResourceStrings.dr(612)) @in = Encoding.Unicode.GetBytes(@is);

				byte[] ls = Encoding.Unicode.GetBytes(Environment.MachineName);
				// Packet layout: byte 0 is 0, bytes 1-8 are the nonce, byte 9 is the key length L,
				// then L key bytes, then one byte with the machine-name length M, then M name
				// bytes. A 58-byte key and a 10-character name give 11+58+20 = 89 bytes, with the
				// name-length byte at index 68.
				byte[] on = new byte[11 + @in.Length + ls.Length];

				on[0] = 0;
				Array.Copy(hg, 0, on, 1, 8);
				on[9] = Convert.ToByte(@in.Length);
				Array.Copy(@in, 0, on, 10, @in.Length);
				on[10 + @in.Length] = Convert.ToByte(ls.Length);
				Array.Copy(ls, 0, on, 11 + @in.Length, ls.Length);


				System.ServiceModel.EndpointAddress @or = new System.ServiceModel.EndpointAddress(new Uri(x.ProductVersion));

				// The session's own binding at the registration step gets the same security mode
				// and connection limit.
				NetTcpBinding ib = new NetTcpBinding(@do);
				ib.MaxConnections = 4500;
				ChannelFactory<ActivationContract> pn = new ChannelFactory<ActivationContract>(ib, @or);
				if (gk != null) pn.Credentials.Windows.ClientCredential = gk;

				ActivationContract pt = pn.CreateChannel();

				// Communication faults throw here and are reported as LicenseCheckFailed.
				byte[] pv = pt.Activate(on);

				if (pv != null && pv.Length > 0 && pv[0] == 1)
				{
					@as = Notifications.LicenseError.LicenseRejected;
					if (!by) ProtectedLicenseProvider.HandleExpiredLicense(y);
					return false;
				}
				else if (pv == null || pv.Length == 0)
				{
					@as = Notifications.LicenseError.LicenseCheckFailed;
					if (!by) ProtectedLicenseProvider.HandleInvalidLicense(y);
					return false;
				}

				var se = pv;
				// Unlike the local path, the reply is not decrypted; LicenseData2.VerifyLicense
				// checks the raw bytes. The reply then uses the same length-prefixed layout and
				// body offsets.
				if (LicenseData2.VerifyLicense(se))
				{
					MemoryStream qt = new MemoryStream(se);
					BinaryReader se1 = new BinaryReader(qt);
					qt.Position = 0;
					byte[] ro = se1.ReadBytes(se1.ReadInt32());
					byte[] rv = se1.ReadBytes((int)qt.Length - 4 - ro.Length);
					se1.Close();

					if (rv.Length > 0 && rv[0] == 0)
					{
						if (BytesMatchAt(hg, rv, 0, 1, 8))
						{
							byte[] rw = new byte[16];
							Array.Copy(rv, 9, rw, 0, 16);
							Guid rx = new Guid(rw);
							int ry = BitConverter.ToInt32(rv, 25);
							int rz = BitConverter.ToInt32(rv, 29);
							// With db set, all earlier sessions are stopped before this one is
							// registered.
							if (db) { ProtectedLicenseProvider.ActivationSession.StopAll(); }
							// The session keeps the open channel and factory for its heartbeats.
							// It is registered under its SessionId, and a heartbeat is sent every
							// rz seconds.
							ActivationSession sa = new ActivationSession(@if, @in, rx, ry, x.ProductVersion, rz, y, pt, pn);
							sa.Endpoint = x.ProductVersion; sa.Binding = new NetTcpBinding(@do); sa.Binding.MaxConnections = 4500; sa.Credential = gk;
							ProtectedLicenseProvider.ActivationSession.Register(sa.SessionId, sa);
							sa.HeartbeatTimer = new Timer(new TimerCallback(sa.SendHeartbeat), null, rz * 1000, rz * 1000);
							de = sa.SessionId;


							return true;
						}
						else
						{
							@as = Notifications.LicenseError.LicenseCheckFailed;
							if (!by) ProtectedLicenseProvider.HandleInvalidLicense(y);
							return false;
						}
					}
					else
					{
						@as = Notifications.LicenseError.LicenseRejected;
						if (!by) ProtectedLicenseProvider.HandleExpiredLicense(y);
						return false;
					}
				}
				else
				{
					@as = Notifications.LicenseError.LicenseCheckFailed;
					if (!by) ProtectedLicenseProvider.HandleInvalidLicense(y);
					return false;
				}
			}
			catch (Exception)
			{
				@as = Notifications.LicenseError.LicenseCheckFailed;
				if (!by) ProtectedLicenseProvider.HandleInvalidLicense(y);
				return false;
			}
		}

		/// <summary>
		/// Forces a full recheck from a background worker.
		/// </summary>
		private static void OnBackgroundWork(object e, DoWorkEventArgs s) => ProtectedLicenseProvider.CheckLicense(true);
		/// <summary>
		/// Runs once per process unless e forces it again. Each loader replaces y only with a
		/// record that has a higher MachineCode. An unforced run adopts the stored CompanyName
		/// parts and system id. A forced run, or a record that cannot be split into three parts or
		/// decoded, leaves x false, so a new record is generated and saved.
		/// </summary>
		internal static void CheckLicense(bool e)
		{
			if (!ProtectedLicenseProvider.isChecked | e)
			{
				ProtectedLicenseProvider.isChecked = true;
				string s = "";
				bool x = false;
				ProtectedLicenseProvider.LicenseData y = null;
				try
				{
					s = BuildLicenseKey(false);
					ProtectedLicenseProvider.LoadFromRegistry(ref y, null, s);
					ProtectedLicenseProvider.LoadFromFiles(ref y, typeof(ProtectedLicenseProvider), s);
					ProtectedLicenseProvider.LoadFromCommonData(ref y, null, s);
					if (!e)
					{
						if (y != null && y.CompanyName != null && y.CompanyName.Length > 0)
						{
							// If fewer than three backslash-separated parts exist, the indexing
							// throws before x is set, so the record is treated as unusable.
							string[] by = y.CompanyName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
							ProtectedLicenseProvider.licenseKey = by[0].Trim(); ProtectedLicenseProvider.licenseOwner = by[1].Trim(); ProtectedLicenseProvider.licenseProduct = by[2].Trim();
							ProtectedLicenseProvider.cachedSystemId = System.Text.Encoding.Unicode.GetString(System.Convert.FromBase64String(y.ContactEmail));
							x = true;
						}
					}
				}
				catch { }
				// When the verification token equals this fixed value, a loaded record is
				// discarded as well.
				if (GetVerificationToken() == 1718264361) x = false;
				if (!x)
				{
					ProtectedLicenseProvider.licenseKey = BuildKeyPrimary(true, true, true, true, true, true, false);
					ProtectedLicenseProvider.licenseOwner = BuildKeySecondary(true, true, true, true, true, true, false);
					ProtectedLicenseProvider.licenseProduct = BuildKeyTertiary(true, true, true, true, true, true, false);
					// The system id is the first non-empty value of processor ids, activation code
					// and BIOS serial. If all are empty, the previous cachedSystemId is kept.
					if (ProtectedLicenseProvider.cachedProcessorIds != null && ProtectedLicenseProvider.cachedProcessorIds.Length > 0) ProtectedLicenseProvider.cachedSystemId = ProtectedLicenseProvider.cachedProcessorIds; else if (ProtectedLicenseProvider.activationCode != null && ProtectedLicenseProvider.activationCode.Length > 0) ProtectedLicenseProvider.cachedSystemId = ProtectedLicenseProvider.activationCode; else if (ProtectedLicenseProvider.cachedBiosSerial != null && ProtectedLicenseProvider.cachedBiosSerial.Length > 0) ProtectedLicenseProvider.cachedSystemId = ProtectedLicenseProvider.cachedBiosSerial;
					if (y == null) y = new LicenseData();
					// The three parts are joined with the dr(72) string. The reload path above
					// splits CompanyName on backslashes.
					y.CompanyName = ProtectedLicenseProvider.licenseKey + Utilities.ResourceStrings.dr(72) + ProtectedLicenseProvider.licenseOwner + Utilities.ResourceStrings.dr(72) + ProtectedLicenseProvider.licenseProduct;
					y.ContactEmail = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(ProtectedLicenseProvider.cachedSystemId));
					// Passing false skips the LicenseHint registry copy. The record is saved under
					// the name s built above.
					ProtectedLicenseProvider.SaveLicense(ref y, typeof(ProtectedLicenseProvider), false, s);
				}
				// The lock and isBlocked flag make sure only the first unforced run that loaded a
				// stored record starts the 500 ms expiry timer and subscribes to CheckRequested.
				lock (ProtectedLicenseProvider.pendingLock)
				{
					if (!e & x && !ProtectedLicenseProvider.isBlocked)
					{
						ProtectedLicenseProvider.isBlocked = true;
						ProtectedLicenseProvider.TrialTimer.ExpiryTimer = new Timer(new TimerCallback(ProtectedLicenseProvider.TrialTimer.OnTimerElapsed), null, 500, 500);
						ProtectionRuntime.LicenseRuntime.CheckRequested += new ProtectionRuntime.LicenseRuntime.CheckHandler(ProtectedLicenseProvider.DetachCheckHandler);
					}
				}
			}
		}

		/// <summary>
		/// Runs on the first CheckRequested event, sets isPending and unsubscribes itself, so later
		/// events do nothing. A new delegate for the same static method compares equal, so the
		/// removal matches the earlier subscription.
		/// </summary>
		private static void DetachCheckHandler()
		{
			if (!ProtectedLicenseProvider.isPending)
			{
				ProtectedLicenseProvider.isPending = true;
				try
				{
					ProtectionRuntime.LicenseRuntime.CheckRequested -= new ProtectionRuntime.LicenseRuntime.CheckHandler(ProtectedLicenseProvider.DetachCheckHandler);
				}
				catch { }
			}
		}

		/// <summary>
		/// Compares s.DefaultTitle with an expected 29-character key in six 4-character groups at
		/// offsets 0, 5, 10, 15, 20 and 25. The groups are tied to ShowAbout, AllowTransfer,
		/// RequireActivation, AllowRegistration, ShowSplash and AllowReset. A differing group
		/// counts as a mismatch only when its option is on, but the match flags are set whatever
		/// the options. DefaultTitle must have at least 29 characters, or Substring throws to the
		/// caller.
		/// </summary>
		internal static bool ValidateKeyPattern(int allowed, LicenseData2 s, ref bool transferMatch, ref bool activationMatch, ref bool registrationMatch, ref bool splashMatch, ref bool aboutMatch, ref bool resetMatch)
		{
			transferMatch = false;
			activationMatch = false;
			registrationMatch = false;
			splashMatch = false;
			aboutMatch = false;
			resetMatch = false;

			string expected = BuildKeyTertiary(s.AllowTransfer, s.RequireActivation, s.AllowRegistration, s.ShowSplash, s.ShowAbout, s.AllowReset, true);
			// If the tertiary key is not 29 characters, the method returns false with every flag
			// still false.
			if (expected.Length != 29) return false;

			int mismatches = 0;
			if (s.ShowAbout && s.DefaultTitle.Substring(0, 4) != expected.Substring(0, 4)) mismatches++;
			if (s.DefaultTitle.Substring(0, 4) == expected.Substring(0, 4)) aboutMatch = true;
			if (s.AllowTransfer && s.DefaultTitle.Substring(5, 4) != expected.Substring(5, 4)) mismatches++;
			if (s.DefaultTitle.Substring(5, 4) == expected.Substring(5, 4)) transferMatch = true;
			// The activation group also passes when IsKnownHash accepts it, and the splash group
			// below passes when ContainsMacKey accepts it.
			if (s.RequireActivation && s.DefaultTitle.Substring(10, 4) != expected.Substring(10, 4) && !IsKnownHash(s.DefaultTitle.Substring(10, 4))) mismatches++;
			if (s.DefaultTitle.Substring(10, 4) == expected.Substring(10, 4)) activationMatch = true;
			else if (IsKnownHash(s.DefaultTitle.Substring(10, 4))) activationMatch = true;
			if (s.AllowRegistration && s.DefaultTitle.Substring(15, 4) != expected.Substring(15, 4)) mismatches++;
			if (s.DefaultTitle.Substring(15, 4) == expected.Substring(15, 4)) registrationMatch = true;
			if (s.ShowSplash && s.DefaultTitle.Substring(20, 4) != expected.Substring(20, 4) && !ContainsMacKey(s.DefaultTitle.Substring(20, 4))) mismatches++;
			if (s.DefaultTitle.Substring(20, 4) == expected.Substring(20, 4)) splashMatch = true;
			else if (ContainsMacKey(s.DefaultTitle.Substring(20, 4))) splashMatch = true;
			if (s.AllowReset && s.DefaultTitle.Substring(25, 4) != expected.Substring(25, 4)) mismatches++;
			if (s.DefaultTitle.Substring(25, 4) == expected.Substring(25, 4)) resetMatch = true;

			// If mismatches exceed MaxActivations, the count is redone against the secondary key,
			// then the primary key. These recounts leave the match flags alone and skip the extra
			// group checks. For example, with MaxActivations 1, two tertiary mismatches give 1-2 <
			// 0, so the secondary key is tried; one mismatch there stops the fallbacks.
			if (s.MaxActivations - mismatches < 0)
			{
				expected = BuildKeySecondary(s.AllowTransfer, s.RequireActivation, s.AllowRegistration, s.ShowSplash, s.ShowAbout, s.AllowReset, true);
				if (expected.Length == 29)
				{
					mismatches = 0;
					if (s.ShowAbout && s.DefaultTitle.Substring(0, 4) != expected.Substring(0, 4)) mismatches++;
					if (s.AllowTransfer && s.DefaultTitle.Substring(5, 4) != expected.Substring(5, 4)) mismatches++;
					if (s.RequireActivation && s.DefaultTitle.Substring(10, 4) != expected.Substring(10, 4)) mismatches++;
					if (s.AllowRegistration && s.DefaultTitle.Substring(15, 4) != expected.Substring(15, 4)) mismatches++;
					if (s.ShowSplash && s.DefaultTitle.Substring(20, 4) != expected.Substring(20, 4)) mismatches++;
					if (s.AllowReset && s.DefaultTitle.Substring(25, 4) != expected.Substring(25, 4)) mismatches++;
				}
				if (s.MaxActivations - mismatches < 0)
				{
					expected = BuildKeyPrimary(s.AllowTransfer, s.RequireActivation, s.AllowRegistration, s.ShowSplash, s.ShowAbout, s.AllowReset, true);
					if (expected.Length == 29)
					{
						mismatches = 0;
						if (s.ShowAbout && s.DefaultTitle.Substring(0, 4) != expected.Substring(0, 4)) mismatches++;
						if (s.AllowTransfer && s.DefaultTitle.Substring(5, 4) != expected.Substring(5, 4)) mismatches++;
						if (s.RequireActivation && s.DefaultTitle.Substring(10, 4) != expected.Substring(10, 4)) mismatches++;
						if (s.AllowRegistration && s.DefaultTitle.Substring(15, 4) != expected.Substring(15, 4)) mismatches++;
						if (s.ShowSplash && s.DefaultTitle.Substring(20, 4) != expected.Substring(20, 4)) mismatches++;
						if (s.AllowReset && s.DefaultTitle.Substring(25, 4) != expected.Substring(25, 4)) mismatches++;
					}
					if (s.MaxActivations - mismatches < 0)
					{
						// As a last fallback, an exact match with a license marker other than
						// dr(612) clears every mismatch.
						expected = GetLicenseMarker();
						if (s.DefaultTitle == expected && expected != Utilities.ResourceStrings.dr(612)) mismatches = 0;
					}
				}
			}

			// For example, allowed 1 and one remaining mismatch return true; two return false.
			return allowed - mismatches >= 0;
		}

		/// <summary>
		/// Reads the LastKey record, and first the LicenseHint record when x is set. Each read
		/// keeps the higher MachineCode.
		/// </summary>
		internal static void LoadStoredLicense(ref LicenseData e, string s, bool x)
		{
			if (x) ProtectedLicenseProvider.LoadFromRegistry(ref e, s, ProtectedLicenseProvider.LicenseHint);
			ProtectedLicenseProvider.LoadFromRegistry(ref e, s, ProtectedLicenseProvider.LastKey);
		}

		/// <summary>
		/// Looks in HKEY_CURRENT_USER under the root s, or under FieldKeyLj then FieldKeyLl when s
		/// is null, followed by x and dr(72). The dr(616) value is decrypted with SecretKey and
		/// InitVector. Any failure leaves e unchanged.
		/// </summary>
		internal static void LoadFromRegistry(ref LicenseData e, string s, string x)
		{
			try
			{
				string y = LicenseConstants.FieldKeyLj;
				string @as = LicenseConstants.FieldKeyLl;
				string by = x + Utilities.ResourceStrings.dr(72);

				Microsoft.Win32.RegistryKey db = null;
				db = Microsoft.Win32.Registry.CurrentUser;

				Microsoft.Win32.RegistryKey de = null;
				if (s == null)
				{
					de = db.OpenSubKey(y + by, false);
					if (de == null) de = db.OpenSubKey(@as + by, false);
				}
				else de = db.OpenSubKey(s + by, false);
				if (de != null)
				{
					LicenseData @do = new LicenseData();
					@do.TryLoadEncrypted((string)de.GetValue(Utilities.ResourceStrings.dr(616)), ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector);
					if (e == null) e = @do;
					if (@do.MachineCode > e.MachineCode) e = @do;
				}

			}
			catch { }
		}

		/// <summary>
		/// Uses the name x when non-empty, otherwise LastKey. It checks the folder beside the
		/// assembly of s, then lettered folders in Documents and on ready drives whose format and
		/// type match dr(620) and dr(624).
		/// </summary>
		internal static void LoadFromFiles(ref LicenseData e, Type s, string x)
		{
			string y = ProtectedLicenseProvider.LastKey;
			if (x != null && x.Length > 0) y = x;
			try
			{
				if (Utilities.ResourceStrings.GetLocation(s.Assembly).ToString().Length > 0 && System.IO.File.Exists(Utilities.ResourceStrings.GetLocation(s.Assembly).ToString()))
				{
					LicenseData @as = new LicenseData();
					string by = TryReadFile(System.IO.Path.GetDirectoryName(Utilities.ResourceStrings.GetLocation(s.Assembly).ToString()), y);
					if (by != null && by.Length > 0)
					{
						@as.TryLoadEncrypted(by, ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector);
						if (e == null) e = @as;
						if (@as.MachineCode > e.MachineCode) e = @as;
					}
				}
			}
			catch { }

			try
			{
				// The start letter comes from the name's first UTF-8 byte. Above 26 only its low 4
				// bits are kept, and 64 is added. A name starting with 'L' (76) gives 76 & 15 =
				// 12, then 76. An empty name throws here and skips the drive search.
				int db = System.Text.Encoding.UTF8.GetBytes(y)[0];
				db &= 255;
				if (db > 26) db &= 15;
				db += 64;

				ProtectedLicenseProvider.LoadFromDrives(Environment.GetFolderPath(Environment.SpecialFolder.Personal), y, db, ref e);

				foreach (System.IO.DriveInfo de in System.IO.DriveInfo.GetDrives())
				{
					try
					{
						if (de.IsReady && de.DriveFormat == Utilities.ResourceStrings.dr(620))
							if (de.DriveType.ToString().ToUpper() == Utilities.ResourceStrings.dr(624))
								LoadFromDrives(de.Name, y, db, ref e);
					}
					catch { }
				}

			}
			catch { }

		}

		/// <summary>
		/// Tries up to 26 letters after x, wrapping from 'Z' (90) to 'A' (65). A start of 76 covers
		/// M through Z and then A through L. The first letter with a directory matching letter plus
		/// dr(628) is read and ends the search, even when reading it fails.
		/// </summary>
		private static void LoadFromDrives(string e, string s, int x, ref ProtectedLicenseProvider.LicenseData y)
		{
			try
			{
				byte @as = (byte)x;
				for (int by = 0; by < 26; by++)
				{
					@as++;
					if (@as > 90) @as = 65;

					string[] db = System.IO.Directory.GetDirectories(e, System.Text.Encoding.ASCII.GetString(new byte[] { @as }) + Utilities.ResourceStrings.dr(628));
					if (db != null && db.Length > 0)
					{
						try
						{
							ProtectedLicenseProvider.LicenseData de = new ProtectedLicenseProvider.LicenseData();
							string @do = TryReadFile(db[0], s);
							if (@do != null && @do.Length > 0)
							{
								de.TryLoadEncrypted(@do, ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector);
								if (y == null) y = de;
								if (de.MachineCode > y.MachineCode) y = de;
							}
							break;
						}
						catch
						{
							break;
						}
					}
				}
			}
			catch { }
		}

		internal static void LoadFromAppData(ref LicenseData e, string s, bool x)
		{
			ProtectedLicenseProvider.LoadFromCommonData(ref e, s, ProtectedLicenseProvider.LastKey);
			if (x) ProtectedLicenseProvider.LoadFromCommonData(ref e, s, ProtectedLicenseProvider.LicenseHint);
		}

		/// <summary>
		/// The path is built by plain concatenation of CommonApplicationData, y and x, so y must
		/// carry its own separators. The file is decoded as UTF-16 before decryption.
		/// </summary>
		internal static void LoadFromCommonData(ref LicenseData e, string s, string x)
		{
			try
			{
				string y = LicenseConstants.FieldKeyLm;
				if (s != null) y = s;
				if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + y + x))
				{
					LicenseData @as = new LicenseData();
					@as.TryLoadEncrypted(System.Text.Encoding.Unicode.GetString(ReadAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + y + x)), ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector);
					if (e == null) e = @as;
					if (@as.MachineCode > e.MachineCode) e = @as;
				}
			}
			catch { }
		}

		/// <summary>
		/// Writes the record to every store the loaders read: the LicenseHint registry key when x
		/// is set, the named registry key, the file beside the assembly, the lettered drive folders
		/// and common application data. Each store has its own try, so one failure does not stop
		/// the rest.
		/// </summary>
		internal static void SaveLicense(ref ProtectedLicenseProvider.LicenseData e, Type s, bool x, string y)
		{
			string @as = ProtectedLicenseProvider.LastKey;
			if (y != null && y.Length > 0) @as = y;
			if (x)
			{
				try
				{
					string by = LicenseConstants.FieldKeyLj;
					string db = ProtectedLicenseProvider.LicenseHint + Utilities.ResourceStrings.dr(72);
					Microsoft.Win32.RegistryKey de = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(by + db, false);
					// A missing key is created, then reopened writable because the first handle is
					// read-only.
					if (de == null) de = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(by + db);
					de = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(by + db, true);
					if (de != null) { string @do = e.Serialize(ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector); de.SetValue(Utilities.ResourceStrings.dr(616), @do); de.Close(); }
				}
				catch { }
			}

			try
			{
				string gk = LicenseConstants.FieldKeyLj;
				string hg = @as + Utilities.ResourceStrings.dr(72);
				Microsoft.Win32.RegistryKey @if = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(gk + hg, false);
				if (@if == null) @if = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(gk + hg);
				@if = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(gk + hg, true);
				if (@if != null) { string @in = e.Serialize(ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector); @if.SetValue(Utilities.ResourceStrings.dr(616), @in); @if.Close(); }
			}
			catch { }
			try
			{
				if (Utilities.ResourceStrings.GetLocation(s.Assembly).ToString().Length > 0 && System.IO.File.Exists(Utilities.ResourceStrings.GetLocation(s.Assembly).ToString()))
				{
					ProtectedLicenseProvider.TryWriteRecord(System.IO.Path.GetDirectoryName(Utilities.ResourceStrings.GetLocation(s.Assembly).ToString()), @as, e.Serialize(ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector));
				}
			}
			catch { }
			try
			{
				// Uses the same start-letter rule as LoadFromFiles, so both search the letters in
				// the same order.
				int @is = System.Text.Encoding.UTF8.GetBytes(@as)[0];
				@is &= 255;
				if (@is > 26) @is &= 15;
				@is += 64;

				string ls = e.Serialize(ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector);
				ProtectedLicenseProvider.SaveToDrives(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @as, ls, @is);

				foreach (System.IO.DriveInfo pn in System.IO.DriveInfo.GetDrives())
				{
					try
					{
						if (pn.IsReady && pn.DriveFormat == Utilities.ResourceStrings.dr(620))
							if (pn.DriveType.ToString().ToUpper() == Utilities.ResourceStrings.dr(624))
								SaveToDrives(pn.Name, @as, ls, @is);
					}
					catch { }
				}

			}
			catch { }
			try
			{
				// FileMode.Create truncates any earlier file, so the old record is fully replaced.
				System.IO.FileStream rw = new System.IO.FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ProtectedLicenseProvider.LicenseConstants.FieldKeyLm + @as, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
				byte[] pv = System.Text.Encoding.Unicode.GetBytes(e.Serialize(ProtectedLicenseProvider.SecretKey, ProtectedLicenseProvider.InitVector));
				rw.Write(pv, 0, pv.Length);
				rw.Close();
			}
			catch { }
		}

		/// <summary>
		/// Writes only into an existing directory that matches letter plus dr(628); none is
		/// created. A failed write moves on to the next letter, and the first success stops the
		/// loop.
		/// </summary>
		private static void SaveToDrives(string e, string s, string x, int y)
		{
			try
			{
				byte @as = (byte)y;
				for (int by = 0; by < 26; by++)
				{
					@as++;
					if (@as > 90) @as = 65;

					string[] db = System.IO.Directory.GetDirectories(e, System.Text.Encoding.ASCII.GetString(new byte[] { @as }) + Utilities.ResourceStrings.dr(628));
					if (db != null && db.Length > 0)
					{
						try
						{
							ProtectedLicenseProvider.TryWriteRecord(db[0], s, x);
							break;
						}
						catch
						{
						}
					}
				}
			}
			catch { }
		}
	}

}
