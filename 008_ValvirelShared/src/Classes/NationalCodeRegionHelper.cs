/*
 * Classifies six-character national codes by region from their leading characters: a first letter
 * from a fixed set, "s" or "z", each followed by five digits, or a three-letter island prefix
 * followed by three digits. Letter tests run on the lower-cased code, so "A12345" and "a12345"
 * behave alike, while the remaining characters must pass char.IsDigit. Every method returns false
 * for any length other than six, and each reads code.Length first, so code must not be null.
 */
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.Shared.Classes
{
    public static class NationalCodeRegionHelper
    {
        // Taken from List 2 "Clinical and Provider Sites" tab in ODS Organisation Dataset
        // https://digital.nhs.uk/services/organisation-data-service/data-downloads/gp-and-gp-practice-related-data

        // Other options present in England and Wales, but not shared
        // S* = Scotland [this is why there are no scotland onboarded GP practices]
        // Z* = Northern Ireland
        // GYY, IOM, Y,Q = Channel Islands & Isle of Man
        // E* IGNORED = Virtual / Shell code used for hospitals or similar
        private static readonly ImmutableHashSet<char> _englandAndWalesFirstLetterMatches = new[]
            {
                'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'j', 'k', 'l', 'm', 'n', 'p', 'w', 'y'
            }
            .ToImmutableHashSet();

        /// <summary>
        /// Compared with the lower-cased first character, as are the letters in the set above.
        /// </summary>
        private const char _scotlandFirstLetterMatch = 's';
        private const char _northernIrelandFirstLetterMatch = 'z';

        public static bool IsEnglandAndWales(string code)
        {
            if (code.Length != 6)
            {
                return false;
            }

            // Only the first character is tested against the set; the other five must be digits,
            // so "B12345" passes and "B1234X" does not.
            var firstLetter = code.ToLowerInvariant()[0];
            if (_englandAndWalesFirstLetterMatches.Contains(firstLetter))
            {
                return
                    code
                        .Skip(1)
                        .All(char.IsDigit);
            }

            return false;
        }

        public static bool IsScotland(string code)
        {
            if (code.Length != 6)
            {
                return false;
            }

            var firstLetter = code.ToLowerInvariant()[0];
            if (firstLetter == _scotlandFirstLetterMatch)
            {
                return
                    code
                        .Skip(1)
                        .All(char.IsDigit);
            }

            return false;
        }

        public static bool IsNorthernIreland(string code)
        {
            if (code.Length != 6)
            {
                return false;
            }

            var firstLetter = code.ToLowerInvariant()[0];
            // Worked out before the prefix test, so the whole code is scanned even when the first
            // letter already rules it out.
            var remainingAreNums = code.Skip(1).All(char.IsDigit);

            if (firstLetter != _northernIrelandFirstLetterMatch || !remainingAreNums)
            {
                return false;
            }

            // Beyond "z" plus five digits, the second and third characters must both be '0':
            // "Z00123" passes, "Z12345" does not.
            if (code.Skip(1).Take(2).All(d => d == '0'))
            {
                return
                    code
                        .Skip(3)
                        .All(char.IsDigit);
            }

            return false;
        }

        public static bool IsJersey(string code)
        {
            return _Matches3CharRegionAnd3Nums(code, "jer");
        }

        public static bool IsGuernsey(string code)
        {
            return _Matches3CharRegionAnd3Nums(code, "gue");
        }

        public static bool IsAlderney(string code)
        {
            return _Matches3CharRegionAnd3Nums(code, "ald");
        }

        /// <summary>
        /// threeLetterStart is matched against the lower-cased code, so callers pass it in lower
        /// case; "JER123" matches "jer", while "JER12A" fails the digit test.
        /// </summary>
        private static bool _Matches3CharRegionAnd3Nums(string code, string threeLetterStart)
        {
            if (code.Length != 6)
            {
                return false;
            }

            var matches3CharRegion = code.ToLowerInvariant().StartsWith(threeLetterStart);

            if (matches3CharRegion)
            {
                return
                    code
                        .Skip(3)
                        .All(char.IsDigit);
            }

            return false;
        }
    }
}
