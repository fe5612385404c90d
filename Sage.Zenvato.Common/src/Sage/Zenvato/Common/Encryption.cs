/*
 * Encrypts and decrypts data in two separate ways: an RC4 path through Windows CryptoAPI, and a
 * managed Rijndael (AES-style) path. On the CryptoAPI path, every public method calls Setup, which
 * opens a provider context and derives an RC4 key from the MD5 hash of the key bytes. The method
 * then runs one final CryptEncrypt or CryptDecrypt call and releases both handles in a finally
 * block. Decrypting therefore needs the same level and the same key bytes that were used to
 * encrypt. The EncodeAndEncrypt overloads narrow strings to one byte per char and return Base64
 * text. The Rijndael methods use 128-bit blocks in CBC mode with ISO10126 padding, taking either a
 * key and IV from the caller or a SHA-256 key with a random IV stored in front of the output.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Linq;

namespace Sage.Zenvato.Common
{
	/// <summary>
	/// Holds only static helpers; the one static field is the shared logger.
	/// </summary>
	public sealed class Encryption
	{
		/// <summary>
		/// Key container that is opened, or created, for the non-AES levels; the AES level passes
		/// no container name.
		/// </summary>
		private const string CONTAINER_NAME = "Peachw";
		private const int RIJNDAEL_KEY_LEN_BITS = 256;
		public const int IV_KEY_LEN_BITS = 128;
		/// <summary>
		/// 128 / 8 = 16, the number of IV bytes the WithIV methods put in front of the output or
		/// strip from it.
		/// </summary>
		public const int IV_KEY_LEN_BYTES = IV_KEY_LEN_BITS / 8;

		/// <summary>
		/// Every CryptoAPI failure path in this class logs through this logger before it throws.
		/// </summary>
		private static ZenvatoLogFile Log { get { return s_Log; } }
		private static ZenvatoLogFile s_Log = new ZenvatoLogFile(typeof(Encryption));


		/// <summary>
		/// Acquires a CryptoApi context and derives the key used to encrypt or decrypt data
		/// </summary>
		/// <param name="level"></param>
		/// <param name="key"></param>
		/// <param name="hProv"></param>
		/// <param name="hKey"></param>
		private static void Setup(EncryptionLevel level, byte[] key, out IntPtr hProv, out IntPtr hKey)
		{
			// Despite its name, this is passed as the provider-type argument; the real dwFlags
			// argument is the literal 0 or 8 in the acquire calls below.
			uint flags = 0;
			string containerName = null;
			uint returnValue = 0;

			hProv = IntPtr.Zero;
			hKey = IntPtr.Zero;
			IntPtr hHash = IntPtr.Zero;

			try
			{
				// Enhanced picks the enhanced provider, AES passes a null provider name with the
				// AES provider type, and any other level uses the default provider.
				string providerName = CryptoApi.MS_DEF_PROV_W;
				if (level == EncryptionLevel.Enhanced)
				{
					providerName = CryptoApi.MS_ENHANCED_PROV_W;
				}

				if (level == EncryptionLevel.AES)
				{
					providerName = null;
					flags = (uint)CryptoApi.PROV_RSA_AES;
				}
				else
				{
					// PROV_RSA_FULL
					flags = 1;
					containerName = CONTAINER_NAME;
				}
				
				// The first attempt opens an existing container; NTE_BAD_KEYSET means the
				// container does not exist yet, so the retry with CRYPT_NEWKEYSET creates it. Any
				// other error is logged and thrown as a CryptographicException carrying the code
				// in hex.
				if (!CryptoApi.CryptAcquireContext(ref hProv, containerName, providerName, flags, 0))
				{
					returnValue = (uint)Marshal.GetLastWin32Error();
					if(CryptoApi.NTE_BAD_KEYSET == returnValue)
					{
						// CRYPT_NEWKEYSET
						if(!CryptoApi.CryptAcquireContext(ref hProv, containerName, providerName, flags, 8))
						{
	            Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptAcquireContext in Entrypt returned {0}", returnValue.ToString());
						  throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnValue.ToString("x")));
						}
					}
					else
					{
	          Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptAcquireContext in Entrypt returned {0}", returnValue.ToString());
						throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: {0}", returnValue.ToString("x")));
					}
				}

				// CALG_MD5
				if (!CryptoApi.CryptCreateHash(hProv, 0x8003, System.IntPtr.Zero, 0, ref hHash))
				{
					returnValue = (uint)Marshal.GetLastWin32Error();
	        Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptCreateHash in Entrypt returned {0}", returnValue.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnValue.ToString("x")));
				}

				if (!CryptoApi.CryptHashData(hHash, key, (uint)key.Length, 0))
				{
					returnValue = (uint)Marshal.GetLastWin32Error();
	        Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptHashData in Entrypt returned {0}", returnValue.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnValue.ToString("x")));
				}

                uint derivingKeyFlags = 0;
                if (level == EncryptionLevel.Enhanced)
                {
					// 128-bit key length in the upper word
					derivingKeyFlags = 0x00800000;
                }

				// CALG_RC4
				if (!CryptoApi.CryptDeriveKey(hProv, 0x6801, hHash, derivingKeyFlags, ref hKey))
				{
					returnValue = (uint)Marshal.GetLastWin32Error();
	        Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptGenKey in Entrypt returned {0}", returnValue.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnValue.ToString("x")));
				}
			}
			catch (Exception ex)
			{
				// The caller never receives handles when Setup throws, so they are released here;
				// hHash is zeroed so the finally block does not destroy it a second time.
				if (IntPtr.Zero != hHash)
				{
					CryptoApi.CryptDestroyHash(hHash);
					hHash = IntPtr.Zero;
				}

				if (IntPtr.Zero != hProv)
				{
					CryptoApi.CryptReleaseContext(hProv, 0);
				}

				throw;
			}
			finally
			{
				// Once the key is derived the hash is no longer needed, so it is destroyed on
				// success too.
				if (IntPtr.Zero != hHash)
				{
					CryptoApi.CryptDestroyHash(hHash);
				}
			}
		}

		/// <summary>
		/// Encrypts the data.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="unencryptedData">The unencrypted data.</param>
		/// <param name="key">The key.</param>
		public static void EncryptInPlace(EncryptionLevel level, byte[] unencryptedData, byte[] key)
		{
			IntPtr hProv, hKey;
			// Setup leaves two open handles, and the finally block releases both whether or not
			// encryption succeeds.
			Setup(level, key, out hProv, out hKey);

			uint length = (uint)unencryptedData.Length;

			try
			{
				// Final is TRUE and the buffer size equals the data length; RC4 is a stream
				// cipher, so the ciphertext has the same length and overwrites the input in place.
				if (!CryptoApi.CryptEncrypt(hKey, IntPtr.Zero, 1, 0, unencryptedData, ref length, length))
				{
					uint returnVal = (uint)Marshal.GetLastWin32Error();
	          Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptEncrypt in Entrypt returned {0}", returnVal.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnVal.ToString("x")));
				}
			}
			finally
			{
				CryptoApi.CryptDestroyKey(hKey);
				CryptoApi.CryptReleaseContext(hProv, 0);
			}
		}

		/// <summary>
		/// Decrypts the data.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="encryptedData">The encrypted data.</param>
		/// <param name="key">The key.</param>
		public static void DecryptInPlace(EncryptionLevel level, byte[] encryptedData, byte[] key)
		{
			IntPtr hProv, hKey;
			Setup(level, key, out hProv, out hKey);

			// CryptDecrypt overwrites encryptedData in place; length comes back as the plaintext
			// length, but nothing reads it afterwards.
			uint length = (uint)encryptedData.Length;

			try
			{
				if (!CryptoApi.CryptDecrypt(hKey, IntPtr.Zero, 1, 0, encryptedData, ref length))
				{
					uint returnVal = (uint)Marshal.GetLastWin32Error();
	          Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptDecrypt in Entrypt returned {0}", returnVal.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnVal.ToString("x")));
				}
			}
			finally
			{
				CryptoApi.CryptDestroyKey(hKey);
				CryptoApi.CryptReleaseContext(hProv, 0);
			}
		}

		public static byte[] Decrypt(EncryptionLevel level, byte[] encryptedData, byte[] key)
		{
			// Decrypts a copy, so the caller's array is left unchanged; an empty input returns an
			// empty copy without opening any context.
			uint length = (uint)encryptedData.Length;
			byte[] buffer = new byte[length];
			Buffer.BlockCopy(encryptedData, 0, buffer, 0, encryptedData.Length);

			if(length > 0)
			{
				IntPtr hProv, hKey;
				Setup(level, key, out hProv, out hKey);

				try
				{
					if (!CryptoApi.CryptDecrypt(hKey, IntPtr.Zero, 1, 0, buffer, ref length))
					{
						uint returnVal = (uint)Marshal.GetLastWin32Error();
						Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptDecrypt in Entrypt returned {0}", returnVal.ToString());
						throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnVal.ToString("x")));
					}

					if (length > buffer.Length)
					{
						byte[] temp = new byte[length];
						System.Buffer.BlockCopy(buffer, 0, temp, 0, temp.Length);
						buffer = temp;
					}
				}
				finally
				{
					CryptoApi.CryptDestroyKey(hKey);
					CryptoApi.CryptReleaseContext(hProv, 0);
				}
			}

			return buffer;
		}

		public static byte[] Encrypt(EncryptionLevel level, byte[] unencryptedData, byte[] key)
		{
			// There is no check for empty input here; EncodeAndEncrypt skips this call when it has
			// zero bytes.
			byte[] encryptedData = null;

			IntPtr hProv, hKey;
			Setup(level, key, out hProv, out hKey);

			try
			{
				uint dataLength = (uint)unencryptedData.Length;

				// First call to find out how much space is needed.
				// In this case, the buffer is NULL, so this function
				// simply returns the required buffer size (in dwCount).
				if (!CryptoApi.CryptEncrypt(hKey, IntPtr.Zero, 1, 0, null, ref dataLength, 0))
				{
					uint returnVal = (uint)Marshal.GetLastWin32Error();
	          Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptEncrypt in Entrypt returned {0}", returnVal.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnVal.ToString("x")));
				}

				// The buffer is sized to the count the first call reported, and the plaintext is
				// copied in at the front.
				encryptedData = new byte[dataLength];
				Buffer.BlockCopy(unencryptedData, 0, encryptedData, 0, unencryptedData.Length);

				// The first call replaced dataLength with the required buffer size, so it is reset
				// to the number of plaintext bytes to encrypt.
				dataLength = (uint)unencryptedData.Length;

				if (!CryptoApi.CryptEncrypt(hKey, IntPtr.Zero, 1, 0, encryptedData, ref dataLength, (uint)encryptedData.Length))
				{
					uint returnVal = (uint)Marshal.GetLastWin32Error();
	          Log.InfoFormat(ZenvatoLogFile.LogCategory.Misc, "CryptEncrypt in Encrypt returned {0}", returnVal.ToString());
					throw new System.Security.Cryptography.CryptographicException(String.Format("Error code: 0x{0}", returnVal.ToString("x")));
				}
			}
			finally
			{
				CryptoApi.CryptDestroyKey(hKey);
				CryptoApi.CryptReleaseContext(hProv, 0);
			}

			return encryptedData;
		}

		/// <summary>
		/// Encodes and encrypts the string so that it will be able to be stored
		/// safely in a SQL database.
		/// </summary>
		/// <param name="value">the string to encrypt</param>
		/// <param name="level">the encryption level</param>
		/// <param name="key">the key</param>
		/// <returns>The encoded and encrypted string</returns>
		public static string EncodeAndEncrypt(string value, EncryptionLevel level, string key)
		{
			// Each char is cast down to its low 8 bits; for example 'é' (U+00E9) becomes 0xE9, but
			// 'Ā' (U+0100) becomes 0x00, so only chars up to U+00FF survive a round trip.
			byte[] keyBytes = new byte[key.Length];
			for (int i = 0; i < key.Length; i++)
			{
				keyBytes[i] = (byte)key[i];
			}

			byte[] valueBytes = new byte[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				valueBytes[i] = (byte)value[i];
			}

			return EncodeAndEncrypt(valueBytes, level, keyBytes);
		}

		public static string EncodeAndEncrypt(string value, EncryptionLevel level, byte[] keyBytes)
		{
			// The same one-byte narrowing is applied, here to the value only; the key bytes are
			// used exactly as given.
			byte[] valueBytes = new byte[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				valueBytes[i] = (byte)value[i];
			}

			return EncodeAndEncrypt(valueBytes, level, keyBytes);
		}

		public static string EncodeAndEncrypt(byte[] valueBytes, EncryptionLevel level, string key)
		{
			byte[] keyBytes = new byte[key.Length];
			for (int i = 0; i < key.Length; i++)
			{
				keyBytes[i] = (byte)key[i];
			}

			return EncodeAndEncrypt(valueBytes, level, keyBytes);
		}

		public static string EncodeAndEncrypt(byte[] valueBytes, EncryptionLevel level, byte[] keyBytes)
		{
			byte[] encryptedValueBytes = null;

			// Empty input gives an empty string without touching CryptoAPI.
			if (valueBytes.Length == 0)
			{
				encryptedValueBytes = new byte[0];
			}
			else
			{
				encryptedValueBytes = Encrypt(level, valueBytes, keyBytes);
			}

			// Estimates the Base64 length as four thirds of the byte count, rounded up to a
			// multiple of 4. For 5 bytes: 1.333…×5 = 6.67, truncated to 6; 6 % 4 = 2, so len
			// becomes 8, which is the Base64 length of 5 bytes.
			int len = (int)(1.33333333333333333333 * encryptedValueBytes.Length);
			if (len % 4 != 0)
			{
				len = len + (4 - (len % 4));
			}
			char[] base64Chars = new char[len];

			Convert.ToBase64CharArray(encryptedValueBytes, 0, encryptedValueBytes.Length, base64Chars, 0);

			StringBuilder sb = new StringBuilder(base64Chars.Length);
			// Copies the entire char array, len chars, into the result string.
			for (int i = 0; i < base64Chars.Length; i++)
			{
				sb.Append(base64Chars[i]);
			}

			return sb.ToString();
		}

		public static byte[] EncryptStringAsByteArray(string value, EncryptionLevel level, byte[] key, int columnWidth)
		{
			// Makes the buffer exactly columnWidth bytes: "AB" with width 4 becomes 41 42 00 00,
			// and longer values are cut off. Since RC4 keeps the length, the result is always
			// columnWidth bytes.
			byte[] valueBytes = new byte[columnWidth];
			for (int i = 0; i < columnWidth; i++)
			{
				if (i < value.Length)
				{
					valueBytes[i] = (byte)value[i];
				}
				else
				{
					valueBytes[i] = 0;
				}
			}

			// Encypt the value
			EncryptInPlace(level, valueBytes, key);

			return valueBytes;
		}

		public static byte[] EncryptBytes(short[] value, EncryptionLevel level, byte[] key)
		{
			// Uses two bytes per short, copied raw in machine byte order; for example, 3 shorts
			// give 6 bytes, which are then encrypted in place.
			byte[] valueBytes = new byte[value.Length * Marshal.SizeOf(typeof(short))];
			System.Buffer.BlockCopy(value, 0, valueBytes, 0, valueBytes.Length);
			EncryptInPlace(level, valueBytes, key);

			return valueBytes;
		}

		/// <summary>
		/// This function is for Encryption with the Rijndael encryption method. Do not change this algorith or you
		/// will lose the ability to decrypt existing encrypted data. Use this method ONLY for custom .pta passwords,
		/// system manager backup password
		/// </summary>
		/// <param name="value">Data to be encrypted</param>
		/// <param name="key">Key to initiate algorithm</param>
		/// <returns>Returns a Base64 string of encrypted data</returns>
		public static string EncryptStringWithRijndaelToBase64String(string value, byte[] key, byte[] iv)
		{
			// Creates a new provider on each call; key must be a valid Rijndael key length and iv
			// must be 16 bytes.
			RijndaelManaged cryptoProvider = new RijndaelManaged();
			byte[] results = RijndaelEncryptHelper(cryptoProvider, value, key, iv);
			return Convert.ToBase64String(results, 0, results.Length);
		}

		private static byte[] RijndaelEncryptHelper(RijndaelManaged cryptoProvider, string value, byte[] key, byte[] iv)
		{
			// Encodes the text as UTF-8 here, unlike the one-byte narrowing in EncodeAndEncrypt.
			byte[] values = Encoding.UTF8.GetBytes(value);
			// BlockSize is set before IV so the 16-byte IV matches the block size. ISO10126
			// padding always adds padding up to the next multiple of 16, so 5 UTF-8 bytes encrypt
			// to 16 bytes and 16 bytes encrypt to 32.
			cryptoProvider.BlockSize = IV_KEY_LEN_BITS;
			cryptoProvider.IV = iv;
			cryptoProvider.Key = key;
			cryptoProvider.Mode = CipherMode.CBC;
			cryptoProvider.Padding = PaddingMode.ISO10126;
			return cryptoProvider.CreateEncryptor().TransformFinalBlock(values, 0, values.Length);
		}

		/// <summary>
		/// This function is for Decryption with the Rijndael encryption method. Do not change this algorith or you
		/// will lose the ability to decrypt existing encrypted data
		/// </summary>
		/// <param name="value">Base64 data to be decrypted</param>
		/// <param name="key">Key to initiate algorithm</param>
		/// <returns>Returns the decrypted string</returns>
		public static string DecryptBase64StringWithRijndael(string value, byte[] key, byte[] iv)
		{
			RijndaelManaged cryptoProvider = new RijndaelManaged();
			// The Base64 text is decoded first, and text that is not valid Base64 throws a
			// FormatException here.
			byte[] decodedValue = Convert.FromBase64String(value);
			byte[] decodedResult = RijndaelDecryptHelper(cryptoProvider, decodedValue, key, iv);
			return Encoding.UTF8.GetString(decodedResult);
		}

		private static byte[] RijndaelDecryptHelper(RijndaelManaged cryptoProvider, byte[] decodedValue, byte[] key, byte[] iv)
		{
			cryptoProvider.BlockSize = IV_KEY_LEN_BITS;
			cryptoProvider.IV = iv;
			cryptoProvider.Key = key;
			cryptoProvider.Mode = CipherMode.CBC;
			cryptoProvider.Padding = PaddingMode.ISO10126;
			// Must use the same block size, mode, padding, key and IV as the encrypt helper;
			// otherwise the padding cannot be removed and decryption throws.
			return cryptoProvider.CreateDecryptor().TransformFinalBlock(decodedValue, 0, decodedValue.Length);
		}

		public static string RijndaelEncryptToBase64StringWithIV(string dataToEncrypt, string derivedBaseKey)
		{
			RijndaelManaged cryptoProvider = new RijndaelManaged();
			cryptoProvider.KeySize = Encryption.RIJNDAEL_KEY_LEN_BITS;
			// A new random IV is made on each call, so the same text encrypts differently each
			// time; the IV is stored with the output.
			cryptoProvider.GenerateIV();
			UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
			SHA256Managed sha256 = new SHA256Managed();
			// The key is the SHA-256 hash of the UTF-16LE bytes of derivedBaseKey, which is 32
			// bytes and matches the 256-bit KeySize.
			cryptoProvider.Key = sha256.ComputeHash(unicodeEncoding.GetBytes(derivedBaseKey));

			byte[] encryptedValue = RijndaelEncryptHelper(cryptoProvider, dataToEncrypt, cryptoProvider.Key, cryptoProvider.IV);

			// The output layout is the 16-byte IV followed by the ciphertext, all in one Base64
			// string.
			byte[] mergedValues = cryptoProvider.IV.Concat(encryptedValue).ToArray();
			return Convert.ToBase64String(mergedValues, 0, mergedValues.Length);
		}

		/// <summary>
		/// Takes the Base64 produced by RijndaelEncryptToBase64StringWithIV and returns the UTF-8
		/// plaintext, not Base64.
		/// </summary>
		public static string RijndaelDecryptToBase64StringWithIV(string dataToDecrypt, string derivedBaseKey)
		{
			RijndaelManaged cryptoProvider = new RijndaelManaged();
			cryptoProvider.KeySize = Encryption.RIJNDAEL_KEY_LEN_BITS;
			byte[] encryptedData = Convert.FromBase64String(dataToDecrypt);
			// The first 16 bytes are the IV and the rest is ciphertext, following the layout
			// written by the encrypt method.
			cryptoProvider.IV = encryptedData.Take(Encryption.IV_KEY_LEN_BYTES).ToArray();
			UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
			SHA256Managed sha256 = new SHA256Managed();
			cryptoProvider.Key = sha256.ComputeHash(unicodeEncoding.GetBytes(derivedBaseKey));

			byte[] decodedResult = RijndaelDecryptHelper(cryptoProvider, encryptedData.Skip(Encryption.IV_KEY_LEN_BYTES).ToArray(), cryptoProvider.Key, cryptoProvider.IV);
			return Encoding.UTF8.GetString(decodedResult);
		}


		/// <summary>
		/// A minimal logger; the constructor ignores the type it is given.
		/// </summary>
		internal class ZenvatoLogFile
		{
			internal ZenvatoLogFile(Type T) { }
			
			/// <summary>
			/// Log a message at the Information Level
			/// </summary>
			/// <param name="category">Category to place message in</param>
			/// <param name="format">Message format</param>
			/// <param name="args">Message FormatArguments</param>
			internal void InfoFormat(LogCategory category, string format, params object[] args)
			{
				// The category is ignored, and the formatted message goes to the Trace listeners
				// at information level.
				System.Diagnostics.Trace.TraceInformation(format, args);
			}

			internal enum LogCategory
			{
				Misc
			}
		}
	}
}
