using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Licensing
{
	internal class KeyBlock
	{
		internal KeyBlock(byte[] bytes)
		{
			Bytes = bytes;
		}

		internal byte[] Bytes { get; }
	}

	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// The RSA key that signs licence files. The blocks stand in the order of RSAParameters:
		/// modulus, exponent, then the private parts, which verifying does not need.
		/// </summary>
		internal class ConfigSection
		{
			internal KeyBlock w5e, c5Q, w5v, u5Z, f5Y, A5H, w5c, w5O;
			private readonly int keySize;

			internal ConfigSection(int keySize)
			{
				this.keySize = keySize;
			}

			internal void FromXmlString(string xml)
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
				{
					rsa.FromXmlString(xml);
					RSAParameters key = rsa.ExportParameters(false);
					w5e = new KeyBlock(key.Modulus);
					c5Q = new KeyBlock(key.Exponent);
				}
			}

			/// <summary>
			/// A PKCS#1 SHA-256 signature of data.
			/// </summary>
			internal bool VerifyData(byte[] data, byte[] signature)
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
				{
					rsa.ImportParameters(new RSAParameters { Modulus = w5e.Bytes, Exponent = c5Q.Bytes });
					return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				}
			}
		}

		/// <summary>
		/// The head of IP_ADAPTER_INFO, as far as the address: rqf is its length and IqS the
		/// address. GetAdaptersInfo asks for the whole size (111) when the buffer is this short.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		internal struct NativeAdapterInfo
		{
			internal IntPtr Next;
			internal int ComboIndex;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			internal string AdapterName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
			internal string Description;
			internal uint rqf;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			internal byte[] IqS;
		}
	}
}
