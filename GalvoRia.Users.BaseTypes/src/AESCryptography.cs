/*
 * Encrypts strings to bytes and decrypts bytes back to strings with AES, and both methods share
 * one static key and IV, so only data made with that same pair decrypts correctly. Both directions
 * convert text with Encoding.Default, so a round trip depends on the same default encoding.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace GalvoRia.Users.BaseTypes
{
	public static class AESCryptography
	{
		private static Byte[] key =
				new Byte[]				{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
										 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
		private static Byte[] IV =
				new Byte[]				{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		#region Шифрование / расшифровка

		public static string AESDecrypt(byte[] str)
		{
			using (Aes aesAlg = Aes.Create())
			{
				ICryptoTransform decryptor = aesAlg.CreateDecryptor(key, IV);
				Byte[] srcbuf = null;
				// TransformFinalBlock handles the whole buffer in one call, and input whose length
				// or padding does not fit the cipher throws rather than returning text.
				srcbuf = decryptor.TransformFinalBlock(str, 0, str.Length);
				string decrypted = System.Text.Encoding.Default.GetString(srcbuf);
				return decrypted;
			}
		}

		public static Byte[] AESEncrypt(string str)
		{
			using (Aes aesAlg = Aes.Create())
			{
				Byte[] buf = System.Text.Encoding.Default.GetBytes(str);
				ICryptoTransform encryptor = aesAlg.CreateEncryptor(key, IV);
				buf = encryptor.TransformFinalBlock(buf, 0, buf.Length);
				return buf;
			}
		}

		#endregion
	}
}
