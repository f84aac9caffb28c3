/*
 * Extends the two- and three-item Tuple types with a strongly typed Equals so they satisfy
 * IEquatable. Equality and hashing still come from Tuple's item-by-item comparison.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public static class TupleEquatable
    {
        public static TupleEquatable<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
            => new TupleEquatable<T1, T2>(item1, item2);

        public static TupleEquatable<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
            => new TupleEquatable<T1, T2, T3>(item1, item2, item3);
    }

    public class TupleEquatable<T1, T2>
        : Tuple<T1, T2>, IEquatable<TupleEquatable<T1, T2>>
    {
        public bool Equals(TupleEquatable<T1, T2> other)
            => ReferenceEquals(other, null) == false && base.Equals(other);

        /// <summary>
        /// Returns Tuple's hash, which matches its item-wise Equals.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        public TupleEquatable(T1 item1, T2 item2)
            : base(item1, item2) { }
    }

    public class TupleEquatable<T1, T2, T3>
        : Tuple<T1, T2, T3>, IEquatable<TupleEquatable<T1, T2, T3>>
    {
        public bool Equals(TupleEquatable<T1, T2, T3> other)
            => ReferenceEquals(other, null) == false && base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        public TupleEquatable(T1 item1, T2 item2, T3 item3)
            : base(item1, item2, item3) { }
    }
}
