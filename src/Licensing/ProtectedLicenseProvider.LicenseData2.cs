/*
 * Checks and reads licence data. VerifyLicense builds the shared static ConfigSection once from an
 * embedded resource, decrypted with a CBC-mode cipher and split into sized chunks wrapped as
 * KeyBlock values. It then splits the licence bytes into a length-prefixed signature and the
 * signed remainder, and passes both to VerifySignature. Load reads name/value pairs from the same
 * signed remainder. Both methods return false on any exception.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Text;
using Resources;
using Utilities;

namespace Licensing
{
	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		internal partial class LicenseData2
		{
			/// <summary>
			/// Reads the signed data part of a licence file that ValidateLicenseFile has checked:
			/// pairs of sized chunks, a name and its value in UTF-8. A name of a field of this
			/// class sets that field; any other name goes to ValidationCache.
			/// </summary>
			internal bool Load(byte[] e)
			{
				try
				{
					// The first four bytes give the signature length, so reading starts past the
					// prefix and the signature; a length of 128 starts at index 132.
					int index = 4 + BitConverter.ToInt32(e, 0);
					while (index < e.Length)
					{
						// ReadSizedChunk moves index past each chunk, so every loop pass reads one
						// name and then its value.
						string name = Encoding.UTF8.GetString(ReadSizedChunk(ref index, e));
						string value = Encoding.UTF8.GetString(ReadSizedChunk(ref index, e));
						FieldInfo field = typeof(LicenseData2).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
						// A repeated name overwrites the earlier value. A value that cannot be
						// converted to the field's type throws, which ends the loop.
						if (field == null) ValidationCache[name] = value;
						else field.SetValue(this, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
					}
					return true;
				}
				catch
				{
					// Fields and cache entries already written before the failure keep their
					// values.
					return false;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool VerifyLicense(byte[] e)
			{
				try
				{
					// ConfigSection stays null if decryption fails before it is assigned, so the
					// next call tries again.
					if (ConfigSection == null)
					{
						try
						{
							BinaryReader l = new BinaryReader(Type.GetTypeFromHandle(TypeHandles.Resolve(33554462)).Assembly.GetManifestResourceStream(ResourceStrings.dr(1088))) { BaseStream = { Position = 0 } };
							byte[] s = l.ReadBytes((int)l.BaseStream.Length);
							byte[] Key = new byte[] {
								0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
								0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
							};
							byte[] IV = new byte[] {
								0x00,0x00,0x00,0x00,
								0x00,0x00,0x00,0x00,
								0x00,0x00,0x00,0x00,
								0x00,0x00,0x00,0x00
							};
							SymmetricAlgorithm mSymmetricAlgorithm = ResourceStrings.CreateCipher();
							mSymmetricAlgorithm.Mode = CipherMode.CBC;
							ICryptoTransform transform = mSymmetricAlgorithm.CreateDecryptor(Key, IV);
							MemoryStream ms = new MemoryStream();
							{
								CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
								cs.Write(s, 0, s.Length);
								// FlushFinalBlock decrypts the last block and strips its padding;
								// without it ms would lack the tail.
								cs.FlushFinalBlock();
								byte[] se = ms.ToArray();
								ms.Close();
								cs.Close();

								l.Close();

								ConfigSection = new ProtectedLicenseProvider.ConfigSection(1024);
								int crnt_index = 0;

								ConfigSection.w5e = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
								ConfigSection.c5Q = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
								// The six further blocks are read only when at least two bytes
								// remain.
								if (crnt_index < se.Length - 1)
								{
									ConfigSection.w5v = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
									ConfigSection.u5Z = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
									ConfigSection.f5Y = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
									ConfigSection.A5H = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
									ConfigSection.w5c = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
									ConfigSection.w5O = new KeyBlock(ReadSizedChunk(ref crnt_index, se));
								}
							}
						}
						catch { }
					}
					if (e == null) return false;
					MemoryStream m = new MemoryStream(e);
					BinaryReader r = new BinaryReader(m);
					m.Position = 0;
					byte[] sig = r.ReadBytes(r.ReadInt32());
					// For a 100-byte array with a 64-byte signature, file gets 100 - 4 - 64 = 32
					// bytes.
					byte[] file = r.ReadBytes((int)(m.Length - 4 - sig.Length));
					r.Close();
					if (ProtectedLicenseProvider.VerifySignature(ConfigSection, file, sig))
						return true;
					return false;
				}
				catch
				{
					return false;
				}
			}
		}
	}
}
