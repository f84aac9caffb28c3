using System;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Allows a mechanism to create multiple observable streams of data based on the same observed item
    /// and to retreive the latest value that has been assigned to it.
    /// Allows combining streams into an observable with an initial value
    /// </summary>
    public static class LatestValueObservable
    {
        /// <summary>
        /// Without a comparer every update counts as a change and is pushed, even one that sets the
        /// same value.
        /// </summary>
        public static LatestValueObservable<T> Create<T>(T initialValue)
        {
            return new LatestValueObservable<T>(
                initialValue,
                null,
                null
            );
        }

        /// <summary>
        /// The comparer returns true when two values are the same, which suppresses the push.
        /// </summary>
        public static LatestValueObservable<T> Create<T>(T initialValue, Func<T, T, bool> fnItemsAreSame)
        {
            return new LatestValueObservable<T>(
                initialValue,
                fnItemsAreSame,
                null
            );
        }

        /// <summary>
        /// Uses T.Equals on the struct, so fields decide equality.
        /// </summary>
        public static LatestValueObservable<T> CreateStructEquality<T>(T initialValue) where T : struct
        {
            return new LatestValueObservable<T>(
                initialValue,
                (a, b) => a.Equals(b),
                null
            );
        }

        /// <summary>
        /// Two nulls count as the same. A null and a value count as different.
        /// </summary>
        public static LatestValueObservable<T?> CreateNullableStructEquality<T>(T? initialValue) where T : struct
        {
            return new LatestValueObservable<T?>(
                initialValue,
                (a, b) => a.Equals(b),
                null
            );
        }

        /// <summary>
        /// Compares with EqualsSafe.
        /// </summary>
        public static LatestValueObservable<T> CreateSafeEquality<T>(T initialValue) where T : IEquatable<T>
        {
            return new LatestValueObservable<T>(
                initialValue,
                (a, b) => a.EqualsSafe(b),
                null
            );
        }

        /// <summary>
        /// object.Equals handles null on either side and falls back to reference equality when T
        /// has no Equals override. This is the only factory that takes fnOnChange, which runs after
        /// each pushed change.
        /// </summary>
        public static LatestValueObservable<T> CreateObjectEquality<T>(T initialValue, Action<T> fnOnChange = null) where T : class
        {
            return new LatestValueObservable<T>(
                initialValue,
                object.Equals,
                fnOnChange
            );
        }
    }
}
