/*
 * Turns strings into Base64 text and back under a text key. Encrypt and Decrypt share CreateAes,
 * so equal key text gives an equal AES key, and Decrypt expects the IV that Encrypt writes first.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace valmetra.Standard.Base
{
    /// <summary>
    /// AES keyed with the SHA-256 hash of the key text; the Base64 text holds the random IV, then the cipher.
    /// </summary>
    public class CryptoHelper
    {
        public string Encrypt(string plainText, string key)
        {
            using (Aes aes = CreateAes(key))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // The IV is random for each Aes instance, so the same text encrypts differently
                // each time; "pw" pads to one 16-byte block, giving 32 bytes, or 44 Base64
                // characters.
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public string Decrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(key))
            {
                // 16 bytes is the AES block and IV size; under a different key text the padding
                // check usually throws.
                aes.IV = data.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            // The 32-byte hash gives AES-256 for key text of any length.
            aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
