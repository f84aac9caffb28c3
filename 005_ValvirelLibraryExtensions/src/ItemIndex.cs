/*
 * Pairs an item with its integer index in an immutable object. It has a static Create helper,
 * tuple-style deconstruction, and Map extensions that transform the item while carrying the index
 * across unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static class ItemIndex
    {
        public static ItemIndex<T> Create<T>(T item, int index)
        {
            return new ItemIndex<T>(item, index);
        }
    }

    public class ItemIndex<T>
    {
        public ItemIndex(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; }
        public int Index { get; }

        /// <summary>
        /// Lets callers write var (item, index) = itemIndex; to unpack both values.
        /// </summary>
        public void Deconstruct(out T item, out int index)
        {
            item = Item;
            index = Index;
        }
    }

    public static class ItemIndexExtensions
    {
        /// <summary>
        /// This is lazy, like Select: fnMap runs for each element only when the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<ItemIndex<U>> Map<T, U>(this IEnumerable<ItemIndex<T>> itemIndexs, Func<T, U> fnMap)
        {
            return itemIndexs.Select(x => x.Map(fnMap));
        }

        public static ItemIndex<U> Map<T, U>(this ItemIndex<T> itemIndex, Func<T, U> fnMap)
        {
            return ItemIndex.Create(fnMap(itemIndex.Item), itemIndex.Index);
        }
    }
}
