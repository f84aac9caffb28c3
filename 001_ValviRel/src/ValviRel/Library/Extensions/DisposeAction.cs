/*
 * Runs a setup action when the object is constructed. On disposal it runs an undo action that
 * receives the initial value stored at construction.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class DisposeAction<T> : IDisposable
    {
        private readonly T _initialValue;
        private readonly Action<T> _onDispose;

        public DisposeAction(T initialValue, Action onCreate, Action<T> onDispose)
        {
            _initialValue = initialValue;
            onCreate();
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose(_initialValue);
        }
    }
}
