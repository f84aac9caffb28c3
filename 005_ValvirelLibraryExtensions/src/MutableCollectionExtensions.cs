/*
 * Adds small helpers for mutable collections. Any overloads test Count or Length directly, and
 * queue helpers drain items. Safe stack and list accessors return null instead of throwing when
 * the collection is empty. There are also index-aware ToList and ToArray projections and an
 * AddRange for any ICollection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static class MutableCollectionExtensions
    {
        /// <summary>
        /// These overloads are more specific than Enumerable.Any, so the compiler picks them for
        /// these types and reads the count instead of starting an enumeration.
        /// </summary>
        public static bool Any<T>(this List<T> list)
        {
            return list.Count > 0;
        }

        public static bool Any<T>(this T[] array)
        {
            return array.Length > 0;
        }

        public static bool Any<T>(this Stack<T> stack)
        {
            return stack.Count > 0;
        }

        public static bool Any<T>(this Queue<T> queue)
        {
            return queue.Count > 0;
        }

        public static Queue<T> ToQueue<T>(this IEnumerable<T> items)
        {
            return new Queue<T>(items);
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is dequeued until it is enumerated, and each item
        /// leaves the queue as it is yielded. For example, 5 queued items with a limit of 3 yield 3
        /// and leave 2. A limit of zero or below yields nothing.
        /// </summary>
        public static IEnumerable<T> DequeueUpTo<T>(this Queue<T> queue, int limit)
        {
            for (var i = 0; i < limit; i++)
            {
                if (queue.Count == 0)
                {
                    yield break;
                }
                
                yield return queue.Dequeue();
            }
        }
        
        /// <summary>
        /// ConcurrentQueue has no overload above, so Any here is Enumerable.Any. The loop keeps
        /// going until the queue is seen empty, so items added by other threads while it drains are
        /// also collected. If another thread takes the item first, TryDequeue fails and the loop
        /// checks again.
        /// </summary>
        public static ImmutableList<T> DequeueAll<T>(this ConcurrentQueue<T> queue)
        {
            var builder = ImmutableList.CreateBuilder<T>();
            while (queue.Any())
            {
                if (queue.TryDequeue(out var item))
                {
                    builder.Add(item);
                }
            }

            return builder.ToImmutable();
        }

        /// <summary>
        /// The class constraint allows returning null for an empty list, so a null result cannot be
        /// told apart from a stored null last element.
        /// </summary>
        public static T RemoveLast<T>(this IList<T> items) where T : class
        {
            if (items.Count == 0)
            {
                return null;
            }

            var lastIndex = items.Count - 1;
            var last = items[lastIndex];
            items.RemoveAt(lastIndex);
            return last;
        }

        /// <summary>
        /// Returns null where Stack.Peek would throw on an empty stack. The stack is left
        /// unchanged.
        /// </summary>
        public static T PeekSafe<T>(this Stack<T> stack) where T : class
        {
            if (stack.Any() == false)
            {
                return null;
            }

            return stack.Peek();
        }
        
        /// <summary>
        /// Returns null where Stack.Pop would throw on an empty stack.
        /// </summary>
        public static T PopSafe<T>(this Stack<T> stack) where T : class
        {
            if (stack.Any() == false)
            {
                return null;
            }

            return stack.Pop();
        }

        /// <summary>
        /// The int passed to fnSelect is the element's zero-based position, as given by Select.
        /// </summary>
        public static List<TOut> ToList<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, int, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToList();
        }

        public static List<TOut> ToList<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToList();
        }

        public static TOut[] ToArray<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, int, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToArray();
        }
        
        public static TOut[] ToArray<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToArray();
        }

        /// <summary>
        /// Calls Add once for each item, in enumeration order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
