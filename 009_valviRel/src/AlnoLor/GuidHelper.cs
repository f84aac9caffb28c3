/*
 * Checks for GUID form: 8-4-4-4-12 hex digits in either case, each brace optional on its own; null
 * returns false.
 */
using System.Text.RegularExpressions;

namespace AlnoLor
{
    public static class GuidHelper
    {
        private static Regex isGuid =
            new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);

        public static bool IsGuid(string guid)
        {
            if (guid != null && isGuid.IsMatch(guid))
            {
                return true;
            }
            return false;
        }
    }
}
