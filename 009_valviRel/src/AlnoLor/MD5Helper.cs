/*
 * Hashes strings to hex text. EvaluateMd5Hash returns 32 lowercase hex digits of the MD5 of the
 * string in the system default encoding, and CompareMd5Hash recomputes that and compares it with a
 * stored hash ignoring case. SecureHash chains InsecureHash, which returns SHA-1 over ASCII bytes
 * as 40 uppercase hex digits: it hashes the password, appends the user name and hashes again.
 */
using System;
using System.Text;

using System.Security.Cryptography;

namespace AlnoLor
{
    public class MD5Helper
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated; every public member is
        /// static.
        /// </summary>
        private MD5Helper()
        {

        }

        private static Byte[] MD5hash(Byte[] data)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(data);
        }

        public static string EvaluateMd5Hash(string stringToHash)
        {

            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            byte[] bs = System.Text.Encoding.Default.GetBytes(stringToHash);
            bs = x.ComputeHash(bs);
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            foreach (byte b in bs)
            {
                s.Append(b.ToString("x2"));
            }
            return s.ToString();

        }

        public static bool CompareMd5Hash(string input, string hash)
        {
            string hashOfInput = EvaluateMd5Hash(input);

            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            if (0 == comparer.Compare(hashOfInput, hash))
                return (true);
            else
                return (false);
        }

        public static string SecureHash(string userName, string password)
        {
            return InsecureHash(InsecureHash(password) + userName);
        }

        public static string InsecureHash(string data)
        {
            // ASCII encoding turns each non-ASCII character into '?', so inputs that differ only
            // in such characters hash alike.
            byte[] encodedString = System.Text.Encoding.ASCII.GetBytes(data);
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            string result = BitConverter.ToString(sha1.ComputeHash(encodedString)).Replace("-", "");
            return result;
        }

    }

}
