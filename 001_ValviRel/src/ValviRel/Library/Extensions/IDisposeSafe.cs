/*
 * Declares a disposable wrapper whose PerformSafe maps the held value, taking a defaultValue that
 * is default(U) if omitted.
 */
namespace Valvirel.Library.Extensions
{
    using System;

    public interface IDisposeSafe<out T> : IDisposable
    {
        U PerformSafe<U>(Func<T, U> fnMap, U defaultValue = default(U));
    }
}
