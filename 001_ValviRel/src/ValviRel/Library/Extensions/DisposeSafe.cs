/*
 * Wraps a disposable item so each access runs under a lock and returns a caller-given default once
 * the wrapper is disposed. Dispose sets the flag and disposes the item inside that same lock, so
 * no mapping can start on a disposed item. The static helpers build wrappers and adapt wrapped
 * observables and observers. After disposal they fall back to an empty observable or a no-op
 * observer.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;

namespace Valvirel.Library.Extensions
{
    public class DisposeSafe<T> : IDisposeSafe<T> where T : IDisposable
    {
        private readonly T _item;

        private bool _isDisposed;
        private readonly object _lock = new object();

        public DisposeSafe(T item)
        {
            _item = item;
        }

        public U PerformSafe<U>(Func<T, U> fnMap, U defaultVal = default(U))
        {
            return _PerformSafe<U>(fnMap, defaultVal);
        }

        public virtual void Dispose()
        {
            _PerformSafe(_ =>
            {
                // The flag is set before the item is disposed, so later calls return their
                // default. A second Dispose finds the flag set and does nothing.
                _isDisposed = true;
                _item.Dispose();

                return Unit.Instance;
            }, null);
        }

        private U _PerformSafe<U>(Func<T, U> fnMap, U defaultVal)
        {
            // This unlocked check skips the lock once disposed. The check is repeated under the
            // lock because Dispose may run between the two.
            if (_isDisposed)
                return defaultVal;

            lock (_lock)
                return _isDisposed
                    ? defaultVal
                    : fnMap(_item);
        }
    }

    public static class DisposeSafe
    {
        public static DisposeSafe<T> Create<T>(T item) where T : IDisposable => new DisposeSafe<T>(item);

        public static DisposeSafe<CancellationTokenSource> CreateCancellationTokenSource() =>
            new DisposeSafe<CancellationTokenSource>(new CancellationTokenSource());

        public static DisposeSafeSubject<T> CreateSubject<T>() => new DisposeSafeSubject<T>();

        public static IObservable<Unit> ToObsUnit<T>(this IDisposeSafe<IObservable<T>> obs, bool withInitialValue) =>
            obs.SafeObservable().ToObsUnit(withInitialValue);

        /// <summary>
        /// A disposed wrapper yields null here, so subscribers get an empty sequence instead.
        /// </summary>
        public static IObservable<T> SafeObservable<T>(this IDisposeSafe<IObservable<T>> obs) =>
            obs.PerformSafe(x => x) ?? Observable.Empty<T>();

        public static IObserver<T> SafeObserver<T>(this IDisposeSafe<IObserver<T>> obs) =>
            obs.PerformSafe(x => x) ?? Observer.Create<T>(_ => { });

        public static void SafeOnNext<T>(this IDisposeSafe<IObserver<T>> obs, T item) =>
            obs.PerformSafeAction(x => x.OnNext(item));

        public static void PerformSafeAction<T>(this IDisposeSafe<T> disposeSafe, Action<T> fnMap) =>
            disposeSafe.PerformSafe(a =>
            {
                fnMap(a);
                return Unit.Instance;
            });

        /// <summary>
        /// Wrapping the result in a nullable lets a disposed wrapper return null rather than a
        /// zero-valued struct.
        /// </summary>
        public static U? PerformSafeStruct<T, U>(this IDisposeSafe<T> disposeSafe, Func<T, U> fnMap)
            where U : struct =>
            disposeSafe.PerformSafe(a => fnMap(a).AsNullable());

        public static void TickUnit(this IDisposeSafe<IObserver<Unit>> subject) => subject.SafeOnNext(Unit.Instance);
    }
}
