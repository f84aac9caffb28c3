using System;
using System.Security.Cryptography;
using System.Text;

namespace Valvirel.Library.Extensions
{
    public static class HashFractionExtensions
    {
        /// <summary>
        /// Maps a text to a fraction in [0, 1] that is the same on every machine and every run
        /// (string.GetHashCode is not), so callers can give each key a stable slot in a spread.
        /// </summary>
        public static double GetFraction0To1FromHashCode(this string text)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                return BitConverter.ToUInt32(hash, 0) / (double)uint.MaxValue;
            }
        }
    }
}
