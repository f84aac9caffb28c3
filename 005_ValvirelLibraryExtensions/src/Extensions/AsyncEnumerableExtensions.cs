using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        /// <summary>
        /// Returns a new async enumerable that yields the items of the source up to and including
        /// the first item that matches the predicate.
        /// source: https://github.com/dotnet/runtime/issues/25591#issuecomment-811698936
        /// </summary>
        public static async IAsyncEnumerable<T> TakeUntil<T>(
            this IAsyncEnumerable<T> enumerable,
            Func<T, bool> predicate)
        {
            await using var enumerator = enumerable.GetAsyncEnumerator();

            while (await enumerator.MoveNextAsync())
            {
                var item = enumerator.Current;
                // The item is yielded before the predicate runs, so the first matching item is
                // included in the output.
                yield return item;

                if (predicate(item))
                {
                    // Leaving here disposes the source enumerator through await using, so no
                    // further items are read from the source.
                    yield break;
                }
            }
        }

        /// <summary>
        /// Creates an immutable array from an async enumerable.
        /// </summary>
        public static async Task<ImmutableArray<T>> ToImmutableArrayAsync<T>(this IAsyncEnumerable<T> enumerable)
        {
            var builder = ImmutableArray.CreateBuilder<T>();

            await using var enumerator = enumerable.GetAsyncEnumerator();
            while (await enumerator.MoveNextAsync())
            {
                builder.Add(enumerator.Current);
            }

            return builder.ToImmutable();
        }

        /// <summary>
        /// Creates an immutable hash set from an async enumerable.
        /// </summary>
        public static async Task<ImmutableHashSet<T>> ToImmutableHashSetAsync<T>(this IAsyncEnumerable<T> enumerable)
        {
            var builder = ImmutableHashSet.CreateBuilder<T>();

            await using var enumerator = enumerable.GetAsyncEnumerator();
            while (await enumerator.MoveNextAsync())
            {
                // Items equal under the default comparer are kept once and later duplicates are
                // dropped silently.
                builder.Add(enumerator.Current);
            }

            return builder.ToImmutable();
        }

        /// <summary>
        /// Creates an immutable dictionary from an async enumerable.
        /// </summary>
        public static async Task<ImmutableDictionary<TKey, TSource>> ToImmutableDictionaryAsync<TSource, TKey>(
            this IAsyncEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            var builder = ImmutableDictionary.CreateBuilder<TKey, TSource>();

            await using var enumerator = source.GetAsyncEnumerator();
            while (await enumerator.MoveNextAsync())
            {
                var current = enumerator.Current;
                // Unlike the set version, a repeated key makes Add throw ArgumentException, which
                // faults the returned task.
                builder.Add(keySelector(current), current);
            }

            return builder.ToImmutable();
        }
    }
}
