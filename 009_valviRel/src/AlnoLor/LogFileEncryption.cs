/*
 * Encrypts a message with TripleDES in ECB mode with PKCS7 padding and returns the result as
 * Base64. With a fixed key and no IV, equal messages always produce equal output. Both providers
 * are cleared in the finally block even if encryption throws.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlnoLor
{
    public class LogFileEncryption
    {
        private static string Passphrase = "<log-encryption-passphrase>";

        public static string EncryptString(string Message)
        {

            UTF8Encoding utfEncoder = new UTF8Encoding();
            MD5CryptoServiceProvider objMd5Key = new MD5CryptoServiceProvider();
            // The 16-byte MD5 hash of the UTF-8 passphrase serves as a two-key TripleDES key.
            byte[] key = objMd5Key.ComputeHash(utfEncoder.GetBytes(Passphrase));
            TripleDESCryptoServiceProvider objTripleDes = new TripleDESCryptoServiceProvider();
            objTripleDes.Key = key;
            objTripleDes.Mode = CipherMode.ECB;
            objTripleDes.Padding = PaddingMode.PKCS7;
            byte[] toEncryptArray = utfEncoder.GetBytes(Message);
            byte[] encyptedArray = null;
            try
            {

                encyptedArray = objTripleDes.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
            finally
            {
                objTripleDes.Clear();
                objMd5Key.Clear();
            }
            return Convert.ToBase64String(encyptedArray);

        }

    }
}
