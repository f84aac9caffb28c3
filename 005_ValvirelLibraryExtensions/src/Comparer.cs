/*
 * Provides ordering and equality helpers. SequenceComparer compares lists of IComparable element
 * by element. ComparerHelper builds those lists and compares objects through a series of key
 * selectors. ComparerHelper<TRet> makes equality comparers that look at one selected field.
 * Element comparisons go through CompareSafe, which puts nulls first.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions {

    public class SequenceComparer : IComparable{
        public SequenceComparer(
            ImmutableArray<IComparable> items) {
            Items = items;
        }

        public ImmutableArray<IComparable> Items { get; }

        public int CompareTo(object? obj) {
            // Any object that is not a SequenceComparer, null included, gives -1, so this instance
            // sorts before it.
            if (!(obj is SequenceComparer sequenceComparer)) {
                return -1;
            }

            var i = 0;
            int ic;
            // Comparison is lexicographic: for [1,2] against [1,2,3] the first two elements tie,
            // then at i = 2 this list is exhausted and -1 is returned, so a shorter prefix sorts
            // first.
            while (i < ValueExtensions.Max( Items.Length, sequenceComparer.Items.Length)) {
                if (Items.Length == i) {
                    return -1;
                }

                if (sequenceComparer.Items.Length == i) {
                    return 1;
                }

                ic = ComparerHelper.CompareSafe(Items[i], sequenceComparer.Items[i]);
                if (ic != 0) {
                    return ic;
                }

                i++;
            }

            return 0;   
        }
    }


    public static class ComparerHelper {

        public static IComparable ToComparable<T>(this IEnumerable<T> items, Func<T, IComparable> select) {
            return items.Select(select).ToComparable();
        }

        public static IComparable ToComparable(this ImmutableArray<IComparable> items) {
            return new SequenceComparer(items);
        }

        public static IComparable ToComparable(this IEnumerable<IComparable> items) {
            return new SequenceComparer(items.ToImmutableArray());
        }

        public static IComparable ToComparableParams(params IComparable[] items) {
            return new SequenceComparer(items.ToImmutableArray());
        }

        /// <summary>
        /// Applies each selector in turn and returns the first non-zero result. The same reference
        /// gives 0, and a compare that is not a T (null included) gives 1, so item sorts after it.
        /// </summary>
        public static int CompareSequence<T>(T item, object compare, params Func<T, IComparable>[] comparables) where T : class {
            if (item == compare) {
                return 0;
            }

            if (!(compare is T t)) {
                return 1;
            }

            foreach (var comparable in comparables) {
                var comparisonResult = CompareSafe(comparable(item), comparable(t));
                if (comparisonResult != 0) {
                    return comparisonResult;
                }
            }

            return 0;
        }

        /// <summary>
        /// Values equal under object.Equals, including two nulls, give 0. Otherwise a null sorts
        /// before any non-null value, so only two non-null values reach CompareTo.
        /// </summary>
        public static int CompareSafe( IComparable c1,  IComparable c2) {

            if (Equals(c1, c2)) {
                return 0;
            }

            if (c1 == null) {
                return -1;
            }

            if (c2 == null) {
                return 1;
            }

            return c1.CompareTo(c2);
        }
    }

    public static class ComparerHelper<TRet> {

        /// <summary>
        /// Items count as equal when the values picked by fnGetComparable are equal. Without a
        /// comparer it uses object.Equals and the value's own hash, with 0 for null.
        /// </summary>
        public static IEqualityComparer<TRet> CreateFieldEqualityComparer<T>(
            Func<TRet, T> fnGetComparable, IEqualityComparer<T>? comparer = null)
        {
            return new FieldComparer<TRet, T>(fnGetComparable, comparer ?? new DefaultComparer<T>());
        }

        private class DefaultComparer<T> : IEqualityComparer<T>
        {
            public bool Equals(T x, T y)
            {
                return object.Equals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return obj == null ? 0 : obj.GetHashCode();
            }
        }

        /// <summary>
        /// Equals and GetHashCode both run the selector, so items selecting equal values hash alike
        /// as long as the inner comparer is consistent.
        /// </summary>
        private class FieldComparer<T, U> : IEqualityComparer<T>
        {
            private readonly Func<T, U> _fnGetComparable;
            private readonly IEqualityComparer<U> _comparer;

            public FieldComparer(Func<T, U> fnGetComparable, IEqualityComparer<U> comparer)
            {
                this._fnGetComparable = fnGetComparable;
                this._comparer = comparer;
            }
            public bool Equals(T x, T y)
            {
                return this._comparer.Equals(this._fnGetComparable(x), this._fnGetComparable(y));
            }

            public int GetHashCode(T obj)
            {
                return this._comparer.GetHashCode(this._fnGetComparable(obj));
            }
        }
    

    }
}
