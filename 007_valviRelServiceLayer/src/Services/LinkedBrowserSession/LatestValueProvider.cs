/*
 * Wraps one LatestValueObservable built from a constructor-supplied initial value, so subclasses
 * expose the current value, an update method and a change stream that all read the same store.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using System;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public abstract class LatestValueProvider<T> : ILatestValueProvider<T>, IDisposable
    {
        private readonly LatestValueObservable<T> _latestValueObservable;

        /// <summary>
        /// Protected, so only subclasses construct it, and each must choose the value LatestValue
        /// returns before any Update.
        /// </summary>
        protected LatestValueProvider(T initialValue)
        {
            _latestValueObservable = LatestValueObservable.Create(initialValue);
        }

        public IObservable<T> Changes()
        {
            return _latestValueObservable.GetObservable();
        }

        public T LatestValue => _latestValueObservable.LatestValue;

        public void Update(T value) => _latestValueObservable.Update(value);

        public void Dispose()
        {
            _latestValueObservable?.Dispose();
        }
    }
}
