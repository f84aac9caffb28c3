/*
 * Wraps an ordered immutable sequence of keys as one value with structural equality, so a group of
 * keys can act as a single dictionary or hash set key. The static factory class sends array input
 * through one private helper, which returns the shared Empty instance for an empty sequence and
 * otherwise builds a new key. Equality compares items position by position, so order matters
 * unless the caller uses CreateDistinctAndOrder. The hash code is computed on first request and
 * then cached, which relies on Items never changing after construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace Valvirel.Library.Extensions
{
    public static class CollectionKey
    {
        public static CollectionKey<TKey> CreateSingle<TKey>(TKey key)
            where TKey : IEquatable<TKey>
            => new CollectionKey<TKey>(key);

        public static CollectionKey<TKey> Create<TKey>(IEnumerable<TKey> keys)
            where TKey : IEquatable<TKey>
            => _CreateFromArray(keys.ToImmutableArray());

        public static CollectionKey<TKey> Create<TKey>(ImmutableArray<TKey> keys)
            where TKey : IEquatable<TKey>
            => _CreateFromArray(keys);

        /// <summary>
        /// Removes duplicates and sorts before wrapping, so inputs holding the same values in any
        /// order or multiplicity give equal keys: {3,1,3} and {1,3} both become [1,3].
        /// </summary>
        public static CollectionKey<TKey> CreateDistinctAndOrder<TKey>(IEnumerable<TKey> keys)
            where TKey : IComparable, IEquatable<TKey>
            => _CreateFromArray(keys.DistinctSafe().OrderBySafe().ToImmutableArray());

        private static CollectionKey<TKey> _CreateFromArray<TKey>(ImmutableArray<TKey> keys)
            where TKey : IEquatable<TKey>
        {
            if (!keys.Any())
                return CollectionKey<TKey>.Empty;
            return new CollectionKey<TKey>(keys);
        }
    }

    public class CollectionKey<TKey> : IEquatable<CollectionKey<TKey>>
        where TKey :IEquatable<TKey>
    {
        private readonly Lazy<int> _lazyHashCode;

        public CollectionKey(ImmutableArray<TKey> keys)
        {
            Items = keys;
            _lazyHashCode = LazyHelper.Create(() => HashCodeExtensions.Aggregate(Items), true);
        }

        public CollectionKey(TKey key)
        {
            Items = ImmutableArray.Create(key);
            _lazyHashCode = LazyHelper.Create(key.GetHashCode, true);
        }

        public ImmutableArray<TKey> Items { get; }

        public bool Equals(CollectionKey<TKey> other)
        {
            if (!(other is CollectionKey<TKey> otherTyped))
                return false;
            if (ReferenceEquals(this, otherTyped))
                return true;
            // The length check rejects arrays of different sizes before any element is compared.
            return Items.Length == otherTyped.Items.Length && Items.SequenceEqual(otherTyped.Items);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((CollectionKey<TKey>) obj);
        }

        public override int GetHashCode() => _lazyHashCode.Value;

        /// <summary>
        /// Static object.Equals gives true for two nulls and false for one null, then calls the
        /// overridden Equals.
        /// </summary>
        public static bool operator ==(CollectionKey<TKey> left, CollectionKey<TKey> right) => Equals(left, right);

        public static bool operator !=(CollectionKey<TKey> left, CollectionKey<TKey> right) => !Equals(left, right);

        public static CollectionKey<TKey> Empty { get; } = new CollectionKey<TKey>(ImmutableArray<TKey>.Empty);
    }
}
