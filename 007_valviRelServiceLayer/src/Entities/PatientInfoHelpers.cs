/*
 * Splits a comma-separated address over two lines for display.
 */
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public static class PatientInfoHelpers
    {
        public static string GetDisplayAddress(string address)
        {
            if (address.IsNullEmptyOrWhiteSpace())
            {
                return "";
            }

            var split = address.Split(',');

            const int take = 2;
            string first = split.Take(take).Select(x => x.Trim()).ToSeperatedString(",");
            string rest = split.Skip(take).Select(x => x.Trim()).ToSeperatedString(",");
            // With more than two parts, the first two and the rest go on separate lines with the
            // spaces trimmed, so "a, b, c" becomes "a,b,\nc". Otherwise the original string is
            // returned unchanged, including when the third part is empty, as with a trailing
            // comma.
            if (!rest.IsNullOrEmpty())
            {
                return $"{first},\n{rest}";
            }

            return address;
        }
    }
}
