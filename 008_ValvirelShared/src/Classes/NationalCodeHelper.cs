/*
 * Checks national code strings by their shape alone.
 */
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public static class NationalCodeHelper
    {
        public static bool IsValidNationalCode(string nationalCode)
        {
            // char.IsNumber and char.IsLetter are Unicode-aware, so accented letters and non-ASCII
            // numerals also pass.
            return !nationalCode.IsNullOrEmpty() && nationalCode.All(x => char.IsNumber(x) || char.IsLetter(x));
        }

        public static bool IsLikelyGpPracticeFromNationalCode(string nationalCode)
        {
            if (nationalCode == null || nationalCode.Length != 6)
            {
                return false;
            }

            if (nationalCode.Equals("HSCIC8"))
            {
                return true;
            }

            // "A12345" passes this test; "JER123" fails it because "ER123" is not all numbers, and
            // is then accepted by the "JER" test below.
            if (char.IsLetter(nationalCode[0]) && _RestAreNums(nationalCode.Substring(1)))
            {
                return true;
            }

            if (nationalCode.StartsWith("JER") && _RestAreNums(nationalCode.Substring(3)))
            {
                return true;
            }

            return false;
        }

        private static bool _RestAreNums(string substring) => substring.All(char.IsNumber);
    }
}
