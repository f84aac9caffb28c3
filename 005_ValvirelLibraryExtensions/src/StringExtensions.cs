/*
 * Extension helpers for casing, splitting, joining, truncating and redacting text, plus a check on
 * redirect targets. One shared regex treats each run of whitespace as a single match, so
 * splitting, replacing and removing whitespace act on whole runs rather than single characters.
 * Casing helpers work word by word on single spaces and use the current culture. The methods
 * ending in Safe check for null before touching the text.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Splits on single spaces, lowercases each word that _IsAcronym rejects and rejoins with
        /// single spaces, so "Use the API now" becomes "use the API now"; double spaces survive as
        /// empty words between them.
        /// </summary>
        public static string ToLowerNoAcronym(this string text)
        {
            if (text.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var stringBuilder = new System.Text.StringBuilder();
            var words = text.Split(' ');
            for (var i = 0; i < words.Length; i++)
            {
                var word = words[i];
                stringBuilder.Append(_IsAcronym(word) ? word : word.ToLower());
                if (i != words.Length - 1)
                {
                    stringBuilder.Append(' ');
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Uppercases only the first character of the acronym-preserving result, so "my API key"
        /// becomes "My API key"; an empty result is returned as is.
        /// </summary>
        public static string ToLowerNoAcronymWithInitialCapital(this string text)
        {
            var noAcronym = text.ToLowerNoAcronym();
            if (noAcronym.Length == 0)
            {
                return noAcronym;
            }

            return noAcronym.Substring(0, 1).ToUpper() + noAcronym.Substring(1, noAcronym.Length - 1);
        }

        /// <summary>
        /// A word counts as an acronym when it has at least two letters and all are uppercase, with
        /// non-letters ignored, so "A1" is not one but "B2B" is.
        /// </summary>
        private static bool _IsAcronym(string word)
        {
            var alphaNumericChars = word.Where(char.IsLetter).ToArray();
            return alphaNumericChars.Length > 1 && alphaNumericChars.All(char.IsUpper);
        }

        /// <summary>
        /// Lowercases everything, acronyms included, before capitalising the first character:
        /// "HELLO World" becomes "Hello world".
        /// </summary>
        public static string ToLowerWithInitialCapital(this string text)
        {
            if (text.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var lower = text.ToLower();

            return lower.Substring(0, 1).ToUpper() + lower.Substring(1, lower.Length - 1);
        }

        public static string ToTitleCase(this string text)
        {
            if (text.IsNullEmptyOrWhiteSpace())
            {
                return string.Empty;
            }

            // Lowercasing first matters because TextInfo.ToTitleCase leaves words that are
            // entirely uppercase unchanged.
            return System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
        }

        /// <summary>
        /// Words whose lowercase form is in the list are fully uppercased and the rest title-cased,
        /// so with ["api"] the text "the api docs" becomes "The API Docs". Both sides are
        /// lowercased, so matching ignores case, but a word with punctuation attached such as
        /// "api," does not match.
        /// </summary>
        public static string ToTitleCaseExcludingPassedAcronyms(this string text, ImmutableArray<string> acronyms)
        {
            if (text.IsNullEmptyOrWhiteSpace())
            {
                return string.Empty;
            }

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            var words = text.Split(' ');
            var stringBuilder = new System.Text.StringBuilder();
            var acronymsInLower = acronyms.Select(acronym => acronym.ToLower()).ToImmutableHashSet();
            for (var i = 0; i < words.Length; i++)
            {
                var word = words[i];
                stringBuilder.Append(acronymsInLower.Contains(word.ToLower())
                                         ? word.ToUpper()
                                         : culture.TextInfo.ToTitleCase(word.ToLower()));
                if (i != words.Length - 1)
                {
                    stringBuilder.Append(' ');
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The NotNullWhen attribute lets the compiler treat text as non-null after a false result.
        /// </summary>
        public static bool IsNullOrEmpty([NotNullWhen(false)]this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsNullEmptyOrWhiteSpace([NotNullWhen(false)]this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        public static bool HasContent([NotNullWhen(true)]this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Collapses each whitespace run to one space before splitting, so "a \t b" gives ["a",
        /// "b"]; leading or trailing whitespace still yields an empty first or last entry.
        /// </summary>
        public static string[] SplitOnWhitespace(this string text)
        {
            return _ReplaceWhitespace(text, " ")
                   .Split(' ');
        }

        public static string[] SplitOnNewline(this string text)
        {
            // "\r\n" is listed first so that at the same position it wins over "\r", giving one
            // split instead of an empty entry between \r and \n.
            return text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Puts the separator back between pieces, so "a,b,c" split on "," gives ["a", ",", "b",
        /// ",", "c"]; the first piece never has a separator before it.
        /// </summary>
        public static string[] SplitKeepSeparator(this string text, string separator)
        {
            return text.Split(new string[] { separator }, StringSplitOptions.None)
                       .SelectMany((x, nx) => nx == 0 ? new[] { x } : new[] { separator, x })
                       .ToArray();
        }

        public static string ReplaceWhitespace(this string text, string replace)
        {
            return _ReplaceWhitespace(text, replace);
        }

        public static ImmutableList<T> SplitOnWhitespaceMap<T>(this string source, Func<string, T> fnMap)
        {
            // Whitespace runs go through the same mapping as words.
            return source.SplitOnWhitespaceMap(fnMap, _ => fnMap(_));
        }

        /// <summary>
        /// Walks the whitespace matches in order, emitting the word before each run when there is
        /// one and then the run itself, so each character of source lands in exactly one piece: "hi
        /// there" yields word "hi", whitespace "  ", word "there". Null or empty source gives an
        /// empty list.
        /// </summary>
        public static ImmutableList<T> SplitOnWhitespaceMap<T>(this string source,
                                                               Func<string, T> fnMapWord,
                                                               Func<string, T> fnMapWhitespace)
        {
            if (source.IsNullOrEmpty())
            {
                return ImmutableList<T>.Empty;
            }

            var matches = _regexWhitespace.Matches(source);
            var results = new System.Collections.Generic.List<T>();

            var lastIndex = 0;
            foreach (Match match in matches)
            {
                if (!match.Success)
                {
                    continue;
                }

                var wordLength = match.Index - lastIndex;
                if (wordLength > 0)
                {
                    results.Add(fnMapWord(source.Substring(lastIndex, wordLength)));
                }

                results.Add(fnMapWhitespace(match.Value));
                // lastIndex points just past the current run, where the next word starts.
                lastIndex = match.Index + match.Length;
            }

            // Text after the final run, or all of source when it holds no whitespace, is the last
            // word.
            var lastLength = source.Length - lastIndex;
            if (lastLength > 0)
            {
                results.Add(fnMapWord(source.Substring(lastIndex, lastLength)));
            }

            return results.ToImmutableList();
        }

        public static string RemoveAllWhitespace(this string text)
        {
            return _ReplaceWhitespace(text, "");
        }

        public static string RemoveAllZeroWidthCharacters(this string text)
        {
            // Each character in the _zeroWidthCharacters set is removed on its own, with nothing
            // put in its place.
            return _zeroWidthCharacters.Replace(text, "");
        }

        private static string _ReplaceWhitespace(string text, string replace)
        {
            return _regexWhitespace.Replace(text, replace);
        }

        /// <summary>
        /// One match covers a whole run of spaces, tabs or newlines.
        /// </summary>
        private static readonly Regex _regexWhitespace = new Regex(@"\s+");

        private static readonly Regex _zeroWidthCharacters = new Regex(@"[\xa0\u200C\u200B\u200D\u200E\u200F\uFEFF]", RegexOptions.Compiled);

        /// <summary>
        /// Replaces only a match at the very start, once: "abcabc" with search "abc" and replace
        /// "x" gives "xabc". StartsWith(string) compares using the current culture.
        /// </summary>
        public static string ReplaceStart(this string text, string search, string replace)
        {
            return text.StartsWith(search)
                       ? replace + text.Substring(search.Length, text.Length - search.Length)
                       : text;
        }

        /// <summary>
        /// Mirrors ReplaceStart at the end: "abcabc" with search "abc" and replace "x" gives
        /// "abcx".
        /// </summary>
        public static string ReplaceEnd(this string text, string search, string replace)
        {
            return text.EndsWith(search)
                       ? text.Substring(0, text.Length - search.Length) + replace
                       : text;
        }

        /// <summary>
        /// Text shorter than the limit comes back whole; "hello" limited to 3 gives "hel".
        /// </summary>
        public static string LimitToLength(this string text, int maxStringLength)
        {
            return text.Substring(0, Math.Min(text.Length, maxStringLength));
        }

        public static string CreateString(this System.Collections.Generic.IEnumerable<char> chars)
        {
            return new string(chars.ToArray());
        }

        public static string ToJoinedString(this System.Collections.Generic.IEnumerable<string> items)
        {
            return string.Join("", items);
        }

        public static string ToJoinedString(this System.Collections.Generic.IEnumerable<string> items, string separator)
        {
            return string.Join(separator, items);
        }

        /// <summary>
        /// Awaits the array before joining; the separator defaults to nothing.
        /// </summary>
        public static async Task<string> ToJoinedStringAsync(this Task<ImmutableArray<string>> items, string separator = "")
        {
            return string.Join(separator, await items);
        }

        public static string ToJoinedWithNewline(this System.Collections.Generic.IEnumerable<string> items)
        {
            return items.ToJoinedString("\n");
        }

        public static Task<string> ToJoinedWithNewlineAsync(this Task<ImmutableArray<string>> items)
        {
            return items.ToJoinedStringAsync("\n");
        }

        public static string ToJoinedWithSpace(this System.Collections.Generic.IEnumerable<string> items)
        {
            return string.Join(" ", items);
        }

        /// <summary>
        /// ["a", "b"] gives "a, b"; an empty sequence gives defaultIfEmpty, or an empty string when
        /// that is null.
        /// </summary>
        public static string ToCommaSeperated(this System.Collections.Generic.IEnumerable<string> items,
                                              string defaultIfEmpty = null)
        {
            return items.ToSeperatedString(", ", defaultIfEmpty);
        }

        public static string ToCommaSeperated<T>(this System.Collections.Generic.IEnumerable<T> items,
                                                 Func<T, string> getString,
                                                 string defaultIfEmpty = null)
        {
            return items.Select(getString)
                        .ToSeperatedString(", ", defaultIfEmpty);
        }

        public static string ToSeperatedString(this System.Collections.Generic.IEnumerable<string> items,
                                               string generalSeparator,
                                               string defaultIfEmpty = null)
        {
            return items.ToSeperatedStringDifferentFinal(generalSeparator, generalSeparator, defaultIfEmpty);
        }

        /// <summary>
        /// Joins all but the last item with generalSeparator and puts finalSeparator before the
        /// last, so ["a", "b", "c"] with ", " and " and " gives "a, b and c". A null or empty
        /// sequence, or a single null item, gives the default.
        /// </summary>
        public static string ToSeperatedStringDifferentFinal(this System.Collections.Generic.IEnumerable<string> items,
                                                             string generalSeparator,
                                                             string finalSeparator,
                                                             string defaultIfEmpty = null)
        {
            var strings = items?.ToArray() ?? new string[] { };
            var defaultString = defaultIfEmpty ?? string.Empty;
            switch (strings.Length)
            {
                case 0:
                    return defaultString;
                case 1:
                    return strings[0] ?? defaultString;
                default:
                    return $"{string.Join(generalSeparator ?? string.Empty, strings.Take(strings.Length - 1))}{finalSeparator ?? string.Empty}{strings.Last()}";
            }
        }

        public static bool ContainsSafe(this string text, string contains)
        {
            // Null on either side gives false instead of throwing; string.Contains(string)
            // compares ordinally.
            return text != null && contains != null && text.Contains(contains);
        }

        public static bool ContainsAllOf(this string text, params string[] contains)
        {
            // With no strings given, ContainsAllOf returns true and ContainsAnyOf returns false,
            // as All and Any do on empty sequences.
            return contains.All(text.Contains);
        }

        public static bool ContainsAnyOf(this string text, params string[] contains)
        {
            return contains.Any(text.Contains);
        }

        [return: NotNullIfNotNull("text")]
        public static string TrimSafe(this string text)
        {
            return text?.Trim();
        }

        public static string ToLowerSafe(this string text)
        {
            return text?.ToLower();
        }

        public static string RemovePrefix(this string text, string prefix)
        {
            return text?.ReplaceStart(prefix, "");
        }

        public static string RemoveSuffix(this string text, string suffix)
        {
            return text?.ReplaceEnd(suffix, "");
        }

        [return: NotNullIfNotNull("text")]
        public static string TruncateSafe(this string text, int maxLength, bool countEllipsis = false)
        {
            // With countEllipsis the three dots count toward maxLength: "abcdefgh" with 6 gives
            // "abc...", without it "abcdef...". When no room is left for text, only "..." is
            // returned.
            var actualMax = countEllipsis ? maxLength - "...".Length : maxLength;

            if (text == null || text.Length <= actualMax)
            {
                return text;
            }

            if (actualMax <= 0)
            {
                return "...";
            }

            return $"{text.Substring(0, actualMax)}...";
        }

        /// <summary>
        /// Collapses whitespace runs to single spaces, cuts at trimAfter and then backs up to the
        /// last space in the cut so no word is split: "the quick brown" with 12 cuts to "the quick
        /// br" and returns "the quick...". If the cut holds no space past its first character, the
        /// hard cut is kept.
        /// </summary>
        public static string ToShortSummary(this string originalText, int trimAfter)
        {
            var text = originalText?.ReplaceWhitespace(" ");
            if (text == null || text.Length <= trimAfter)
            {
                return text;
            }

            var finalString = text.Substring(0, trimAfter);
            var finalSpaceIndex = finalString.LastIndexOf(" ", StringComparison.Ordinal);
            return new StringBuilder(finalSpaceIndex > 0 ? finalString.Substring(0, finalSpaceIndex) : finalString)
                   .Append("...")
                   .ToString();
        }

        /// <summary>
        /// Accepts only the exact four-digit-year, dash-separated shape with a real calendar day; a
        /// null provider means the current culture, and any time part makes it fail.
        /// </summary>
        public static bool IsIsoExtendedDate(this string str)
        {
            return DateTime.TryParseExact(str,
                                          "yyyy-MM-dd",
                                          null,
                                          System.Globalization.DateTimeStyles.None,
                                          out _);
        }

        /// <summary>
        /// Masks all but the last fromEnd characters, so "12345678" with 4 gives "****5678"; blank
        /// text or text shorter than fromEnd comes back unmasked.
        /// </summary>
        [return: NotNullIfNotNull("number")]
        public static string RedactUpTo(this string number, int fromEnd)
        {
            return number.IsNullEmptyOrWhiteSpace() || number.Length < fromEnd
                       ? number
                       : new string('*', number.Length - fromEnd) + number.Substring(number.Length - fromEnd);
        }

        /// <summary>
        /// Keeps the first previewSize characters and masks the rest, so "abcdefgh" with 3 gives
        /// "abc*****"; blank or shorter input is returned unmasked.
        /// </summary>
        [return: NotNullIfNotNull("input")]
        public static string RedactFrom(this string input, int previewSize)
        {
            if (input.IsNullEmptyOrWhiteSpace() || input.Length < previewSize)
            {
                return input;
            }

            return input.Remove(previewSize) + new string('*', input.Length - previewSize);
        }

        /// <summary>
        /// Clamps instead of throwing: empty text, non-positive length or a start outside the text
        /// give an empty string, and the length is cut to what remains, so "hello" from 3 for 10
        /// gives "lo".
        /// </summary>
        public static string SubstringSafe(this string str, int startIndex, int length)
        {
            if (str.IsNullOrEmpty() || length <= 0 || startIndex < 0 || startIndex >= str.Length)
            {
                return string.Empty;
            }

            var adjLength = length.Min(str.Length - startIndex);
            if (adjLength <= 0)
            {
                return string.Empty;
            }

            return str.Substring(startIndex, adjLength);
        }

        /// <summary>
        /// An absolute URL is reduced to its path and query, losing scheme and host; a relative one
        /// is kept as written. Either result still goes through _LocalPathOrNull, and null or
        /// unparsable input gives null.
        /// </summary>
        public static string? UrlToPathAndQueryForRedirect(string url)
        {
            if (Uri.TryCreate(url?.Replace("\u200B", ""), // Remove zero width character
                              UriKind.RelativeOrAbsolute,
                              out var uri)
             && uri != null)
            {
                if (uri.IsAbsoluteUri)
                {
                    return _LocalPathOrNull(uri.PathAndQuery);
                }

                return _LocalPathOrNull(uri.OriginalString);
            }

            return null;
        }

        private static string? _LocalPathOrNull(string path)
        {
            // Reads the first two characters that are neither whitespace nor control characters,
            // with backslashes read as slashes, so "//host", " \\host" and "/\host" all give null
            // while "/path" is returned unchanged; a leading "//" names another host rather than a
            // local path.
            var start = new string(path.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).Take(2).ToArray()).Replace('\\', '/');
            return start == "//" ? null : path;
        }

        /// <summary>
        ///     Indents the passed string
        /// </summary>
        /// <returns>The passed string with whitespace up to <paramref name="indent" /> at the start of each line</returns>
        public static string? Indent(this string str, int indent)
        {
            if (str == null)
            {
                return null;
            }

            // Lines are split on any newline form and rejoined with Environment.NewLine, so line
            // endings change to the platform's; empty input returns just the indent, and a
            // negative indent throws from the string constructor.
            var indentString = new string(' ', indent);
            return $"{indentString}{string.Join(Environment.NewLine + indentString, str.SplitOnNewline())}";
        }

        public static string UseUnixNewLine(this string value)
        {
            // \r\n comes first in the alternation, so it becomes one \n instead of two.
            return Regex.Replace(value, @"(\r\n|\r)", "\n");
        }
    }
}
