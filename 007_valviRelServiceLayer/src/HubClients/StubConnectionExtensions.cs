/*
 * Repeats an immutable array's items in order without end, so callers must bound it, for example
 * with Take.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.HubClients
{
    public static class StubConnectionExtensions
    {
        public static IEnumerable<T> InfiniteRotate<T>(this ImmutableArray<T> items)
        {
            // An empty array ends the sequence at once.
            while (items.Any())
            {
                foreach (var item in items)
                {
                    yield return item;
                }
            }
        }
    }
}
