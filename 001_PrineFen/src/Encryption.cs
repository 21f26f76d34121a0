/*
 * Encrypts and decrypts whole byte arrays in memory with AES. Both methods write the input through
 * a write-mode CryptoStream into a MemoryStream, then copy out the buffer. Decrypt only recovers
 * the data when it gets the same Key and IV that Encrypt used.
 */
using System.IO;
using System.Security.Cryptography;
using PrineFen;

namespace PrineFen
{
	public class Encryption
	{
		public static byte[] Encrypt(byte[] plain, byte[] Key, byte[] IV)
		{
			byte[] encrypted;
			// Create a new AesCryptoServiceProvider.    
			using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider()) {
				// Create encryptor    
				using (MemoryStream ms = new MemoryStream()) {
					using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(Key, IV), CryptoStreamMode.Write)) {
						cs.Write(plain,0,plain.Length);
					}
					// ToArray is read only after the CryptoStream's using block has disposed it.
					// Disposing writes the final padded block, so reading the buffer earlier would
					// lose the last block.
					encrypted = ms.ToArray();
				}
			}
			return encrypted;
		}

		public static byte[] Decrypt(byte[] encrypted, byte[] Key, byte[] IV)
		{
			byte[] plain;
			// Create a new AesCryptoServiceProvider.    
			using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider()) {
				// Create decryptor    
				using (MemoryStream ms = new MemoryStream()) {
					using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(Key, IV), CryptoStreamMode.Write)) {
						cs.Write(encrypted,0,encrypted.Length);
					}
					plain = ms.ToArray();
				}
			}
			return plain;
		}
	}
}
