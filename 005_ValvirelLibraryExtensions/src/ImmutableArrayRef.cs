/*
 * Wraps an ImmutableArray<T> struct in a class instance. Create and ToRef both build a new wrapper
 * around the given array, and Empty is one shared wrapper per T around an empty array.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public static class ImmutableArrayRef
    {
        public static ImmutableArrayRef<T> Create<T>(ImmutableArray<T> array)
        {
            return new ImmutableArrayRef<T>(array);
        }

        public static ImmutableArrayRef<T> ToRef<T>(this ImmutableArray<T> array)
        {
            return new ImmutableArrayRef<T>(array);
        }
    }

    public class ImmutableArrayRef<T>
    {
        /// <summary>
        /// Created once per closed type T and reused by every caller, so this is the same instance
        /// each time for a given T.
        /// </summary>
        public static ImmutableArrayRef<T> Empty { get; } = new ImmutableArrayRef<T>(ImmutableArray<T>.Empty);

        public ImmutableArrayRef(ImmutableArray<T> array)
        {
            Array = array;
        }

        public ImmutableArray<T> Array { get; }
    }
}
