using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    /// <summary>
    /// A reference immutable repository of objects of type T
    /// </summary>
    /// <typeparam name="TRepo">The derived repo type being instanced</typeparam>
    /// <typeparam name="T">The base classtype of items to store</typeparam>
    /// <typeparam name="TKey">The unique key type for distinguishing items of type T</typeparam>
    public abstract class Repository<TRepo, T, TKey> : IRepository<TRepo, T, TKey>
        where TRepo : class, IRepository<TRepo, T, TKey> where T : class where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Must return a key for a non-null item. Null items are filtered out before this is
        /// called.
        /// </summary>
        protected abstract TKey _GetKey(T item);

        // ReSharper disable once ParameterTypeCanBeEnumerable.Local - we need to use the ImmutableDictionary extensions here
        protected abstract TRepo _Create(ImmutableDictionary<TKey, Tuple<long, T>> map, long nextNumber);

        /// <summary>
        /// Each key maps to the sequence number it was inserted with and the item. The number fixes
        /// its position in GetAll.
        /// </summary>
        protected readonly ImmutableDictionary<TKey, Tuple<long, T>> _items;
        protected readonly long _nextNumber;

        protected Repository() : this(ImmutableDictionary<TKey, Tuple<long, T>>.Empty, 0)
        {
        }

        protected Repository(ImmutableDictionary<TKey, Tuple<long, T>> items, long nextNumber)
        {
            _items = items;
            _nextNumber = nextNumber;
        }

        public int Count => _items.Count;

        public T Get(TKey key)
            => _items.TryGet(key, null)?.Item2;

        /// <summary>
        /// Ordered by insertion number, so replacing an item keeps its position. For example, if
        /// A(0) and B(1) exist and A is replaced, the order stays A, B.
        /// </summary>
        public ImmutableArray<T> GetAll()
            => _items.Values
                .OrderBySafe(x => x.Item1) // Maintain deterministic ordering of added items
                .ToImmutableArray(x => x.Item2);

        public TKey GetKey(T item)
            => _GetKey(item);

        public TRepo Add(T item)
            => _Add(item, false);

        public TRepo AddReplace(T item)
            => _Add(item, true);

        /// <summary>
        /// A null item returns an equal copy, not the same instance.
        /// </summary>
        public TRepo Delete(T item)
            => item == null
                ? _createNoChange()
                : Delete(_GetKey(item));

        /// <summary>
        /// This always creates a new instance, even when the key is missing.
        /// </summary>
        public TRepo Delete(TKey key)
            => _Create(_items.Remove(key), _nextNumber);

        #region helpers

        private TRepo _Add(T item, bool allowUpdate)
        {
            if (item == null)
                return _createNoChange();

            var num = _nextNumber; // more expressive naming
            var key = _GetKey(item); // note _GetKey does not accept a null parameter
            var existing = _items.TryGet(key, null);

            Tuple<long, T> value;

            // Only new keys use up a sequence number. A replacement reuses the old one, and a
            // duplicate is refused when replacing is not allowed.
            if (existing == null)
                value = Tuple.Create(num++, item); // mark critical update of number using a ++ number
            else if (allowUpdate)
                value = Tuple.Create(existing.Item1, item);
            else
                return _createNoChange();

            var items = _items
                .Remove(key)
                .Add(key, value);

            return _Create(items, num);
        }

        /// <summary>
        /// This always allocates a new instance with the same contents, so it is never
        /// reference-equal to this repository.
        /// </summary>
        private TRepo _createNoChange()
            => _Create(_items, _nextNumber);

        #endregion
    }

    /// <summary>
    /// Extension static class to extend repository functionality independent of immutable type
    /// </summary>
    public static class RepositoryExtensions
    {
        /// <summary>
        /// False for a null repository or item.
        /// </summary>
        public static bool Contains<T, TKey>(this IReadRepository<T, TKey> repository, T item)
            where T : class where TKey : IEquatable<TKey>
            => repository != null && item != null && repository.Contains(repository.GetKey(item));

        public static bool Contains<T, TKey>(this IReadRepository<T, TKey> repository, TKey key)
            where T : class where TKey : IEquatable<TKey>
            => repository?.Get(key) != null;
    }
}
