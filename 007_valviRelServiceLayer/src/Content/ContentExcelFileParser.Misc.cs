/*
 * Splits cell text into trimmed lists: comma-separated alternative terms with blanks dropped, and
 * newline-separated lines with blanks optionally kept. Null input gives an empty array in both
 * cases.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Content {
    public partial class ContentExcelFileParser {
        private static ImmutableArray<string> _SplitAlternativeTerms(string text) {
            if (text == null) { return ImmutableArray<string>.Empty; }
            return text
                .Split(new[] {','})
                .Select(x => x.Trim())
                .WhereNot(x => x.IsNullOrEmpty())
                .ToImmutableArray();
        }

        private static ImmutableArray<string> _SplitByNewline(string text, bool filterEmptyLines) {
            var lines = text
                ?.Split(new[] {'\n'})
                .Select(x => x.Trim());
            var result = filterEmptyLines ? lines?.WhereNot(y => y.IsNullOrEmpty()) : lines;
            return result == null ? ImmutableArray<string>.Empty : result.ToImmutableArray();
        }
    }
}
