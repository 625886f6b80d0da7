/*
 * Builds machine-tied key strings from hardware identifiers, and provides helpers that read
 * assembly attributes, show a message and find the running executable. Each key builder passes an
 * identifier's UTF-16 bytes to ResourceStrings.dn, keeps two bytes of the result per group, and
 * joins six groups. A group that is switched off is filled from bytes of the key text built so
 * far, so later groups depend on earlier ones. BuildKey picks the secondary or tertiary builder.
 * FormatKey rebuilds a key from a cached string of at least 29 characters, and GetExecutablePath
 * keeps its result in the shared lastError field.
 */
using global::System;
using global::System.ComponentModel;
using global::System.IO;
using global::System.Reflection;
using global::System.Text;
using global::System.Windows.Forms;
using global::Utilities;
using global::Resources;

namespace Licensing
{
	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Returns the text of the requested assembly attribute, or "" when the type matches no
		/// branch or reading fails. Each branch reads element [0] of GetCustomAttributes, so an
		/// assembly without that attribute throws IndexOutOfRangeException, and the catch turns
		/// that into "".
		/// </summary>
		private string GetAssemblyAttribute(Assembly value, Type attributeType)
		{
			try
			{
				if (attributeType == typeof(AssemblyCompanyAttribute))
				{
					return ((AssemblyCompanyAttribute[])value.GetCustomAttributes(attributeType, inherit: false))[0].Company.ToString();
				}
				if (attributeType == typeof(AssemblyCopyrightAttribute))
				{
					return ((AssemblyCopyrightAttribute[])value.GetCustomAttributes(attributeType, inherit: false))[0].Copyright.ToString();
				}
				if (attributeType == typeof(AssemblyDescriptionAttribute))
				{
					return ((AssemblyDescriptionAttribute[])value.GetCustomAttributes(attributeType, inherit: false))[0].Description.ToString();
				}
				if (attributeType == typeof(AssemblyProductAttribute))
				{
					return ((AssemblyProductAttribute[])value.GetCustomAttributes(attributeType, inherit: false))[0].Product.ToString();
				}
				if (attributeType == typeof(AssemblyTitleAttribute))
				{
					return ((AssemblyTitleAttribute[])value.GetCustomAttributes(attributeType, inherit: false))[0].Title.ToString();
				}
				if (attributeType == typeof(AssemblyTrademarkAttribute))
				{
					return ((AssemblyTrademarkAttribute[])value.GetCustomAttributes(attributeType, inherit: false))[0].Trademark.ToString();
				}
				// The last two branches compare against types resolved through
				// TypeHandles.Resolve. They read the assembly name rather than a custom attribute.
				if (attributeType == Type.GetTypeFromHandle(TypeHandles.Resolve(16777456)))
				{
					// Takes the version from the assembly name and removes both stored substrings
					// from its text. A null Version throws here and the method returns "".
					return value.GetName().Version.ToString().Replace(ResourceStrings.dr(672), "")
						.Replace(ResourceStrings.dr(676), "");
				}
				if (attributeType == Type.GetTypeFromHandle(TypeHandles.Resolve(16777405)))
				{
					return value.GetName().Name;
				}
			}
			catch
			{
				return "";
			}
			// Reached when attributeType matches none of the branches above.
			return "";
		}

		/// <summary>
		/// Shows a message, preferring a handler found inside this assembly and falling back to a
		/// message box. Exceptions at every stage are caught, so callers never receive one from
		/// this method.
		/// </summary>
		internal static void ShowMessage(string message)
		{
			try
			{
				try
				{
					// Scans every type in this assembly for a custom attribute whose runtime type
					// has the fixed full name. The first match receives the call and ends the
					// method. A reflection failure, such as a type that cannot load, drops through
					// to the message box below.
					Type[] types = typeof(ProtectedLicenseProvider).Assembly.GetTypes();
					foreach (Type type2 in types)
					{
						object[] customAttributes = type2.GetCustomAttributes(inherit: false);
						foreach (object obj in customAttributes)
						{
							if (obj.GetType().FullName == "qj.jI")
							{
								// Invokes the member with the stored name on a null target,
								// passing the message as the single argument. If the call throws,
								// the empty catch below lets the message box be tried instead.
								type2.InvokeMember(ResourceStrings.dr(680), BindingFlags.InvokeMethod, null, null, new object[1] { message });
								return;
							}
						}
					}
				}
				catch
				{
				}
				// Reached when no matching attribute was found or invoking its member failed.
				try
				{
					MessageBox.Show(message);
				}
				catch
				{
					// When the message box cannot be shown, the message is passed on wrapped
					// between two stored strings.
					LogFallbackMessage(ResourceStrings.dr(684) + message + ResourceStrings.dr(688));
				}
			}
			catch
			{
			}
		}

		internal static void LogFallbackMessage(string message)
		{
		}

		/// <summary>
		/// Returns the entry executable's path. It is computed while lastError is null and stored
		/// there, and later calls return the stored value. If an exception occurs before anything
		/// is stored, "" is returned and the next call tries again.
		/// </summary>
		private static string GetExecutablePath()
		{
			try
			{
				if (lastError == null)
				{
					Assembly entryAssembly = Assembly.GetEntryAssembly();
					if (entryAssembly != null)
					{
						// EscapedCodeBase gives the assembly location as a URI. When its scheme
						// equals the stored string, it is turned into a local path by ToLocalPath;
						// otherwise the URI text is kept as it is.
						string escapedCodeBase = entryAssembly.EscapedCodeBase;
						Uri uri = new Uri(escapedCodeBase);
						if (uri.Scheme == ResourceStrings.dr(692))
						{
							lastError = ToLocalPath(escapedCodeBase);
						}
						else
						{
							lastError = uri.ToString();
						}
					}
					else
					{
						// With no managed entry assembly, the path is read into a 260-character
						// buffer through GetModuleFileName with a zero handle. Path.GetFullPath
						// then normalises it.
						try
						{
							StringBuilder stringBuilder = new StringBuilder(260);
							GetModuleFileName(IntPtr.Zero, stringBuilder, stringBuilder.Capacity);
							lastError = Path.GetFullPath(stringBuilder.ToString());
						}
						catch
						{
							string escapedCodeBase2 = entryAssembly.EscapedCodeBase;
							Uri uri2 = new Uri(escapedCodeBase2);
							if (uri2.Scheme == ResourceStrings.dr(692))
							{
								lastError = ToLocalPath(escapedCodeBase2);
							}
							else
							{
								lastError = uri2.ToString();
							}
						}
					}
				}
				return lastError;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Converts a URI to its local path and appends Fragment, because Uri treats '#' as the
		/// start of a fragment and LocalPath leaves that part out. For a code base ending in
		/// "/dir#1/app.exe", LocalPath ends at "dir" and the fragment "#1/app.exe" is added back.
		/// </summary>
		internal static string ToLocalPath(string fileName)
		{
			Uri uri = new Uri(fileName);
			return uri.LocalPath + uri.Fragment;
		}

		/// <summary>
		/// Builds six groups from the results of QueryBoardId, QueryBiosSerial, QueryDiskSerial,
		/// QueryProcessorIds, GetBoardSerialNumber and QueryBoardUuid, in that order. With
		/// useCaching and a stored licenseKey of at least 29 characters, FormatKey reformats that
		/// string instead of running the queries.
		/// </summary>
		internal static string BuildKeyPrimary(bool includeBios, bool includeDevice, bool includeProcessor, bool includeSerial, bool includeBoardId, bool includeBoardUuid, bool useCaching)
		{
			// InitLock is also taken by the other two builders in this file, so only one of them
			// builds a key at a time.
			lock (InitLock)
			{
				if (useCaching && licenseKey != null && licenseKey.Length >= 29)
				{
					return FormatKey(licenseKey, includeBios, includeDevice, includeProcessor, includeSerial, includeBoardId, includeBoardUuid);
				}
				string text = "";
				// An enabled group holds entries 3 and 11 of dn's result for the identifier, each
				// formatted with the stored format string, followed by the stored separator. The
				// indexing needs at least 12 entries; otherwise IndexOutOfRangeException reaches
				// the caller.
				if (includeBoardId)
				{
					byte[] array = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBoardId()));
					text = array[3].ToString(ResourceStrings.dr(696));
					text = text + array[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					// A disabled first group is the stored constant, and no separator is appended
					// here.
					text = ResourceStrings.dr(700);
				}
				if (includeBios)
				{
					byte[] array2 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBiosSerial()));
					text += array2[3].ToString(ResourceStrings.dr(696));
					text = text + array2[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					// A disabled group is derived from the key text so far, here from entries 6
					// and 7. FormatKey uses the same index pairs for each disabled group, so the
					// same preceding text gives the same group in both methods.
					byte[] array3 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array3[6].ToString(ResourceStrings.dr(696));
					text = text + array3[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeDevice)
				{
					byte[] array4 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryDiskSerial()));
					text += array4[3].ToString(ResourceStrings.dr(696));
					text = text + array4[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array5 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					// This pair reads index 15, so dn's result for the text so far must have at
					// least 16 entries.
					text += array5[15].ToString(ResourceStrings.dr(696));
					text = text + array5[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeProcessor)
				{
					byte[] array6 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryProcessorIds()));
					text += array6[3].ToString(ResourceStrings.dr(696));
					text = text + array6[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array7 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array7[2].ToString(ResourceStrings.dr(696));
					text = text + array7[14].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeSerial)
				{
					byte[] array8 = ResourceStrings.dn(Encoding.Unicode.GetBytes(GetBoardSerialNumber()));
					text += array8[3].ToString(ResourceStrings.dr(696));
					text = text + array8[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array9 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array9[1].ToString(ResourceStrings.dr(696));
					text = text + array9[9].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				// The final group is not followed by a separator.
				if (includeBoardUuid)
				{
					byte[] array10 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBoardUuid()));
					text += array10[3].ToString(ResourceStrings.dr(696));
					text += array10[11].ToString(ResourceStrings.dr(696));
				}
				else
				{
					byte[] array11 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array11[6].ToString(ResourceStrings.dr(696));
					text += array11[8].ToString(ResourceStrings.dr(696));
				}
				return text;
			}
		}

		/// <summary>
		/// Returns a stored string with no further processing.
		/// </summary>
		internal static string GetLicenseMarker()
		{
			return ResourceStrings.dr(612);
		}

		/// <summary>
		/// BuildKey compares this result with a stored value to choose a builder.
		/// </summary>
		internal static string GetKeyVariant()
		{
			return ResourceStrings.dr(704);
		}

		/// <summary>
		/// Always passes useCaching as true. When GetKeyVariant's string equals the stored
		/// comparison value, the secondary builder runs; otherwise the tertiary one runs.
		/// </summary>
		internal static string BuildKey(bool includeBios, bool includeDevice, bool includeProcessor, bool includeSerial, bool includeBoardId, bool includeBoardUuid)
		{
			if (GetKeyVariant() == ResourceStrings.dr(708))
			{
				return BuildKeySecondary(includeBios, includeDevice, includeProcessor, includeSerial, includeBoardId, includeBoardUuid, useCaching: true);
			}
			return BuildKeyTertiary(includeBios, includeDevice, includeProcessor, includeSerial, includeBoardId, includeBoardUuid, useCaching: true);
		}

		/// <summary>
		/// Uses the same group layout and fill-in rules as BuildKeyPrimary. Its cached string is
		/// licenseOwner, and its fifth group comes from GetDiskSerialNumber.
		/// </summary>
		internal static string BuildKeySecondary(bool includeBios, bool includeDevice, bool includeProcessor, bool includeSerial, bool includeBoardId, bool includeBoardUuid, bool useCaching)
		{
			lock (InitLock)
			{
				if (useCaching && licenseOwner != null && licenseOwner.Length >= 29)
				{
					return FormatKey(licenseOwner, includeBios, includeDevice, includeProcessor, includeSerial, includeBoardId, includeBoardUuid);
				}
				string text = "";
				if (includeBoardId)
				{
					byte[] array = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBoardId()));
					text = array[3].ToString(ResourceStrings.dr(696));
					text = text + array[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					text = ResourceStrings.dr(700);
				}
				if (includeBios)
				{
					byte[] array2 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBiosSerial()));
					text += array2[3].ToString(ResourceStrings.dr(696));
					text = text + array2[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array3 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array3[6].ToString(ResourceStrings.dr(696));
					text = text + array3[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeDevice)
				{
					byte[] array4 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryDiskSerial()));
					text += array4[3].ToString(ResourceStrings.dr(696));
					text = text + array4[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array5 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array5[15].ToString(ResourceStrings.dr(696));
					text = text + array5[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeProcessor)
				{
					byte[] array6 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryProcessorIds()));
					text += array6[3].ToString(ResourceStrings.dr(696));
					text = text + array6[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array7 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array7[2].ToString(ResourceStrings.dr(696));
					text = text + array7[14].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeSerial)
				{
					byte[] array8 = ResourceStrings.dn(Encoding.Unicode.GetBytes(GetDiskSerialNumber()));
					text += array8[3].ToString(ResourceStrings.dr(696));
					text = text + array8[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array9 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array9[1].ToString(ResourceStrings.dr(696));
					text = text + array9[9].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeBoardUuid)
				{
					byte[] array10 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBoardUuid()));
					text += array10[3].ToString(ResourceStrings.dr(696));
					text += array10[11].ToString(ResourceStrings.dr(696));
				}
				else
				{
					byte[] array11 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array11[6].ToString(ResourceStrings.dr(696));
					text += array11[8].ToString(ResourceStrings.dr(696));
				}
				return text;
			}
		}

		/// <summary>
		/// Rebuilds a key from an existing string. Enabled groups copy four characters at offsets
		/// 0, 5, 10, 15, 20 and 25, skipping the character after each group, and disabled groups
		/// are recomputed as in the builders. The last copy ends at index 28, which is why callers
		/// require at least 29 characters: six groups of 4 plus five skipped characters.
		/// </summary>
		internal static string FormatKey(string key, bool includeBios, bool includeDevice, bool includeProcessor, bool includeSerial, bool includeBoardId, bool includeBoardUuid)
		{
			string text = "";
			if (includeBoardId)
			{
				// The stored separator is appended after the copy, so the result's separators come
				// from it and not from key.
				text = key.Substring(0, 4) + ResourceStrings.dr(352);
			}
			else
			{
				text = ResourceStrings.dr(700);
			}
			if (includeBios)
			{
				text = text + key.Substring(5, 4) + ResourceStrings.dr(352);
			}
			else
			{
				// A disabled group is derived from the text built so far, not from key. The group
				// in the result can therefore differ from the characters of key at that position.
				byte[] array = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
				text += array[6].ToString(ResourceStrings.dr(696));
				text = text + array[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
			}
			if (includeDevice)
			{
				text = text + key.Substring(10, 4) + ResourceStrings.dr(352);
			}
			else
			{
				byte[] array2 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
				text += array2[15].ToString(ResourceStrings.dr(696));
				text = text + array2[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
			}
			if (includeProcessor)
			{
				text = text + key.Substring(15, 4) + ResourceStrings.dr(352);
			}
			else
			{
				byte[] array3 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
				text += array3[2].ToString(ResourceStrings.dr(696));
				text = text + array3[14].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
			}
			if (includeSerial)
			{
				text = text + key.Substring(20, 4) + ResourceStrings.dr(352);
			}
			else
			{
				byte[] array4 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
				text += array4[1].ToString(ResourceStrings.dr(696));
				text = text + array4[9].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
			}
			// The final group is not followed by a separator.
			if (includeBoardUuid)
			{
				text += key.Substring(25, 4);
			}
			else
			{
				byte[] array5 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
				text += array5[6].ToString(ResourceStrings.dr(696));
				text += array5[8].ToString(ResourceStrings.dr(696));
			}
			return text;
		}

		/// <summary>
		/// Uses the same layout as BuildKeyPrimary, with licenseProduct as its cached string. Its
		/// third group comes from QueryMacAddress and its fifth from GetNetworkAdapterKey.
		/// </summary>
		internal static string BuildKeyTertiary(bool includeBios, bool includeDevice, bool includeProcessor, bool includeSerial, bool includeBoardId, bool includeBoardUuid, bool useCaching)
		{
			lock (InitLock)
			{
				if (useCaching && licenseProduct != null && licenseProduct.Length >= 29)
				{
					FormatKey(licenseProduct, includeBios, includeDevice, includeProcessor, includeSerial, includeBoardId, includeBoardUuid);
				}
				string text = "";
				if (includeBoardId)
				{
					byte[] array = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBoardId()));
					text = array[3].ToString(ResourceStrings.dr(696));
					text = text + array[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					text = ResourceStrings.dr(700);
				}
				if (includeBios)
				{
					byte[] array2 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBiosSerial()));
					text += array2[3].ToString(ResourceStrings.dr(696));
					text = text + array2[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array3 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array3[6].ToString(ResourceStrings.dr(696));
					text = text + array3[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeDevice)
				{
					byte[] array4 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryMacAddress()));
					text += array4[3].ToString(ResourceStrings.dr(696));
					text = text + array4[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array5 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array5[15].ToString(ResourceStrings.dr(696));
					text = text + array5[7].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeProcessor)
				{
					byte[] array6 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryProcessorIds()));
					text += array6[3].ToString(ResourceStrings.dr(696));
					text = text + array6[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array7 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array7[2].ToString(ResourceStrings.dr(696));
					text = text + array7[14].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeSerial)
				{
					byte[] array8 = ResourceStrings.dn(Encoding.Unicode.GetBytes(GetNetworkAdapterKey()));
					text += array8[3].ToString(ResourceStrings.dr(696));
					text = text + array8[11].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				else
				{
					byte[] array9 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array9[1].ToString(ResourceStrings.dr(696));
					text = text + array9[9].ToString(ResourceStrings.dr(696)) + ResourceStrings.dr(352);
				}
				if (includeBoardUuid)
				{
					byte[] array10 = ResourceStrings.dn(Encoding.Unicode.GetBytes(QueryBoardUuid()));
					text += array10[3].ToString(ResourceStrings.dr(696));
					text += array10[11].ToString(ResourceStrings.dr(696));
				}
				else
				{
					byte[] array11 = ResourceStrings.dn(Encoding.Unicode.GetBytes(text));
					text += array11[6].ToString(ResourceStrings.dr(696));
					text += array11[8].ToString(ResourceStrings.dr(696));
				}
				return text;
			}
		}
	}
}
