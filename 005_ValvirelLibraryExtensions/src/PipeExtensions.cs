using System;

namespace Valvirel.Library.Extensions
{
    public static class PipeExtensions
    {
        /// <summary>
        /// Passes the value on to the function, so a call can be chained after an expression.
        /// </summary>
        public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> fn) => fn(value);

        /// <summary>
        /// whenSome with the value when there is one, otherwise whenNone.
        /// </summary>
        public static TResult Match<T, TResult>(this T? value, Func<T, TResult> whenSome, Func<TResult> whenNone)
            where T : struct =>
            value.HasValue ? whenSome(value.Value) : whenNone();
    }
}
