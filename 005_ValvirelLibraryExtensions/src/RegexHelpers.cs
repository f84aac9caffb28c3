/*
 * String helpers built on Regex: pull the first digit run from a string, collapse blank lines, and
 * extract text between two patterns.
 */
using System;
using System.Text.RegularExpressions;

namespace Valvirel.Library.Extensions
{
    public static class RegexHelpers
    {
        /// <summary>
        /// When no digits occur, Regex.Match returns a failed match whose Value is empty, so "abc"
        /// yields "" and "ab42c7" yields "42".
        /// </summary>
        public static string GetFirstIntegerFromString(this string record) => 
            Regex.Match(record,@"\d+")?.Value;

        public static string CollapseMultipleNewLines(string text) =>
            Regex.Replace(text.Replace("\r",""), @"\n+", "\n");
        public static string GetTextBetweenStartAndEnd(string text, string startText, string endText)
        {
            // Split keeps captured groups, so "<b>hi</b>" with "<b>" and "</b>" gives ["", "hi",
            // ""] and index 1 is "hi"; the markers are regex patterns, not literal text.
            var matchesArr = Regex.Split(text, $"{startText}(.*?){endText}", RegexOptions.Singleline);
            return matchesArr.Length > 1 ? matchesArr[1] : null;
        }
    }
}
