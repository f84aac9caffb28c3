/*
 * Turns strings and byte arrays into digests and HMACs, returned as raw bytes, hex text or Base64.
 * String inputs become UTF-8 bytes through WithStringAsUtf8Bytes, which zeroes that buffer once
 * the hash is taken. The SHA-256 string helpers pass a freshly created algorithm to
 * _GenerateHashBytes, which disposes it after one use. Hex output comes from ToHexString in
 * lowercase, except in SingleHash, which builds uppercase hex with BitConverter.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public static class HashingHelpers
    {
        /// <summary>
        /// Returns the 16-byte MD5 digest as Base64, which is 24 characters, with the work wrapped
        /// in PerformSafe.Perform under the given message and log level.
        /// </summary>
        public static string GetChecksumSafe(byte[] fileByteArray)
        {
            return PerformSafe.Perform(() =>
                                       {
                                           using var md5 = MD5.Create();
                                           return Convert.ToBase64String(md5.ComputeHash(fileByteArray));
                                       },
                                       "Error getting checksum",
                                       LogEventLevel.Error);
        }

        /// <summary>
        /// Hashes the decimal text of the id, so 42 is hashed as the UTF-8 bytes of "42", giving 64
        /// lowercase hex characters.
        /// </summary>
        public static string HashIntegerId(int input)
        {
            return _GenerateHashedString(SHA256.Create(), input.ToString());
        }

        public static string HashString(string data)
        {
            return _GenerateHashedString(SHA256.Create(), data);
        }

        public static string HashBytes(byte[] data)
        {
            return _GenerateHashBytes(SHA256.Create(), data);
        }

        /// <summary>
        /// Appends the user name to the password's 40-character uppercase hex digest and hashes
        /// that again, so one password gives different results under different user names.
        /// </summary>
        public static string DoubleHash(string userName, string password)
        {
            return SingleHash(SingleHash(password) + userName);
        }

        /// <summary>
        /// Null or empty input returns an empty string rather than a digest; other text is encoded
        /// as ASCII, under which each non-ASCII character becomes '?' before hashing.
        /// </summary>
        public static string SingleHash(string data)
        {
            if (data.IsNullOrEmpty())
            {
                return string.Empty;
            }

            using var sha1Hash = SHA1.Create();
            var bytes = Encoding.ASCII.GetBytes(data);

            // BitConverter writes uppercase pairs joined by dashes, like "AB-CD-..."; removing the
            // dashes leaves 40 hex characters for the 20-byte digest.
            return BitConverter.ToString(sha1Hash.ComputeHash(bytes))
                               .Replace("-", "");
        }

        public static byte[] ComputeSha1Hash(this string input)
        {
            // The method group resolves to the byte[] overload below, the one that fits
            // Func<byte[], byte[]>.
            return WithStringAsUtf8Bytes(input, ComputeSha1Hash);
        }

        /// <summary>
        /// Key and input are used as given with no text encoding, and the 20-byte result comes back
        /// as 40 lowercase hex characters; the SHA-256 variant below gives 64.
        /// </summary>
        public static string ComputeHmacSha1WithSecret(byte[] input, byte[] secret)
        {
            using var hmacsha256 = new System.Security.Cryptography.HMACSHA1(secret);
            return ToHexString(hmacsha256.ComputeHash(input));
        }
        
        public static string ComputeHmacSha256WithSecret(byte[] input, byte[] secret)
        {
            using var hmacsha256 = new System.Security.Cryptography.HMACSHA256(secret);
            return ToHexString(hmacsha256.ComputeHash(input));
        }

        public static byte[] ComputeSha1Hash(this byte[] input)
        {
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(input);
            }
        }

        public static byte[] ComputeSha256Hash(string input)
        {
            return WithStringAsUtf8Bytes(input, ComputeSha256Hash);
        }

        public static byte[] ComputeSha256Hash(byte[] input)
        {
            using var sha256 = SHA256.Create();
            return sha256.ComputeHash(input);
        }
        
        public static string GenerateSha256Hmac(string key, string value)
        {
            // Encodes the key as UTF-8 and hands off to the byte[] overload, which also encodes
            // the value as UTF-8.
            return GenerateSha256Hmac(new System.Text.UTF8Encoding().GetBytes(key), value);
        }
        
        public static string GenerateSha256Hmac(byte[] key, string value)
        {
            var data = new System.Text.UTF8Encoding().GetBytes(value);
            using var sha256 = new HMACSHA256(key);
            var bytes = sha256.ComputeHash(data);
            return ToHexString(bytes);
        }

        /// <summary>
        /// Writes two hex digits per byte, so byte 10 becomes "0a" ("0A" when uppercase) and the
        /// output is twice the input length.
        /// </summary>
        public static string ToHexString(byte[] bytes, bool uppercase = false)
        {
            var format = uppercase ? "{0:X2}" : "{0:x2}";
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                sb.AppendFormat(format, b);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gives func a UTF-8 copy of data and zeroes it in the finally block, even when func
        /// throws, so func must not keep or return that array.
        /// </summary>
        public static T WithStringAsUtf8Bytes<T>(string data, Func<byte[], T> func)
        {
            var utf8Bytes = Encoding.UTF8.GetBytes(data);
            try
            {
                return func(utf8Bytes);
            }
            finally
            {
                Array.Clear(utf8Bytes, 0, utf8Bytes.Length);
            }
        }

        private static string _GenerateHashedString(HashAlgorithm hashAlgorithm, string input)
        {
            return WithStringAsUtf8Bytes(input, b => _GenerateHashBytes(hashAlgorithm, b));
        }

        /// <summary>
        /// Disposes the algorithm it receives, so each caller passes a new instance and cannot use
        /// it afterwards.
        /// </summary>
        private static string _GenerateHashBytes(HashAlgorithm hashAlgorithm, byte[] buffer)
        {
            using (hashAlgorithm)
            {
                return ToHexString(hashAlgorithm.ComputeHash(buffer));
            }
        }
    }
}
