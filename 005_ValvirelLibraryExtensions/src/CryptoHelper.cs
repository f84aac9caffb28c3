using System;
using System.Security.Cryptography;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Key derivation from a password and salt (PBKDF2), and AES decryption of base64 text whose
    /// first block is the IV.
    /// </summary>
    public static class CryptoHelper
    {
        private const int _keySizeBytes = 32;

        public static byte[] DeriveKey(string password, byte[] salt, int iterations)
        {
            using var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations);
            return pbkdf2.GetBytes(_keySizeBytes);
        }

        /// <summary>
        /// Null when the text is not base64, is too short to hold the IV, or does not decrypt with
        /// the key.
        /// </summary>
        public static byte[] DecryptFromString(string encryptedBase64, byte[] key)
        {
            return PerformSafe.PerformNoLog(() =>
            {
                var data = Convert.FromBase64String(encryptedBase64);
                using var aes = Aes.Create();
                aes.Key = key;
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using var decryptor = aes.CreateDecryptor();
                return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            });
        }
    }
}
