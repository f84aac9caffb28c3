/*
 * Read side of a keyed repository: a count, lookup by key, a snapshot of all items, and the key
 * taken from an item.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Domain
{

    public interface IReadRepository<T, TKey> where T : class where TKey : IEquatable<TKey>
    {
        int Count { get; }

        T Get(TKey key);

        ImmutableArray<T> GetAll();

        TKey GetKey(T item);
    }
}
