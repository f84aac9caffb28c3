/*
 * Builds hash sets from sequences, and adds or removes many items at once by passing the set's Add
 * or Remove and the items to BulkOperation.Perform.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static class HashSetExtensions
    {
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> items)
            => new HashSet<T>(items);

        public static HashSet<U> ToHashSet<T, U>(this IEnumerable<T> items, Func<T, U> select)
            => new HashSet<U>(items.Select(select));

        public static BulkResult AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
            => BulkOperation.Perform(items, hashSet.Add);

        public static BulkResult RemoveRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
            => BulkOperation.Perform(items, hashSet.Remove);
    }
}
