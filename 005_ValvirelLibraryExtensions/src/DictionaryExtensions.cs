/*
 * Extension helpers that read from, populate and build dictionaries. Lookups return a supplied
 * default, null or a new instance when a key is missing instead of throwing. The GetOrAdd family
 * also stores what it creates. The builders project a sequence through a key selector and an
 * optional value selector, and use FuncCreator.PassThrough when the element itself is the value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the stored value when the key exists, even if that value is null; otherwise
        /// returns defaultValue, which is null unless one is given.
        /// </summary>
        public static T TryGetNullable<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key, T defaultValue = null) where T : class =>
            dicItems.TryGetValue(key, out var outValue) ? outValue : defaultValue;

        /// <summary>
        /// NotNullIfNotNull tells nullable analysis that the result is non-null whenever a non-null
        /// defaultValue is passed; the lookup itself matches TryGetNullable.
        /// </summary>
        [return: NotNullIfNotNull("defaultValue")]
        public static T TryGet<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key, T defaultValue = null) where T : class =>
            dicItems.TryGetValue(key, out var outValue) ? outValue : defaultValue;

        /// <summary>
        /// For value-type entries a hit is wrapped in T? and a miss gives defaultValue, which is
        /// null unless one is given.
        /// </summary>
        public static T? TryGetStruct<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key, T? defaultValue = null) where T : struct =>
            dicItems.TryGetValue(key, out var outValue) ? outValue : defaultValue;

        public static T TryGetStruct<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key, T defaultValue) where T : struct =>
            dicItems.TryGetValue(key, out var outValue) ? outValue : defaultValue;
        
        /// <summary>
        /// For dictionaries that already hold T? values; a missing key and a stored null both give
        /// null.
        /// </summary>
        public static T? TryGetStruct<TKey, T>(this IDictionary<TKey, T?> dicItems, TKey key) where T : struct =>
            dicItems.TryGetValue(key, out var outValue) ? outValue : null;

        /// <summary>
        /// The new T() built on a miss is returned but not stored, so each miss yields a fresh
        /// instance; GetOrAddDefault keeps it instead.
        /// </summary>
        public static T TryGetOrDefault<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key) where T : class, new() =>
            dicItems.TryGet(key) ?? new T();

        /// <summary>
        /// A miss returns the shared ImmutableList&lt;T&gt;.Empty, so callers can enumerate the
        /// result without a null check.
        /// </summary>
        public static ImmutableList<T> TryGetOrDefault<TKey, T> (this IDictionary<TKey, ImmutableList<T>> dicItems, TKey key) where T : class =>
            dicItems.TryGet(key) ?? ImmutableList<T>.Empty;

        /// <summary>
        /// Unlike TryGetOrDefault, the new instance is written back under key, so a second call
        /// with the same key returns the same object.
        /// </summary>
        public static T GetOrAddDefault<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key) where T : new() {
            if (!dicItems.TryGetValue(key, out var tOutput)) {
                tOutput = new T();
                dicItems[key] = tOutput;
            }
            return tOutput;
        }

        /// <summary>
        /// fnCreate runs only on a miss and receives the key; its result is stored before it is
        /// returned.
        /// </summary>
        public static T GetOrAdd<TKey, T>(this IDictionary<TKey, T> dicItems, TKey key, Func<TKey, T> fnCreate) {
            if (!dicItems.TryGetValue(key, out var tOutput)) {
                tOutput = fnCreate(key);
                dicItems[key] = tOutput;
            }
            return tOutput;
        }
        
        public static Dictionary<TKey, TVal> ToDictionaryOnKey<TKey, TVal>(this IEnumerable<TVal> items, Func<TVal, TKey> fnGetKey) =>
            items.ToDictionaryOnKey(fnGetKey, FuncCreator.PassThrough);

        /// <summary>
        /// Writes through the indexer rather than Add, so a repeated key overwrites the earlier
        /// entry instead of throwing: keying "a", "bb", "cc" by length gives {1: "a", 2: "cc"}.
        /// </summary>
        public static Dictionary<TKey, TVal> ToDictionaryOnKey<TKey, TVal, T>(this IEnumerable<T> items, Func<T, TKey> fnGetKey, Func<T, TVal> fnGetValue)
        {
            var output = new Dictionary<TKey, TVal>();
            foreach (var tVal in items)
            {
                output[fnGetKey(tVal)] = fnGetValue(tVal);
            }

            return output;
        }

        /// <summary>
        /// Builds through ToDictionaryOnKey first, so duplicate keys also resolve last-wins here.
        /// </summary>
        public static ImmutableDictionary<TKey, TVal> ToImmutableDictionaryOnKey<TKey, TVal>(this IEnumerable<TVal> items, Func<TVal, TKey> fnGetKey)
            => ImmutableDictionary.ToImmutableDictionary(items.ToDictionaryOnKey(fnGetKey));
        
        public static ImmutableDictionary<TKey, TVal> ToImmutableDictionaryOnKey<TKey, TVal, T>(this IEnumerable<T> items, Func<T, TKey> fnGetKey, Func<T, TVal> fnGetValue)
            => ImmutableDictionary.ToImmutableDictionary(items.ToDictionaryOnKey(fnGetKey, fnGetValue));
        
        /// <summary>
        /// Unlike the OnKey builders, every element is kept: "a", "bb", "cc" grouped by length give
        /// {1: ["a"], 2: ["bb", "cc"]}, in source order.
        /// </summary>
        public static ImmutableDictionary<TKey, ImmutableList<TVal>> GroupByToImmutableDictionary<TKey, TVal>(this IEnumerable<TVal> items, Func<TVal, TKey> fnGetKey) =>
            items.GroupBy(fnGetKey).ToImmutableDictionary(x => x.Key, x => x.ToImmutableList());
        
        public static ImmutableDictionary<TKey, ImmutableList<TVal>> GroupByToImmutableDictionary<T, TKey, TVal>(this IEnumerable<T> items, Func<T, TKey> fnGetKey, Func<T, TVal> fnGetValue) =>
            items.GroupBy(fnGetKey).ToImmutableDictionary(x => x.Key, x => x.ToImmutableList(fnGetValue));
        
        public static ImmutableDictionary<TKey, ImmutableArray<TVal>> GroupByArrayToImmutableDictionary<TKey, TVal>(this IEnumerable<TVal> items, Func<TVal, TKey> fnGetKey) =>
            items.GroupBy(fnGetKey).ToImmutableDictionary(x => x.Key, x => x.ToImmutableArray());
        
        public static ImmutableDictionary<TKey, ImmutableArray<TVal>> GroupByArrayToImmutableDictionary<T, TKey, TVal>(this IEnumerable<T> items, Func<T, TKey> fnGetKey, Func<T, TVal> fnGetValue) =>
            items.GroupBy(fnGetKey).ToImmutableDictionary(x => x.Key, x => x.ToImmutableArray(fnGetValue));
        
        public static ConcurrentDictionary<TKey, T> ToConcurrentDictionary<T, TKey>(this IEnumerable<T> items, Func<T, TKey> fnGetKey) =>
            items.ToConcurrentDictionary(fnGetKey, FuncCreator.PassThrough);
        
        /// <summary>
        /// The ConcurrentDictionary constructor throws ArgumentException on a repeated key, so here
        /// duplicates are an error.
        /// </summary>
        public static ConcurrentDictionary<TKey, TVal> ToConcurrentDictionary<T, TKey, TVal>(this IEnumerable<T> items, Func<T, TKey> fnGetKey, Func<T, TVal> fnGetValue) =>
            new ConcurrentDictionary<TKey, TVal>(items.Select(x => new KeyValuePair<TKey, TVal>(fnGetKey(x), fnGetValue(x))));
        
        public static ConcurrentQueue<T> ToConcurrentQueue<T>(this IEnumerable<T> items) => new ConcurrentQueue<T>(items);
        
        /// <summary>
        /// A hit returns without awaiting. On a miss fnCreate is awaited, then GetOrAdd keeps
        /// whichever value reached the dictionary first, so a value stored meanwhile by another
        /// caller wins and the new one is dropped.
        /// </summary>
        public static async Task<T> GetOrAddAsync<TKey, T>(this ConcurrentDictionary<TKey, T> dicItems, TKey key, Func<TKey, Task<T>> fnCreate)
        {
            if (dicItems.TryGetValue(key, out var outValue)) return outValue;

            var valueToAdd = await fnCreate(key);
            return dicItems.GetOrAdd(key, _ => valueToAdd);
        }

        /// <summary>
        /// Copies only keys absent from baseDictionary; an existing key keeps its value and is
        /// reported through onDuplicateKey. TValue : TBaseValue lets a dictionary with a derived
        /// value type be merged in.
        /// </summary>
        public static void TryAddRange<TKey, TBaseValue, TValue>(this IDictionary<TKey, TBaseValue> baseDictionary, IDictionary<TKey, TValue> toAdd, Action<TKey> onDuplicateKey) where TValue : TBaseValue
        {
            if (toAdd == null)
            {
                return;
            }

            foreach (var tAdd in toAdd)
            {
                if (baseDictionary.ContainsKey(tAdd.Key))
                {
                    onDuplicateKey(tAdd.Key);
                }
                else
                {
                    baseDictionary[tAdd.Key] = tAdd.Value;
                }
            }
        }

        /// <summary>
        /// Equal counts plus every left key found in right means the key sets match, so right needs
        /// no second pass; the same reference, including both null, is equal.
        /// </summary>
        public static bool IsEquivalent<TKey, TValue>(this IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right) where TValue : IEquatable<TValue>
            => ReferenceEquals(left, right) || left != null && right != null && left.Count == right.Count && left.All(leftKvp => right.TryGetValue(leftKvp.Key, out var rightValue) && rightValue.EqualsSafe(leftKvp.Value));
    }
}
