/*
 * Checks that a backup configuration comes back equal after a save and a reload, with a saved text
 * that does not show the password. Then checks that the encryption helpers give back their input
 * at each encryption level and in both Rijndael forms.
 */
using System;
using System.IO;
using System.Text;
using RenriBex;
using Sage.Zenvato.Common;
using Xunit;

namespace Desktop.Tests
{
	public class BackupConfigTests
	{
		[Fact]
		public void Save_ThenLoadFile_GivesBackTheValues_WithThePasswordEncrypted()
		{
			string file = Path.GetTempFileName();
			BackupConfig config = new BackupConfig()
			{
				CompanyName = "Bolt & Sons", CompanyGuid = Guid.NewGuid().ToString(), CompanyPath = @"\\server\companies\bolt\",
				BackupPath = Path.Combine(Path.GetTempPath(), "backups"), UserId = "admin", Password = "pässw0rd", PasswordConfirm = "pässw0rd",
				IncludeCompanyName = false, IncludeArchives = true, IncludeAttachments = true, LogoutBeforeBackup = true,
				BackupExistMode = BackupExistModeEnum.Overwrite
			};

			config.Save(file);
			BackupConfig loaded = new BackupConfig(file);

			// The reload is expected to end the backup path with a backslash, so one is added to
			// the original before the two objects are compared.
			config.BackupPath += @"\";
			Assert.Equal(config, loaded);
			Assert.DoesNotContain("w0rd", File.ReadAllText(file));
			File.Delete(file);
		}

		[Theory]
		[InlineData(EncryptionLevel.Standard)]
		[InlineData(EncryptionLevel.Enhanced)]
		[InlineData(EncryptionLevel.AES)]
		public void EncodeAndEncrypt_ThenDecrypt_GivesBackTheValue(EncryptionLevel level)
		{
			string encoded = Encryption.EncodeAndEncrypt("Bolt & Sons", level, "company key");

			// Encrypting must change the bytes under the Base64, while decrypting them with the
			// same level and the same key bytes must give the text back.
			Assert.NotEqual("Bolt & Sons", Encoding.ASCII.GetString(Convert.FromBase64String(encoded)));
			Assert.Equal("Bolt & Sons", Encoding.ASCII.GetString(Encryption.Decrypt(level, Convert.FromBase64String(encoded), Encoding.ASCII.GetBytes("company key"))));
		}

		[Fact]
		public void Encrypt_FailingAfterTheHashIsMade_ReportsItsOwnError()
		{
			Assert.Throws<NullReferenceException>(() => Encryption.Encrypt(EncryptionLevel.Standard, new byte[] { 1 }, null));
		}

		[Fact]
		public void RijndaelHelpers_RoundTrip()
		{
			byte[] key = new byte[32], iv = new byte[16];
			key[0] = 7;
			iv[0] = 9;
			string withIv = Encryption.RijndaelEncryptToBase64StringWithIV("pässw0rd", "base key");

			Assert.Equal("pässw0rd", Encryption.DecryptBase64StringWithRijndael(Encryption.EncryptStringWithRijndaelToBase64String("pässw0rd", key, iv), key, iv));
			// The same text and base key encrypt differently each time, yet decrypt with the base
			// key alone, so the IV form is expected to carry its own IV in its output.
			Assert.NotEqual(withIv, Encryption.RijndaelEncryptToBase64StringWithIV("pässw0rd", "base key"));
			Assert.Equal("pässw0rd", Encryption.RijndaelDecryptToBase64StringWithIV(withIv, "base key"));
		}
	}
}
