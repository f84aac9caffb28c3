/*
 * Picks the English ordinal suffix from the last digit, with 11, 12 and 13 taking "th": 22 gives
 * "nd", 12 gives "th", 7 gives "th".
 */
namespace Valvirel.Library.Extensions
{
    public static class NumberExtensions
    {
        public static string DescribeNumberSuffix(this int number)
        {
            return number % 10 == 1 && number != 11
                       ? "st"
                       : number % 10 == 2 && number != 12
                           ? "nd"
                           : number % 10 == 3 && number != 13
                               ? "rd"
                               : "th";
        }
    }
}
