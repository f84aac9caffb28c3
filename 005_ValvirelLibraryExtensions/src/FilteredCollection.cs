/*
 * Splits a sequence into the items a predicate accepts and the items it rejects, keeping both
 * halves as immutable arrays that can then be mapped together. Filter walks the input once in
 * order, so each half keeps the input's relative order and the predicate runs once per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public static class FilteredCollection
    {
        public static FilteredCollection<T> ToFiltered<T>(this IEnumerable<T> items, Func<T, bool> fnShouldInclude)
            => Create(items, fnShouldInclude);

        public static FilteredCollection<T> Create<T>(IEnumerable<T> items, Func<T, bool> fnShouldInclude)
            => FilteredCollection<T>.Filter(items, fnShouldInclude);
    }

    public class FilteredCollection<T>
    {
        public static FilteredCollection<T> Filter(IEnumerable<T> items, Func<T, bool> fnShouldInclude)
        {
            var included = ImmutableArray.CreateBuilder<T>();
            var excluded = ImmutableArray.CreateBuilder<T>();

            foreach(var item in items)
            {
                if (fnShouldInclude(item))
                    included.Add(item);
                else
                    excluded.Add(item);
            }

            return new FilteredCollection<T>(
                included.ToImmutableOptimized(),
                excluded.ToImmutableOptimized());
        }

        public static FilteredCollection<T> Empty { get; }
            = new FilteredCollection<T>(ImmutableArray<T>.Empty, ImmutableArray<T>.Empty);

        private FilteredCollection(
            ImmutableArray<T> included,
            ImmutableArray<T> excluded)
        {
            Included = included;
            Excluded = excluded;
        }

        public ImmutableArray<T> Included { get; }
        public ImmutableArray<T> Excluded { get; }

        /// <summary>
        /// Applies the same mapping to both halves, so each item stays on the side it was filtered
        /// into.
        /// </summary>
        public FilteredCollection<U> PerformItemMap<U>(Func<T, U> fnMap)
            => new FilteredCollection<U>(
                Included.ToImmutableArray(fnMap),
                Excluded.ToImmutableArray(fnMap));

        /// <summary>
        /// The whole-array function is called twice, once per half, and may change the count within
        /// each half.
        /// </summary>
        public FilteredCollection<U> PerformCollectionMap<U>(Func<ImmutableArray<T>, ImmutableArray<U>> fnMap)
            => new FilteredCollection<U>(
                fnMap(Included),
                fnMap(Excluded)
            );

        /// <summary>
        /// Returns both halves together for callers that want to deconstruct them.
        /// </summary>
        public (ImmutableArray<T> Included, ImmutableArray<T> Excluded) Tuple()
            => (Included, Excluded);
    }
}
