using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Filters a list by what the user types: every word of the search must appear, case ignored,
    /// in one of an item's search terms. A blank search keeps every item; the order is kept.
    /// </summary>
    public static class SimpleTextSearchHelper
    {
        public static ImmutableArray<T> FilterWithSearch<T>(this IEnumerable<T> items, Func<T, string> fnGetText, string search) =>
            items.FilterWithSearches(x => ImmutableArray.Create(fnGetText(x)), search);

        public static ImmutableArray<T> FilterWithSearches<T>(this IEnumerable<T> items, Func<T, ImmutableArray<string>> fnGetTerms, string search)
        {
            var words = (search ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return items
                .Where(item =>
                {
                    var terms = fnGetTerms(item);
                    return words.All(word => terms.Any(term => term != null && term.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
                })
                .ToImmutableArray();
        }
    }
}
