/*
 * Resolves a license for a type by first decrypting an embedded settings blob, then searching for
 * a license in a fixed order: a key passed in or read from a path, a key saved in the
 * LicenseContext or on disk, manifest resources of nearby assemblies, and files in application
 * folders. Each candidate is decrypted with the shared SecretKey and InitVector, validated and
 * loaded by LicenseData2, matched against assembly attributes, and optionally confirmed by
 * activation and a challenge exchange. The winning values are copied into settings and pushed onto
 * the LicenseRuntime singleton. Usage counters are then advanced and saved, and monitors are
 * started. Failing checks may show a message and terminate the process. Results are cached per
 * assembly full name in Licenses and LicenseCache.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Notifications;
using ProtectionRuntime;
using Resources;
using Utilities;

namespace Licensing {
	internal partial class ProtectedLicenseProvider : LicenseProvider {
		/// <summary>
		/// NoInlining keeps ResolveLicense as its own stack frame, so Assembly.GetCallingAssembly
		/// in the resource search reports this method's real caller. The five bool mode flags
		/// choose the path. createRequest builds a request code and returns null. confirmRequest
		/// checks an answer to a stored request. verifyData and loadResourceData decrypt
		/// licenseData and return early on success. useLicenseKey limits the search to
		/// licenseFilePath or licenseData. With all five false, the per-assembly cache may answer
		/// at once.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal License ResolveLicense(LicenseContext context, Type type, object instance, bool allowExceptions, bool useLicenseKey, bool createRequest, bool confirmRequest, string requestCode, string licenseFilePath, byte[] licenseData, bool reserved, bool verifyData, bool loadResourceData) {
			// Holds the decrypted embedded settings; it is then overwritten field by field with
			// defaults or with the accepted license, and its values are finally pushed to
			// LicenseRuntime.
			LicenseData2 settings;
			// The accepted candidate license, or null. Every search stage below runs only while
			// this is still null, so the first stage that sets it wins.
			LicenseData2 license = null;
			// The last candidate that passed ValidateLicenseFile and Load, whether or not it was
			// accepted. Its ValidationCache fills the runtime's additional info when no license is
			// accepted.
			LicenseData2 lastParsed = null;
			// The persisted usage record (counters, dates, pending request number), chosen from
			// several stores by the largest MachineCode.
			LicenseData usage = null;
			// Set only after a successful challenge exchange updates usage.BaseDate. The record is
			// then saved once, after all searching.
			bool saveUsage = false;
			// Failure flags that pick the final status when no license is accepted. The priority
			// is hardware, then assembly or validity, then server, as checked near the end.
			bool hardwareFailed = false, serverFailed = false, assemblyFailed = false;
			LicenseError serverError = LicenseError.None;
			// True when a stored request number (GraceDays) is nonzero. This marks an activation
			// request still waiting for confirmation, and it skips the whole license search.
			bool pendingRequest = false;
			byte[] decrypted;
			byte[] raw;
			// The owner type is resolved from a type handle. Its assembly is the reference point
			// for the cache fallback, for prefix matching of the FieldKeyLp entry, and for the
			// dr(640) folder placeholder.
			Type ownerType = Type.GetTypeFromHandle(TypeHandles.Resolve(33554469));

			// The clock timer is created once per process. It is made only while the runtime is
			// not yet initialized and no timer exists. lastCheck is set before the first tick so
			// OnClockTick has a starting time; the 15000 ms interval fires every 15 seconds.
			if (!LicenseRuntime.Initialized && refreshTimer == null) {
				lastCheck = DateTime.Now;
				refreshTimer = new System.Timers.Timer(15000d);
				refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnClockTick);
				refreshTimer.Enabled = true;
			}
			// Initialized is set after the timer check, so later calls skip timer creation even if
			// this call later returns null.
			LicenseRuntime.Initialized = true;
			CheckLicense(false);
			// The cache is consulted only for a plain resolve. Any of the five mode flags forces
			// the full path, because those modes must act on fresh input rather than on an earlier
			// result.
			if (!(useLicenseKey | createRequest | confirmRequest | verifyData | loadResourceData)) {
				try {
					// LicenseCache and Licenses share the assembly full name as key. A cached
					// instance whose Licenses flag is false yields null. Any exception here, such
					// as a missing flag failing the bool cast, is swallowed and resolution
					// continues.
					if (LicenseCache[type.Assembly.FullName] != null) {
						if (!(bool)Licenses[type.Assembly.FullName]) return null;
						return (LicenseInstance)LicenseCache[type.Assembly.FullName];
					}
					// When the owner assembly already has a cached result, that result is reused
					// only if the requested type's assembly appears among the owner's referenced
					// assemblies. This is a plain full-name string comparison.
					if (LicenseCache[ownerType.Assembly.FullName] != null) {
						AssemblyName[] references = ownerType.Assembly.GetReferencedAssemblies();
						for (int i = 0; i < references.Length; i++) {
							if (type.Assembly.GetName().FullName == references[i].FullName) {
								if (!(bool)Licenses[ownerType.Assembly.FullName]) return null;
								return (LicenseInstance)LicenseCache[ownerType.Assembly.FullName];
							}
						}
					} else {
						// Without a cached owner result, type is rebound to ownerType only when
						// one of ownerType's own references carries ownerType's own assembly full
						// name. Otherwise type is left unchanged.
						AssemblyName[] references = ownerType.Assembly.GetReferencedAssemblies();
						for (int i = 0; i < references.Length; i++) {
							if (ownerType.Assembly.GetName().FullName == references[i].FullName) {
								type = ownerType;
								break;
							}
						}
					}
				} catch {
				}
			}

			// A fresh settings object is made on every call, so nothing from an earlier resolution
			// leaks in through it.
			settings = new LicenseData2();
			// The whole embedded manifest resource is read into raw. It is decrypted only after
			// the request modes, which return before needing it.
			BinaryReader reader = new BinaryReader(Type.GetTypeFromHandle(TypeHandles.Resolve(33554462)).Assembly.GetManifestResourceStream(ResourceStrings.dr(636)));
			reader.BaseStream.Position = 0L;
			decrypted = new byte[0];
			raw = reader.ReadBytes((int)reader.BaseStream.Length);
			// These are sized to 32 and 16 bytes, that is 256 bits and 128 bits. Every encryptor
			// and decryptor below reads these shared fields, together with the cipher from
			// ResourceStrings.CreateCipher in CBC mode.
			SecretKey = new byte[32];
			InitVector = new byte[16];
			try {
				// Ensures the data folder under CommonApplicationData plus FieldKeyLm exists
				// before any store is read or written. Failures, such as missing rights, are
				// ignored.
				if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LicenseConstants.FieldKeyLm)) Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LicenseConstants.FieldKeyLm);
			} catch {
			}

			// Request mode always returns null and stores its output in
			// ActivationState.Current.RequestCode. KeyPrefix is blanked for the duration so stores
			// are read and written under the empty prefix. It is restored even when the try block
			// throws.
			if (createRequest) {
				string savedPrefix = KeyPrefix;
				KeyPrefix = "";
				try {
					BuildLicenseKey(true);
					LicenseData request = null;
					// The same three stores used during normal resolution are read in turn, each
					// given the chance to fill request. A missing record gives a fresh
					// LicenseData.
					LoadStoredLicense(ref request, null, true);
					LoadFromFiles(ref request, type, null);
					LoadFromAppData(ref request, null, true);
					if (request == null) request = new LicenseData();
					// Seeding from Environment.TickCount makes the request number depend on uptime
					// at the moment of the call.
					SeedRandom(Environment.TickCount);
					// A nonzero GraceDays marks a pending request. The lower bound of 10000000
					// guarantees at least eight digits, so the later IndexOf match in
					// confirmRequest has a long token to find. The normal path treats any nonzero
					// value as ActivationPending.
					request.GraceDays = NextIntInRange(10000000, 2147483646);
					SaveLicense(ref request, type, true, null);
					SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
					algorithm.Mode = CipherMode.CBC;
					ICryptoTransform encryptor = algorithm.CreateEncryptor(SecretKey, InitVector);
					MemoryStream output = new MemoryStream();
					CryptoStream stream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
					byte[] plain;
					// A caller-supplied requestCode replaces the BuildKey output as the text
					// prefix. For example, requestCode "ABC" with GraceDays 12345678 encrypts the
					// ASCII text "ABC12345678". A null requestCode throws here and the catch
					// leaves RequestCode untouched.
					if (requestCode.Length > 0) plain = Encoding.ASCII.GetBytes(requestCode + request.GraceDays.ToString());
					else plain = Encoding.ASCII.GetBytes(BuildKey(true, true, true, true, true, true) + request.GraceDays.ToString());
					stream.Write(plain, 0, plain.Length);
					stream.FlushFinalBlock();
					// decrypted is reused here to hold ciphertext. Base64 makes the bytes
					// printable for the user to pass on.
					decrypted = output.ToArray();
					ActivationState.Current.RequestCode = Convert.ToBase64String(decrypted);
					output.Close();
					stream.Close();
				} catch {
				}
				// KeyPrefix is restored outside the try, so request creation never leaves the
				// blank prefix in place.
				KeyPrefix = savedPrefix;
				return null;
			}

			// Confirm mode decrypts requestCode (Base64) with the shared key. It accepts when the
			// plaintext contains the stored request number. On acceptance it clears that number
			// and saves the record.
			if (confirmRequest) {
				string savedPrefix = KeyPrefix;
				KeyPrefix = "";
				try {
					BuildLicenseKey(true);
					LicenseData request = null;
					LoadStoredLicense(ref request, null, true);
					LoadFromFiles(ref request, type, null);
					LoadFromAppData(ref request, null, true);
					// A zero GraceDays means no request is pending, so the call reports success at
					// once. If no store holds a record, request is null, the property access
					// throws, and the catch returns null.
					if (request.GraceDays == 0) return new LicenseInstance(this, "");
					byte[] code = Convert.FromBase64String(requestCode);
					SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
					algorithm.Mode = CipherMode.CBC;
					ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
					MemoryStream output = new MemoryStream();
					CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
					stream.Write(code, 0, code.Length);
					stream.FlushFinalBlock();
					decrypted = output.ToArray();
					output.Close();
					stream.Close();
					// The plaintext is read as UTF-16 (Encoding.Unicode, two bytes per character),
					// not as the ASCII used when the request was built.
					string text = Encoding.Unicode.GetString(decrypted, 0, decrypted.Length);
					// The check is a substring test. With GraceDays 12345678, any decrypted text
					// containing "12345678" passes, and GraceDays is reset to 0 so the normal path
					// no longer reports ActivationPending.
					if (text != null && text.Length > 0 && text.IndexOf(request.GraceDays.ToString()) >= 0) {
						request.GraceDays = 0;
						SaveLicense(ref request, type, true, null);
						KeyPrefix = savedPrefix;
						return new LicenseInstance(this, "");
					}
					KeyPrefix = savedPrefix;
					return null;
				} catch {
					// Every exit from confirm mode restores KeyPrefix, including exceptions from
					// Base64 parsing or padding errors during decryption.
					KeyPrefix = savedPrefix;
					return null;
				}
			}

			// The embedded settings are decrypted. On any failure decrypted stays the empty array
			// from above, which the validation below rejects.
			try {
				SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
				algorithm.Mode = CipherMode.CBC;
				ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
				MemoryStream output = new MemoryStream();
				CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
				stream.Write(raw, 0, raw.Length);
				stream.FlushFinalBlock();
				decrypted = output.ToArray();
				output.Close();
				stream.Close();
				// The resource reader is closed only when decryption completes. On an exception
				// the catch skips this line.
				reader.Close();
			} catch (Exception) {
			}
			// The embedded settings must validate, load, and have AllowClockRollback set;
			// otherwise the process is ended with exit code 1. The return null is reached only if
			// termination throws or returns. For candidate licenses below, the same flag set to
			// true means rejection instead.
			if (!settings.ValidateLicenseFile(decrypted) || !settings.Load(decrypted) || !settings.AllowClockRollback) {
				try {
					TerminateProcess(GetCurrentProcess(), 1);
				} catch {
				}
				return null;
			}
			// The loaded settings are published through CurrentState before they are overwritten
			// further down.
			CurrentState = settings;
			// A LicenseLevel of -1 means these values have not yet been taken. ReportRetentionDays
			// is scaled by 1000 to a millisecond delay; for example, 30 becomes 30000 ms. That
			// delay is the due time of the reminder timer created when no license is found.
			if (LicenseLevel == -1) {
				LicenseLevel = settings.ReportRetentionDays * 1000;
				IsLicensed = settings.AllowOfflineReports;
			}
			// With AllowUpgrade, KeyPrefix takes SupportUrl. This prefix then shapes which stored
			// records BuildLicenseKey and the Load and Save helpers address.
			if (settings.AllowUpgrade) KeyPrefix = settings.SupportUrl;

			// Verify mode reports whether licenseData decrypts to something the embedded settings
			// accept. If decryption throws, the empty catch lets execution fall through into the
			// normal resolution below instead of returning.
			if (verifyData) {
				try {
					SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
					algorithm.Mode = CipherMode.CBC;
					ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
					MemoryStream output = new MemoryStream();
					CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
					stream.Write(licenseData, 0, licenseData.Length);
					stream.FlushFinalBlock();
					byte[] verified = output.ToArray();
					output.Close();
					stream.Close();
					if (settings.ValidateLicenseFile(verified)) return new LicenseInstance(this, "");
					return null;
				} catch {
				}
			}

			// licenseData decrypts to a 4-byte length, a header of that length, and the remaining
			// content. Only the content is kept in ResourceCache.Data. For example, with a
			// 100-byte plaintext and header length 20, content is 100 - 4 - 20 = 76 bytes.
			if (loadResourceData) {
				try {
					SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
					algorithm.Mode = CipherMode.CBC;
					ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
					MemoryStream output = new MemoryStream();
					CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
					stream.Write(licenseData, 0, licenseData.Length);
					stream.FlushFinalBlock();
					byte[] plain = output.ToArray();
					output.Close();
					stream.Close();
					MemoryStream buffer = new MemoryStream(plain);
					BinaryReader dataReader = new BinaryReader(buffer);
					buffer.Position = 0L;
					byte[] header = dataReader.ReadBytes(dataReader.ReadInt32());
					byte[] content = dataReader.ReadBytes((int)(buffer.Length - 4L - header.Length));
					dataReader.Close();
					ResourceCache.Data = content;
					return new LicenseInstance(this, "");
				} catch {
				}
			}

			// Before the search, license-provided fields are reset to defaults. An accepted
			// license overwrites them later, and the no-license branch sets them again. TrialDays
			// 28 and WarningDays 5 are the defaults kept when nothing replaces them.
			try {
				settings.PurchaseUrl = "";
				settings.TrialDays = 28;
				settings.AllowRemoteCheck = false;
				settings.WarningDays = 5;
				settings.MaxActivations = 0;
				settings.AllowTrial = false;
				settings.AllowExtension = false;
				settings.AllowBackup = false;
				settings.AllowClockRollback = false;
				settings.ShowNag = false;
				settings.ProductName = ResourceStrings.dr(632);
				settings.ProductVersion = string.Empty;
				settings.ShowExpiryWarning = false;
			} catch {
			}

			license = null;
			lastParsed = null;
			saveUsage = false;
			// When none of the seven limit flags is set, the embedded settings impose no limits.
			// The type is cached as licensed and returned without any search or usage counting.
			if (!settings.AllowRemoteDesktop && !settings.AllowVirtualMachine && !settings.AllowProxy && !settings.AllowLogging && !settings.AllowTelemetry && !settings.AllowAutoUpdate && !settings.AllowImport) {
				Licenses[type.Assembly.FullName] = true;
				LicenseCache[type.Assembly.FullName] = new LicenseInstance(this, "");
				return new LicenseInstance(this, "");
			}
			// The cache is marked licensed before the search starts. No later statement sets this
			// flag to false, so a later cached lookup hits it even if this call terminates or
			// returns null.
			Licenses[type.Assembly.FullName] = true;
			LicenseCache[type.Assembly.FullName] = new LicenseInstance(this, "");
			// Inbuilt is the source reported unless a later stage accepts a license and switches
			// it to HDD or ExternalAssembly.
			LicenseRuntime.GetInstance().SetSource(LicenseSource.Inbuilt);
			BuildLicenseKey(true);
			hardwareFailed = false;
			serverFailed = false;
			serverError = LicenseError.None;
			assemblyFailed = false;

			usage = null;
			pendingRequest = false;
			// The field rngStateA serves as the pass counter. Pass 0 reads stores with an empty
			// KeyPrefix. Pass 1, run only when AllowUpgrade is set, reads them with LicenseText.
			// Each pass rebuilds the key and picks the usage copy with the highest MachineCode,
			// and usage keeps the last pass's result.
			try {
				rngStateA = 0u;
				while (rngStateA < 2u) {
					if (rngStateA > 0u && !settings.AllowUpgrade) break;
					usage = null;
					if (rngStateA != 0u) KeyPrefix = LicenseText;
					else KeyPrefix = "";
					BuildLicenseKey(true);
					LicenseData registryCopy = null;
					LicenseData fileCopy = null;
					LicenseData secondFileCopy = null;
					ulong counter = 0ul;
					bool resave = false;
					// MachineCode works as a save counter, incremented on each counted run. The
					// stored copy with the largest value is taken as newest.
					LoadStoredLicense(ref usage, LicenseConstants.FieldKeyLj, true);
					if (usage != null) counter = usage.MachineCode;
					LoadStoredLicense(ref registryCopy, LicenseConstants.FieldKeyLl, true);
					// A larger counter in the FieldKeyLl copy wins and sets resave, so all stores
					// are rewritten from it.
					if (registryCopy != null && registryCopy.MachineCode > counter) {
						resave = true;
						usage = registryCopy;
						counter = usage.MachineCode;
					}
					LoadFromAppData(ref fileCopy, LicenseConstants.FieldKeyLm, true);
					LoadFromAppData(ref secondFileCopy, LicenseConstants.FieldKeyLn, true);
					// Of the two application-data copies, FieldKeyLn replaces FieldKeyLm when Lm
					// is absent or has a smaller counter. A strictly larger counter also triggers
					// a resave.
					if (secondFileCopy != null) {
						if (fileCopy == null) {
							fileCopy = secondFileCopy;
						} else if (secondFileCopy.MachineCode > fileCopy.MachineCode) {
							fileCopy = secondFileCopy;
							resave = true;
						}
					}
					// For example, if Lj holds 5, Ll holds 7, Lm holds 6 and Ln holds 9, usage
					// first becomes the Ll copy (7, resave), fileCopy becomes Ln (9, resave), and
					// since 9 > 7, usage ends as the Ln copy.
					if (fileCopy != null && fileCopy.MachineCode > counter) usage = fileCopy;
					// LoadFromFiles gets a last chance to supply or replace the record. The resave
					// then writes the chosen record back to every store.
					LoadFromFiles(ref usage, type, null);
					if (resave) SaveLicense(ref usage, type, true, null);
					if (usage == null) usage = new LicenseData();
					// Only pass 0 (empty prefix) is checked for a pending request, because request
					// mode writes GraceDays under the empty prefix. Finding one sets every status
					// to ActivationPending and marks the assembly licensed.
					if (rngStateA == 0u && usage.GraceDays > 0) {
						LicenseRuntime.GetInstance().SetStatus(LicenseError.ActivationPending);
						LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.ActivationPending);
						LicenseRuntime.GetInstance().SetFileStatus(LicenseError.ActivationPending);
						pendingRequest = true;
						Licenses[type.Assembly.FullName] = true;
						LicenseCache[type.Assembly.FullName] = new LicenseInstance(this, "");
					}
					rngStateA++;
				}
			} catch {
			}

			// A pending activation request skips every license search, so license stays null and
			// the final status becomes ActivationPending.
			if (!pendingRequest) {
				byte[] savedKey = new byte[0];
				// A saved license key is looked up only when a context exists and the embedded
				// settings have AllowPrint. The key type comes from a resolved handle.
				if (context != null && settings.AllowPrint) {
					Type keyType = Type.GetTypeFromHandle(TypeHandles.Resolve(33554461));
					try {
						// At runtime, the saved key is first read with no resource assembly. Then
						// each loaded assembly is tried in AppDomain order until one returns a
						// non-empty string, which is Base64-decoded.
						if (context.UsageMode == LicenseUsageMode.Runtime) {
							string storedKey = context.GetSavedLicenseKey(keyType, null);
							if (storedKey == null || storedKey.Length == 0) {
								Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
								for (int index = 0; index < loaded.Length; index++) {
									string candidateKey = context.GetSavedLicenseKey(keyType, loaded[index]);
									if (candidateKey != null && candidateKey.Length > 0) {
										storedKey = candidateKey;
										break;
									}
								}
							}
							if (storedKey != null && storedKey.Length > 0) savedKey = Convert.FromBase64String(storedKey);
						}
					} catch {
					}
					try {
						// Without a context key, the disk is tried. The license path is preferred;
						// the temp path is used only when no license file exists. Whatever is read
						// is stored back into the context as Base64, so the next lookup through
						// GetSavedLicenseKey finds it.
						if (savedKey.Length == 0) {
							string name = ToHexHash(ResourceStrings.dr(668));
							string licensePath = GetLicenseFilePath(name);
							string tempPath = GetTempLicensePath(name);
							string cachePath = GetLicenseCachePath(name);
							if (File.Exists(licensePath)) {
								bool usable = true;
								try {
									if (File.Exists(cachePath)) {
										string[] lines = File.ReadAllLines(cachePath);
										// The cache file must have exactly two lines: a file path
										// and the Base64 of dn applied to that file's bytes. When
										// the path exists and the value differs, the license file
										// is skipped. A cache file with any other line count
										// leaves the license file usable.
										if (lines != null && lines.Length == 2 && File.Exists(lines[0]) && Convert.ToBase64String(ResourceStrings.dn(File.ReadAllBytes(lines[0]))) != lines[1]) usable = false;
									}
								} catch {
								}
								if (usable) {
									savedKey = ReadAllBytes(licensePath);
									context.SetSavedLicenseKey(keyType, Convert.ToBase64String(savedKey));
								}
							} else if (File.Exists(tempPath)) {
								savedKey = ReadAllBytes(tempPath);
								context.SetSavedLicenseKey(keyType, Convert.ToBase64String(savedKey));
							}
						}
					} catch (Exception) {
					}
				}

				// With useLicenseKey, only the supplied key is tried. licenseFilePath wins when
				// non-empty, and a read failure leaves keyBytes empty. The else branch covers the
				// saved-key, resource and folder searches.
				if (useLicenseKey) {
					byte[] keyBytes = new byte[0];
					if (licenseFilePath.Length > 0) {
						try {
							keyBytes = ReadAllBytes(licenseFilePath);
						} catch {
						}
					} else keyBytes = licenseData;
					if (keyBytes == null) keyBytes = new byte[0];
					// Empty key bytes end this path with license still null and no status change.
					if (keyBytes.Length != 0) {
						LicenseData2 keyLicense = new LicenseData2();
						decrypted = new byte[0];
						try {
							SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
							algorithm.Mode = CipherMode.CBC;
							ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
							MemoryStream output = new MemoryStream();
							CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
							stream.Write(keyBytes, 0, keyBytes.Length);
							stream.FlushFinalBlock();
							decrypted = output.ToArray();
							output.Close();
							stream.Close();
						} catch {
							decrypted = new byte[0];
						}
						if (decrypted.Length != 0) {
							// Decrypted data that fails ValidateLicenseFile marks the file status
							// InvalidLicense and sets assemblyFailed, which drives the final
							// status if nothing else is accepted.
							if (!keyLicense.ValidateLicenseFile(decrypted)) {
								LicenseRuntime.GetInstance().SetFileStatus(LicenseError.InvalidLicense);
								assemblyFailed = true;
							} else {
								bool keyValid = true;
								try {
									keyLicense.Load(decrypted);
									lastParsed = keyLicense;
									// An offline-allowed license in runtime mode has its
									// AllowExtension flag cleared, which skips the hardware
									// pattern check just below.
									if (keyLicense.AllowOffline && context != null && context.UsageMode == LicenseUsageMode.Runtime) keyLicense.AllowExtension = false;
									if (keyLicense.AllowExtension) {
										bool hardwareFlag = false;
										// ValidateKeyPattern is checked against MaxActivations.
										// The same local is passed by ref for all six outputs, so
										// only the bool result is used. A mismatch sets
										// hardwareFailed.
										if (!ValidateKeyPattern(keyLicense.MaxActivations, keyLicense, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag)) {
											hardwareFailed = true;
											keyValid = false;
											LicenseRuntime.GetInstance().SetFileStatus(LicenseError.HardwareMismatch);
										}
									}
									// The usage mode gates acceptance. At runtime the license
									// needs CheckOnStart, and at design time it needs
									// CheckOnResume. A gated-out license is dropped quietly, with
									// status None rather than an error. A null context skips both
									// gates.
									if (keyValid && context != null) {
										if (context.UsageMode == LicenseUsageMode.Runtime && !keyLicense.CheckOnStart) {
											LicenseRuntime.GetInstance().SetFileStatus(LicenseError.None);
											keyValid = false;
										}
										if (context.UsageMode == LicenseUsageMode.Designtime && !keyLicense.CheckOnResume) {
											LicenseRuntime.GetInstance().SetFileStatus(LicenseError.None);
											keyValid = false;
										}
									}
									// A candidate with AllowClockRollback set is never accepted,
									// in contrast with the embedded settings, which require it.
									if (keyLicense.AllowClockRollback) keyValid = false;
									if (keyValid) license = keyLicense;
								} catch {
								}
								if (keyValid) {
									// Each ValidationCache entry names an assembly attribute that
									// must match. The license passes when any single loaded
									// assembly satisfies all entries. An empty cache matches the
									// first assembly. An exception in the loop leaves anyMatch
									// false and so rejects the license.
									Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
									bool anyMatch = false;
									try {
										for (int index = 0; index < loaded.Length; index++) {
											bool matches = true;
											IDictionaryEnumerator entries = license.ValidationCache.GetEnumerator();
											while (entries.MoveNext()) {
												string entryKey = entries.Key.ToString();
												string entryValue = entries.Value.ToString();
												// FieldKeyLp is checked against the owner assembly,
												// not the loop's assembly. The entry is cut at the
												// first dr(628) marker and must be a prefix of the
												// attribute. For example, a value of "ab", then the
												// marker, then "cd" is cut to "ab"; "abc" passes and
												// "xab" fails.
												if (entryKey == LicenseConstants.FieldKeyLp) {
													string ownerValue = GetAssemblyAttribute(ownerType.Assembly, Type.GetTypeFromHandle(TypeHandles.Resolve(16777456)));
													if (entryValue.Contains(ResourceStrings.dr(628))) entryValue = entryValue.Substring(0, entryValue.IndexOf(ResourceStrings.dr(628)));
													if (ownerValue.IndexOf(entryValue) != 0) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLq) {
													if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777233))) != entryValue) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLr) {
													if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777234))) != entryValue) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLt) {
													if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777231))) != entryValue) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLu) {
													if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777232))) != entryValue) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLv) {
													if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777229))) != entryValue) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLw) {
													if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777227))) != entryValue) matches = false;
												} else if (entryKey == LicenseConstants.FieldKeyLo && GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777405))) != entryValue) matches = false;
											}
											if (matches) {
												anyMatch = true;
												break;
											}
										}
									} catch {
									}
									if (!anyMatch) license = null;
									if (license == null) {
										LicenseRuntime.GetInstance().SetFileStatus(LicenseError.InvalidLicense);
										assemblyFailed = true;
									}
								}
								try {
									// ShowNag requires activation before acceptance.
									// ShowExpiryWarning selects the service exchange, and
									// otherwise local activation runs over licenseData. A refusal
									// records the returned error as serverError and drops the
									// license.
									if (keyValid && license != null && keyLicense.ShowNag) {
										LicenseError error = LicenseError.None;
										bool accepted = false;
										if (keyLicense.ShowExpiryWarning) {
											string reply = "";
											accepted = TryActivateOverService(SecretKey, InitVector, keyLicense, settings, ref error, false, true, out reply, SecurityMode.None, null);
										} else accepted = TryActivateLocal(SecretKey, InitVector, licenseData, keyLicense, settings, ref error, false);
										if (!accepted) {
											LicenseRuntime.GetInstance().SetFileStatus(error);
											serverError = error;
											serverFailed = true;
											keyValid = false;
											license = null;
										}
									}
								} catch {
								}
								// AllowTrial requires a live challenge. When AllowRemoteCheck is
								// set and the usage record is not flagged IsActive, the check is
								// skipped while fewer than TrialDays days have passed since
								// BaseDate. For example, with TrialDays 7, a BaseDate 3 days old
								// skips and one 8 days old checks. Math.Abs counts a clock moved
								// backward by its size.
								if (keyValid && license != null && keyLicense.AllowTrial) {
									bool checkNow = true;
									if (keyLicense.AllowRemoteCheck && !usage.IsActive) {
										TimeSpan sinceCheck = DateTime.Now - usage.BaseDate;
										if (Math.Abs(sinceCheck.TotalDays) < keyLicense.TrialDays) checkNow = false;
									}
									if (checkNow) {
										try {
											// The request is 16 random bytes followed by the key
											// bytes; for a 200-byte key the payload is 216 bytes.
											// challenge is reassigned to the whole payload, but
											// its first 16 bytes stay the random prefix compared
											// against the echo.
											LicenseCipher cipher = new LicenseCipher(keyLicense.PurchaseUrl);
											byte[] challenge = new byte[16];
											using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) {
												generator.GetBytes(challenge);
											}
											byte[] payload = new byte[licenseData.Length + 16];
											Array.Copy(challenge, 0, payload, 0, challenge.Length);
											Array.Copy(licenseData, 0, payload, challenge.Length, licenseData.Length);
											challenge = payload;
											byte[] answer = cipher.Exchange(challenge);
											byte[] replyData = new byte[0];
											SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
											algorithm.Mode = CipherMode.CBC;
											ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
											MemoryStream output = new MemoryStream();
											CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
											stream.Write(answer, 0, answer.Length);
											stream.FlushFinalBlock();
											replyData = output.ToArray();
											output.Close();
											stream.Close();
											// The reply must decrypt and pass the embedded
											// settings' validation. Any failure sets IsActive so
											// the next run cannot skip the check on the BaseDate
											// interval.
											if (!settings.ValidateLicenseFile(replyData)) {
												LicenseRuntime.GetInstance().SetFileStatus(LicenseError.VerificationFailed);
												keyValid = false;
												license = null;
												usage.IsActive = true;
											} else {
												MemoryStream replyStream = new MemoryStream(replyData);
												BinaryReader replyReader = new BinaryReader(replyStream);
												replyStream.Position = 0L;
												// The reply layout is a 4-byte length, a signature
												// of that length, and an echo holding the rest. The
												// echo's first 16 bytes must equal the random prefix
												// and byte 16 must be nonzero. An echo shorter than
												// 17 bytes throws and lands in the
												// VerificationFailed catch.
												byte[] signature = replyReader.ReadBytes(replyReader.ReadInt32());
												byte[] echo = replyReader.ReadBytes((int)(replyStream.Length - 4L - signature.Length));
												replyReader.Close();
												if (Convert.ToBase64String(challenge, 0, 16) != Convert.ToBase64String(echo, 0, 16) || echo[16] == 0) {
													LicenseRuntime.GetInstance().SetFileStatus(LicenseError.VerificationFailed);
													keyValid = false;
													license = null;
													usage.IsActive = true;
												} else {
													// A verified exchange restarts the interval from
													// now, clears IsActive and asks for the usage record
													// to be saved after the search.
													usage.BaseDate = DateTime.Now;
													usage.IsActive = false;
													saveUsage = true;
												}
											}
										} catch (Exception) {
											LicenseRuntime.GetInstance().SetFileStatus(LicenseError.VerificationFailed);
											keyValid = false;
											license = null;
											usage.IsActive = true;
										}
									}
								}
								// On acceptance, the raw key bytes become pendingData. KeyPrefix
								// follows the license's AllowUpgrade and SupportUrl, and the
								// source becomes HDD.
								if (license != null) {
									if (keyBytes != null) pendingData = keyBytes;
									if (license.AllowUpgrade) KeyPrefix = license.SupportUrl; else KeyPrefix = LicenseText;
									LicenseRuntime.GetInstance().SetFileStatus(LicenseError.None);
									LicenseRuntime.GetInstance().SetSource(LicenseSource.HDD);
								}
							}
						}
					}
				} else {
					// The saved key follows the same pipeline as the supplied key, but reports
					// through the assembly status and sets the source to ExternalAssembly. keyRaw
					// holds the encrypted bytes for activation and for the challenge payload.
					if (license == null && settings.AllowPrint && savedKey.Length != 0) {
						LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.LicenseNotFound);
						try {
							LicenseData2 keyLicense = new LicenseData2();
							decrypted = new byte[0];
							byte[] keyRaw = new byte[0];
							try {
								keyRaw = savedKey;
								SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
								algorithm.Mode = CipherMode.CBC;
								ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
								MemoryStream output = new MemoryStream();
								CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
								stream.Write(savedKey, 0, savedKey.Length);
								stream.FlushFinalBlock();
								decrypted = output.ToArray();
								output.Close();
								stream.Close();
							} catch (Exception) {
								decrypted = new byte[0];
							}
							if (decrypted.Length != 0) {
								if (keyLicense.ValidateLicenseFile(decrypted)) {
									bool accepted = true;
									try {
										keyLicense.Load(decrypted);
										lastParsed = keyLicense;
										if (keyLicense.AllowOffline && context != null && context.UsageMode == LicenseUsageMode.Runtime) keyLicense.AllowExtension = false;
										if (keyLicense.AllowExtension) {
											bool hardwareFlag = false;
											if (!ValidateKeyPattern(keyLicense.MaxActivations, keyLicense, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag)) {
												LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.HardwareMismatch);
												accepted = false;
												hardwareFailed = true;
											}
										}
										if (accepted && context != null) {
											if (context.UsageMode == LicenseUsageMode.Runtime && !keyLicense.CheckOnStart) {
												LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.None);
												accepted = false;
											}
											if (context.UsageMode == LicenseUsageMode.Designtime && !keyLicense.CheckOnResume) {
												LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.None);
												accepted = false;
											}
										}
										if (keyLicense.AllowClockRollback) accepted = false;
										if (accepted) license = keyLicense;
									} catch {
									}
									// An exception raised inside this matching loop is caught
									// outside the code that clears license, so the license set
									// above is kept.
									try {
										if (accepted) {
											Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
											bool anyMatch = false;
											for (int index = 0; index < loaded.Length; index++) {
												bool matches = true;
												IDictionaryEnumerator entries = license.ValidationCache.GetEnumerator();
												while (entries.MoveNext()) {
													string entryKey = entries.Key.ToString();
													string entryValue = entries.Value.ToString();
													if (entryKey == LicenseConstants.FieldKeyLp) {
														string ownerValue = GetAssemblyAttribute(ownerType.Assembly, Type.GetTypeFromHandle(TypeHandles.Resolve(16777456)));
														if (entryValue.Contains(ResourceStrings.dr(628))) entryValue = entryValue.Substring(0, entryValue.IndexOf(ResourceStrings.dr(628)));
														if (ownerValue.IndexOf(entryValue) != 0) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLq) {
														if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777233))) != entryValue) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLr) {
														if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777234))) != entryValue) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLt) {
														if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777231))) != entryValue) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLu) {
														if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777232))) != entryValue) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLv) {
														if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777229))) != entryValue) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLw) {
														if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777227))) != entryValue) matches = false;
													} else if (entryKey == LicenseConstants.FieldKeyLo && GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777405))) != entryValue) matches = false;
												}
												if (matches) {
													anyMatch = true;
													break;
												}
											}
											if (!anyMatch) license = null;
											if (license == null) {
												LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.InvalidLicense);
												assemblyFailed = true;
											}
										}
									} catch {
									}
									try {
										if (accepted && license != null && keyLicense.ShowNag) {
											LicenseError error = LicenseError.None;
											bool confirmed = false;
											if (keyLicense.ShowExpiryWarning) {
												string reply = "";
												confirmed = TryActivateOverService(SecretKey, InitVector, keyLicense, settings, ref error, false, true, out reply, SecurityMode.None, null);
											} else confirmed = TryActivateLocal(SecretKey, InitVector, keyRaw, keyLicense, settings, ref error, false);
											// A refused activation records the error on the
											// assembly status and in serverError, which becomes
											// the final status when no other flag outranks it.
											if (!confirmed) {
												LicenseRuntime.GetInstance().SetAssemblyStatus(error);
												serverError = error;
												serverFailed = true;
												accepted = false;
												license = null;
											}
										}
									} catch {
									}
									if (accepted && license != null && keyLicense.AllowTrial) {
										bool checkNow = true;
										if (keyLicense.AllowRemoteCheck && !usage.IsActive) {
											TimeSpan sinceCheck = DateTime.Now - usage.BaseDate;
											if (Math.Abs(sinceCheck.TotalDays) < keyLicense.TrialDays) checkNow = false;
										}
										if (checkNow) {
											try {
												LicenseCipher cipher = new LicenseCipher(keyLicense.PurchaseUrl);
												byte[] challenge = new byte[16];
												using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) {
													generator.GetBytes(challenge);
												}
												byte[] payload = new byte[keyRaw.Length + 16];
												Array.Copy(challenge, 0, payload, 0, challenge.Length);
												Array.Copy(keyRaw, 0, payload, challenge.Length, keyRaw.Length);
												challenge = payload;
												byte[] answer = cipher.Exchange(challenge);
												byte[] replyData = new byte[0];
												SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
												algorithm.Mode = CipherMode.CBC;
												ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
												MemoryStream output = new MemoryStream();
												CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
												stream.Write(answer, 0, answer.Length);
												stream.FlushFinalBlock();
												replyData = output.ToArray();
												output.Close();
												stream.Close();
												if (!settings.ValidateLicenseFile(replyData)) {
													LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.VerificationFailed);
													accepted = false;
													license = null;
													usage.IsActive = true;
												} else {
													MemoryStream replyStream = new MemoryStream(replyData);
													BinaryReader replyReader = new BinaryReader(replyStream);
													replyStream.Position = 0L;
													byte[] signature = replyReader.ReadBytes(replyReader.ReadInt32());
													byte[] echo = replyReader.ReadBytes((int)(replyStream.Length - 4L - signature.Length));
													replyReader.Close();
													if (Convert.ToBase64String(challenge, 0, 16) != Convert.ToBase64String(echo, 0, 16) || echo[16] == 0) {
														LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.VerificationFailed);
														accepted = false;
														license = null;
														usage.IsActive = true;
													} else {
														usage.BaseDate = DateTime.Now;
														usage.IsActive = false;
														saveUsage = true;
													}
												}
											} catch (Exception) {
												LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.VerificationFailed);
												accepted = false;
												license = null;
												usage.IsActive = true;
											}
										}
									}
									// On acceptance, pendingData takes the saved key bytes, and
									// the source becomes ExternalAssembly.
									if (license != null) {
										if (license.AllowUpgrade) KeyPrefix = license.SupportUrl; else KeyPrefix = LicenseText;
										if (keyRaw != null) pendingData = keyRaw;
										LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.None);
										LicenseRuntime.GetInstance().SetSource(LicenseSource.ExternalAssembly);
									}
								} else {
									LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.InvalidLicense);
									assemblyFailed = true;
								}
							}
						} catch {
						}
					}

					// When still unlicensed, manifest resources are searched in the calling, entry
					// and executing assemblies and the type's own assembly, in that order. The
					// Hashtable drops duplicates so each assembly is scanned once.
					if (license == null && settings.AllowPrint) {
						LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.LicenseNotFound);
						ArrayList candidates = new ArrayList();
						Hashtable seen = new Hashtable();
						try {
							if (Assembly.GetCallingAssembly() != null) {
								Assembly calling = Assembly.GetCallingAssembly();
								seen.Add(calling, calling);
								candidates.Add(calling);
							}
						} catch {
						}
						try {
							if (Assembly.GetEntryAssembly() != null) {
								Assembly entry = Assembly.GetEntryAssembly();
								if (!seen.ContainsKey(entry)) {
									seen.Add(entry, entry);
									candidates.Add(entry);
								}
							}
						} catch {
						}
						try {
							if (Assembly.GetExecutingAssembly() != null) {
								Assembly executing = Assembly.GetExecutingAssembly();
								if (!seen.ContainsKey(executing)) {
									seen.Add(executing, executing);
									candidates.Add(executing);
								}
							}
						} catch {
						}
						Assembly own = type.Assembly;
						if (!seen.ContainsKey(own)) {
							seen.Add(own, own);
							candidates.Add(own);
						}
						// For each candidate assembly, each resource whose name contains the
						// license file name, compared without case, is decrypted and checked in
						// turn.
						for (int index = 0; index < candidates.Count; index++) {
							try {
								// The resource name comes from LicenseFileName with FieldKeyMx
								// replaced by FieldKeyMy. Only the part after the last dr(72)
								// separator is kept, so a folder portion does not block matching.
								string resourceName = settings.LicenseFileName.Replace(LicenseConstants.FieldKeyMx, LicenseConstants.FieldKeyMy);
								if (resourceName != null && resourceName.Contains(ResourceStrings.dr(72))) {
									int separator = resourceName.LastIndexOf(ResourceStrings.dr(72));
									if (separator + 1 < resourceName.Length) resourceName = resourceName.Substring(separator + 1);
								}
								string[] names = ((Assembly)candidates[index]).GetManifestResourceNames();
								for (int n = 0; n < names.Length; n++) {
									try {
										if (names[n].ToUpper().IndexOf(resourceName.ToUpper()) >= 0) {
											LicenseData2 resourceLicense = new LicenseData2();
											decrypted = new byte[0];
											byte[] resourceRaw = new byte[0];
											try {
												Stream resource = ((Assembly)candidates[index]).GetManifestResourceStream(names[n]);
												resource.Position = 0L;
												byte[] content = new byte[resource.Length];
												resource.Read(content, 0, content.Length);
												resource.Close();
												resourceRaw = content;
												SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
												algorithm.Mode = CipherMode.CBC;
												ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
												MemoryStream output = new MemoryStream();
												CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
												stream.Write(content, 0, content.Length);
												stream.FlushFinalBlock();
												decrypted = output.ToArray();
												output.Close();
												stream.Close();
											} catch {
												decrypted = new byte[0];
											}
											if (decrypted.Length != 0) {
												if (resourceLicense.ValidateLicenseFile(decrypted)) {
													bool accepted = true;
													// This is the same validation, hardware and mode
													// gating as the earlier stages, reported on the
													// assembly status.
													resourceLicense.Load(decrypted);
													lastParsed = resourceLicense;
													if (resourceLicense.AllowOffline && context != null && context.UsageMode == LicenseUsageMode.Runtime) resourceLicense.AllowExtension = false;
													if (resourceLicense.AllowExtension) {
														bool hardwareFlag = false;
														if (!ValidateKeyPattern(resourceLicense.MaxActivations, resourceLicense, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag)) {
															LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.HardwareMismatch);
															hardwareFailed = true;
															accepted = false;
														}
													}
													if (accepted && context != null) {
														if (context.UsageMode == LicenseUsageMode.Runtime && !resourceLicense.CheckOnStart) {
															LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.None);
															accepted = false;
														}
														if (context.UsageMode == LicenseUsageMode.Designtime && !resourceLicense.CheckOnResume) {
															LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.None);
															accepted = false;
														}
													}
													if (resourceLicense.AllowClockRollback) accepted = false;
													if (accepted) license = resourceLicense;
													// Here the attributes are compared on the candidate
													// assembly that holds the resource, not on every
													// loaded assembly. Any mismatching entry clears
													// license.
													if (accepted) {
														IDictionaryEnumerator entries = license.ValidationCache.GetEnumerator();
														while (entries.MoveNext()) {
															string entryKey = entries.Key.ToString();
															string entryValue = entries.Value.ToString();
															if (entryKey == LicenseConstants.FieldKeyLp) {
																string ownerValue = GetAssemblyAttribute(ownerType.Assembly, Type.GetTypeFromHandle(TypeHandles.Resolve(16777456)));
																if (entryValue.Contains(ResourceStrings.dr(628))) entryValue = entryValue.Substring(0, entryValue.IndexOf(ResourceStrings.dr(628)));
																if (ownerValue.IndexOf(entryValue) != 0) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLq) {
																if (GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777233))) != entryValue) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLr) {
																if (GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777234))) != entryValue) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLt) {
																if (GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777231))) != entryValue) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLu) {
																if (GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777232))) != entryValue) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLv) {
																if (GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777229))) != entryValue) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLw) {
																if (GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777227))) != entryValue) license = null;
															} else if (entryKey == LicenseConstants.FieldKeyLo && GetAssemblyAttribute((Assembly)candidates[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777405))) != entryValue) license = null;
														}
														if (license == null) {
															LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.InvalidLicense);
															assemblyFailed = true;
														}
													}
													// Activation for a resource license uses
													// resourceRaw, the encrypted resource bytes, as the
													// local activation input.
													if (accepted && license != null && resourceLicense.ShowNag) {
														LicenseError error = LicenseError.None;
														bool confirmed = false;
														if (resourceLicense.ShowExpiryWarning) {
															string reply = "";
															confirmed = TryActivateOverService(SecretKey, InitVector, resourceLicense, settings, ref error, false, true, out reply, SecurityMode.None, null);
														} else confirmed = TryActivateLocal(SecretKey, InitVector, resourceRaw, resourceLicense, settings, ref error, false);
														if (!confirmed) {
															LicenseRuntime.GetInstance().SetAssemblyStatus(error);
															serverError = error;
															serverFailed = true;
															accepted = false;
															license = null;
														}
													}
													// The challenge exchange is the same as for the
													// other stages. The resource bytes form the payload
													// after the 16 random bytes.
													if (accepted && license != null && resourceLicense.AllowTrial) {
														bool checkNow = true;
														if (resourceLicense.AllowRemoteCheck && !usage.IsActive) {
															TimeSpan sinceCheck = DateTime.Now - usage.BaseDate;
															if (Math.Abs(sinceCheck.TotalDays) < resourceLicense.TrialDays) checkNow = false;
														}
														if (checkNow) {
															try {
																LicenseCipher cipher = new LicenseCipher(resourceLicense.PurchaseUrl);
																byte[] challenge = new byte[16];
																using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) {
																	generator.GetBytes(challenge);
																}
																byte[] payload = new byte[resourceRaw.Length + 16];
																Array.Copy(challenge, 0, payload, 0, challenge.Length);
																Array.Copy(resourceRaw, 0, payload, challenge.Length, resourceRaw.Length);
																challenge = payload;
																byte[] answer = cipher.Exchange(challenge);
																byte[] replyData = new byte[0];
																SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
																algorithm.Mode = CipherMode.CBC;
																ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
																MemoryStream output = new MemoryStream();
																CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
																stream.Write(answer, 0, answer.Length);
																stream.FlushFinalBlock();
																replyData = output.ToArray();
																output.Close();
																stream.Close();
																if (!settings.ValidateLicenseFile(replyData)) {
																	LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.VerificationFailed);
																	accepted = false;
																	license = null;
																	usage.IsActive = true;
																} else {
																	MemoryStream replyStream = new MemoryStream(replyData);
																	BinaryReader replyReader = new BinaryReader(replyStream);
																	replyStream.Position = 0L;
																	byte[] signature = replyReader.ReadBytes(replyReader.ReadInt32());
																	byte[] echo = replyReader.ReadBytes((int)(replyStream.Length - 4L - signature.Length));
																	replyReader.Close();
																	if (Convert.ToBase64String(challenge, 0, 16) != Convert.ToBase64String(echo, 0, 16) || echo[16] == 0) {
																		LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.VerificationFailed);
																		accepted = false;
																		license = null;
																		usage.IsActive = true;
																	} else {
																		usage.BaseDate = DateTime.Now;
																		usage.IsActive = false;
																		saveUsage = true;
																	}
																}
															} catch (Exception) {
																LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.VerificationFailed);
																accepted = false;
																license = null;
																usage.IsActive = true;
															}
														}
													}
													// The break leaves only the resource-name loop. The
													// outer loop goes on to the next candidate assembly
													// with license still set.
													if (license != null) {
														if (license.AllowUpgrade) KeyPrefix = license.SupportUrl; else KeyPrefix = LicenseText;
														if (resourceRaw != null) pendingData = resourceRaw;
														LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.None);
														LicenseRuntime.GetInstance().SetSource(LicenseSource.ExternalAssembly);
														break;
													}
												} else {
													LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseError.InvalidLicense);
													assemblyFailed = true;
												}
											}
										}
									} catch {
									}
								}
							} catch {
							}
						}
					}

					// With AllowSave, license files are searched in folders on disk. The list
					// holds the executable's folder (or the type assembly's folder), the assembly
					// folder when different, the base directory, the private bin path, two
					// AppDomain data folders, and a folder taken from LicenseFileName.
					if (license == null && settings.AllowSave) {
						LicenseRuntime.GetInstance().SetFileStatus(LicenseError.LicenseNotFound);
						ArrayList folders = new ArrayList();
						try {
							if (File.Exists(GetExecutablePath())) {
								folders.Add(Path.GetDirectoryName(GetExecutablePath()) + ResourceStrings.dr(72));
							} else if (ResourceStrings.GetLocation(type.Assembly).ToString().Length > 0 && File.Exists(ResourceStrings.GetLocation(type.Assembly).ToString())) {
								folders.Add(Path.GetDirectoryName(ResourceStrings.GetLocation(type.Assembly).ToString()) + ResourceStrings.dr(72));
							}
						} catch {
						}
						try {
							if (File.Exists(GetExecutablePath()) && ResourceStrings.GetLocation(type.Assembly).ToString().Length > 0 && File.Exists(ResourceStrings.GetLocation(type.Assembly).ToString()) && Path.GetDirectoryName(GetExecutablePath()).ToString() != Path.GetDirectoryName(ResourceStrings.GetLocation(type.Assembly).ToString()).ToString()) {
								folders.Add(Path.GetDirectoryName(ResourceStrings.GetLocation(type.Assembly).ToString()) + ResourceStrings.dr(72));
							}
						} catch {
						}
						try {
							// The base directory is skipped only when the exact same string is
							// already in the list.
							if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory) && folders.IndexOf(AppDomain.CurrentDomain.BaseDirectory) < 0) folders.Add(AppDomain.CurrentDomain.BaseDirectory);
						} catch {
						}
						try {
							if (Directory.Exists(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath)) folders.Add(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath);
						} catch {
						}
						try {
							if (AppDomain.CurrentDomain.GetData(ResourceStrings.dr(660)) != null) {
								string dataFolder = AppDomain.CurrentDomain.GetData(ResourceStrings.dr(660)).ToString();
								if (Directory.Exists(dataFolder)) folders.Add(dataFolder + ResourceStrings.dr(72));
							}
						} catch {
						}
						try {
							if (AppDomain.CurrentDomain.GetData(ResourceStrings.dr(664)) != null) {
								string dataFolder = AppDomain.CurrentDomain.GetData(ResourceStrings.dr(664)).ToString();
								if (Directory.Exists(dataFolder)) folders.Add(dataFolder + ResourceStrings.dr(72));
							}
						} catch {
						}
						// LicenseFileName may include a folder. The part before the last dr(72)
						// has its placeholders replaced by the roaming, common, personal and local
						// application data folders, and the dr(640) marker by the owner assembly's
						// folder. Only the part after the separator stays as the file search
						// pattern.
						string pattern = settings.LicenseFileName;
						if (pattern != null && pattern.Contains(ResourceStrings.dr(72))) {
							try {
								int separator = pattern.LastIndexOf(ResourceStrings.dr(72));
								if (separator > 0) {
									string folder = pattern.Substring(0, separator);
									folder = folder.Replace(ResourceStrings.dr(644), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).Replace(ResourceStrings.dr(648), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
									folder = folder.Replace(ResourceStrings.dr(656), Environment.GetFolderPath(Environment.SpecialFolder.Personal));
									folder = folder.Replace(ResourceStrings.dr(652), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
									string marker = ResourceStrings.dr(640);
									if (folder.Contains(marker)) folder = folder.Replace(marker, Path.GetDirectoryName(ownerType.Assembly.Location));
									folders.Add(folder);
								}
								if (separator + 1 < pattern.Length) pattern = pattern.Substring(separator + 1);
							} catch {
							}
						}
						int folderIndex = 0;
						while (folderIndex < folders.Count) {
							try {
								// Directory.GetFiles applies pattern as a wildcard mask in each
								// folder, in list order. An unreadable folder is skipped by the
								// outer catch.
								string[] files = Directory.GetFiles((string)folders[folderIndex], pattern);
								try {
									// Files are ordered newest first. A last-write year of 1600 or
									// later makes the creation time the sort key. Array.Sort
									// orders both arrays by ascending time, and Array.Reverse
									// flips the files. A failure leaves the original order.
									DateTime[] times = new DateTime[files.Length];
									for (int i = 0; i < files.Length; i++) {
										times[i] = new FileInfo(files[i]).LastWriteTime;
										if (times[i].Year >= 1600) times[i] = new FileInfo(files[i]).CreationTime;
									}
									Array.Sort<DateTime, string>(times, files);
									Array.Reverse(files);
								} catch {
								}
								for (int f = 0; f < files.Length; f++) {
									try {
										LicenseData2 fileLicense = new LicenseData2();
										decrypted = new byte[0];
										byte[] fileRaw = new byte[0];
										try {
											FileStream file = new FileStream(files[f], FileMode.Open, FileAccess.Read) { Position = 0L };
											byte[] content = new byte[file.Length];
											file.Read(content, 0, content.Length);
											file.Close();
											fileRaw = content;
											SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
											algorithm.Mode = CipherMode.CBC;
											ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
											MemoryStream output = new MemoryStream();
											CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
											stream.Write(content, 0, content.Length);
											stream.FlushFinalBlock();
											decrypted = output.ToArray();
											output.Close();
											stream.Close();
										} catch {
											decrypted = new byte[0];
										}
										if (decrypted.Length != 0) {
											if (fileLicense.ValidateLicenseFile(decrypted)) {
												bool accepted = true;
												// Files use the same validation, hardware, mode,
												// assembly-match, activation and challenge steps as
												// the supplied key, reported on the file status.
												fileLicense.Load(decrypted);
												lastParsed = fileLicense;
												if (fileLicense.AllowOffline && context != null && context.UsageMode == LicenseUsageMode.Runtime) fileLicense.AllowExtension = false;
												if (fileLicense.AllowExtension) {
													bool hardwareFlag = false;
													if (!ValidateKeyPattern(fileLicense.MaxActivations, fileLicense, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag, ref hardwareFlag)) {
														LicenseRuntime.GetInstance().SetFileStatus(LicenseError.HardwareMismatch);
														accepted = false;
														hardwareFailed = true;
													}
												}
												if (accepted && context != null) {
													if (context.UsageMode == LicenseUsageMode.Runtime && !fileLicense.CheckOnStart) {
														LicenseRuntime.GetInstance().SetFileStatus(LicenseError.None);
														accepted = false;
													}
													if (context.UsageMode == LicenseUsageMode.Designtime && !fileLicense.CheckOnResume) {
														LicenseRuntime.GetInstance().SetFileStatus(LicenseError.None);
														accepted = false;
													}
												}
												if (fileLicense.AllowClockRollback) accepted = false;
												if (accepted) license = fileLicense;
												if (accepted) {
													Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
													bool anyMatch = false;
													for (int index = 0; index < loaded.Length; index++) {
														bool matches = true;
														IDictionaryEnumerator entries = license.ValidationCache.GetEnumerator();
														while (entries.MoveNext()) {
															string entryKey = entries.Key.ToString();
															string entryValue = entries.Value.ToString();
															if (entryKey == LicenseConstants.FieldKeyLp) {
																string ownerValue = GetAssemblyAttribute(ownerType.Assembly, Type.GetTypeFromHandle(TypeHandles.Resolve(16777456)));
																if (entryValue.Contains(ResourceStrings.dr(628))) entryValue = entryValue.Substring(0, entryValue.IndexOf(ResourceStrings.dr(628)));
																if (ownerValue.IndexOf(entryValue) != 0) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLq) {
																if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777233))) != entryValue) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLr) {
																if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777234))) != entryValue) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLt) {
																if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777231))) != entryValue) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLu) {
																if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777232))) != entryValue) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLv) {
																if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777229))) != entryValue) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLw) {
																if (GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777227))) != entryValue) matches = false;
															} else if (entryKey == LicenseConstants.FieldKeyLo && GetAssemblyAttribute(loaded[index], Type.GetTypeFromHandle(TypeHandles.Resolve(16777405))) != entryValue) matches = false;
														}
														if (matches) {
															anyMatch = true;
															break;
														}
													}
													if (!anyMatch) license = null;
													if (license == null) {
														LicenseRuntime.GetInstance().SetFileStatus(LicenseError.InvalidLicense);
														assemblyFailed = true;
													}
												}
												if (accepted && license != null && fileLicense.ShowNag) {
													LicenseError error = LicenseError.None;
													bool confirmed = false;
													if (fileLicense.ShowExpiryWarning) {
														string reply = "";
														confirmed = TryActivateOverService(SecretKey, InitVector, fileLicense, settings, ref error, false, true, out reply, SecurityMode.None, null);
													} else confirmed = TryActivateLocal(SecretKey, InitVector, fileRaw, fileLicense, settings, ref error, false);
													if (!confirmed) {
														LicenseRuntime.GetInstance().SetFileStatus(error);
														serverError = error;
														serverFailed = true;
														accepted = false;
														license = null;
													}
												}
												if (accepted && license != null && fileLicense.AllowTrial) {
													bool checkNow = true;
													if (fileLicense.AllowRemoteCheck && !usage.IsActive) {
														TimeSpan sinceCheck = DateTime.Now - usage.BaseDate;
														if (Math.Abs(sinceCheck.TotalDays) < fileLicense.TrialDays) checkNow = false;
													}
													if (checkNow) {
														try {
															LicenseCipher cipher = new LicenseCipher(fileLicense.PurchaseUrl);
															byte[] challenge = new byte[16];
															using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) {
																generator.GetBytes(challenge);
															}
															byte[] payload = new byte[fileRaw.Length + 16];
															Array.Copy(challenge, 0, payload, 0, challenge.Length);
															Array.Copy(fileRaw, 0, payload, challenge.Length, fileRaw.Length);
															challenge = payload;
															byte[] answer = cipher.Exchange(challenge);
															byte[] replyData = new byte[0];
															SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
															algorithm.Mode = CipherMode.CBC;
															ICryptoTransform decryptor = algorithm.CreateDecryptor(SecretKey, InitVector);
															MemoryStream output = new MemoryStream();
															CryptoStream stream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
															stream.Write(answer, 0, answer.Length);
															stream.FlushFinalBlock();
															replyData = output.ToArray();
															output.Close();
															stream.Close();
															if (!settings.ValidateLicenseFile(replyData)) {
																LicenseRuntime.GetInstance().SetFileStatus(LicenseError.VerificationFailed);
																accepted = false;
																license = null;
																usage.IsActive = true;
															} else {
																MemoryStream replyStream = new MemoryStream(replyData);
																BinaryReader replyReader = new BinaryReader(replyStream);
																replyStream.Position = 0L;
																byte[] signature = replyReader.ReadBytes(replyReader.ReadInt32());
																byte[] echo = replyReader.ReadBytes((int)(replyStream.Length - 4L - signature.Length));
																replyReader.Close();
																if (Convert.ToBase64String(challenge, 0, 16) != Convert.ToBase64String(echo, 0, 16) || echo[16] == 0) {
																	LicenseRuntime.GetInstance().SetFileStatus(LicenseError.VerificationFailed);
																	accepted = false;
																	license = null;
																	usage.IsActive = true;
																} else {
																	usage.BaseDate = DateTime.Now;
																	usage.IsActive = false;
																	saveUsage = true;
																}
															}
														} catch (Exception) {
															LicenseRuntime.GetInstance().SetFileStatus(LicenseError.VerificationFailed);
															accepted = false;
															license = null;
															usage.IsActive = true;
														}
													}
												}
												if (license != null) {
													if (license.AllowUpgrade) KeyPrefix = license.SupportUrl; else KeyPrefix = LicenseText;
													if (fileRaw != null) pendingData = fileRaw;
													LicenseRuntime.GetInstance().SetFileStatus(LicenseError.None);
													LicenseRuntime.GetInstance().SetSource(LicenseSource.HDD);
													// At design time with a current license context and
													// AllowPrint set, the accepted file's bytes are
													// registered with its path through
													// LicenseRuntime.RegisterLicenseFile.
													if (settings.AllowPrint && LicenseManager.CurrentContext != null && LicenseManager.UsageMode == LicenseUsageMode.Designtime) LicenseRuntime.RegisterLicenseFile(pendingData, files[f]);
													// This leaves only the loop over files in the
													// current folder. The loop over folders still goes
													// on with license set.
													break;
												}
											} else {
												LicenseRuntime.GetInstance().SetFileStatus(LicenseError.InvalidLicense);
												assemblyFailed = true;
											}
										}
									} catch {
									}
								}
							} catch {
							}
							folderIndex++;
						}
					}
				}
			}

			// licenseApplied records that some stage accepted a license. restricted starts true
			// and is cleared when the accepted license carries no limits.
			bool licenseApplied = false;
			bool restricted = true;
			// Usage changed by a successful challenge is saved once here, after every stage,
			// whatever the outcome.
			if (saveUsage) SaveLicense(ref usage, type, true, null);
			if (license != null) {
				try {
					// The accepted license's identity, activation and feature fields replace the
					// defaults in settings. ValidationCache is also copied, so additional info is
					// later read from settings.
					if (license.AllowUpgrade) KeyPrefix = license.SupportUrl; else KeyPrefix = LicenseText;
					licenseApplied = true;
					settings.AllowTrial = license.AllowTrial;
					settings.PurchaseUrl = license.PurchaseUrl;
					settings.ShowNag = license.ShowNag;
					settings.ProductName = license.ProductName;
					settings.ProductVersion = license.ProductVersion;
					settings.ShowExpiryWarning = license.ShowExpiryWarning;
					settings.MaxActivations = license.MaxActivations;
					settings.AllowBackup = license.AllowBackup;
					settings.ValidationCache = license.ValidationCache;
					settings.AllowExtension = license.AllowExtension;
					settings.DefaultTitle = license.DefaultTitle;
					settings.AllowTransfer = license.AllowTransfer;
					settings.RequireActivation = license.RequireActivation;
					settings.ShowSplash = license.ShowSplash;
					settings.AllowRegistration = license.AllowRegistration;
					settings.ShowAbout = license.ShowAbout;
					settings.AllowReset = license.AllowReset;
					settings.AllowDowngrade = license.AllowDowngrade;
				} catch {
				}
				try {
					// An accepted license lifts the limits when it has none of the seven limit
					// flags set, or when AllowBackup is false. Otherwise its limit fields and
					// message texts replace the embedded ones.
					if (!license.AllowRemoteDesktop && !license.AllowVirtualMachine && !license.AllowProxy && !license.AllowLogging && !license.AllowTelemetry && !license.AllowAutoUpdate && !license.AllowImport) restricted = false;
					if (!license.AllowBackup) {
						restricted = false;
					} else {
						settings.AllowImport = license.AllowImport;
						settings.AllowRemoteDesktop = license.AllowRemoteDesktop;
						settings.TrialEndDate = license.TrialEndDate;
						settings.AllowVirtualMachine = license.AllowVirtualMachine;
						settings.ReminderDays = license.ReminderDays;
						settings.AllowProxy = license.AllowProxy;
						settings.RetryCount = license.RetryCount;
						settings.AllowLogging = license.AllowLogging;
						settings.RetryDelay = license.RetryDelay;
						settings.AllowTelemetry = license.AllowTelemetry;
						settings.CheckIntervalMinutes = license.CheckIntervalMinutes;
						settings.AllowAutoUpdate = license.AllowAutoUpdate;
						settings.MinimumLevel = license.MinimumLevel;
						settings.AllowExport = license.AllowExport;
						settings.WebsiteUrl = license.WebsiteUrl;
						settings.AllowDiagnostics = license.AllowDiagnostics;
						settings.ActivationUrl = license.ActivationUrl;
						settings.AllowUsageReports = license.AllowUsageReports;
						settings.ValidationUrl = license.ValidationUrl;
						settings.AllowCustomization = license.AllowCustomization;
						settings.ErrorMessage = license.ErrorMessage;
					}
				} catch {
				}
			} else {
				// Without a license, every license-derived field returns to its default, and
				// DefaultTitle takes FieldKeyLx.
				try {
					settings.AllowExtension = false;
					settings.DefaultTitle = LicenseConstants.FieldKeyLx;
					settings.AllowTransfer = false;
					settings.RequireActivation = false;
					settings.ShowSplash = false;
					settings.AllowRegistration = false;
					settings.ShowAbout = false;
					settings.AllowReset = false;
					settings.AllowTrial = false;
					settings.PurchaseUrl = "";
					settings.ShowNag = false;
					settings.ProductName = ResourceStrings.dr(632);
					settings.ProductVersion = string.Empty;
					settings.ShowExpiryWarning = false;
					settings.MaxActivations = 0;
					settings.AllowDowngrade = false;
				} catch {
				}
				// Unless AllowShare is set, an unlicensed run ends the process. First a reminder
				// timer may start with a due time of LicenseLevel ms, repeating every 30000 ms,
				// and the ContactCity text may be shown with the main window disabled.
				if (!settings.AllowShare) {
					if (IsLicensed) TimerHost.ReminderTimer = new System.Threading.Timer(new System.Threading.TimerCallback(new TimerHost().RemindRestart), null, LicenseLevel, 30000);
					if (settings.AllowWebAccess) {
						string message = settings.ContactCity;
						try {
							EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
						} catch {
						}
						ShowMessage(message);
					}
					try {
						TerminateProcess(GetCurrentProcess(), 1);
					} catch {
					}
					return null;
				}
			}

			try {
				// Restricted mode with AllowImport resets the limits to fixed values. The end date
				// becomes now, the day limit 28, the runs 20, the delay 10, the interval 60 and
				// the instances 1, with every limit flag turned off.
				if (restricted && settings.AllowImport) {
					settings.AllowRemoteDesktop = false;
					settings.TrialEndDate = DateTime.Now;
					settings.AllowVirtualMachine = false;
					settings.ReminderDays = 28;
					settings.AllowProxy = false;
					settings.RetryCount = 20;
					settings.AllowLogging = false;
					settings.RetryDelay = 10;
					settings.AllowTelemetry = false;
					settings.CheckIntervalMinutes = 60;
					settings.AllowAutoUpdate = false;
					settings.MinimumLevel = 1;
				}
			} catch {
			}
			try {
				if (licenseApplied) {
					// The final status priority applies when no license was accepted and
					// AllowImport is set. Pending activation comes first, then hardware, then
					// invalid license, then server error, then not found. For example, with both
					// hardwareFailed and assemblyFailed set, the status is HardwareMismatch.
					if (!restricted || settings.AllowDowngrade) LicenseRuntime.GetInstance().SetStatus(LicenseError.Licensed);
					else LicenseRuntime.GetInstance().SetStatus(LicenseError.Trial);
				} else if (settings.AllowImport) {
					if (pendingRequest) LicenseRuntime.GetInstance().SetStatus(LicenseError.ActivationPending);
					else if (hardwareFailed) LicenseRuntime.GetInstance().SetStatus(LicenseError.HardwareMismatch);
					else if (assemblyFailed) LicenseRuntime.GetInstance().SetStatus(LicenseError.InvalidLicense);
					else if (serverFailed) LicenseRuntime.GetInstance().SetStatus(serverError);
					else LicenseRuntime.GetInstance().SetStatus(LicenseError.LicenseNotFound);
				} else if (restricted) {
					LicenseRuntime.GetInstance().SetStatus(LicenseError.Trial);
				} else {
					LicenseRuntime.GetInstance().SetStatus(LicenseError.None);
				}
				// The overall status is mirrored onto the file or assembly status, whichever
				// matches the source of the accepted license.
				if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.HDD) LicenseRuntime.GetInstance().SetFileStatus(LicenseRuntime.GetInstance().GetStatus());
				if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.ExternalAssembly) LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseRuntime.GetInstance().GetStatus());
			} catch (Exception) {
			}
			try {
				// Limit settings are pushed to the runtime with every used counter reset to 0. The
				// counting below replaces the executions, days and global-time counters with the
				// stored values.
				LicenseRuntime.GetInstance().SetTrialEnabled(settings.AllowImport);
				LicenseRuntime.GetInstance().SetExecutionsEnabled(settings.AllowProxy);
				LicenseRuntime.GetInstance().Executions = settings.RetryCount;
				LicenseRuntime.GetInstance().SetUsedExecutions(0);
				LicenseRuntime.GetInstance().SetExpirationDateEnabled(settings.AllowRemoteDesktop);
				LicenseRuntime.GetInstance().ExpirationDate = settings.TrialEndDate;
				LicenseRuntime.GetInstance().SetExpirationDaysEnabled(settings.AllowVirtualMachine);
				LicenseRuntime.GetInstance().ExpirationDays = settings.ReminderDays;
				LicenseRuntime.GetInstance().SetUsedDays(0);
				LicenseRuntime.GetInstance().SetGlobalTimeEnabled(settings.AllowTelemetry);
				LicenseRuntime.GetInstance().GlobalTime = settings.CheckIntervalMinutes;
				LicenseRuntime.GetInstance().SetUsedGlobalTime(0);
				LicenseRuntime.GetInstance().SetInstancesEnabled(settings.AllowAutoUpdate);
				LicenseRuntime.GetInstance().Instances = settings.MinimumLevel;
				LicenseRuntime.GetInstance().SetRuntimeEnabled(settings.AllowLogging);
				LicenseRuntime.GetInstance().Runtime = settings.RetryDelay;
				LicenseRuntime.GetInstance().GetAdditionalInfo().Clear();
				// Additional info comes from the accepted license through settings. When nothing
				// was accepted, it comes from the last candidate that loaded, so callers can still
				// inspect a rejected license's entries.
				if (license != null) {
					IDictionaryEnumerator entries = settings.ValidationCache.GetEnumerator();
					while (entries.MoveNext()) LicenseRuntime.GetInstance().GetAdditionalInfo().Add(entries.Key.ToString(), entries.Value.ToString());
				} else if (lastParsed != null) {
					IDictionaryEnumerator entries = lastParsed.ValidationCache.GetEnumerator();
					while (entries.MoveNext()) LicenseRuntime.GetInstance().GetAdditionalInfo().Add(entries.Key.ToString(), entries.Value.ToString());
				}
			} catch (Exception) {
			}
			try {
				LicenseRuntime.GetInstance().SetServerCheckEnabled(settings.AllowTrial);
				LicenseRuntime.GetInstance().LicenseServer = settings.PurchaseUrl;
				LicenseRuntime.GetInstance().FloatingLicense = settings.ShowNag;
				LicenseRuntime.GetInstance().SetProductName(settings.ProductName);
				LicenseRuntime.GetInstance().HardwareID = settings.DefaultTitle;
				LicenseRuntime.GetInstance().SetHardwareLockEnabled(settings.AllowExtension);
				LicenseRuntime.GetInstance().SetAllowTransfer(settings.AllowTransfer);
				LicenseRuntime.GetInstance().SetRequireActivation(settings.RequireActivation);
				LicenseRuntime.GetInstance().SetShowSplash(settings.ShowSplash);
				LicenseRuntime.GetInstance().SetAllowRegistration(settings.AllowRegistration);
				LicenseRuntime.GetInstance().SetAllowReset(settings.AllowReset);
				LicenseRuntime.GetInstance().SetShowAbout(settings.ShowAbout);
				LicenseRuntime.GetInstance().SetHardwareComponents(settings.MaxActivations);
				LicenseRuntime.GetInstance().SetAllowBackup(settings.AllowBackup);
				BuildLicenseKey(true);
				// Monitors from an earlier resolution are stopped here. They are recreated below
				// only while limits still allow running.
				if (ExpirationMonitor.Current != null) ExpirationMonitor.Current.Stop();
				if (ProcessMonitor.Current != null) ProcessMonitor.Current.Stop();
				if (UsageMonitor.Current != null) UsageMonitor.Current.Stop();
				if (LicenseWatcher.Current != null) LicenseWatcher.Current.Stop();
			} catch (Exception) {
			}

			// With AllowImport in restricted mode, the call succeeds without counting usage, after
			// showing the WebsiteUrl text when AllowExport is set and AllowDowngrade is not.
			if (restricted && settings.AllowImport) {
				if (settings.AllowExport && !settings.AllowDowngrade) ShowMessage(settings.WebsiteUrl);
				Licenses[type.Assembly.FullName] = true;
				LicenseCache[type.Assembly.FullName] = new LicenseInstance(this, "");
				return new LicenseInstance(this, "");
			}

			if (restricted) {
				if (settings.AllowAutoUpdate) {
					try {
						// The instance limit counts processes sharing this process's name. For
						// example, with MinimumLevel 1 and two copies running, 2 > 1 shows
						// ContactCountry with FieldKeyMh replaced by the limit, and ends the
						// process when AllowEdit is set.
						if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > settings.MinimumLevel) {
							if (settings.AllowCloudSync) {
								string message = settings.ContactCountry;
								message = message.Replace(LicenseConstants.FieldKeyMh, settings.MinimumLevel.ToString());
								if (settings.AllowEdit) {
									try {
										EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
									} catch {
									}
								}
								ShowMessage(message);
							}
							if (settings.AllowEdit) {
								try {
									TerminateProcess(GetCurrentProcess(), 1);
								} catch {
								}
								return null;
							}
						}
					} catch {
					}
				}
				// With a non-empty KeyPrefix, usage is reloaded from all five sources in sequence,
				// each given the chance to fill the same record. Otherwise the record chosen by
				// the earlier loop is kept. A missing record starts fresh.
				try {
					BuildLicenseKey(true);
					if (KeyPrefix != null && KeyPrefix.Length > 0) {
						usage = null;
						LoadStoredLicense(ref usage, LicenseConstants.FieldKeyLj, true);
						LoadFromFiles(ref usage, type, null);
						LoadFromAppData(ref usage, LicenseConstants.FieldKeyLm, true);
						LoadStoredLicense(ref usage, LicenseConstants.FieldKeyLl, true);
						LoadFromAppData(ref usage, LicenseConstants.FieldKeyLn, true);
					}
					if (usage == null) usage = new LicenseData();
				} catch {
				}
				try {
					// MachineCode is bumped on every counted run. This is the counter the
					// store-selection loop compares, so the copy saved below is treated as newest
					// next time.
					usage.MachineCode++;
				} catch {
					usage.MachineCode = 0ul;
				}
				// Days are counted on the date part only. Several runs on one day add nothing.
				DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				// ExpiryDate holds the last day seen. For example, if it is 3 days before today,
				// Level grows by 3. It is then moved to today, so a clock set backward adds
				// nothing.
				if (settings.AllowVirtualMachine && today.CompareTo(usage.ExpiryDate) > 0) usage.Level = usage.Level + Math.Abs(today.Subtract(usage.ExpiryDate).Days);
				usage.ExpiryDate = today;
				// With the date limit on, IssueDate only moves forward. A clock set before the
				// stored date keeps the later date, so the end-date test still sees it.
				if (!settings.AllowRemoteDesktop || DateTime.Compare(today, usage.IssueDate) >= 0) usage.IssueDate = today;
				if (settings.AllowProxy) usage.Edition++;
				// Each active limit adds one to enabledLimits, and each one reached adds one to
				// exceededLimits. The combined AllowLogging and AllowCopy limit counts as enabled
				// but is never exceeded here.
				int enabledLimits = 0;
				int exceededLimits = 0;
				bool dateExpired = false;
				bool daysExpired = false;
				bool runsExpired = false;
				bool timeExpired = false;
				try {
					if (settings.AllowLogging && settings.AllowCopy) enabledLimits++;
					if (settings.AllowTelemetry) {
						enabledLimits++;
						// Seats is compared with CheckIntervalMinutes (reached at equality),
						// Edition with RetryCount (strictly above), Level with ReminderDays
						// (strictly above), and IssueDate with TrialEndDate (reached on the day
						// itself). For example, RetryCount 20 with Edition 21 sets runsExpired.
						if (usage.Seats >= settings.CheckIntervalMinutes) {
							exceededLimits++;
							timeExpired = true;
						}
					}
					if (settings.AllowProxy) {
						enabledLimits++;
						if (usage.Edition > settings.RetryCount) {
							exceededLimits++;
							runsExpired = true;
						}
					}
					if (settings.AllowVirtualMachine) {
						enabledLimits++;
						if (usage.Level > settings.ReminderDays) {
							exceededLimits++;
							daysExpired = true;
						}
					}
					if (settings.AllowRemoteDesktop) {
						enabledLimits++;
						if (usage.IssueDate >= settings.TrialEndDate) {
							exceededLimits++;
							dateExpired = true;
						}
					}
				} catch {
				}
				try {
					// Runs past RetryCount + 1 mark the status expired when the AllowCopy rule
					// says so. With AllowCopy, every enabled limit must be exceeded; without it,
					// any one suffices. For example, RetryCount 20 needs Edition 22. AllowEdit
					// then steps Edition back so the saved count stops growing.
					if (settings.AllowProxy && runsExpired && usage.Edition > settings.RetryCount + 1 && ((settings.AllowCopy && enabledLimits == exceededLimits) || (!settings.AllowCopy && exceededLimits > 0))) {
						if (settings.AllowDowngrade) LicenseRuntime.GetInstance().SetStatus(LicenseError.LicenseExpired); else LicenseRuntime.GetInstance().SetStatus(LicenseError.TrialExpired);
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.HDD) LicenseRuntime.GetInstance().SetFileStatus(LicenseRuntime.GetInstance().GetStatus());
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.ExternalAssembly) LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseRuntime.GetInstance().GetStatus());
						if (settings.AllowEdit) usage.Edition--;
					}
					LicenseRuntime.GetInstance().SetUsedExecutions(usage.Edition);
					LicenseRuntime.GetInstance().SetUsedDays(usage.Level);
					LicenseRuntime.GetInstance().SetUsedGlobalTime(usage.Seats);
					// The counters go to the runtime and the record is saved on every counted run,
					// including runs that end the process below.
					SaveLicense(ref usage, type, true, null);
				} catch {
				}
				try {
					// The WebsiteUrl text has its placeholders filled with the end date, the
					// current time, and the used, limit and remaining values for days, runs and
					// time. Remaining values are clamped to 0; for example, ReminderDays 28 with
					// Level 30 gives 0.
					if (settings.AllowExport && !settings.AllowDowngrade) {
						string message = settings.WebsiteUrl.Replace(LicenseConstants.FieldKeyMc, settings.TrialEndDate.ToString());
						message = message.Replace(LicenseConstants.FieldKeyMd, DateTime.Now.ToString());
						int daysLeft = settings.ReminderDays - usage.Level;
						if (daysLeft < 0) daysLeft = 0;
						message = message.Replace(LicenseConstants.FieldKeyLy, usage.Level.ToString()).Replace(LicenseConstants.FieldKeyMb, settings.ReminderDays.ToString()).Replace(LicenseConstants.FieldKeyLz, daysLeft.ToString());
						int runsLeft = settings.RetryCount - usage.Edition;
						if (runsLeft < 0) runsLeft = 0;
						message = message.Replace(LicenseConstants.FieldKeyMe, usage.Edition.ToString()).Replace(LicenseConstants.FieldKeyMf, settings.RetryCount.ToString()).Replace(LicenseConstants.FieldKeyMg, runsLeft.ToString());
						int timeLeft = settings.CheckIntervalMinutes - usage.Seats;
						if (timeLeft < 0) timeLeft = 0;
						ShowMessage(message.Replace(LicenseConstants.FieldKeyMi, usage.Seats.ToString()).Replace(LicenseConstants.FieldKeyMj, settings.CheckIntervalMinutes.ToString()).Replace(LicenseConstants.FieldKeyMa, timeLeft.ToString()));
					}
				} catch {
				}
				// The process keeps running when, with AllowCopy, at least one enabled limit is
				// not yet exceeded, or, without AllowCopy, none is exceeded. For example,
				// AllowCopy with 2 enabled and 1 exceeded continues, while without AllowCopy 1
				// exceeded stops.
				if ((!settings.AllowCopy || enabledLimits > exceededLimits) && (settings.AllowCopy || exceededLimits <= 0)) {
					// One shared counter object is handed to every monitor started below, so they
					// see the same enabled and exceeded totals.
					LicenseCounters counters = new LicenseCounters();
					counters.EnabledLimits = enabledLimits;
					counters.ExceededLimits = exceededLimits;
					if (settings.AllowTelemetry) {
						if (ExpirationMonitor.Current != null) ExpirationMonitor.Current.Stop();
						ExpirationMonitor.Current = new ExpirationMonitor(settings, usage, type, SecretKey, InitVector);
						ExpirationMonitor.Current.Counters = counters;
						// The time monitor ticks every 60000 ms, which is once a minute, starting
						// one minute from now.
						ExpirationMonitor.Current.CheckTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ExpirationMonitor.Current.OnTick), null, 60000, 60000);
					} else if (ExpirationMonitor.Current != null) ExpirationMonitor.Current.Stop();
					if (settings.AllowLogging) {
						if (ProcessMonitor.Current != null) ProcessMonitor.Current.Stop();
						ProcessMonitor.Current = new ProcessMonitor(settings, type.Assembly);
						ProcessMonitor.Current.Counters = counters;
						// The process monitor's period is RetryDelay minutes. For example, 10
						// gives 600000 ms.
						ProcessMonitor.Current.CheckTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ProcessMonitor.Current.OnTick), null, settings.RetryDelay * 60000, settings.RetryDelay * 60000);
					} else if (ProcessMonitor.Current != null) ProcessMonitor.Current.Stop();
					try {
						// The date and day monitors start only for limits not already reached. Any
						// previous instance is stopped first, so only one of each runs.
						if (settings.AllowRemoteDesktop && !dateExpired) {
							if (UsageMonitor.Current != null) UsageMonitor.Current.Stop();
							UsageMonitor.Current = new UsageMonitor(settings, usage, type, SecretKey, InitVector);
							UsageMonitor.Current.Counters = counters;
							UsageMonitor.Current.CheckTimer = new System.Threading.Timer(new System.Threading.TimerCallback(UsageMonitor.Current.OnTick), null, 60000, 60000);
						}
						if (settings.AllowVirtualMachine && !daysExpired) {
							if (LicenseWatcher.Current != null) LicenseWatcher.Current.Stop();
							LicenseWatcher.Current = new LicenseWatcher(settings, usage, type, SecretKey, InitVector);
							LicenseWatcher.Current.Counters = counters;
							LicenseWatcher.Current.CheckTimer = new System.Threading.Timer(new System.Threading.TimerCallback(LicenseWatcher.Current.OnTick), null, 60000, 60000);
						}
					} catch {
					}
				} else if (dateExpired) {
					try {
						if (settings.AllowDowngrade) LicenseRuntime.GetInstance().SetStatus(LicenseError.LicenseExpired); else LicenseRuntime.GetInstance().SetStatus(LicenseError.TrialExpired);
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.HDD) LicenseRuntime.GetInstance().SetFileStatus(LicenseRuntime.GetInstance().GetStatus());
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.ExternalAssembly) LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseRuntime.GetInstance().GetStatus());
						if (settings.AllowPlugins) {
							string message = settings.ContactPhone;
							message = message.Replace(LicenseConstants.FieldKeyMc, settings.TrialEndDate.ToString());
							message = message.Replace(LicenseConstants.FieldKeyMd, DateTime.Now.ToString());
							if (settings.AllowEdit) {
								try {
									EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
								} catch {
								}
							}
							ShowMessage(message);
						}
						if (settings.AllowEdit) {
							try {
								TerminateProcess(GetCurrentProcess(), 1);
							} catch {
							}
							return null;
						}
					} catch {
					}
				} else if (daysExpired) {
					try {
						if (settings.AllowDowngrade) LicenseRuntime.GetInstance().SetStatus(LicenseError.LicenseExpired); else LicenseRuntime.GetInstance().SetStatus(LicenseError.TrialExpired);
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.HDD) LicenseRuntime.GetInstance().SetFileStatus(LicenseRuntime.GetInstance().GetStatus());
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.ExternalAssembly) LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseRuntime.GetInstance().GetStatus());
						// The day message is shown only with AllowExportData. Remaining days are
						// clamped at 0 before ContactName's placeholders are filled.
						if (settings.AllowExportData) {
							int daysLeft = settings.ReminderDays - usage.Level;
							if (daysLeft < 0) daysLeft = 0;
							string message = settings.ContactName;
							message = message.Replace(LicenseConstants.FieldKeyLy, usage.Level.ToString());
							message = message.Replace(LicenseConstants.FieldKeyMb, settings.ReminderDays.ToString());
							message = message.Replace(LicenseConstants.FieldKeyLz, daysLeft.ToString());
							if (settings.AllowEdit) {
								try {
									EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
								} catch {
								}
							}
							ShowMessage(message);
						}
						if (settings.AllowEdit) {
							try {
								TerminateProcess(GetCurrentProcess(), 1);
							} catch {
							}
							return null;
						}
					} catch {
					}
				} else if (runsExpired) {
					try {
						if (settings.AllowDowngrade) LicenseRuntime.GetInstance().SetStatus(LicenseError.LicenseExpired); else LicenseRuntime.GetInstance().SetStatus(LicenseError.TrialExpired);
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.HDD) LicenseRuntime.GetInstance().SetFileStatus(LicenseRuntime.GetInstance().GetStatus());
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.ExternalAssembly) LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseRuntime.GetInstance().GetStatus());
						// The run message is shown only with AllowScripts. ContactAddress gets the
						// used runs, the limit and the clamped remainder.
						if (settings.AllowScripts) {
							int runsLeft = settings.RetryCount - usage.Edition;
							if (runsLeft < 0) runsLeft = 0;
							string message = settings.ContactAddress;
							message = message.Replace(LicenseConstants.FieldKeyMe, usage.Edition.ToString());
							message = message.Replace(LicenseConstants.FieldKeyMf, settings.RetryCount.ToString());
							message = message.Replace(LicenseConstants.FieldKeyMg, runsLeft.ToString());
							if (settings.AllowEdit) {
								try {
									EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
								} catch {
								}
							}
							ShowMessage(message);
						}
						if (settings.AllowEdit) {
							try {
								TerminateProcess(GetCurrentProcess(), 1);
							} catch {
							}
							return null;
						}
					} catch {
					}
				} else if (timeExpired) {
					try {
						if (settings.AllowDowngrade) LicenseRuntime.GetInstance().SetStatus(LicenseError.LicenseExpired); else LicenseRuntime.GetInstance().SetStatus(LicenseError.TrialExpired);
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.HDD) LicenseRuntime.GetInstance().SetFileStatus(LicenseRuntime.GetInstance().GetStatus());
						if (LicenseRuntime.GetInstance().GetSource() == LicenseSource.ExternalAssembly) LicenseRuntime.GetInstance().SetAssemblyStatus(LicenseRuntime.GetInstance().GetStatus());
						// The time message is shown only with AllowNotifications. SupportEmail
						// gets the used time, the limit and the clamped remainder.
						if (settings.AllowNotifications) {
							int timeLeft = settings.CheckIntervalMinutes - usage.Seats;
							if (timeLeft < 0) timeLeft = 0;
							string message = settings.SupportEmail;
							message = message.Replace(LicenseConstants.FieldKeyMi, usage.Seats.ToString());
							message = message.Replace(LicenseConstants.FieldKeyMj, settings.CheckIntervalMinutes.ToString());
							message = message.Replace(LicenseConstants.FieldKeyMa, timeLeft.ToString());
							if (settings.AllowEdit) {
								try {
									EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
								} catch {
								}
							}
							ShowMessage(message);
						}
						if (settings.AllowEdit) {
							try {
								TerminateProcess(GetCurrentProcess(), 1);
							} catch {
							}
							return null;
						}
					} catch {
					}
				}
			}

			// Reaching the end, by any path that did not return earlier, caches the assembly as
			// licensed and returns a new instance.
			Licenses[type.Assembly.FullName] = true;
			LicenseCache[type.Assembly.FullName] = new LicenseInstance(this, "");
			return new LicenseInstance(this, "");
		}
	}
}
