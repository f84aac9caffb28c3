/*
 * Wraps an ObservableCollection of disposable items so that replacing or removing an item through
 * the wrapper disposes the outgoing one, while adding or inserting only stores it. The extension
 * method wraps the same collection instance, so every change made through the wrapper shows up in
 * the original and raises its usual change notifications.
 */
using System;
using System.Collections.ObjectModel;
using Serilog;

namespace valviRel.UI.PatientThread
{
    public class DisposeHandlingWrapper<T> where T : IDisposable
    {
        private readonly ObservableCollection<T> _collection;

        public DisposeHandlingWrapper(ObservableCollection<T> collection)
        {
            _collection = collection;
        }

        public int Count => _collection.Count;

        public T this[int index]
        {
            get => _collection[index];
            set
            {
                // The old item is disposed before the slot is overwritten, so assigning the
                // instance already held there would leave a disposed item in the collection.
                _collection[index].Dispose();
                _collection[index] = value;
            }
        }

        public void Add(T item)
        {
            _collection.Add(item);
        }

        public void Insert(int nx, T item)
        {
            _collection.Insert(nx, item);
        }

        public void Remove(T item)
        {
            // Only an item that was actually found and removed is disposed; otherwise the failure
            // is logged and the item is left as it was.
            if (_collection.Remove(item))
            {
                item.Dispose();
            }
            else
            {
                Log.Error("ObservableCollection: Could not remove item from collection. Type: {type}", typeof(T).FullName);
            }
        }

        public void RemoveAt(int index)
        {
            _collection[index].Dispose();
            _collection.RemoveAt(index);
        }
    }

    public static class DisposableViewModelListExtensions
    {
        public static DisposeHandlingWrapper<T> AsDisposeHandlingWrapper<T>(this ObservableCollection<T> oc)
            where T :IDisposable
        {
            return  new DisposeHandlingWrapper<T>(oc);
        }
    }
}
