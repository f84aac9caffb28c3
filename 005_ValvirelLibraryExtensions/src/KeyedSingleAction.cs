/*
 * Runs an action at most once per key. Perform checks the immutable key set without locking, then
 * checks again under the lock, records the key and runs the action while still holding the lock.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public class KeyedSingleAction<TKey> where TKey : IEquatable<TKey>
    {
        private readonly object _lock = new();

        private ImmutableHashSet<TKey> _mapRaisedKeys = ImmutableHashSet<TKey>.Empty;

        public void Perform(TKey key, Action action)
        {
            if (this._mapRaisedKeys.Contains(key))
            {
                return;
            }

            lock (this._lock)
            {
                if (this._mapRaisedKeys.Contains(key))
                {
                    return;
                }

                // The key is recorded before action runs, so if the action throws, that key is
                // never tried again.
                this._mapRaisedKeys = this._mapRaisedKeys.Add(key);
                action();
            }
        }
    }
}
