/*
 * Holds at most one subscription at a time and disposes the old one before a new one is made.
 */
using System;
using System.Reactive.Disposables;

namespace Valvirel.Library.Extensions
{
    public class SingleRunningDisposable : IDisposable
    {
        private IDisposable _disposable = Disposable.Empty;
        public void ReplaceWith(Func<IDisposable> fnCreate)
        {
            // The old subscription is disposed before fnCreate runs, so two are never alive at
            // once. If fnCreate throws, nothing is held.
            _DisposeAndSetNull();
            _disposable = fnCreate();
        }

        public void Dispose()
        {
            _DisposeAndSetNull();
        }

        private void _DisposeAndSetNull()
        {
            _disposable?.Dispose();
            // After Dispose, ReplaceWith can still be called and will hold a new subscription.
            _disposable = null;
        }
    }
}
