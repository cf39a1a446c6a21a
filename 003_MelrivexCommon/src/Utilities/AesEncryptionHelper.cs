/*
 * AES encryption of strings where the key and IV are the UTF-8 bytes of text arguments and the
 * ciphertext travels as Base64. The byte counts must be valid for AES (a 16, 24 or 32 byte key and
 * a 16 byte IV), so 32 single-byte characters give a 256-bit key, and a character outside ASCII
 * counts as more than one byte. Mode and padding are the Aes.Create defaults, CBC with PKCS7, on
 * both sides, and text is UTF-8 in both directions, so Encrypt output decrypts back to the same
 * string only with the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Melrivex.Common.Utilities
{
	public static class AesEncryptionHelper
	{
	    public static string Decrypt(string encryptedString, string encryptionKey, string initialisationVector)
	    {
	        // An empty string is rejected the same way as null, with ArgumentNullException.
	        if (string.IsNullOrEmpty(encryptedString))
	        {
	            throw new ArgumentNullException(nameof(encryptedString));
	        }

		    if (string.IsNullOrEmpty(encryptionKey))
		    {
		        throw new ArgumentNullException(nameof(encryptionKey));
		    }

            if (string.IsNullOrEmpty(initialisationVector))
            {
                throw new ArgumentNullException(nameof(initialisationVector));
            }

            using (var algo = Aes.Create())
	        {
	            if (algo == null)
	            {
	                throw new InvalidOperationException("AES Algorithm unable to be initialised!");
	            }

                // Assigning a byte array of a size AES does not accept throws
                // CryptographicException.
                algo.Key = Encoding.UTF8.GetBytes(encryptionKey);
                algo.IV = Encoding.UTF8.GetBytes(initialisationVector);
		        var transform = algo.CreateDecryptor(algo.Key, algo.IV);
		        // Text that isn't Base64 throws FormatException here; a wrong key or IV usually
		        // surfaces as a padding CryptographicException during the read.
		        using (var ms = new MemoryStream(Convert.FromBase64String(encryptedString)))
		        using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
		        using (var sr = new StreamReader(cs))
		        {
		            return sr.ReadToEnd();
		        }
	        }
	    }

	    public static string Encrypt(string value, string encryptionKey, string initialisationVector)
	    {
	        if (string.IsNullOrEmpty(value))
	        {
	            throw new ArgumentNullException(nameof(value));
	        }

	        if (string.IsNullOrEmpty(encryptionKey))
	        {
	            throw new ArgumentNullException(nameof(encryptionKey));
	        }

	        if (string.IsNullOrEmpty(initialisationVector))
	        {
	            throw new ArgumentNullException(nameof(initialisationVector));
	        }

	        using (var algo = Aes.Create())
	        {
	            if (algo == null)
	            {
	                throw new InvalidOperationException("AES Algorithm unable to be initialised!");
	            }

	            algo.Key = Encoding.UTF8.GetBytes(encryptionKey);
	            algo.IV = Encoding.UTF8.GetBytes(initialisationVector);
	            var transform = algo.CreateEncryptor(algo.Key, algo.IV);
	            using (var ms = new MemoryStream())
	            {
	                // The CryptoStream must be disposed before ToArray, since disposing writes the
	                // final padded block; reading the buffer inside these usings would return
	                // truncated ciphertext.
	                using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
	                using (var sw = new StreamWriter(cs))
	                {
	                    sw.Write(value);
	                }

	                return Convert.ToBase64String(ms.ToArray());
	            }
	        }
	    }
	}
}
