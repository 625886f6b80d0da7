/*
 * Implements a ComponentModel license provider whose licensing state lives in static fields shared
 * by every instance, while each instance carries its own four-word xorshift generator. GetLicense
 * blocks re-entry with a static flag, then either resolves on the calling thread or hands the same
 * arguments to a BackgroundWorker and returns a placeholder license at once. InitializeLicense and
 * the worker callbacks run resolution and the completion hook under SyncRoot. The generator
 * methods all advance the same state, so SeedRandom should run before any draw. Path helpers build
 * license file locations from the assembly's folder or the temp folder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using ProtectionRuntime;
using Resources;
using Utilities;
namespace Licensing
{
	[DesignTimeVisible(false)]
	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Lock that serializes resolution in InitializeLicense and OnDoWork and the completion
		/// hook in OnWorkCompleted.
		/// </summary>
		internal static object SyncRoot;
		internal static object InitLock;
		private static SortedList Licenses;
		private static SortedList LicenseCache;
		/// <summary>
		/// Re-entry guard for GetLicense: while it is true, nested calls get an empty placeholder
		/// license instead of resolving again.
		/// </summary>
		private static bool isLicensing;
		private const int VerificationToken = 1718264361;
		private static bool isInitialized;
		internal static byte[] pendingData;
		/// <summary>
		/// Equals 2^-31, so a 31-bit masked value times this lies in [0, 1).
		/// </summary>
		private const double InvRange = 4.656612873077393E-10;
		/// <summary>
		/// Equals 2^-32, used when a full unsigned 32-bit value is scaled.
		/// </summary>
		private const double InvUintRange = 2.3283064365386963E-10;
		/// <summary>
		/// Fixed starting words for the second to fourth generator states, so the caller's seed
		/// only sets the first word.
		/// </summary>
		private const uint SeedA = 842502087u;
		private const uint SeedB = 3579807591u;
		private const uint SeedC = 273326509u;
		/// <summary>
		/// Per-instance xorshift state, so two provider instances produce independent streams.
		/// </summary>
		private uint rngStateA;
		private uint rngStateB;
		private uint rngStateC;
		private uint rngStateD;
		private uint rngSpare;
		internal static byte[] SecretKey;
		internal static byte[] InitVector;
		internal static string KeyPrefix;
		internal static string LicenseText;
		private static System.Timers.Timer refreshTimer;
		private static DateTime lastCheck;
		private static byte[] cacheBytes;
		private static bool hasCache;
		private static string licenseKey;
		private static string licenseOwner;
		private static string licenseProduct;
		private static string cachedSystemId;
		private static bool isChecked;
		private static bool isBlocked;
		private static object pendingLock;
		private static bool isPending;
		internal static bool IsLicensed;
		internal static int LicenseLevel;
		internal static ProtectedLicenseProvider.LicenseData2 CurrentState;
		private static string lastError;
		internal static string LastKey;
		internal static string LicenseHint;
		private const uint bitThirty = 1073741824u;
		private const uint highBit = 2147483648u;
		private const uint designModeOne = 1u;
		private const uint designModeTwo = 2u;
		private const uint runtimeModeOne = 1u;
		private const uint runtimeModeTwo = 2u;
		private const uint runtimeModeThree = 3u;
		private const uint runtimeModeFour = 4u;
		private static string cachedBiosSerial;
		private static bool biosQueried;
		private static string cachedProcessorIds;
		private static bool processorQueried;
		private static string cachedDiskSerial;
		private static bool diskQueried;
		private static string cachedMacAddress;
		private static bool editionSet;
		private static Hashtable knownHashes;
		private static string cachedBoardId;
		private static bool boardIdQueried;
		private static string cachedBoardUuid;
		private static bool boardUuidQueried;
		private static string activationCode;
		private static bool activationSet;
		private static Hashtable macKeys;
		private static string cachedAdapterKey;
		private static bool adapterKeyCached;
		private static string cachedBoardSerial;
		private static bool boardSerialCached;
		public override License GetLicense(LicenseContext e, Type s, object x, bool y)
		{
			LicenseRuntime.LicenseCheckStarted = true;
			if (ProtectedLicenseProvider.isLicensing)
			{
				return new ProtectedLicenseProvider.LicenseInstance(this, string.Empty);
			}
			ProtectedLicenseProvider.isLicensing = true;
			// A null context counts as runtime; only a design-time context turns off the
			// background path.
			bool flag = true;
			if (e != null && e.UsageMode == LicenseUsageMode.Designtime)
			{
				flag = false;
			}
			// The four arguments are packed in this order because OnDoWork unpacks them by index.
			if (ProtectedLicenseProvider.GetVerificationToken() != 1718264361 && flag)
			{
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += new DoWorkEventHandler(this.OnDoWork);
				backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnWorkCompleted);
				backgroundWorker.RunWorkerAsync(new object[]
				{
					e,
					s,
					x,
					y
				});
				// The caller gets a placeholder now; the worker's resolved license only lands in
				// its Result.
				return new ProtectedLicenseProvider.LicenseInstance(this, string.Empty);
			}
			// Synchronous path: isLicensing is cleared only after ResolveLicense returns, so later
			// calls can resolve again.
			License result = this.ResolveLicense(e, s, x, y, false, false, false, string.Empty, string.Empty, null, false, false, false);
			ProtectedLicenseProvider.isLicensing = false;
			LicenseRuntime.OnLicenseResolved();
			return result;
		}
		internal static void InitializeLicense()
		{
			// The flag is set before the lock is taken, so later calls skip resolution even while
			// this one is still running.
			if (!ProtectedLicenseProvider.isInitialized)
			{
				ProtectedLicenseProvider.isInitialized = true;
				lock (ProtectedLicenseProvider.SyncRoot)
				{
					// A null context makes GetLicenseDirectory fall back to the assembly's own
					// location.
					new ProtectedLicenseProvider().ResolveLicense(null, Type.GetTypeFromHandle(TypeHandles.Resolve(33554469)), true, true, false, false, false, string.Empty, string.Empty, null, false, false, false);
					LicenseRuntime.OnLicenseResolved();
				}
			}
		}
		private static int GetVerificationToken()
		{
			return 1718264361;
		}
		private void OnDoWork(object e, DoWorkEventArgs s)
		{
			// Casts by position must match the array built in GetLicense; the two as casts yield
			// null for a wrong type, while the bool unboxing throws.
			object[] array = (object[])s.Argument;
			LicenseContext e2 = array[0] as LicenseContext;
			Type type = array[1] as Type;
			object x = array[2];
			bool y = (bool)array[3];
			// Runs on a worker thread, so the lock keeps it from overlapping InitializeLicense.
			lock (ProtectedLicenseProvider.SyncRoot)
			{
				s.Result = this.ResolveLicense(e2, type, x, y, false, false, false, string.Empty, string.Empty, null, false, false, false);
			}
		}
		private void OnWorkCompleted(object e, RunWorkerCompletedEventArgs s)
		{
			// The completion hook is taken under the same lock as resolution.
			lock (ProtectedLicenseProvider.SyncRoot)
			{
				LicenseRuntime.OnLicenseResolved();
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static ProtectedLicenseProvider()
		{
			ProtectedLicenseProvider.SyncRoot = new object();
			ProtectedLicenseProvider.InitLock = new object();
			ProtectedLicenseProvider.Licenses = new SortedList();
			ProtectedLicenseProvider.LicenseCache = new SortedList();
			ProtectedLicenseProvider.isLicensing = false;
			ProtectedLicenseProvider.isInitialized = false;
			ProtectedLicenseProvider.pendingData = new byte[0];
			ProtectedLicenseProvider.SecretKey = Encoding.ASCII.GetBytes("SECRET_KEY_PLACEHOLDER_32_BYTES!");
			ProtectedLicenseProvider.InitVector = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
			ProtectedLicenseProvider.KeyPrefix = "";
			ProtectedLicenseProvider.LicenseText = "";
			ProtectedLicenseProvider.cacheBytes = new byte[0];
			ProtectedLicenseProvider.hasCache = false;
			ProtectedLicenseProvider.licenseKey = string.Empty;
			ProtectedLicenseProvider.licenseOwner = string.Empty;
			ProtectedLicenseProvider.licenseProduct = string.Empty;
			ProtectedLicenseProvider.cachedSystemId = string.Empty;
			ProtectedLicenseProvider.isChecked = false;
			ProtectedLicenseProvider.isBlocked = false;
			ProtectedLicenseProvider.pendingLock = new object();
			ProtectedLicenseProvider.isPending = false;
			ProtectedLicenseProvider.IsLicensed = false;
			ProtectedLicenseProvider.LicenseLevel = -1;
			ProtectedLicenseProvider.CurrentState = null;
			ProtectedLicenseProvider.lastError = null;
			ProtectedLicenseProvider.LastKey = "";
			ProtectedLicenseProvider.LicenseHint = "";
			ProtectedLicenseProvider.cachedBiosSerial = "";
			ProtectedLicenseProvider.biosQueried = false;
			ProtectedLicenseProvider.cachedProcessorIds = "";
			ProtectedLicenseProvider.processorQueried = false;
			ProtectedLicenseProvider.cachedDiskSerial = "";
			ProtectedLicenseProvider.diskQueried = false;
			ProtectedLicenseProvider.cachedMacAddress = "";
			ProtectedLicenseProvider.editionSet = false;
			ProtectedLicenseProvider.knownHashes = new Hashtable();
			ProtectedLicenseProvider.cachedBoardId = "";
			ProtectedLicenseProvider.boardIdQueried = false;
			ProtectedLicenseProvider.cachedBoardUuid = "";
			ProtectedLicenseProvider.boardUuidQueried = false;
			ProtectedLicenseProvider.activationCode = "";
			ProtectedLicenseProvider.activationSet = false;
			ProtectedLicenseProvider.macKeys = new Hashtable();
			ProtectedLicenseProvider.cachedAdapterKey = "";
			ProtectedLicenseProvider.adapterKeyCached = false;
			ProtectedLicenseProvider.cachedBoardSerial = "";
			ProtectedLicenseProvider.boardSerialCached = false;
		}
		internal static string GetLicenseFilePath(string e)
		{
			// Combines the license directory with the assembly's simple name, a resource separator
			// and the caller's suffix through a resource format string.
			string text = ProtectedLicenseProvider.GetLicenseDirectory(LicenseManager.CurrentContext);
			return string.Format(ResourceStrings.dr(584), text, Type.GetTypeFromHandle(TypeHandles.Resolve(33554461)).Assembly.GetName().Name + ResourceStrings.dr(588) + e);
		}
		internal static string GetLicenseCachePath(string e)
		{
			string text = ProtectedLicenseProvider.GetLicenseDirectory(LicenseManager.CurrentContext);
			// Same inputs as GetLicenseFilePath, but a different format string, so the two paths
			// differ only in layout.
			return string.Format(ResourceStrings.dr(592), text, Type.GetTypeFromHandle(TypeHandles.Resolve(33554461)).Assembly.GetName().Name + ResourceStrings.dr(588) + e);
		}
		internal static string GetTempLicensePath(string e)
		{
			// Uses the file-path format but the temp folder, so it does not depend on the license
			// context.
			return string.Format(ResourceStrings.dr(584), Path.GetTempPath(), Type.GetTypeFromHandle(TypeHandles.Resolve(33554461)).Assembly.GetName().Name + ResourceStrings.dr(588) + e);
		}
		internal static string ToHexHash(string e)
		{
			// Null or empty input short-circuits to an empty string rather than hashing zero
			// bytes.
			if (e == null || e.Length == 0)
			{
				return string.Empty;
			}
			// Encoding.Default is the machine's ANSI code page, so the same text can give
			// different bytes and hex on another system; BitConverter output such as 0A-FF then
			// has resource-supplied text stripped.
			return BitConverter.ToString(ResourceStrings.dn(Encoding.Default.GetBytes(e))).Replace(ResourceStrings.dr(352), "");
		}
		internal static string GetLicenseDirectory(LicenseContext e)
		{
			string text = null;
			// At design time the type resolution service knows where the assembly really lives,
			// which can differ from its load location.
			if (e != null)
			{
				System.ComponentModel.Design.ITypeResolutionService typeResolutionService = (System.ComponentModel.Design.ITypeResolutionService)e.GetService(Type.GetTypeFromHandle(TypeHandles.Resolve(16777429)));
				if (typeResolutionService != null)
				{
					text = Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Type.GetTypeFromHandle(TypeHandles.Resolve(33554461)).Assembly.GetName()));
				}
			}
			if (text != null)
			{
				return text;
			}
			text = Type.GetTypeFromHandle(TypeHandles.Resolve(33554461)).Assembly.CodeBase;
			// When CodeBase starts with the resource prefix, the prefix is removed to leave a
			// path; otherwise the module's fully qualified name is used.
			if (text.StartsWith(ResourceStrings.dr(596)))
			{
				text = text.Replace(ResourceStrings.dr(596), "");
			}
			else
			{
				text = Type.GetTypeFromHandle(TypeHandles.Resolve(33554461)).Module.FullyQualifiedName;
			}
			return Path.GetDirectoryName(text);
		}
		internal void SeedRandom(int e)
		{
			// Because the other three words are fixed nonzero constants, even a seed of 0 gives a
			// state the xorshift step can advance from.
			this.rngStateA = (uint)e;
			this.rngStateB = 842502087u;
			this.rngStateC = 3579807591u;
			this.rngStateD = 273326509u;
		}
		internal int NextInt()
		{
			// One xorshift128 step: the first word is mixed, the words shift down, and the fourth
			// word absorbs the mix.
			uint num = this.rngStateA ^ this.rngStateA << 11;
			this.rngStateA = this.rngStateB;
			this.rngStateB = this.rngStateC;
			this.rngStateC = this.rngStateD;
			this.rngStateD ^= (this.rngStateD >> 19 ^ (num ^ num >> 8));
			uint num2 = this.rngStateD & 2147483647u;
			// int.MaxValue is rejected by drawing again, so results lie in [0, int.MaxValue - 1].
			if (num2 == 2147483647u)
			{
				return this.NextInt();
			}
			return (int)num2;
		}
		internal int NextIntBelow(int e)
		{
			// A negative bound throws; a bound of 0 always returns 0.
			if (e < 0)
			{
				throw new Exception(ResourceStrings.dr(600) + e.ToString() + ResourceStrings.dr(604));
			}
			uint num = this.rngStateA ^ this.rngStateA << 11;
			this.rngStateA = this.rngStateB;
			this.rngStateB = this.rngStateC;
			this.rngStateC = this.rngStateD;
			this.rngStateD ^= (this.rngStateD >> 19 ^ (num ^ num >> 8));
			// Masks to 31 bits and scales to [0, e); for example with e = 10 and a masked value of
			// 1073741824, 0.5 × 10 gives 5.
			return (int)(4.656612873077393E-10 * (2147483647 & (int)this.rngStateD) * (double)e);
		}
		internal int NextIntInRange(int e, int s)
		{
			int num = this.NextRangeRaw(e, s);
			// Any value outside [e, s] from floating rounding is clamped to s.
			if (num < e || num > s)
			{
				return s;
			}
			return num;
		}
		private int NextRangeRaw(int e, int s)
		{
			// A lower bound greater than the upper one throws; equal bounds return e.
			if (e > s)
			{
				throw new Exception(ResourceStrings.dr(608));
			}
			uint num = this.rngStateA ^ this.rngStateA << 11;
			this.rngStateA = this.rngStateB;
			this.rngStateB = this.rngStateC;
			this.rngStateC = this.rngStateD;
			int num2 = s - e;
			uint num3;
			// s - e goes negative when the span overflows int, for example e = -2000000000 and s =
			// 2000000000. This branch then scales the full 32-bit value by 2^-32 over the span
			// computed as a long.
			if (num2 < 0)
			{
				this.rngStateD = (num3 = (this.rngStateD ^ this.rngStateD >> 19 ^ (num ^ num >> 8)));
				return e + (int)(2.3283064365386963E-10 * num3 * ((long)s - (long)e));
			}
			// Normal span: e = 5, s = 15 and a masked value of 1073741824 give 5 + 0.5 × 10 = 10.
			return e + (int)(4.656612873077393E-10 * (2147483647 & (int)(this.rngStateD = (num3 = (this.rngStateD ^ this.rngStateD >> 19 ^ (num ^ num >> 8))))) * (double)num2);
		}
		internal double NextDouble()
		{
			uint num = this.rngStateA ^ this.rngStateA << 11;
			this.rngStateA = this.rngStateB;
			this.rngStateB = this.rngStateC;
			this.rngStateC = this.rngStateD;
			this.rngStateD ^= (this.rngStateD >> 19 ^ (num ^ num >> 8));
			// Gives [0, 1) with 31 bits of resolution; the largest result is (2^31 - 1) / 2^31.
			return 4.656612873077393E-10 * (2147483647 & (int)this.rngStateD);
		}
		internal void FillRandomBytes(byte[] e)
		{
			// Works on local copies of the state and writes them back at the end, so the fields
			// change once per call.
			uint num = this.rngStateA;
			uint num2 = this.rngStateB;
			uint num3 = this.rngStateC;
			uint num4 = this.rngStateD;
			int num5 = 0;
			uint num7;
			// Each step fills four bytes, low byte first; the bound e.Length - 3 admits only whole
			// words.
			while (num5 < e.Length - 3)
			{
				uint num6 = num ^ num << 11;
				num = num2;
				num2 = num3;
				num3 = num4;
				num7 = (num4 = (num4 ^ num4 >> 19 ^ (num6 ^ num6 >> 8)));
				e[num5++] = (byte)num4;
				e[num5++] = (byte)(num7 >> 8);
				e[num5++] = (byte)(num7 >> 16);
				e[num5++] = (byte)(num7 >> 24);
			}
			// A tail of one to three bytes takes one more step and drops the unused high bytes. A
			// six-byte array takes one loop step for bytes 0 to 3 and a tail step for bytes 4 and
			// 5. An empty array leaves the state unchanged.
			if (num5 < e.Length)
			{
				uint num6 = num ^ num << 11;
				num = num2;
				num2 = num3;
				num3 = num4;
				num7 = (num4 = (num4 ^ num4 >> 19 ^ (num6 ^ num6 >> 8)));
				e[num5++] = (byte)num4;
				if (num5 < e.Length)
				{
					e[num5++] = (byte)(num7 >> 8);
					if (num5 < e.Length)
					{
						e[num5++] = (byte)(num7 >> 16);
						if (num5 < e.Length)
						{
							e[num5] = (byte)(num7 >> 24);
						}
					}
				}
			}
			this.rngStateA = num;
			this.rngStateB = num2;
			this.rngStateC = num3;
			this.rngStateD = num4;
		}
		internal uint NextUInt()
		{
			uint num = this.rngStateA ^ this.rngStateA << 11;
			this.rngStateA = this.rngStateB;
			this.rngStateB = this.rngStateC;
			this.rngStateC = this.rngStateD;
			// Returns all 32 bits of the new fourth word with no masking.
			return this.rngStateD ^= (this.rngStateD >> 19 ^ (num ^ num >> 8));
		}
		internal int NextPositiveInt()
		{
			uint num = this.rngStateA ^ this.rngStateA << 11;
			this.rngStateA = this.rngStateB;
			this.rngStateB = this.rngStateC;
			this.rngStateC = this.rngStateD;
			// Masks to 31 bits without rejection, so unlike NextInt this can return int.MaxValue.
			return 2147483647 & (int)(this.rngStateD ^= (this.rngStateD >> 19 ^ (num ^ num >> 8)));
		}
		/// <summary>
		/// Imports bind to the named Win32 exports; those with SetLastError let callers read
		/// Marshal.GetLastWin32Error after a failed call.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "EnableWindow")]
		internal static extern bool EnableWindow(IntPtr p0, bool p1);
		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		public static extern uint GetModuleFileName([In] IntPtr p0, [Out] StringBuilder p1, [In][MarshalAs(UnmanagedType.U4)] int p2);
		[DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool TerminateProcess(IntPtr p0, int p1);
		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern IntPtr GetCurrentProcess();
		[DllImport("kernel32.dll", EntryPoint = "CreateFile")]
		private static extern IntPtr CreateFileRaw(string p0, uint p1, int p2, IntPtr p3, int p4, int p5, IntPtr p6);
		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
		internal static extern int GetAdaptersInfo(IntPtr p0, ref long p1);
	}
}
