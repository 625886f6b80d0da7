/*
 * Reads machine identifiers through WMI queries and a native adapter call, caching each in static
 * fields, and defines the license record types with their encrypted text format and a signed-file
 * check. The WMI readers share one pattern: a first query yields object ids filtered on properties
 * named by ResourceStrings.dr, then a second query is scanned for objects with a matching id to
 * take a value. GetNetworkAdapterKey also fills macKeys, which ContainsMacKey reads, so that
 * lookup depends on the scan having run. LicenseData turns its fields into tag and value tokens
 * keyed by LicenseConstants, encrypts them with ResourceStrings.CreateCipher in CBC mode and
 * Base64-encodes the result, and TryLoadEncrypted reverses those steps. LicenseData2 holds
 * settings with defaults and checks a length-prefixed signature block through VerifySignature.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using Autodesk.AutoCAD.Geometry;
using System.Text;
using System.Collections.Generic;
using Utilities;

namespace Licensing
{
	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// These six methods give fixed answers: trial, offline and network report true, while
		/// perpetual, redistribution and unlimited seats report false.
		/// </summary>
		internal static bool AllowsTrial()
		{
			return true;
		}
		internal static bool AllowsPerpetual()
		{
			return false;
		}
		internal static bool AllowsOffline()
		{
			return true;
		}
		internal static bool AllowsRedistribution()
		{
			return false;
		}
		internal static bool AllowsNetwork()
		{
			return true;
		}
		internal static bool AllowsUnlimitedSeats()
		{
			return false;
		}
		private static string GetDiskSerialNumber()
		{
			// Returns the cached result once any earlier call has started a lookup, whether that
			// lookup found a value or not.
			if (activationSet)
			{
				return activationCode;
			}
			// The flag is set before the queries run, so a failed or empty lookup is never retried
			// and every later call returns the same activationCode for the rest of the process.
			activationSet = true;
			activationCode = "";
			try
			{
				ArrayList arrayList = new ArrayList();
				// The first query collects the ids of objects that have an id and whose property
				// dr(808) is present and equals neither dr(812) nor dr(816).
				ManagementObjectCollection instances = new ManagementObjectSearcher(ResourceStrings.dr(800)).Get();
				using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)enumerator.Current;
						if (managementObject[ResourceStrings.dr(804)] != null && managementObject[ResourceStrings.dr(808)] != null && managementObject[ResourceStrings.dr(808)].ToString() != ResourceStrings.dr(812) && managementObject[ResourceStrings.dr(808)].ToString() != ResourceStrings.dr(816))
						{
							arrayList.Add(managementObject[ResourceStrings.dr(804)].ToString());
						}
					}
				}
				// The second query runs once and its collection is enumerated again for each id,
				// so objects are matched in the order the ids were collected.
				ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher(ResourceStrings.dr(820)).Get();
				foreach (string settingID in arrayList)
				{
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator2 = managementObjectCollection.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							ManagementObject managementObject2 = (ManagementObject)enumerator2.Current;
							// An object matches when its dr(824) property equals the current id
							// and it has a dr(748) value.
							if (managementObject2[ResourceStrings.dr(824)] != null && managementObject2[ResourceStrings.dr(824)].ToString() == settingID && managementObject2[ResourceStrings.dr(748)] != null)
							{
								object obj = managementObject2[ResourceStrings.dr(748)];
								// A value is rejected when it is empty or its first character has
								// code 31; an accepted value is trimmed, cached and returned at
								// once, so only the first accepted match counts.
								if (obj != null && obj.ToString() != string.Empty && obj.ToString()[0] != Convert.ToChar(31))
								{
									activationCode = obj.ToString().Trim();
									string result = activationCode;
									return result;
								}
								// A matching object with a rejected value ends the scan for this
								// id only; the outer loop moves on to the next collected id.
								break;
							}
						}
					}
				}
			}
			catch
			{
				// Any WMI failure leaves the cache empty, and because activationSet is already
				// true the empty result is final.
				activationCode = "";
			}
			return "";
		}
		internal static bool ContainsMacKey(string text)
		{
			// The keys tested here are added by GetNetworkAdapterKey during its scan, so a lookup
			// made before that method has run cannot find any of them.
			if (macKeys.Contains(text))
			{
				return true;
			}
			return false;
		}
		private static string GetNetworkAdapterKey()
		{
			if (adapterKeyCached)
			{
				return cachedAdapterKey;
			}
			// As with the other readers, the cache flag is set first, so a scan that throws or
			// finds nothing is never repeated and later calls return the empty cachedAdapterKey.
			adapterKeyCached = true;
			cachedAdapterKey = "";
			bool flag = false;
			try
			{
				ArrayList arrayList = new ArrayList();
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceStrings.dr(800));
				Hashtable excludedAdapters = new Hashtable();
				ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
				using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)enumerator.Current;
						if (managementObject[ResourceStrings.dr(804)] != null && managementObject[ResourceStrings.dr(808)] != null && managementObject[ResourceStrings.dr(808)].ToString() != ResourceStrings.dr(812) && managementObject[ResourceStrings.dr(808)].ToString() != ResourceStrings.dr(816))
						{
							// flag2 stays true unless property dr(828) equals dr(832), or its
							// upper-cased text contains dr(836) or dr(840); a false flag2 keeps
							// the adapter out of the choice of cachedAdapterKey but still lets it
							// contribute to macKeys.
							bool flag2 = true;
							if (managementObject[ResourceStrings.dr(828)] != null && managementObject[ResourceStrings.dr(828)].ToString() == ResourceStrings.dr(832))
							{
								flag2 = false;
							}
							if (flag2 && managementObject[ResourceStrings.dr(828)] != null)
							{
								string text = managementObject[ResourceStrings.dr(828)].ToString().ToUpper();
								if (text.IndexOf(ResourceStrings.dr(836)) >= 0 || text.IndexOf(ResourceStrings.dr(840)) >= 0)
								{
									flag2 = false;
								}
							}
							// The id is listed even when the adapter is marked for exclusion or
							// has no value, but later steps act only on ids that also have a
							// dictionary entry.
							arrayList.Add(managementObject[ResourceStrings.dr(804)].ToString());
							// Only a value that is non-blank after trimming is stored, and the
							// exclusion is recorded only for adapters that have such a value; a
							// repeated id overwrites the stored value.
							if (managementObject[ResourceStrings.dr(748)] != null && managementObject[ResourceStrings.dr(748)].ToString().Trim().Length > 0)
							{
								dictionary[managementObject[ResourceStrings.dr(804)].ToString()] = managementObject[ResourceStrings.dr(748)].ToString().Trim();
								if (!flag2)
								{
									excludedAdapters.Add(managementObject[ResourceStrings.dr(804)].ToString(), managementObject[ResourceStrings.dr(804)].ToString());
								}
							}
						}
					}
				}
				ManagementObjectCollection managementObjectCollection2 = new ManagementObjectSearcher(ResourceStrings.dr(820)).Get();
				// Unlike GetDiskSerialNumber, this scan does not stop at the first match, so every
				// matching object for every id adds a key to macKeys.
				foreach (string text2 in arrayList)
				{
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator2 = managementObjectCollection2.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							ManagementObject managementObject2 = (ManagementObject)enumerator2.Current;
							if (managementObject2[ResourceStrings.dr(824)] != null)
							{
								string text3 = managementObject2[ResourceStrings.dr(824)].ToString();
								if (text3 == text2 && dictionary.ContainsKey(text3))
								{
									// The key is built from bytes at positions 3 and 11 of the dn
									// transform of the value's UTF-16 bytes, each formatted with
									// dr(696) and joined, so dn must return at least 12 bytes; a
									// shorter result throws and the empty catch ends the whole
									// scan with whatever was gathered so far.
									byte[] array = ResourceStrings.dn(Encoding.Unicode.GetBytes(dictionary[text3]));
									string text4 = array[3].ToString(ResourceStrings.dr(696));
									text4 += array[11].ToString(ResourceStrings.dr(696));
									macKeys.Add(text4, text4);
									// The first matched adapter not marked for exclusion wins;
									// later candidates still add their keys but leave
									// cachedAdapterKey unchanged.
									if (!flag && !excludedAdapters.ContainsKey(text3))
									{
										flag = true;
										cachedAdapterKey = dictionary[text3];
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			// If no adapter outside the exclusion set matched, the method returns an empty string
			// even though macKeys may have gained entries.
			if (flag)
			{
				return cachedAdapterKey;
			}
			return "";
		}
		private static string GetBoardSerialNumber()
		{
			if (!boardSerialCached)
			{
				// Cached like the other readers: the flag is set before the query, so the first
				// call's outcome, including an empty one after a failure, is returned from then
				// on.
				boardSerialCached = true;
				try
				{
					string text = string.Empty;
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = new ManagementClass(ResourceStrings.dr(844)).GetInstances().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ManagementObject managementObject = (ManagementObject)enumerator.Current;
							try
							{
								// Only the first object that yields a usable value counts; while
								// text is empty each further instance is examined, and an
								// exception from one instance is swallowed so the loop goes on to
								// the next.
								if (text == string.Empty && managementObject.Properties[ResourceStrings.dr(848)] != null && managementObject.Properties[ResourceStrings.dr(848)].Value != null)
								{
									// The value is discarded if it contains dr(852), or if
									// property dr(808) equals dr(812) or dr(816), using the same
									// exclusion values as the network scans.
									text = managementObject.Properties[ResourceStrings.dr(848)].Value.ToString();
									if (text.Length > 0 && text.IndexOf(ResourceStrings.dr(852)) >= 0)
									{
										text = "";
									}
									if (managementObject.Properties[ResourceStrings.dr(808)] != null && managementObject.Properties[ResourceStrings.dr(808)].Value != null)
									{
										if (managementObject.Properties[ResourceStrings.dr(808)].Value.ToString() == ResourceStrings.dr(812))
										{
											text = "";
										}
										if (managementObject.Properties[ResourceStrings.dr(808)].Value.ToString() == ResourceStrings.dr(816))
										{
											text = "";
										}
									}
									// A non-empty value ends the enumeration; an emptied one
									// leaves text empty so the next instance is tried.
									if (text.Length == 0)
									{
										text = string.Empty;
									}
									else
									{
										break;
									}
								}
							}
							catch
							{
							}
						}
					}
					if (text == string.Empty)
					{
						text = "";
					}
					cachedBoardSerial = text;
					if (cachedBoardSerial.Length > 0)
					{
						// Only the part after the last backslash is kept, so a value such as A\B\C
						// becomes C, and a value without a backslash is kept whole.
						string[] array = cachedBoardSerial.Split(new char[]
						{
							'\\'
						});
						cachedBoardSerial = array[array.Length - 1];
					}
				}
				catch
				{
					cachedBoardSerial = "";
				}
			}
			return cachedBoardSerial;
		}
		internal static string GetSystemUuid()
		{
			string text = string.Empty;
			try
			{
				// num starts at the size of one NativeAdapterInfo and is passed by reference so
				// GetAdaptersInfo can report the size it needs.
				long num = (long)Marshal.SizeOf(typeof(ProtectedLicenseProvider.NativeAdapterInfo));
				IntPtr intPtr = Marshal.AllocHGlobal(new IntPtr(num));
				int num2 = GetAdaptersInfo(intPtr, ref num);
				// When the call returns 111 the buffer is grown to the size now in num and the
				// call is repeated; any other non-zero result falls through to freeing the buffer
				// and returning an empty string.
				if (num2 == 111)
				{
					intPtr = Marshal.ReAllocHGlobal(intPtr, new IntPtr(num));
					num2 = GetAdaptersInfo(intPtr, ref num);
				}
				if (num2 == 0)
				{
					// Only the first structure in the buffer is read, so the result comes from the
					// first adapter entry alone.
					ProtectedLicenseProvider.NativeAdapterInfo af = (ProtectedLicenseProvider.NativeAdapterInfo)Marshal.PtrToStructure(intPtr, typeof(ProtectedLicenseProvider.NativeAdapterInfo));
					int num3 = 0;
					// rqf gives how many leading bytes of IqS to use; each is formatted with
					// dr(696) and appended, so an rqf of 6 yields six formatted bytes in a row,
					// and this method caches nothing, repeating the native call every time.
					while ((long)num3 < (long)((ulong)af.rqf))
					{
						text += af.IqS[num3].ToString(ResourceStrings.dr(696));
						num3++;
					}
					Marshal.FreeHGlobal(intPtr);
				}
				else
				{
					Marshal.FreeHGlobal(intPtr);
				}
			}
			catch
			{
			}
			if (text == string.Empty)
			{
				text = "";
			}
			return text;
		}
		private uint keyVersion = 1u;
		internal class LicenseConstants
		{
			internal static string FieldKeyLj;
			internal static string FieldKeyLk;
			internal static string FieldKeyLl;
			internal static string FieldKeyLm;
			internal static string FieldKeyLn;
			internal static string FieldKeyLo;
			internal static string FieldKeyLp;
			internal static string FieldKeyLq;
			internal static string FieldKeyLr;
			internal static string FieldKeyLt;
			internal static string FieldKeyLu;
			internal static string FieldKeyLv;
			internal static string FieldKeyLw;
			internal static string FieldKeyLx;
			internal static string FieldKeyLy;
			internal static string FieldKeyLz;
			internal static string FieldKeyMa;
			internal static string FieldKeyMb;
			internal static string FieldKeyMc;
			internal static string FieldKeyMd;
			internal static string FieldKeyMe;
			internal static string FieldKeyMf;
			internal static string FieldKeyMg;
			internal static string FieldKeyMh;
			internal static string FieldKeyMi;
			internal static string FieldKeyMj;
			internal static string KeyNc;
			internal static string KeyNd;
			internal static string KeyNe;
			internal static string KeyNg;
			internal static string KeyNf;
			internal static string KeyMz;
			internal static string KeyNa;
			internal static string KeyNh;
			internal static string KeyNb;
			internal static string KeyNi;
			internal static string KeyNj;
			internal static string KeyNk;
			internal static string FieldKeyMx;
			internal static string FieldKeyMy;
			/// <summary>
			/// Fills all forty fields from ResourceStrings.dr at offsets 856 to 1012 in steps of
			/// four; the runtime runs this before first access to any field, so the Key tags
			/// LicenseData uses and the FieldKeyLx default in LicenseData2 are ready on first use.
			/// </summary>
			static LicenseConstants()
			{
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLj = ResourceStrings.dr(856);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLk = ResourceStrings.dr(860);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLl = ResourceStrings.dr(864);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLm = ResourceStrings.dr(868);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLn = ResourceStrings.dr(872);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLo = ResourceStrings.dr(876);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLp = ResourceStrings.dr(880);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLq = ResourceStrings.dr(884);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLr = ResourceStrings.dr(888);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLt = ResourceStrings.dr(892);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLu = ResourceStrings.dr(896);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLv = ResourceStrings.dr(900);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLw = ResourceStrings.dr(904);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLx = ResourceStrings.dr(908);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLy = ResourceStrings.dr(912);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyLz = ResourceStrings.dr(916);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMa = ResourceStrings.dr(920);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMb = ResourceStrings.dr(924);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMc = ResourceStrings.dr(928);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMd = ResourceStrings.dr(932);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMe = ResourceStrings.dr(936);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMf = ResourceStrings.dr(940);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMg = ResourceStrings.dr(944);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMh = ResourceStrings.dr(948);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMi = ResourceStrings.dr(952);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMj = ResourceStrings.dr(956);
				ProtectedLicenseProvider.LicenseConstants.KeyNc = ResourceStrings.dr(960);
				ProtectedLicenseProvider.LicenseConstants.KeyNd = ResourceStrings.dr(964);
				ProtectedLicenseProvider.LicenseConstants.KeyNe = ResourceStrings.dr(968);
				ProtectedLicenseProvider.LicenseConstants.KeyNg = ResourceStrings.dr(972);
				ProtectedLicenseProvider.LicenseConstants.KeyNf = ResourceStrings.dr(976);
				ProtectedLicenseProvider.LicenseConstants.KeyMz = ResourceStrings.dr(980);
				ProtectedLicenseProvider.LicenseConstants.KeyNa = ResourceStrings.dr(984);
				ProtectedLicenseProvider.LicenseConstants.KeyNh = ResourceStrings.dr(988);
				ProtectedLicenseProvider.LicenseConstants.KeyNb = ResourceStrings.dr(992);
				ProtectedLicenseProvider.LicenseConstants.KeyNi = ResourceStrings.dr(996);
				ProtectedLicenseProvider.LicenseConstants.KeyNj = ResourceStrings.dr(1000);
				ProtectedLicenseProvider.LicenseConstants.KeyNk = ResourceStrings.dr(1004);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMx = ResourceStrings.dr(1008);
				ProtectedLicenseProvider.LicenseConstants.FieldKeyMy = ResourceStrings.dr(1012);
			}
		}
		internal class LicenseData
		{
			/// <summary>
			/// IssueDate and ExpiryDate default to today's date with the time part at midnight,
			/// since only year, month and day are copied from DateTime.Now.
			/// </summary>
			internal DateTime IssueDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			internal DateTime ExpiryDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			internal DateTime BaseDate = new DateTime(1700, 1, 1);
			internal int Edition;
			internal int Seats;
			internal int Level = 1;
			internal ulong MachineCode;
			internal int GraceDays;
			internal string CustomerName = "";
			internal bool IsActive = true;
			internal string CompanyName = "";
			internal string ContactEmail = "";
			private string serializedPayload = "";
			/// <summary>
			/// array is the cipher key and array2 the initialization vector; these must match the
			/// pair Serialize used, or decryption fails or yields unreadable text.
			/// </summary>
			internal bool TryLoadEncrypted(string text, byte[] array, byte[] array2)
			{
				// Base64 decoding and decryption sit outside the try block, so bad Base64, a wrong
				// key or bad padding reaches the caller as an exception instead of a false result.
				byte[] rgbBuffer = Convert.FromBase64String(text);
				SymmetricAlgorithm symmetricAlgorithm = ResourceStrings.CreateCipher();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(array, array2);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(rgbBuffer, 0, rgbBuffer.Length);
				// FlushFinalBlock processes the final block, which the cipher needs before
				// memoryStream holds the full plaintext.
				cryptoStream.FlushFinalBlock();
				byte[] array3 = memoryStream.ToArray();
				memoryStream.Close();
				cryptoStream.Close();
				// The plaintext is read as UTF-16, the same encoding Serialize used for the
				// payload.
				text = Encoding.Unicode.GetString(array3, 0, array3.Length);
				try
				{
					// Tokens alternate tag and value; for example the tokens KeyNc, 3, KeyNd, 5
					// set Edition to 3 and Seats to 5, an unknown tag is skipped, and a repeated
					// tag lets the last value win.
					string[] array4 = text.Split(new char[] { '|' });
					// Halving the count drops an unpaired trailing token; loading splits on '|'
					// while Serialize writes dr(1016) between tokens, so a round trip needs the
					// two to agree, and a string value containing '|' splits into extra tokens and
					// shifts every later pair.
					for (int i = 0; i < array4.Length / 2; i++)
					{
						if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNc)
						{
							this.Edition = this.ParseInt(array4[i * 2 + 1]);
						}
						else
						{
							if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNd)
							{
								this.Seats = this.ParseInt(array4[i * 2 + 1]);
							}
							else
							{
								if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNe)
								{
									this.Level = this.ParseInt(array4[i * 2 + 1]);
								}
								else
								{
									if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNg)
									{
										this.GraceDays = this.ParseInt(array4[i * 2 + 1]);
									}
									else
									{
										if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNf)
										{
											this.MachineCode = this.ParseULong(array4[i * 2 + 1]);
										}
										else
										{
											if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyMz)
											{
												this.IssueDate = this.ParseDate(array4[i * 2 + 1]);
											}
											else
											{
												if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNa)
												{
													this.ExpiryDate = this.ParseDate(array4[i * 2 + 1]);
												}
												else
												{
													if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNb)
													{
														this.BaseDate = this.ParseDate(array4[i * 2 + 1]);
													}
													else
													{
														if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNi)
														{
															this.IsActive = this.ParseFlag(array4[i * 2 + 1]);
														}
														else
														{
															if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNh)
															{
																this.CustomerName = array4[i * 2 + 1];
															}
															else
															{
																if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNj)
																{
																	this.CompanyName = array4[i * 2 + 1];
																}
																else
																{
																	if (array4[i * 2] == ProtectedLicenseProvider.LicenseConstants.KeyNk)
																	{
																		this.ContactEmail = array4[i * 2 + 1];
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				catch
				{
					// A parse failure returns false, but fields assigned before the failing token
					// keep their new values.
					return false;
				}
				return true;
			}
			/// <summary>
			/// Writes every field as a tag followed by its value in a fixed order, then encrypts
			/// with key array and initialization vector array2 and returns Base64 text;
			/// TryLoadEncrypted accepts the tags in any order.
			/// </summary>
			internal string Serialize(byte[] array, byte[] array2)
			{
				this.serializedPayload = "";
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNc);
				this.AppendValue(this.Edition);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNd);
				this.AppendValue(this.Seats);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNe);
				this.AppendValue(this.Level);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNg);
				this.AppendValue(this.GraceDays);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNf);
				this.AppendValue(this.MachineCode);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyMz);
				this.AppendValue(this.IssueDate);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNa);
				this.AppendValue(this.ExpiryDate);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNb);
				this.AppendValue(this.BaseDate);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNi);
				this.AppendValue(this.IsActive);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNh);
				this.AppendValue(this.CustomerName);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNj);
				this.AppendValue(this.CompanyName);
				this.AppendField(ProtectedLicenseProvider.LicenseConstants.KeyNk);
				this.AppendValue(this.ContactEmail);
				// The payload is encoded as UTF-16 to match the decoding in TryLoadEncrypted.
				byte[] bytes = Encoding.Unicode.GetBytes(this.serializedPayload);
				SymmetricAlgorithm symmetricAlgorithm = ResourceStrings.CreateCipher();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(array, array2);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(bytes, 0, bytes.Length);
				cryptoStream.FlushFinalBlock();
				byte[] array3 = memoryStream.ToArray();
				memoryStream.Close();
				cryptoStream.Close();
				// The Base64 ciphertext replaces the plain payload in serializedPayload, and the
				// next Serialize call clears it before rebuilding.
				this.serializedPayload = Convert.ToBase64String(array3);
				return this.serializedPayload;
			}
			/// <summary>
			/// The separator is added only before a tag that is not first, so the payload never
			/// starts with dr(1016).
			/// </summary>
			internal void AppendField(string text)
			{
				if (this.serializedPayload.Length > 0)
				{
					this.serializedPayload += ResourceStrings.dr(1016);
				}
				this.serializedPayload += text;
			}
			/// <summary>
			/// Always writes dr(1016) before the value, so each tag and its value are split into
			/// two tokens on load.
			/// </summary>
			internal void AppendValue(object text)
			{
				this.serializedPayload += ResourceStrings.dr(1016);
				if (text is int)
				{
					this.serializedPayload += ((int)text).ToString();
					return;
				}
				if (text is DateTime)
				{
					// Year, month and day use formats dr(1020) and dr(1024); ParseDate reads back
					// four characters of year, then two of month and two of day, so these formats
					// must produce exactly those widths.
					this.serializedPayload = this.serializedPayload + ((DateTime)text).Year.ToString(ResourceStrings.dr(1020)) + ((DateTime)text).Month.ToString(ResourceStrings.dr(1024)) + ((DateTime)text).Day.ToString(ResourceStrings.dr(1024));
					return;
				}
				if (text is ulong)
				{
					this.serializedPayload += ((ulong)text).ToString();
					return;
				}
				if (text is string)
				{
					this.serializedPayload += text.ToString();
					return;
				}
				// A bool is written as dr(616) or dr(1028), and ParseFlag treats every text other
				// than dr(616) as false.
				if (text is bool)
				{
					if ((bool)text)
					{
						this.serializedPayload += ResourceStrings.dr(616);
						return;
					}
					this.serializedPayload += ResourceStrings.dr(1028);
					return;
				}
				else
				{
					// Only int, DateTime, ulong, string and bool are supported; any other boxed
					// type, such as a long, throws here and Serialize stops with the exception.
					throw new Exception(ResourceStrings.dr(1032));
				}
			}
			internal bool ParseFlag(string text)
			{
				// Any value other than dr(616), including an empty token, reads as false.
				return text == ResourceStrings.dr(616);
			}
			internal int ParseInt(string text)
			{
				// Non-numeric text throws FormatException and out-of-range text throws
				// OverflowException, which make TryLoadEncrypted return false.
				return Convert.ToInt32(text);
			}
			internal ulong ParseULong(string text)
			{
				// A negative or too-large value throws OverflowException, which makes
				// TryLoadEncrypted return false.
				return Convert.ToUInt64(text);
			}
			/// <summary>
			/// Characters 0 to 3 give the year, 4 and 5 the month, 6 and 7 the day; text shorter
			/// than eight characters or a date that does not exist throws, and characters after the
			/// eighth are ignored.
			/// </summary>
			internal DateTime ParseDate(string text)
			{
				string s = text.Substring(0, 4);
				string s2 = text.Substring(4, 2);
				string s3 = text.Substring(6, 2);
				return new DateTime(Convert.ToInt32(s), Convert.ToInt32(s2), Convert.ToInt32(s3));
			}
		}
		internal partial class LicenseData2
		{
			internal bool AllowOffline;
			internal bool AllowTrial;
			internal bool ShowNag;
			internal bool ShowExpiryWarning;
			internal bool AllowExtension;
			internal bool AllowTransfer;
			internal bool RequireActivation;
			internal bool AllowReset;
			internal bool AllowUpgrade;
			internal bool AllowDowngrade;
			internal bool AllowBackup;
			internal bool AllowClockRollback;
			internal bool AllowRemoteCheck;
			internal int MaxActivations;
			internal bool AllowMultiUser;
			internal bool AllowVirtualMachine;
			internal bool AllowRemoteDesktop;
			internal bool AllowProxy;
			internal bool AllowLogging;
			internal bool AllowTelemetry;
			internal bool AllowAutoUpdate;
			internal bool AllowImport;
			internal bool AllowExport;
			/// <summary>
			/// This field is static, so every LicenseData2 instance shares the same ConfigSection.
			/// </summary>
			internal static ProtectedLicenseProvider.ConfigSection ConfigSection;
			internal string LicenseText = "";
			internal ArrayList Entries = new ArrayList();
			internal bool CheckOnStart = true;
			internal bool CheckOnResume = true;
			internal string ProductName = "";
			internal string ProductVersion = "";
			internal bool ShowSplash = true;
			internal bool ShowAbout = true;
			internal string SupportUrl = "";
			internal bool AllowRegistration = true;
			internal string PurchaseUrl = ResourceStrings.dr(1036);
			internal int TrialDays = 28;
			/// <summary>
			/// Reading FieldKeyLx here triggers the LicenseConstants static constructor if it has
			/// not run yet.
			/// </summary>
			internal string DefaultTitle = ProtectedLicenseProvider.LicenseConstants.FieldKeyLx;
			internal int WarningDays = 5;
			internal int ReminderDays = 31;
			/// <summary>
			/// Unlike the LicenseData dates, this keeps the current time of day, giving a point
			/// exactly one day after construction.
			/// </summary>
			internal DateTime TrialEndDate = DateTime.Now.AddDays(1.0);
			internal int RetryCount = 20;
			internal int RetryDelay = 10;
			internal int CheckIntervalMinutes = 60;
			internal int MinimumLevel = 1;
			internal bool AllowCopy = true;
			internal bool AllowPrint = true;
			internal bool AllowSave = true;
			internal bool AllowEdit = true;
			internal bool AllowShare = true;
			internal bool AllowExportData = true;
			internal bool AllowPlugins = true;
			internal bool AllowScripts = true;
			internal bool AllowApi = true;
			internal bool AllowWebAccess = true;
			internal bool AllowCloudSync = true;
			internal bool AllowNotifications = true;
			internal bool AllowDiagnostics = true;
			internal bool AllowUsageReports = true;
			internal bool AllowCustomization = true;
			internal string ContactName = ResourceStrings.dr(1040);
			internal string ContactPhone = ResourceStrings.dr(1044);
			internal string ContactAddress = ResourceStrings.dr(1048);
			internal string ContactCity = ResourceStrings.dr(1052);
			internal string ContactCountry = ResourceStrings.dr(1056);
			internal string SupportEmail = ResourceStrings.dr(1060);
			internal string SalesEmail = ResourceStrings.dr(1064);
			internal string WebsiteUrl = ResourceStrings.dr(1068);
			internal string ActivationUrl = ResourceStrings.dr(1072);
			internal string ValidationUrl = ResourceStrings.dr(1076);
			internal string ErrorMessage = ResourceStrings.dr(1080);
			internal bool AllowOfflineReports = true;
			internal int ReportRetentionDays = 90;
			internal string LastError = "";
			internal string LicenseFileName = ResourceStrings.dr(1084);
			internal Hashtable ValidationCache = new Hashtable();
			/// <summary>
			/// The input is a little-endian 32-bit length N, then N bytes passed to VerifySignature
			/// as the signature, then the remaining bytes as the signed data; the result is true
			/// only when VerifySignature returns true, and any exception gives false.
			/// </summary>
			internal bool ValidateLicenseFile(byte[] text)
			{
				try
				{
					MemoryStream memoryStream = new MemoryStream(text);
					BinaryReader binaryReader = new BinaryReader(memoryStream);
					memoryStream.Position = 0L;
					// A negative N makes ReadBytes throw, which returns false; an N larger than
					// what follows gives fewer bytes than asked for.
					byte[] array = binaryReader.ReadBytes(binaryReader.ReadInt32());
					// The data length uses the signature bytes actually read, so a 300-byte input
					// with N of 256 leaves 40 bytes of data, and an oversized N leaves the data
					// empty.
					byte[] bytes = binaryReader.ReadBytes((int)(memoryStream.Length - 4L - (long)array.Length));
					binaryReader.Close();
					// The key is built from dr(668) with a size argument of 2048 on every call,
					// since nothing here caches it.
					if (ProtectedLicenseProvider.VerifySignature(ProtectedLicenseProvider.LoadRsaKey(ResourceStrings.dr(668), 2048), bytes, array))
					{
						return true;
					}
				}
				catch
				{
					return false;
				}
				return false;
			}
			/// <summary>
			/// Reads a one-byte length at offset text and copies that many following bytes; for
			/// example, offset 0 with a first byte of 3 returns bytes 1 to 3 and moves the offset
			/// to 4, so a chunk holds at most 255 bytes and running past the array makes Array.Copy
			/// throw.
			/// </summary>
			private static byte[] ReadSizedChunk(ref int text, byte[] array)
			{
				byte[] array2 = new byte[(int)array[text]];
				System.Array.Copy(array, text + 1, array2, 0, array2.Length);
				text = text + 1 + array2.Length;
				return array2;
			}
		}
	}
}
