// Stand-in for the protector's runtime helper that the protected build carries; it is not in the
// source. The hidden strings and flags are not decoded: dr gives the id back as text and dp gives
// false. The cipher, hash and file helpers do the real work that the licence file format needs.
using System.Reflection;
using System.Security.Cryptography;

namespace Utilities
{
	internal static class ResourceStrings
	{
		internal static string dr(int id)
		{
			return id.ToString();
		}

		internal static bool dp(int id)
		{
			return false;
		}

		/// <summary>
		/// AES; callers set the mode and pass a 32-byte key and a 16-byte IV.
		/// </summary>
		internal static SymmetricAlgorithm CreateCipher()
		{
			return Aes.Create();
		}

		/// <summary>
		/// 16 bytes, so callers may read up to index 15.
		/// </summary>
		internal static byte[] dn(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(data);
			}
		}

		internal static string GetLocation(Assembly assembly)
		{
			return assembly.Location;
		}
	}
}
