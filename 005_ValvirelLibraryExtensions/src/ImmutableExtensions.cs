/*
 * Overloads that exist only to carry Obsolete warnings. Each one is more specific than the general
 * library conversion or method the caller would otherwise reach, so such calls produce a compiler
 * warning. The no-op conversions return the same instance they receive.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static partial class ImmutableExtensions
    {
        [Obsolete("Marked so compiler warns not to use this extension. Helpful in catching unintended uses...")]
        public static ImmutableList<T> ToImmutableList<T>(this ImmutableList<T> items)
        {
            return items;
        }

        [Obsolete("Marked so compiler warns not to use this extension. Helpful in catching unintended uses...")]
        public static ImmutableDictionary<TKey, T> ToImmutableDictionary<TKey, T>(this ImmutableDictionary<TKey, T> map)
        {
            return map;
        }

        [Obsolete("Marked so compiler warns not to use this extension. Helpful in catching unintended uses...")]
        public static ImmutableArray<T> ToImmutableArray<T>(this ImmutableArray<T> items)
        {
            return items;
        }

        [Obsolete("Marked so compiler warns not to use this extension. Helpful in catching unintended uses...")]
        public static ImmutableArray<T> Add<T>(this ImmutableArray<T> items, T item)
        {
            // Calls written in the items.Add form bind to the instance Add, so this extension is
            // reached only when called in static form, and it in turn calls the instance method
            // instead of recursing.
            return items.Add(item);
        }

        [Obsolete("Marked so compiler warns not to use this extension. Helpful in catching unintended uses...")]
        public static ImmutableArray<T> AddRange<T>(this ImmutableArray<T> items, System.Collections.Generic.IEnumerable<T> item)
        {
            return items.AddRange(item);
        }

        [Obsolete("Marked so compiler warns not to use this extension. Try to avoid shallow-copy immutable collections! If needed - create an explicit `ShallowCopyToList` method")]
        public static ImmutableList<T> ToImmutableList<T>(this ImmutableArray<T> items)
        {
            // The call is written in static form with an IEnumerable argument, so it goes to the
            // library conversion and does not bind back to this method.
            return ImmutableList.ToImmutableList(items.AsEnumerable());
        }

        [Obsolete("Marked so compiler warns not to use this extension. Try to avoid shallow-copy immutable collections! If needed - create an explicit `ShallowCopyToArray` method")]
        public static ImmutableArray<T> ToImmutableArray<T>(this ImmutableList<T> items)
        {
            return ImmutableArray.ToImmutableArray(items.AsEnumerable());
        }
    }
}
