/*
 * Offers three ICache implementations behind factory methods: a plain Dictionary, a cache that
 * replaces an immutable dictionary on each add, and a ConcurrentDictionary. All of them look up a
 * key and call the factory only when the key is absent. The GetOrAdd extension adapts a factory
 * that takes no key.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public static class Cache
    {
        public static ICache<TKey, TValue> CreateSimple<TKey, TValue>()
        {
            return new DictionaryCache<TKey, TValue>();
        }

        public static ICache<TKey, TValue> CreateLockless<TKey, TValue>()
        {
            return new LocklessCache<TKey, TValue>();
        }

        public static ICache<TKey, TValue> CreateConcurrent<TKey, TValue>()
        {
            return new ConcurrentCache<TKey, TValue>();
        }


        public static TValue GetOrAdd<TKey, TValue>(this ICache<TKey, TValue> cache, TKey key, Func<TValue> fnCreate)
        {
            return cache.GetOrAdd(key, _ => fnCreate());
        }


        /// <summary>
        /// Reads need no lock because each add stores a new immutable dictionary, and Items
        /// enumerates whichever snapshot was current when it was read.
        /// </summary>
        private class LocklessCache<TKey, TValue> : ICache<TKey, TValue>
        {
            private ImmutableDictionary<TKey, TValue> _cache = ImmutableDictionary<TKey, TValue>.Empty;

            public IEnumerable<TValue> Items => this._cache.Values;

            public TValue GetOrAdd(TKey key, Func<TKey, TValue> fnCreate)
            {
                if (this._cache.TryGetValue(key, out var value))
                {
                    return value;
                }

                // The factory runs before the new dictionary is stored, so readers never see a key
                // without its value.
                var created = fnCreate(key);
                this._cache = this._cache.SetItem(key, created);
                return created;

            }
        }

        private class DictionaryCache<TKey, TValue> : ICache<TKey, TValue>
        {
            private readonly Dictionary<TKey, TValue> _cache = new();

            public IEnumerable<TValue> Items => this._cache.Values;

            public TValue GetOrAdd(TKey key, Func<TKey, TValue> fnCreate)
            {
                return this._cache.GetOrAdd(key, fnCreate);
            }
        }

        private class ConcurrentCache<TKey, TValue> : ICache<TKey, TValue>
        {
            private readonly ConcurrentDictionary<TKey, TValue> _cache = new();

            public IEnumerable<TValue> Items => this._cache.Values;

            public TValue GetOrAdd(TKey key, Func<TKey, TValue> fnCreate)
            {
                // ConcurrentDictionary.GetOrAdd may call fnCreate more than once under contention,
                // but only one result is kept and returned to every caller.
                return this._cache.GetOrAdd(key, fnCreate);
            }
        }
    }
}
