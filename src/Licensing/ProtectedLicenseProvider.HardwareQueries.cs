/*
 * Builds machine-bound license keys and reads the hardware identifiers behind them.
 * BuildMachineKey takes an identifier from a cached value or a chain of WMI lookups, adds a fixed
 * suffix and the optional KeyPrefix, and encrypts the result with EncryptAndEncode. It then
 * formats 16 bytes of the encoded text as a dashed hex key. BuildLicenseKey does the same with a
 * fixed string. Each private Query* method does its WMI or network lookup once, caches the result
 * in a static field guarded by a flag, and swallows failures. Win32 file imports back small ASCII
 * read and write helpers, and static fields such as LicenseHint, LastKey and knownHashes carry
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Utilities;

namespace Licensing;

/// <summary>
/// Класс лицензии
/// </summary>
internal partial class ProtectedLicenseProvider : LicenseProvider
{
  /// <summary>
  /// Key and IV passed to CreateEncryptor in EncryptAndEncode; both are fixed for the process, so
  /// equal input always gives equal output.
  /// </summary>
  private static readonly byte[] CipherKey = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_0123456789ABCDEF");
  private static readonly byte[] CipherIv = Encoding.ASCII.GetBytes("IV_PLACEHOLDER01");

  /// <summary>
  /// Raw kernel32 imports used by ReadFileViaWin32 and WriteFileViaWin32; handles are passed as
  /// uint and 0xFFFFFFFF is the invalid-handle value checked after CreateFile.
  /// </summary>
  [DllImport("kernel32", SetLastError = true)]
  private static extern uint GetFileSize(
      uint handle, nint highSize);
  [DllImport("kernel32", SetLastError = true)]
  private static extern uint ReadFile(
      uint handle, byte[] buffer, uint count, ref uint read, nint overlapped);
  [DllImport("kernel32", SetLastError = true)]
  private static extern uint CreateFile(string fileName, uint access, uint share, nint security, uint disposition, uint flags, nint template);
  [DllImport("kernel32.dll", SetLastError = true)]
  static extern bool WriteFile(uint handle, byte[] buffer, uint count, ref uint written,
  nint overlapped);
  [DllImport("kernel32.dll", SetLastError = true)]
  private static extern bool CloseHandle(uint handle);

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static string EncryptAndEncode(string e)
  {
    // Encrypts the UTF-16 bytes of e in CBC mode with the static key and IV, then returns the
    // ciphertext as Base64.
    SymmetricAlgorithm algorithm = ResourceStrings.CreateCipher();
    algorithm.Mode = CipherMode.CBC;
    ICryptoTransform transform = algorithm.CreateEncryptor(CipherKey, CipherIv);
    MemoryStream memory = new MemoryStream();
    CryptoStream crypto = new CryptoStream(memory, transform, CryptoStreamMode.Write);
    byte[] data = Encoding.Unicode.GetBytes(e);
    crypto.Write(data, 0, data.Length);
    // FlushFinalBlock writes the padded last block; without it, ToArray would miss the final bytes
    // of ciphertext.
    crypto.FlushFinalBlock();
    byte[] encrypted = memory.ToArray();
    memory.Close();
    crypto.Close();
    return Convert.ToBase64String(encrypted);
  }

  /// <summary>
  /// Получить зашифрованный ключ ПК
  /// </summary>
  /// <param name="e">Получить от того компьютера, на котором запущен DORVIFEN.</param>
  /// <returns></returns>
  internal static string BuildLicenseKey(bool e)
  {
    // When e is true, BuildMachineKey runs first so that LicenseHint is refreshed as a side
    // effect; its return value is not used here.
    if (e)
    {
      BuildMachineKey();
    }
    string s = "2798394356067340983498714029394598";
    if (e && KeyPrefix.Length > 0)
    {
      s = KeyPrefix + s;
    }
    s = EncryptAndEncode(s);
    // The Base64 text is ASCII, so in UTF-16 every second byte is 0x00; the 16 bytes read below
    // cover only the first 8 Base64 characters. For example, 'Q' becomes "5100".
    byte[] x = Encoding.Unicode.GetBytes(s);
    s = "";
    for (int y = 0; y < 16; y++)
    {
      s += x[y].ToString("X2");
    }
    // The 16 bytes give 32 hex digits. The prefix is 10 characters long, so the inserts at 9, 14,
    // 19 and 24 produce "&#system;-X", 3 hex digits, "-", 4, "-", 4, "-", the remaining 21 digits
    // and then "&#system;Y".
    s = "&#system;X" + s + "&#system;Y";
    s = s.Insert(9, "-");
    s = s.Insert(14, "-");
    s = s.Insert(19, "-");
    s = s.Insert(24, "-");
    // Only keys built for the local machine are remembered in LastKey.
    if (e)
    {
      LastKey = s; 
    }
    return s;
  }

  internal static string BuildMachineKey()
  {
    LicenseHint = "";
    // A cached system id of at least 29 characters wins over any WMI query.
    if (cachedSystemId != null && cachedSystemId.Length >= 29)
    {
      LicenseHint = cachedSystemId;
    }
    else
    {
      // Each fallback runs only when the call before it throws. QueryProcessorIds catches its own
      // errors, so an empty result from it is kept as it is.
      try
      {
        LicenseHint = QueryProcessorIds();
      }
      catch
      {
        try
        {
          LicenseHint = GetDiskSerialNumber();
        }
        catch
        {
          try
          {
            LicenseHint = QueryBiosSerial();
          }
          catch
          {
            LicenseHint = "";
          }
        }
      }
    }
    // The fixed suffix, the optional KeyPrefix, the encryption and the hex formatting match
    // BuildLicenseKey step for step. Only the source string differs.
    LicenseHint += "P6PDA49BP296RAEGBEM3I3P8N7GQ";
    if (KeyPrefix.Length > 0)
    {
      LicenseHint = KeyPrefix + LicenseHint;
    }
    LicenseHint = EncryptAndEncode(LicenseHint);
    byte[] e = Encoding.Unicode.GetBytes(LicenseHint);
    LicenseHint = "";
    for (int s = 0; s < 16; s++)
    {
      LicenseHint += e[s].ToString("X2");
    }
    LicenseHint = "&#system;X" + LicenseHint + "&#system;Y";
    LicenseHint = LicenseHint.Insert(9, "-");
    LicenseHint = LicenseHint.Insert(14, "-");
    LicenseHint = LicenseHint.Insert(19, "-");
    LicenseHint = LicenseHint.Insert(24, "-");
    return LicenseHint;
  }

  /// <summary>
  /// Argument order differs from WriteFileViaWin32: e is the directory, s the file name and x the
  /// text to write. Any exception becomes 0.
  /// </summary>
  internal static uint TryWriteRecord(string e, string s, string x)
  {
    try
    {
      return WriteFileViaWin32(x, e, s);
    }
    catch
    {
      return 0u;
    }
  }

  /// <summary>
  /// Returns the ASCII content of directory e, file s, or "" if the file cannot be opened or any
  /// call throws.
  /// </summary>
  internal static string TryReadFile(string e, string s)
  {
    try
    {
      return ReadFileViaWin32(e, s);
    }
    catch
    {
      return "";
    }
  }

  /// <summary>
  /// Builds a ConfigSection from s and loads the XML key text e into it.
  /// </summary>
  internal static ConfigSection LoadRsaKey(string e, int s)
  {
    ConfigSection x = new ConfigSection(s);
    x.FromXmlString(e);
    return x;
  }

  /// <summary>
  /// Delegates to ConfigSection.VerifyData with data s and signature x.
  /// </summary>
  internal static bool VerifySignature(ConfigSection e, byte[] s, byte[] x) => e.VerifyData(s, x);

  /// <summary>
  /// Reads the whole file into a buffer sized from the stream length. Read may return fewer bytes
  /// than asked, so the loop advances offset and remaining until the buffer is full.
  /// </summary>
  internal static byte[] ReadAllBytes(string e)
  {
    byte[] s;
    using (FileStream x = new FileStream(e, FileMode.Open, FileAccess.Read, FileShare.Read))
    {
      int offset = 0;
      int remaining = (int)x.Length;
      s = new byte[remaining];
      while (remaining > 0)
      {
        int read = x.Read(s, offset, remaining);
        offset += read;
        remaining -= read;
      }
    }
    return s;
  }

  /// <summary>
  /// FileMode.Create truncates an existing file before writing s.
  /// </summary>
  public static void WriteAllBytes(string e, byte[] s)
  {
    using (FileStream x = new FileStream(e, FileMode.Create, FileAccess.Write, FileShare.Read))
    {
      x.Write(s, 0, s.Length);
    }
  }

  private static string ReadFileViaWin32(string e, string s)
  {
    // GENERIC_READ, FILE_SHARE_READ and OPEN_EXISTING: the file must already exist. The path is e
    // + "\" + s.
    uint x = CreateFile(e + "\\" + s, 2147483648u, 1u, 0, 3u, 0u, 0);
    if (x != 4294967295u)
    {
      uint y = GetFileSize(x, 0);
      byte[] @as = new byte[(int)y];
      uint by = 0u;
      ReadFile(x, @as, y, ref by, 0);
      CloseHandle(x);
      return Encoding.ASCII.GetString(@as, 0, @as.Length);
    }
    // The exception message is the directory name only.
    throw new Exception(e);
  }

  private static uint WriteFileViaWin32(string e, string s, string x)
  {
    uint @as = 0u;
    byte[] by = Encoding.ASCII.GetBytes(e);
    // GENERIC_WRITE, FILE_SHARE_WRITE and CREATE_ALWAYS: an existing file is overwritten. The
    // content e is encoded as ASCII, so non-ASCII characters become '?'.
    uint db = CreateFile(s + "\\" + x, 1073741824u, 2u, 0, 2u, 0u, 0);
    bool written = WriteFile(db, by, (uint)by.Length, ref @as, 0);
    CloseHandle(db);
    // Returns 33 when WriteFile reports failure, and otherwise the number of bytes written.
    if (!written)
    {
      return 33u;
    }
    return @as;
  }

  private static string QueryBiosSerial()
  {
    string text;
    // Despite its name, this queries Win32_Processor and keeps the first non-empty ProcessorId.
    // biosQueried is set even after an exception, so the query never repeats.
    if (!biosQueried)
    {
      try
      {
        var text2 = string.Empty;
        using (var managementObjectEnumerator = new ManagementClass(
         "Win32_Processor").GetInstances().GetEnumerator())
        {
          while (managementObjectEnumerator.MoveNext())
          {
            var managementObject = (ManagementObject)managementObjectEnumerator.Current;
            if (text2 == string.Empty)
            {
              try
              {
                text2 = managementObject.Properties[
                  "ProcessorId"].Value.ToString();
                if (text2.Length == 0)
                {
                  text2 = string.Empty;
                }
                else
                {
                  break;
                }
              }
              catch
              {
              }
            }
          }
        }
        cachedBiosSerial = text2;
      }
      catch
      {
      }
      biosQueried = true;
    }
    if (!(cachedBiosSerial == string.Empty))
    {
      text = cachedBiosSerial;
    }
    else
    {
      var text5 = "";
      cachedBiosSerial = text5;
      text = text5;
    }
    return text;
  }

  private static string QueryProcessorIds()
  {
    string text;
    // The flag is set before the query, so a failed query is not retried. The value concatenates
    // VolumeSerialNumber, SMBIOSBIOSVersion and SerialNumber read from Win32_LogicalDisk
    // instances.
    if (!processorQueried)
    {
      processorQueried = true;
      try
      {
        var managementObjectCollection = GetWmiInstances("Win32_LogicalDisk");
        cachedProcessorIds = ReadFirstProperty(managementObjectCollection, "VolumeSerialNumber") +
          ReadFirstProperty(managementObjectCollection, "SMBIOSBIOSVersion") +
          ReadFirstProperty(managementObjectCollection, "SerialNumber");
      }
      catch
      {
      }
      if (cachedProcessorIds == string.Empty)
      {
        var text2 = "";
        cachedProcessorIds = text2;
        text = text2;
      }
      else
      {
        text = cachedProcessorIds;
      }
    }
    else
    {
      text = cachedProcessorIds;
    }
    return text;
  }

  private static string QueryDiskSerial()
  {
    // Tries GetSystemUuid first. Only when it returns an empty string does it scan Win32_BIOS for
    // the first SMBIOSBIOSVersion that passes the checks, upper-cased with dashes removed.
    if (!diskQueried)
    {
      try
      {
        string text = GetSystemUuid();
        if (text.Length == 0)
        {
          text = string.Empty;
          using (var managementObjectEnumerator = new ManagementClass(
            "Win32_BIOS").GetInstances().GetEnumerator())
          {
            while (managementObjectEnumerator.MoveNext())
            {
              var managementObject = (ManagementObject)managementObjectEnumerator.Current;
              if (!(text == string.Empty))
              {
                break;
              }
              try
              {
                if (managementObject["SMBIOSBIOSVersion"] != null && (bool)managementObject["SMBIOSBIOSVersion"] && managementObject["SMBIOSBIOSVersion"] != null && managementObject["SMBIOSBIOSVersion"].ToString().Length > 0)
                {
                  text = managementObject["SMBIOSBIOSVersion"].ToString().ToUpper();
                  text = text.Replace("-", "");
                }
              }
              catch
              {
              }
            }
          }
        }
        cachedDiskSerial = text;
      }
      catch
      {
      }
      diskQueried = true;
    }
    string result;
    if (!(cachedDiskSerial == string.Empty))
    {
      result = cachedDiskSerial;
    }
    else
    {
      string text2 = "";
      cachedDiskSerial = text2;
      result = text2;
    }

    return result;
  }

  /// <summary>
  /// True only for keys added to knownHashes by QueryMacAddress.
  /// </summary>
  internal static bool IsKnownHash(string e)
  {
    if (knownHashes.Contains(e))
    {
      return true;
    }
    return false;
  }

  private static string QueryMacAddress()
  {
    // Collects the Description, dashes removed, of SBP2 1394 controllers whose Manufacturer
    // contains "Texas". It then picks the IPv4-capable Ethernet adapter whose physical address is
    // in that list and has the lowest IPv4 Index.
    if (!editionSet)
    {
      try
      {
        List<string> list = new List<string>();
        using (var managementObjectEnumerator = new ManagementObjectSearcher(
          "SELECT * from Win32_1394Controller WHERE ServiceList = 'SBP2'").Get().GetEnumerator())
        {
          while (managementObjectEnumerator.MoveNext())
          {
            var managementObject = (ManagementObject)managementObjectEnumerator.Current;
            if (managementObject["Manufacturer"].ToString().Contains("Texas"))
            {
              string text = managementObject["Description"].ToString().Replace("-", "");
              list.Add(text);
            }
          }
        }
        string text2 = "";
        int num = 2147483647;
        string text3 = "";
        NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        int i = 0;
        while (i < allNetworkInterfaces.Length)
        {
          NetworkInterface networkInterface = allNetworkInterfaces[i];
          // For every such adapter, the MAC is formatted as dash-separated pairs. For example,
          // "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
          if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx || networkInterface.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT) && networkInterface.Supports(NetworkInterfaceComponent.IPv4))
          {
            string physicalAddress = networkInterface.GetPhysicalAddress().ToString();
            try
            {
              if (physicalAddress != null && physicalAddress.Length > 0)
              {
                text3 = "";
                if (physicalAddress.Length > 0)
                {
                  int j = 0;
                  while (j < physicalAddress.Length / 2)
                  {
                    if (j > 0)
                    {
                      text3 += "-";
                    }
                    text3 += physicalAddress.Substring(j * 2, 2);
                    j++;
                  }
                  // Bytes 3 and 11 of the ResourceStrings.dn result, as hex, form a 4-character
                  // entry in knownHashes. Any exception here is swallowed and the loop goes on.
                  byte[] array = ResourceStrings.dn(Encoding.Unicode.GetBytes(text3));
                  string text4 = array[3].ToString("X2");
                  text4 += array[11].ToString("X2");
                  knownHashes.Add(text4, text4);
                }
              }
            }
            catch
            {
            }
            IPv4InterfaceProperties iPv4Properties;
            if (list.Contains(physicalAddress) && (iPv4Properties = networkInterface.GetIPProperties().GetIPv4Properties()) != null && iPv4Properties.Index < num)
            {
              num = iPv4Properties.Index;
              text2 = physicalAddress;
            }
          }
          i++;
        }
        text3 = "";
        // A matched adapter's MAC is cached in dashed form. With no match or any error, the value
        // from QueryDiskSerial is used instead.
        if (text2.Length > 0)
        {
          int k = 0;
          while (k < text2.Length / 2)
          {
            if (k > 0)
            {
              text3 += "-";
            }
            text3 += text2.Substring(k * 2, 2);
            k++;
          }
          cachedMacAddress = text3;
        }
        else
        {
          cachedMacAddress = QueryDiskSerial();
        }
      }
      catch
      {
        cachedMacAddress = QueryDiskSerial();
      }
      editionSet = true;
    }
    string result;
    if (!(cachedMacAddress == string.Empty))
    {
      result = cachedMacAddress;
    }
    else
    {
      string text5 = "";
      cachedMacAddress = text5;
      result = text5;
    }
    return result;
  }

  /// <summary>
  /// Returns property s of the first instance of WMI class e whose property reads without throwing.
  /// Any failure yields "".
  /// </summary>
  internal static string QueryWmiProperty(string e, string s)
  {
    string text = "";
    try
    {
      using (var managementObjectEnumerator = new ManagementClass(
          e).GetInstances().GetEnumerator())
      {
        while (managementObjectEnumerator.MoveNext())
        {
          var managementObject = (ManagementObject)managementObjectEnumerator.Current;
          try
          {
            if (!(text == ""))
            {
              break;
            }
            text = managementObject[s].ToString();
            break;
          }
          catch
          {
            text = "";
          }
        }
      }
    }
    catch
    {
      text = "";
    }

    return text;
  }

  /// <summary>
  /// Same first-readable-instance rule as QueryWmiProperty, but over an existing collection. A null
  /// property throws on ToString, and the loop then moves on to the next object.
  /// </summary>
  internal static string ReadFirstProperty(ManagementObjectCollection e, string s)
  {
    string text = "";
    try
    {
      foreach (var managementObject in e)
      {
        try
        {
          if (!(text == ""))
          {
            break;
          }
          text = managementObject[s].ToString();
          break;
        }
        catch
        {
          text = "";
        }
      }
    }
    catch
    {
      text = "";
    }
    return text;
  }

  internal static ManagementObjectCollection GetWmiInstances(string e)
  {
    return new ManagementClass(e).GetInstances();
  }

  /// <summary>
  /// Concatenates SMBIOSBIOSVersion, Manufacturer, Name and SMBIOSBIOSVersion again from
  /// Win32_BIOS. The flag is set first, so the query runs at most once.
  /// </summary>
  private static string QueryBoardId()
  {
    if (!boardIdQueried)
    {
      try
      {
        boardIdQueried = true;
        var managementObjectCollection = GetWmiInstances("Win32_BIOS");
        cachedBoardId = ReadFirstProperty(managementObjectCollection, 
          "SMBIOSBIOSVersion") + ReadFirstProperty(managementObjectCollection, "Manufacturer") + 
          ReadFirstProperty(managementObjectCollection, "Name") + ReadFirstProperty(managementObjectCollection, 
          "SMBIOSBIOSVersion");
      }
      catch
      {
        cachedBoardId = "";
      }
    }
    return cachedBoardId;
  }

  private static string QueryBoardUuid()
  {
    if (!boardUuidQueried)
    {
      try
      {
        boardUuidQueried = true;
        // Reads SerialNumber through QueryWmiProperty for the path naming PHYSICALDRIVE0. Errors
        // come back as "" and are cached.
        cachedBoardUuid = QueryWmiProperty("win32_physicalmedia.tag='\\\\\\\\.\\\\PHYSICALDRIVE0'", "SerialNumber");
      }
      catch
      {
        cachedBoardUuid = "";
      }
    }
    return cachedBoardUuid;
  }
}
