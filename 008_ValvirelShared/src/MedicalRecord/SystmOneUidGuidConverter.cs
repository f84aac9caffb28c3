using Valvirel.Library.Extensions;
using System;
using System.Text.RegularExpressions;

namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// Converts between 16-hex-digit SystmOne UIDs and Guids. The UID is held in the rightmost 16
    /// hex digits of the Guid, and the leftmost 16 are zero.
    /// </summary>
    public static class SystmOneUidGuidConverter
    {
        private const int UidLength = 16;
        private const int GuidHexLength = 32;

        /// <summary>
        /// Converts a right-justified 16-character hex SystmOne UID to its Guid equivalent by left padding with zeroes
        /// </summary>
        /// <param name="uid">SystmOne UID (length 16, valid hexadecimal characters)</param>
        /// <returns>the UID in Guid format</returns>
        public static Guid ConvertToGuid(string uid)
        {
            if (uid.IsNullEmptyOrWhiteSpace())
                throw new ArgumentNullException(nameof(uid), "UID cannot be null, empty, or whitespace.");
            if (uid.Length != UidLength)
                throw new ArgumentException($"SystmOne UID is expected to be {UidLength} characters long.", nameof(uid));

            // Hex characters regex match. We could just rely on the hex parsing to throw a format exception (e.g. Convert.ToInt64(uid, 16)), but this gives us a more informative exception.
            if (!Regex.IsMatch(uid, "^[0-9a-fA-F]+$"))
                throw new FormatException("UID contains unexpected non-hexadecimal characters.");

            // Example: "0d355345ae834e52" is padded to 32 digits and parses as
            // 00000000-0000-0000-0d35-5345ae834e52.
            return Guid.Parse(uid.PadLeft(GuidHexLength, '0'));
        }

        /// <summary>
        /// Converts the left justified Guid equivalent to the standard right justified SystmOne UID
        /// </summary>
        public static string ConvertToUid(Guid guid)
        {
            // The "N" format gives 32 hex digits with no hyphens, so the UID starts at index 16.
            var guidString = guid.ToString("N");
            return guidString.Substring(UidLength); // Trims the 16 left most padding zeros, effectively making '0d355345ae834e52' also a valid UID.
        }
    }
}
