using System.Collections.Generic;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static class HashCodeExtensions
    {
        /// <summary>
        /// Combines the items' hash codes in order (null counts as 0). One item gives its own hash
        /// code, so a single-item key hashes like the item.
        /// </summary>
        public static int Aggregate<T>(IEnumerable<T> items)
        {
            unchecked
            {
                return items.Aggregate(0, (agg, item) => (agg * 397) ^ (item?.GetHashCode() ?? 0));
            }
        }
    }
}
