/*
 * Async helpers that choose between a computed task and a ready value. For a bool, the factory
 * runs only when the bool is true. For a nullable struct, ValueOrDefault runs the factory only
 * when the value is missing and otherwise wraps the value. ValueOrPure and ValueOrEmpty do the
 * opposite: they pass a present value to the factory and otherwise fall back to the given value or
 * an empty array.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public static class BooleanExtensions
    {
        public static Task<T> ValueOr<T>(this bool b, Func<Task<T>> trueVal, T falseVal)
        {
            return !b ? Task.FromResult(falseVal) : trueVal();
        }

        public static Task<ImmutableArray<T>> ValueOrEmpty<T>(this bool b, Func<Task<ImmutableArray<T>>> a)
        {
            return b.ValueOr(a, ImmutableArray<T>.Empty);
        }
    }

    public static class OptionalExtensions
    {
        public static Task<T> ValueOrDefault<T>(this T? t, Func<Task<T>> funcT)
            where T : struct
        {
            return !t.HasValue ? funcT() : Task.FromResult(t.Value);
        }

        public static Task<B> ValueOrPure<A, B>(this A? a, Func<A, Task<B>> b, B pure) where A : struct
        {
            return !a.HasValue ? Task.FromResult(pure) : b(a.Value);
        }

        public static Task<ImmutableArray<B>> ValueOrEmpty<A, B>(this A? a, Func<A, Task<ImmutableArray<B>>> b)
            where A : struct
        {
            return a.ValueOrPure(b, ImmutableArray<B>.Empty);
        }
    }
}
