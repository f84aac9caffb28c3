/*
 * Wraps one value in a mutable holder, and hands out random GUIDs by index from a lazily grown
 * list, so reading the same index on one generator returns the same Guid each time.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public static class ItemWrapper
    {
        /// <summary>
        /// Returns the same kind of wrapper as Create, seen only through the read interface.
        /// </summary>
        public static IReadItemWrapper<T> CreateAsRead<T>(T item)
        {
            return ItemWrapper.Create(item);
        }

        public static ItemWrapper<T> Create<T>(T item)
        {
            return new ItemWrapper<T>(item);
        }
    }

    public class ItemWrapper<T> : IReadItemWrapper<T>
    {
        public ItemWrapper(T item)
        {
            Item = item;
        }

        public T Item { get; set; }
    }

    public class CachedGuidGenerator
    {
        private readonly object _lock = new object();

        private ImmutableList<Guid> _guids = ImmutableList<Guid>.Empty;

        public Guid this[int index]
        {
            get
            {
                _BuildGuidsToIndex(index);
                return _guids[index];
            }
        }

        /// <summary>
        /// Negative start or non-positive count gives an empty list; Range(2, 3) grows the list to
        /// index 4 and returns entries 2 to 4.
        /// </summary>
        public ImmutableList<Guid> Range(int startIndex, int count)
        {
            if (startIndex < 0 || count <= 0)
            {
                return ImmutableList<Guid>.Empty;
            }
            
            var endIndex = startIndex + count - 1;
            _BuildGuidsToIndex(endIndex);
            return _guids.GetRange(startIndex, count);
        }

        /// <summary>
        /// The count check outside the lock skips locking when nothing is missing; the loop checks
        /// again under the lock because another caller may have grown the list meanwhile.
        /// </summary>
        private void _BuildGuidsToIndex(int index)
        {
            if (_guids.Count > index)
            {
                return;
            }

            lock (_lock)
            {
                while (_guids.Count <= index)
                {
                    _guids = _guids.Add(Guid.NewGuid());
                }
            }
        }
    }
}
