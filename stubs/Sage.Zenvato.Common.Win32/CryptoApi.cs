// Stand-in for the Windows CryptoAPI (advapi32) wrapper: the same MD5 hashes and derived RC4 keys, computed in managed code.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Sage.Zenvato.Common
{
	internal static class CryptoApi
	{
		public const string MS_DEF_PROV_W = "Microsoft Base Cryptographic Provider v1.0";
		public const string MS_ENHANCED_PROV_W = "Microsoft Enhanced Cryptographic Provider v1.0";
		public const int PROV_RSA_AES = 24;
		public const uint NTE_BAD_KEYSET = 0x80090016;

		// A provider handle holds its default RC4 key length in bytes: 40 bits for the base provider, 128 bits otherwise.
		public static bool CryptAcquireContext(ref IntPtr hProv, string container, string provider, uint provType, uint flags)
		{
			hProv = Alloc(provider == MS_DEF_PROV_W ? 5 : 16);
			return true;
		}

		public static bool CryptReleaseContext(IntPtr hProv, uint flags)
		{
			return Free(hProv);
		}

		public static bool CryptCreateHash(IntPtr hProv, uint algId, IntPtr hKey, uint flags, ref IntPtr hHash)
		{
			hHash = Alloc(new MemoryStream());
			return true;
		}

		public static bool CryptHashData(IntPtr hHash, byte[] data, uint len, uint flags)
		{
			((MemoryStream)Get(hHash)).Write(data, 0, (int)len);
			return true;
		}

		public static bool CryptDestroyHash(IntPtr hHash)
		{
			return Free(hHash);
		}

		// The key length comes from the upper word of the flags, else from the provider. A 40-bit key keeps
		// eleven zero bytes of salt, so the RC4 key is always 16 bytes.
		public static bool CryptDeriveKey(IntPtr hProv, uint algId, IntPtr hHash, uint flags, ref IntPtr hKey)
		{
			int length = (flags >> 16) != 0 ? (int)(flags >> 16) / 8 : (int)Get(hProv);
			byte[] key = new byte[16];
			Array.Copy(MD5.Create().ComputeHash(((MemoryStream)Get(hHash)).ToArray()), key, length);
			hKey = Alloc(new Rc4Key(key));
			return true;
		}

		public static bool CryptDestroyKey(IntPtr hKey)
		{
			return Free(hKey);
		}

		// RC4 is a stream cipher: the length never changes, and a null buffer only asks for it.
		public static bool CryptEncrypt(IntPtr hKey, IntPtr hHash, int final, uint flags, byte[] data, ref uint len, uint bufLen)
		{
			if (data != null)
			{
				((Rc4Key)Get(hKey)).Transform(data, (int)len, final != 0);
			}
			return true;
		}

		public static bool CryptDecrypt(IntPtr hKey, IntPtr hHash, int final, uint flags, byte[] data, ref uint len)
		{
			((Rc4Key)Get(hKey)).Transform(data, (int)len, final != 0);
			return true;
		}

		private static IntPtr Alloc(object value)
		{
			return GCHandle.ToIntPtr(GCHandle.Alloc(value));
		}

		private static object Get(IntPtr handle)
		{
			return GCHandle.FromIntPtr(handle).Target;
		}

		private static bool Free(IntPtr handle)
		{
			GCHandle.FromIntPtr(handle).Free();
			return true;
		}

		private sealed class Rc4Key
		{
			private readonly byte[] m_key;
			private byte[] m_state;
			private int m_i, m_j;

			public Rc4Key(byte[] key)
			{
				m_key = key;
				Reset();
			}

			// The final block of a message resets the key for the next one.
			public void Transform(byte[] data, int length, bool final)
			{
				for (int n = 0; n < length; n++)
				{
					m_i = (m_i + 1) & 0xff;
					m_j = (m_j + m_state[m_i]) & 0xff;
					Swap(m_i, m_j);
					data[n] ^= m_state[(m_state[m_i] + m_state[m_j]) & 0xff];
				}
				if (final)
				{
					Reset();
				}
			}

			private void Reset()
			{
				m_state = new byte[256];
				for (int n = 0; n < 256; n++)
				{
					m_state[n] = (byte)n;
				}
				for (int n = 0, j = 0; n < 256; n++)
				{
					j = (j + m_state[n] + m_key[n % m_key.Length]) & 0xff;
					Swap(n, j);
				}
				m_i = m_j = 0;
			}

			private void Swap(int a, int b)
			{
				byte t = m_state[a];
				m_state[a] = m_state[b];
				m_state[b] = t;
			}
		}
	}
}
