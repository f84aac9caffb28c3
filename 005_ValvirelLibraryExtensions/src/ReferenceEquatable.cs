/*
 * Wraps a class instance in a type that implements IEquatable and the equality operators by
 * delegating to EqualityComparer<T>.Default. Two wrappers are equal when that comparer calls their
 * items equal, and the hash code comes from the same comparer.
 */
using System;
using System.Collections.Generic;

namespace Valvirel.Library.Extensions
{
    public static class ReferenceEquatable
    {
        public static ReferenceEquatable<T> ToReferenceEquatable<T>(this T item)
            where T: class
            => new ReferenceEquatable<T>(item);
    }

    public class ReferenceEquatable<T>
        : IEquatable<ReferenceEquatable<T>> where T : class
    {
        public bool Equals(ReferenceEquatable<T> other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return EqualityComparer<T>.Default.Equals(Item, other.Item);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means a wrapper subclass never equals a base wrapper.
            if (obj.GetType() != GetType())
                return false;
            return Equals((ReferenceEquatable<T>) obj);
        }

        public override int GetHashCode()
            => EqualityComparer<T>.Default.GetHashCode(Item);

        /// <summary>
        /// Static object.Equals gives true for two null operands and false for one, before calling
        /// the overridden Equals.
        /// </summary>
        public static bool operator ==(ReferenceEquatable<T> left, ReferenceEquatable<T> right)
            => Equals(left, right);

        public static bool operator !=(ReferenceEquatable<T> left, ReferenceEquatable<T> right)
            => !Equals(left, right);

        public ReferenceEquatable(T item)
            => Item = item;

        public T Item { get; }
    }
}
