/*
 * Encrypts objects to Triple DES ciphertext and decrypts them back, serialising through XML text
 * in UTF-8. Both directions use ECB mode with PKCS7 padding and require a 24-byte key. Ciphertext
 * made by EncryptUsingTripleDes therefore round-trips through DecryptUsingTripleDes<T> when the
 * same key and type are used.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Altatec.TransactionIM.Client.Common;

namespace valviRel.SystemProvider.GPSoC.TransactionStandard
{
    public class SymmetricCipher : ISymmetricCipher
    {
        /// <summary>
        /// 24 bytes is the three-key Triple DES size, so both methods reject 16-byte two-key keys.
        /// </summary>
        private const int _symmetricKeyLength = 24;

        public T DecryptUsingTripleDes<T>(byte[] encryptedData, byte[] key) where T : class
        {
            // Checks run in order: ciphertext first, then a null key, then the key length.
            if (encryptedData == null || encryptedData.Length == 0)
            {
                throw new ArgumentException("encryptedData");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key.Length != _symmetricKeyLength)
            {
                throw new ArgumentException(string.Format("Symmetric key must be of size {0}", _symmetricKeyLength));
            }

            using (var cryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                cryptoServiceProvider.Key = key;
                // No IV is set because ECB does not use one; the encrypting side must also use ECB
                // with PKCS7.
                cryptoServiceProvider.Mode = CipherMode.ECB;
                cryptoServiceProvider.Padding = PaddingMode.PKCS7;

                var cryptoTransform = cryptoServiceProvider.CreateDecryptor();

                // TransformFinalBlock decrypts and strips the PKCS7 padding in one call, so a
                // wrong key typically surfaces here as a padding CryptographicException.
                var decryptedData = cryptoTransform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
                // A zero length is reached only when the plaintext was nothing but padding.
                if (decryptedData.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("decryptedData");
                }

                var encoding = new UTF8Encoding();
                var xmlString = encoding.GetString(decryptedData);
                return XmlHelper.DeserializeObjectFromXmlString<T>(xmlString);
            }
        }

        public byte[] EncryptUsingTripleDes<T>(T value, byte[] key) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var inputValue = XmlHelper.SerializeObjectToXmlString(value);
            // An empty serialised string is rejected, so every ciphertext holds at least one byte
            // of text plus padding.
            if (string.IsNullOrEmpty(inputValue))
            {
                throw new ArgumentNullException("inputValue");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key.Length != _symmetricKeyLength)
            {
                throw new ArgumentException(string.Format("Symmetric key must be of size {0}", _symmetricKeyLength));
            }
            var encoding = new UTF8Encoding();
            var bytes = encoding.GetBytes(inputValue);

            using (var cryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                cryptoServiceProvider.Key = key;
                cryptoServiceProvider.Mode = CipherMode.ECB;
                cryptoServiceProvider.Padding = PaddingMode.PKCS7;

                var cryptoTransform = cryptoServiceProvider.CreateEncryptor();
                var transformFinalBlock = cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
                // Clear releases the provider's key material after the output array has been
                // produced.
                cryptoServiceProvider.Clear();
                return transformFinalBlock;
            }
        }
    }
}
