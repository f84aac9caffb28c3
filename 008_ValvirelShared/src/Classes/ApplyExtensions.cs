using System;

namespace Valvirel.Library.Extensions
{
    public static class ApplyExtensions
    {
        /// <summary>
        /// Passes the value to the function, so a call can be chained: x.Apply(f) is f(x).
        /// </summary>
        public static TResult Apply<T, TResult>(this T value, Func<T, TResult> fn) => fn(value);
    }
}
