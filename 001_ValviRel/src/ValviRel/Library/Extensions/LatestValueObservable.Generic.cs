/*
 * Keeps a current value and pushes changes to any number of observers through one subject. Reads
 * for subscription and all updates lock on that same subject, so an update and its notification
 * are never interleaved with another update. Every update stores the new value. Observers and the
 * change callback are only notified when the comparer reports a difference; with no comparer,
 * every update counts as a change. Dispose ends the subject, and the wrapped observables stop
 * calling back after that.
 */
using System;
using System.Reactive.Subjects;

namespace Valvirel.Library.Extensions
{
    public class LatestValueObservable<T> : IDisposable
    {
        private readonly Func<T, T, bool> _fnItemsAreSame;
        private readonly Action<T> _fnOnChange;
        /// <summary>
        /// This subject is the source for every observable handed out, and it is also the lock
        /// object for this class.
        /// </summary>
        private readonly DisposeSafeSubject<T> _subject = DisposeSafe.CreateSubject<T>();

        public LatestValueObservable(
            T intialValue,
            Func<T, T, bool> fnItemsAreSame,
            Action<T> fnOnChange
        )
        {
            _fnItemsAreSame = fnItemsAreSame;
            _fnOnChange = fnOnChange;
            LatestValue = intialValue;
        }

        public T LatestValue { get; private set; }

        public IObservable<T> GetObservable(bool withInitialValue = false, Func<IObservable<T>, IObservable<T>> fnPerformTransform = null)
        {
            lock (_subject)
            {
                // We wrap access in a DisposeSafeObservable so it can't call back to the Observer after we have already
                // been disposed.
                IObservable<T> baseObservable = _subject.SafeObservable();

                // The transform is applied before the initial value is attached, so the initial
                // value does not pass through the transform. LatestValue is passed as a lambda
                // rather than as a value.
                var transformedObservable = fnPerformTransform?.Invoke(baseObservable)
                    ?? baseObservable;

                return withInitialValue
                    ? transformedObservable.WithInitialValue(() => LatestValue)
                    : transformedObservable;
            }
        }

        // Takes the current value, applies the conversion function
        public bool UpdateFromExisting(Func<T, T> fnUpdateFromExisting)
        {
            return _Update(fnUpdateFromExisting);
        }

        // Converts the observable to a new value of the same type
        public bool Update(T value)
        {
            return _Update(x => value);
        }

        private bool _Update(Func<T, T> fnUpdateFromExisting)
        {
            lock (_subject)
            {
                var existingValue = LatestValue;

                // The update function runs while the lock is held, so it must not call back into
                // this object from another thread and wait on it.
                var newValue = fnUpdateFromExisting.Invoke(existingValue);
                LatestValue = newValue;

                // With struct equality, updating 5 to 5 stores 5, notifies no one and returns
                // false. Updating 5 to 6 publishes 6 and returns true.
                var hasChanged = _fnItemsAreSame == null || !_fnItemsAreSame.Invoke(existingValue, newValue);

                if (hasChanged)
                {
                    // Observers are notified before the change callback runs, both while the lock
                    // is still held.
                    _subject.SafeOnNext(newValue);
                    _fnOnChange?.Invoke(newValue);
                }

                return hasChanged;
            }
        }

        public void Dispose()
        {
            _subject.Dispose();
        }
    }
}
