/*
 * Encrypts and decrypts whole byte arrays in memory with AES, using a key and IV that the caller
 * supplies. CreateKey returns a fresh Aes instance, and its Key and IV are what the caller passes
 * to both Encrypt and Decrypt. Encrypt writes the data through a write-mode CryptoStream into a
 * MemoryStream. Decrypt reads the data back through a read-mode CryptoStream and trims the result
 * to the bytes actually read.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace de.garneno.EB.Crypt
{
internal class AES
{
	#region Methods
	public static Aes CreateKey() {
		return Aes.Create();
	}

    public static byte[] Encrypt (byte[] data, byte[] key, byte[] IV)
	{
		byte[] encrypted;
		using (MemoryStream memoryStream = new MemoryStream()) {
			using (AesCryptoServiceProvider aesCSP = new AesCryptoServiceProvider()) {
				// The provider's default CBC mode and PKCS7 padding apply here, which matches the
				// CBC mode that Decrypt sets. With PKCS7 padding, 20 bytes of input become 32
				// bytes of output.
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aesCSP.CreateEncryptor(key, IV), CryptoStreamMode.Write)) {
					cryptoStream.Write(data, 0, data.Length);
				}
				// This runs after the CryptoStream is disposed, because disposing it writes the
				// final padded block. ToArray still works on the MemoryStream after it has been
				// closed.
				encrypted = memoryStream.ToArray();
			}
		}
		return encrypted;
	}

	public static byte[] Decrypt (byte[] data, byte[] key, byte[] IV)
	{
		byte[] fromEncrypted;
		int decryptedByteCount;
		using (MemoryStream memoryStream = new MemoryStream(data))
		{
			using(AesCryptoServiceProvider aesCSP = new AesCryptoServiceProvider())
			{
				aesCSP.Mode = CipherMode.CBC;
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aesCSP.CreateDecryptor(key, IV), CryptoStreamMode.Read))
				{
					// Padding makes plaintext no longer than ciphertext, so data.Length suffices;
					// reads until the stream ends, and the copy below trims to the bytes read.
					fromEncrypted = new byte[data.Length];
					decryptedByteCount = 0;
					int read;
					while ((read = cryptoStream.Read(fromEncrypted, decryptedByteCount, fromEncrypted.Length - decryptedByteCount)) > 0)
						decryptedByteCount += read;
				}
			}
		}
		// With a 32-byte ciphertext of a 20-byte plaintext, the buffer has 32 bytes and
		// decryptedByteCount is 20, so only those 20 bytes are copied.
		byte[] decryptedData = new byte[decryptedByteCount];
		Array.Copy(fromEncrypted, decryptedData, decryptedByteCount);
		return decryptedData;
	}
	#endregion
}
}
