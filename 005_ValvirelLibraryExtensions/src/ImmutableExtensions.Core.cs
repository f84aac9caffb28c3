/*
 * Extension methods that project, flatten, filter, combine and query the immutable list, array,
 * hash set and dictionary types, and plain sequences. Synchronous versions chain LINQ Select,
 * SelectMany or Where into the library's ToImmutable conversions. Async versions fill a builder
 * inside a foreach and await each selector before starting the next, so items are handled one at a
 * time and in input order. Array builders are finished through ToImmutableOptimized, which skips a
 * copy when the builder is exactly full. Many overloads only adapt their arguments and forward to
 * a sibling here, for example by wrapping a selector's result with AsEnumerable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public static partial class ImmutableExtensions
    {
        /// <summary>
        /// The selector also gets each item's zero-based position, so for ["a","b"] it is called
        /// with ("a",0) and then ("b",1).
        /// </summary>
        public static ImmutableList<TOut> ToImmutableList<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, int, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToImmutableList();
        }

        public static ImmutableList<TOut> ToImmutableList<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToImmutableList();
        }

        public static ImmutableArray<TOut> ToImmutableArray<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, int, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToImmutableArray();
        }

        public static ImmutableArray<TOut> ToImmutableArray<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToImmutableArray();
        }

        /// <summary>
        /// Selectors run one after another, never at the same time. If any awaited task faults, its
        /// exception ends the loop and no partial list is returned.
        /// </summary>
        public static async Task<ImmutableList<TOut>> ToImmutableListAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<TOut>> fnSelect)
        {
            var list = ImmutableList.CreateBuilder<TOut>();

            foreach (var item in items)
            {
                var itemOut = await fnSelect(item);
                list.Add(itemOut);
            }

            return list.ToImmutable();
        }

        /// <summary>
        /// The builder starts at its default capacity, so the copy-free path in
        /// ToImmutableOptimized is taken only when the final count happens to equal the capacity
        /// the builder grew to.
        /// </summary>
        public static async Task<ImmutableArray<TOut>> ToImmutableArrayAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<TOut>> fnSelect)
        {
            var list = ImmutableArray.CreateBuilder<TOut>();

            foreach (var item in items)
            {
                var itemOut = await fnSelect(item);
                list.Add(itemOut);
            }

            return list.ToImmutableOptimized();
        }

        /// <summary>
        /// The index comes from pairing each item with its position before the loop, so it counts
        /// items in enumeration order starting at 0.
        /// </summary>
        public static async Task<ImmutableArray<TOut>> ToImmutableArrayAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, int, Task<TOut>> fnSelectIndexed)
        {
            var list = ImmutableArray.CreateBuilder<TOut>();

            foreach (var (item, i) in items.Select((item, i) => (item, i)))
            {
                var itemOut = await fnSelectIndexed(item, i);
                list.Add(itemOut);
            }

            return list.ToImmutableOptimized();
        }

        /// <summary>
        /// The lambda turns each ImmutableList result into an IEnumerable so the call binds to the
        /// IEnumerable-selector overload below, which does the flattening.
        /// </summary>
        public static Task<ImmutableList<TOut>> ToImmutableListManyAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<ImmutableList<TOut>>> fnSelectImmutable)
        {
            return items.ToImmutableListManyAsync(async x => (await fnSelectImmutable(x)).AsEnumerable());
        }

        /// <summary>
        /// With an IEnumerable receiver this forwards to the IEnumerable-selector overload. For a
        /// receiver known to be an ICollection, the more specific ICollection overload below is
        /// chosen instead.
        /// </summary>
        public static Task<ImmutableArray<TOut>> ToImmutableArrayManyAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<ImmutableArray<TOut>>> fnSelectImmutable)
        {
            return items.ToImmutableArrayManyAsync(async x => (await fnSelectImmutable(x)).AsEnumerable());
        }

        /// <summary>
        /// Forwards to the IEnumerable-selector hash set overload, so values that repeat across
        /// results are merged.
        /// </summary>
        public static Task<ImmutableHashSet<TOut>> ToImmutableHashSetManyAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<ImmutableArray<TOut>>> fnSelectImmutable)
        {
            return items.ToImmutableHashSetManyAsync(async x => (await fnSelectImmutable(x)).AsEnumerable());
        }

        /// <summary>
        /// Count 0 returns Empty without calling the selector. Count 1 returns the selector's array
        /// as it is, with no builder and no copy. Larger counts fall back to the general
        /// IEnumerable path.
        /// </summary>
        public static async Task<ImmutableArray<TOut>> ToImmutableArrayManyAsync<TIn, TOut>(this ICollection<TIn> items,
            Func<TIn, Task<ImmutableArray<TOut>>> fnSelectImmutable)
        {
            switch (items.Count)
            {
                case 0:
                    return ImmutableArray<TOut>.Empty;
                case 1:
                    return await fnSelectImmutable(items.First());
                default:
                    // AsEnumerable and the IEnumerable-returning lambda make this bind to the
                    // IEnumerable overload rather than back to this method.
                    return await items.AsEnumerable().ToImmutableArrayManyAsync(async x => (await fnSelectImmutable(x)).AsEnumerable());
            }
        }

        /// <summary>
        /// Each selector result is appended whole and in order, so results [1,2] and [3] give
        /// [1,2,3].
        /// </summary>
        public static async Task<ImmutableList<TOut>> ToImmutableListManyAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<IEnumerable<TOut>>> fnSelect)
        {
            var list = ImmutableList.CreateBuilder<TOut>();

            foreach (var item in items)
            {
                var itemOut = await fnSelect(item);
                list.AddRange(itemOut);
            }

            return list.ToImmutable();
        }

        public static async Task<ImmutableArray<TOut>> ToImmutableArrayManyAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<IEnumerable<TOut>>> fnSelect)
        {
            var list = ImmutableArray.CreateBuilder<TOut>();

            foreach (var item in items)
            {
                var itemOut = await fnSelect(item);
                list.AddRange(itemOut);
            }

            return list.ToImmutableOptimized();
        }

        /// <summary>
        /// The builder uses the default equality comparer, so results [1,2] and [2,3] give the set
        /// {1,2,3}.
        /// </summary>
        public static async Task<ImmutableHashSet<TOut>> ToImmutableHashSetManyAsync<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, Task<IEnumerable<TOut>>> fnSelect)
        {
            
            var set = ImmutableHashSet.CreateBuilder<TOut>();

            foreach (var item in items)
            {
                var itemOut = await fnSelect(item);
                set.AddRange(itemOut);
            }

            return set.ToImmutable();
        }
        
        /// <summary>
        /// For each item the value task is awaited before the key selector runs. The builder's Add
        /// throws when a key repeats with a different value, and the exception ends the whole call.
        /// </summary>
        public static async Task<ImmutableDictionary<TKey, TValue>>
            ToImmutableDictionaryAsync<T, TKey, TValue>(
                this IEnumerable<T> items,
                Func<T, TKey> fnKeySelect,
                Func<T, Task<TValue>> fnValueSelect)
        {
            var dict = ImmutableDictionary.CreateBuilder<TKey, TValue>();

            foreach (var item in items)
            {
                var itemOut = await fnValueSelect(item);
                dict.Add(fnKeySelect(item), itemOut);
            }

            return dict.ToImmutable();
        }
        
        /// <summary>
        /// The dictionaries are merged in input order through the builder's AddRange, which adds
        /// pair by pair, so a key that appears in two results with different values throws.
        /// </summary>
        public static async Task<ImmutableDictionary<TKey, TValue>>
            ToImmutableDictionaryManyAsync<T, TKey, TValue>(
                this IEnumerable<T> items,
                Func<T, Task<ImmutableDictionary<TKey, TValue>>> fnSelect)
        {
            var dict = ImmutableDictionary.CreateBuilder<TKey, TValue>();

            foreach (var item in items)
            {
                var itemOut = await fnSelect(item);
                dict.AddRange(itemOut);
            }

            return dict.ToImmutable();
        }

        public static ImmutableList<T> ToImmutableListMany<T>(
            this IEnumerable<IEnumerable<T>> items)
        {
            return items.SelectMany(x => x).ToImmutableList();
        }

        public static ImmutableList<TOut> ToImmutableListMany<TIn, TOut>(
            this IEnumerable<TIn> items,
            Func<TIn, IEnumerable<TOut>> fnSelect)
        {
            return items.SelectMany(fnSelect).ToImmutableList();
        }

        public static ImmutableArray<T> ToImmutableArrayMany<T>(
            this IEnumerable<IEnumerable<T>> items)
        {
            return items.SelectMany(x => x).ToImmutableArray();
        }

        public static ImmutableArray<TOut> ToImmutableArrayMany<TIn, TOut>(
            this IEnumerable<TIn> items,
            Func<TIn, IEnumerable<TOut>> fnSelect)
        {
            return items.SelectMany(fnSelect).ToImmutableArray();
        }

        /// <summary>
        /// SelectMany here receives the results as IEnumerable through the lambda, and the
        /// flattened items keep input order.
        /// </summary>
        public static ImmutableArray<TOut> ToImmutableArrayMany<TIn, TOut>(
            this ImmutableArray<TIn> items,
            Func<TIn, ImmutableArray<TOut>> fnSelect)
        {
            return items.SelectMany(x => fnSelect(x)).ToImmutableArray();
        }

        public static ImmutableList<T> FilterToImmutableList<T>(this IEnumerable<T> items, Func<T, bool> fnSelect)
        {
            return items.Where(fnSelect).ToImmutableList();
        }

        /// <summary>
        /// The class and struct versions can share a name because T? means T for the class version
        /// but Nullable&lt;T&gt; for the struct version, so their parameter types differ.
        /// </summary>
        public static ImmutableList<T> FilterNotNullImmutableList<T>(this IEnumerable<T?> items)
            where T : class
        {
            return items.WhereNotNull().ToImmutableList();
        }

        public static ImmutableList<T> FilterNotNullImmutableList<T>(this IEnumerable<T?> items)
            where T : struct
        {
            return items.WhereNotNull().ToImmutableList();
        }

        public static ImmutableHashSet<T> FilterNotNullImmutableHashSet<T>(this IEnumerable<T?> items)
            where T : struct
        {
            return items.WhereNotNull().ToImmutableHashSet();
        }

        public static ImmutableArray<T> FilterToImmutableArray<T>(this IEnumerable<T> items, Func<T, bool> fnSelect)
        {
            return items.Where(fnSelect).ToImmutableArray();
        }

        /// <summary>
        /// The tasks are awaited in sequence order, so a task that has already started still waits
        /// for the ones ahead of it. The predicate sees each result as soon as it is awaited, and
        /// the first faulted task ends the call.
        /// </summary>
        public static async Task<ImmutableArray<T>> FilterToImmutableArrayAsync<T>(
            this IEnumerable<Task<T>> items,
            Func<T, bool> predicate)
        {
            var list = ImmutableArray.CreateBuilder<T>();

            foreach (var item in items)
            {
                var itemOut = await item;
                if (predicate(itemOut))
                {
                    list.Add(itemOut);
                }
            }

            return list.ToImmutableOptimized();
        }

        public static ImmutableArray<T> FilterNotNullImmutableArray<T>(this IEnumerable<T?> items)
            where T : class
        {
            return items.WhereNotNull().ToImmutableArray();
        }

        public static ImmutableArray<T> FilterNotNullImmutableArray<T>(this IEnumerable<T?> items)
            where T : struct
        {
            return items.WhereNotNull().ToImmutableArray();
        }

        /// <summary>
        /// Null task references are removed by WhereNotNull before awaiting. A task whose result
        /// has no value is then skipped, and the remaining values are unwrapped.
        /// </summary>
        public static async Task<ImmutableArray<T>> FilterNotNullToImmutableArrayAsync<T>(
            this IEnumerable<Task<T?>> items)
            where T : struct
        {
            var list = ImmutableArray.CreateBuilder<T>();

            foreach (var item in items.WhereNotNull())
            {
                var itemOut = await item;
                if (itemOut.HasValue)
                {
                    list.Add(itemOut.Value);
                }
            }

            return list.ToImmutableOptimized();
        }

        public static ImmutableHashSet<TOut> ToImmutableHashSet<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, TOut> fnSelect)
        {
            return items.Select(fnSelect).ToImmutableHashSet();
        }

        /// <summary>
        /// The IEquatable&lt;T&gt; constraint only limits which types may call this. The set is
        /// built exactly as ToImmutableHashSet builds it.
        /// </summary>
        public static ImmutableHashSet<T> ToImmutableHashSetSafe<T>(this IEnumerable<T> items)
            where T : IEquatable<T>
        {
            return items.ToImmutableHashSet();
        }

        /// <summary>
        /// Same lookup as Contains. The constraint stops a type without its own equality from
        /// compiling here.
        /// </summary>
        public static bool ContainsSafe<T>(this ImmutableHashSet<T> set, T item)
            where T : IEquatable<T>
        {
            return set.Contains(item);
        }

        public static bool ContainsKeySafe<T, TVal>(this ImmutableDictionary<T, TVal> map, T key)
            where T : IEquatable<T>
        {
            // NOTE: for some reason, ContainsKey on dictionary doesn't actually break even if T is not IEquatable<T>
            return map.ContainsKey(key);
        }

        /// <summary>
        /// Lazy: nothing is read until enumeration. It then yields from the last index down to 0
        /// and yields nothing for an empty list.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> ReverseIterate<T>(this ImmutableList<T> list)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                yield return list[i];
            }
        }

        public static System.Collections.Generic.IEnumerable<T> ReverseIterate<T>(this ImmutableArray<T> array)
        {
            for (var i = array.Length - 1; i >= 0; i--)
            {
                yield return array[i];
            }
        }

        /// <summary>
        /// An index at or past Length returns the original array plus Empty, and an index of 0 or
        /// less returns Empty plus the original, neither making a copy. Otherwise both halves are
        /// copied; for length 5 and index 2 the result is ([0,1], [2,3,4]).
        /// </summary>
        public static (ImmutableArray<T> Next, ImmutableArray<T> Remaining) SplitAt<T>(this ImmutableArray<T> list, int index)
        {
            return index < list.Length
                ? index > 0
                    ? (list.Take(index).ToImmutableArray(), list.Skip(index).ToImmutableArray())
                    : (ImmutableArray<T>.Empty, list)
                : (list, ImmutableArray<T>.Empty);
        }

        /// <summary>
        /// SplitAt(1) on an empty array yields (Empty, Empty), so Next is null. The class
        /// constraint keeps that null apart from a real first element. For a single item, SplitAt
        /// returns (the array, Empty).
        /// </summary>
        public static (T Next, ImmutableArray<T> Remaining) Head<T>(this ImmutableArray<T> list)
            where T : class
        {
            var (nextArray, remainingArray) = list.SplitAt(1);
            return (nextArray.SingleOrDefault(), remainingArray);
        }

        /// <summary>
        /// Combines the items with the specified items to return a new list.
        /// </summary>
        public static ImmutableList<T> AddRange<T>(this ImmutableList<T> list, params T[] addItems)
        {
            // The instance AddRange(IEnumerable) is chosen over this extension, so the call does
            // not recurse.
            return list.AddRange(addItems.AsEnumerable());
        }

        /// <summary>
        /// Combines the items with the specified items to return a new list.
        /// </summary>
        public static ImmutableArray<T> AddRange<T>(this ImmutableArray<T> list, params T[] addItems)
        {
            return list.AddRange(addItems.AsEnumerable());
        }

        /// <summary>
        /// Combines the items with the specified non-null values to return a new list.
        /// </summary>
        public static ImmutableList<T> AddIfNotNull<T>(this ImmutableList<T> list, T addItem)
            where T : class
        {
            return addItem == null
                ? list
                : list.Add(addItem);
        }

        /// <summary>
        /// Combines the items with the specified non-null values to return a new list.
        /// </summary>
        public static ImmutableList<T> AddIfNotNull<T>(this ImmutableList<T> list, params T[] addItems)
            where T : class
        {
            // WhereNotNull filters the params array before the append, so AddIfNotNull(list, a,
            // null, b) adds only a and b.
            return list.AddRange(addItems.WhereNotNull());
        }

        /// <summary>
        /// Combines the items with the specified non-null values to return a new list.
        /// </summary>
        public static ImmutableArray<T> AddIfNotNull<T>(this ImmutableArray<T> list, T addItem)
            where T : class
        {
            return addItem == null
                ? list
                : list.Add(addItem);
        }

        /// <summary>
        /// Combines the items with the specified non-null values to return a new list.
        /// </summary>
        public static ImmutableArray<T> AddIfNotNull<T>(this ImmutableArray<T> list, params T[] addItems)
            where T : class
        {
            return list.AddRange(addItems.WhereNotNull());
        }

        public static ImmutableList<T> RemoveRange<T>(this ImmutableList<T> list, params T[] removeItems)
        {
            return list.RemoveRange(removeItems.AsEnumerable());
        }

        public static ImmutableHashSet<T> AddRange<T>(this ImmutableHashSet<T> set,
            params T[] addItems)
        {
            // ImmutableHashSet has no instance AddRange, so this binds to the IEnumerable
            // extension below.
            return set.AddRange(addItems.AsEnumerable());
        }

        public static ImmutableHashSet<T> AddRange<T>(this ImmutableHashSet<T> set,
            IEnumerable<T> addItems)
        {
            // Each item goes in through Add, one new set per step. Items already present leave the
            // set unchanged.
            return addItems.Aggregate(set, (agg, x) => agg.Add(x));
        }

        public static ImmutableHashSet<T> CombineSets<T>(
            this IEnumerable<ImmutableHashSet<T>> sets)
        {
            // The method group resolves to the IEnumerable AddRange, folding every set into one
            // that starts empty with the default comparer. No sets gives an empty set.
            return sets.Aggregate(ImmutableHashSet<T>.Empty, ImmutableExtensions.AddRange<T>);
        }

        public static ImmutableList<T> CombineSafe<T>(this ImmutableList<T> list,
            ImmutableList<T>? other)
        {
            // An extension method can be called on a null receiver, so both sides fall back to an
            // empty list before the append.
            var safeList = list ?? ImmutableList.Create<T>();
            var safeOther = other ?? ImmutableList.Create<T>();

            return safeList.AddRange(safeOther);
        }

        public static ImmutableArray<T> CombineSafe<T>(this ImmutableArray<T>? array,
            ImmutableArray<T>? other)
        {
            // Either side being null counts as empty, so null combined with null gives Empty.
            return (array ?? ImmutableArray<T>.Empty).AddRange(other ?? ImmutableArray<T>.Empty);
        }

        public static ImmutableArray<T> CombineSafe<T>(this ImmutableArray<T> array,
            ImmutableArray<T>? other)
        {
            return array.AddRange(other ?? ImmutableArray<T>.Empty);
        }

        public static ImmutableArray<T> CombineSafe<T>(this ImmutableArray<T> array, ImmutableArray<T> other)
        {
            return array.AddRange(other);
        }

        public static bool Any<T>(this IImmutableList<T> items)
        {
            return items.Count > 0;
        }

        public static bool None<T>(this IImmutableList<T> items)
        {
            return items.Count == 0;
        }

        [Obsolete("Should use Length on array instead")]
        public static int Count<T>(this ImmutableArray<T> items)
        {
            return items.Length;
        }

        public static bool None<T>(this ImmutableArray<T> items)
        {
            return items.Length == 0;
        }

        public static bool Any<T>(this ImmutableList<T> items, Predicate<T> fnPredicate)
        {
            // Exists stops at the first match, and the Count check makes an empty list return
            // false without calling the predicate.
            return items.Count > 0 && items.Exists(fnPredicate);
        }

        public static bool Any<T>(this ImmutableHashSet<T> items)
        {
            return items.Count > 0;
        }

        public static bool None<T>(this ImmutableHashSet<T> items)
        {
            return items.Count == 0;
        }

        public static bool Any<TKey, TValue>(this ImmutableDictionary<TKey, TValue> items)
        {
            return items.Count > 0;
        }

        public static bool None<TKey, TValue>(this ImmutableDictionary<TKey, TValue> items)
        {
            return items.Count == 0;
        }

        public static T First<T>(this IImmutableList<T> items)
        {
            return items[0];
        }

        /// <summary>
        /// Any and First bind to the IImmutableList overloads here, giving a Count check and an
        /// indexer read. For a value type T an empty list returns default(T), such as 0, which the
        /// Struct variants below avoid by returning null.
        /// </summary>
        public static T? FirstOrDefault<T>(this IImmutableList<T> items)
        {
            return items.Any() ? items.First() : default;
        }

        public static T Last<T>(this IImmutableList<T> items)
        {
            return items[items.Count - 1];
        }

        public static T? LastOrDefault<T>(this IImmutableList<T> items)
        {
            return items.Any() ? items.Last() : default;
        }

        public static T? FirstOrDefaultStruct<T>(this IImmutableList<T> items)
            where T : struct
        {
            return items.Any() ? items.First().AsNullable() : default;
        }

        public static T? SingleOrDefaultStruct<T>(this IImmutableList<T> items)
            where T : struct
        {
            // Single still throws when the list has more than one item. Only an empty list gives
            // null.
            return items.Any() ? items.Single().AsNullable() : default;
        }

        public static T? LastOrDefaultStruct<T>(this IImmutableList<T> items)
            where T : struct
        {
            return items.Any() ? items.Last().AsNullable() : default;
        }

        public static T? FirstOrDefaultStruct<T>(this IEnumerable<T> items, Func<T, bool> fnPredicate)
            where T : struct
        {
            return items.Where(fnPredicate).FirstOrDefaultStruct();
        }

        public static T? FirstOrDefaultStruct<T>(this IEnumerable<T> items)
            where T : struct
        {
            // Each item is wrapped as a nullable first, so an empty sequence gives null rather
            // than default(T).
            return items.Select(x => x.AsNullable()).FirstOrDefault();
        }

        public static T? SingleOrDefaultStruct<T>(this IEnumerable<T> items, Func<T, bool> fnPredicate)
            where T : struct
        {
            return items.Where(fnPredicate).SingleOrDefaultStruct();
        }

        public static T? SingleOrDefaultStruct<T>(this IEnumerable<T> items)
            where T : struct
        {
            return items.Select(x => x.AsNullable()).SingleOrDefault();
        }

        public static T SingleOrDefaultSafe<T>(this IEnumerable<T> items, Func<T, bool> fnPredicate)
            where T : class
        {
            // SingleOrDefault on its own throws when more than one item matches. The call runs
            // inside PerformSafe.PerformNoLog.
            return PerformSafe.PerformNoLog(() => items.SingleOrDefault(fnPredicate));
        }

        public static T? SingleOrDefaultStructSafe<T>(this IEnumerable<T> items, Func<T, bool> fnPredicate)
            where T : struct
        {
            return PerformSafe.PerformNoLogStruct(() => items.SingleOrDefaultStruct(fnPredicate));
        }

        public static T? LastOrDefaultStruct<T>(this IEnumerable<T> items)
            where T : struct
        {
            return items.Select(x => x.AsNullable()).LastOrDefault();
        }

        public static T? IndexOrDefault<T>(this IImmutableList<T> items, int index)
        {
            // Returns default once index reaches Count; for Count 3, index 3 gives default.
            return items.Count > index ? items[index] : default;
        }

        public static bool SequenceEqual<T>(this IImmutableList<T> items, IImmutableList<T> other)
        {
            // A difference in length returns false before any element is compared.
            return items.Count == other.Count && items.AsEnumerable().SequenceEqual(other);
        }

        public static bool SequenceEqual<T>(this ImmutableArray<T> items, ImmutableArray<T> other)
        {
            return items.Length == other.Length && items.AsEnumerable().SequenceEqual(other);
        }

        public static bool SequenceEqual<T>(this ImmutableArray<T>? items, ImmutableArray<T>? other)
        {
            // Two nulls count as equal, and exactly one null counts as not equal. Only when both
            // have values are the elements compared.
            return items.HasValue && other.HasValue
                ? items.Value.Length == other.Value.Length && items.Value.AsEnumerable().SequenceEqual(other.Value)
                : items.HasValue == other.HasValue;
        }

        public static bool SequenceEqualsByFunction<T>(
            this IImmutableList<T> items,
            IImmutableList<T> other,
            Func<T, T, bool> fnAreSame)
        {
            return items.Count == other.Count &&
                   items.AsEnumerable().SequenceEqualsByFunction(other, fnAreSame);
        }

        public static bool SequenceEqualByField<T, TValue>(
            this IImmutableList<T> items,
            IImmutableList<T> other,
            Func<T, TValue> fnSelect)
            where TValue : class
        {
            return items.Count == other.Count &&
                   items.AsEnumerable().SequenceEqualByField(other, fnSelect);
        }

        public static bool SequenceEqualByField<T, TValue>(
            this IEnumerable<T> items,
            IEnumerable<T> other,
            Func<T, TValue> fnSelect)
            where TValue : class
        {
            // Equals here is the static object.Equals, so two null fields match and non-null
            // fields are compared through their own Equals override.
            return items
                .Select(fnSelect)
                .SequenceEqualsByFunction(other.Select(fnSelect), Equals);
        }

        public static ImmutableHashSet<T> RemoveRange<T>(this ImmutableHashSet<T> hashSet,
            IEnumerable<T>
                removeItems)
        {
            // Each item is removed in turn, and an item missing from the set leaves it unchanged.
            return removeItems.Aggregate(hashSet, (set, item) => set.Remove(item));
        }

        /// <summary>
        /// Update or add the item within the dictionary.
        /// </summary>
        public static ImmutableDictionary<TKey, TValue> AddOrUpdate<TKey, TValue>(
            this ImmutableDictionary<TKey, TValue> map,
            TKey key,
            Func<TValue> fnCreate,
            Func<TValue, TValue> fnUpdate)
        {
            // fnCreate runs only for a missing key. fnUpdate receives the value that is currently
            // stored.
            if (!map.TryGetValue(key, out var value))
            {
                return map.Add(key, fnCreate());
            }

            return map.SetItem(key, fnUpdate(value));
        }

        public static ImmutableDictionary<TKey, TValue> AddOrUpdate<TKey, TValue>(
            this ImmutableDictionary<TKey, TValue> map,
            TKey key,
            TValue value)
        {
            // SetItem replaces any existing value and adds the key if it is absent.
            return map.SetItem(key, value);
        }

        public static int FindIndex<T>(this ImmutableArray<T> array, Predicate<T> match)
        {
            for (var i = 0; i < array.Length; i++)
            {
                if (match(array[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Lazy: it yields array[index] through array[index+count-1] during enumeration, and only
        /// the array indexer checks these bounds when each element is read.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> GetRange<T>(this ImmutableArray<T> array, int index,
            int count)
        {
            for (var i = 0; i < count; i++)
            {
                yield return array[i + index];
            }
        }

        /// <summary>
        /// MoveToImmutable hands over the builder's own storage and leaves the builder empty, but
        /// it requires Count to equal Capacity. For example, 8 items in a builder of capacity 8
        /// take that path, while 5 items in capacity 8 are copied through ToImmutable.
        /// </summary>
        public static ImmutableArray<T> ToImmutableOptimized<T>(this ImmutableArray<T>.Builder builder)
        {
            // Allow optimized returns if our capacity happens to be the exact number of items
            return builder.Capacity == builder.Count
                ? builder.MoveToImmutable()
                : builder.ToImmutable();
        }
    }
}
