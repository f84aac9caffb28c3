/*
 * Shadows the LINQ sort methods for sequences that are already IOrderedEnumerable. A call on such
 * a sequence binds here instead of to Enumerable, and the Obsolete attribute raises a compiler
 * warning. Each method then forwards to Enumerable, so the sort still happens. Because that sort
 * is stable, the earlier order survives only as a tiebreak among equal keys. ThenBy calls are not
 * affected.
 */
using System;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static class OrderedExtensionWarnings
    {
        /// <summary>
        /// The compiler shows this text as the warning at each call site.
        /// </summary>
        const string _warning = "UNEXPECTED RE-ORDERING OF AN ALREADY ORDERED COLLECTION - DO YOU MEAN TO DO THIS?";

        [Obsolete(_warning)]
        public static IOrderedEnumerable<T> OrderBy<T, U>(this IOrderedEnumerable<T> items, Func<T, U> fnGetComparable)
        {
            // This is called as a static method on purpose: items.OrderBy(...) would bind back to
            // this overload and recurse without end.
            return Enumerable.OrderBy(items, fnGetComparable);
        }

        [Obsolete(_warning)]
        public static IOrderedEnumerable<T> OrderByDescending<T, U>(this IOrderedEnumerable<T> items, Func<T, U> fnGetComparable)
        {
            return Enumerable.OrderByDescending(items, fnGetComparable);
        }

        /// <summary>
        /// With no key selector, each element is its own sort key, which is why T must implement
        /// IComparable.
        /// </summary>
        [Obsolete(_warning)]
        public static IOrderedEnumerable<T> OrderBySafe<T>(this IOrderedEnumerable<T> items) where T : IComparable
        {
            return Enumerable.OrderBy(items, x => x);
        }

        [Obsolete(_warning)]
        public static IOrderedEnumerable<T> OrderByDescendingSafe<T>(this IOrderedEnumerable<T> items) where T : IComparable
        {
            return Enumerable.OrderByDescending(items, x => x);
        }

        [Obsolete(_warning)]
        public static IOrderedEnumerable<T> OrderBySafe<T, U>(this IOrderedEnumerable<T> items, Func<T, U> fnGetComparable)
        {
            return Enumerable.OrderBy(items, fnGetComparable);
        }

        [Obsolete(_warning)]
        public static IOrderedEnumerable<T> OrderByDescendingSafe<T, U>(this IOrderedEnumerable<T> items, Func<T, U> fnGetComparable)
        {
            return Enumerable.OrderByDescending(items, fnGetComparable);
        }
    }
}
