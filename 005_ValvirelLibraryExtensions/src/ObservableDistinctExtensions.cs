/*
 * Wraps Rx's DistinctUntilChanged, which drops each item equal to the one just before it, in
 * overloads whose generic constraints make the caller choose how equality is decided. Every
 * overload but the last calls Observable.DistinctUntilChanged directly, on the element or on a key
 * from keySelector, and so compares with that type's default equality comparer. The Reference,
 * Safe and Struct variants differ only in their constraints (class, IEquatable, struct or nullable
 * struct), which limit which types compile, not how items are compared. The last overload compares
 * serialized text instead.
 */
using System;
using System.Reactive.Linq;
using Valvirel.Library;
using Valvirel.Library.Extensions;

namespace Valvirel.Library.Extensions
{
	public static class ObservableDistinctExtensions
	{
		/// <summary>
		/// Constrained only to reference types, whose default comparer falls back to reference
		/// identity unless the type overrides Equals.
		/// </summary>
		[Obsolete("Use one of the more specific extension methods to communicate caller understanding whether this type is meaningful to perform 'distinct' on")]
		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
			where T : class
		{
			return Observable.DistinctUntilChanged(source);
		}

		[Obsolete("Use one of the more specific extension methods to communicate caller understanding whether this type is meaningful to perform 'distinct' on")]
		public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
			where TKey : class
		{
			return Observable.DistinctUntilChanged(source, keySelector);
		}

		public static IObservable<T> DistinctUntilChangedReference<T>(this IObservable<T> source)
			where T : class
		{
			return Observable.DistinctUntilChanged(source);
		}

		public static IObservable<T> DistinctUntilChangedSafe<T>(this IObservable<T> source)
			where T : IEquatable<T>
		{
			return Observable.DistinctUntilChanged(source);
		}

		public static IObservable<T> DistinctUntilChangedSafe<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
			where TKey : IEquatable<TKey>
		{
			return Observable.DistinctUntilChanged(source, keySelector);
		}

		public static IObservable<T> DistinctUntilChangedStruct<T>(this IObservable<T> source)
			where T : struct
		{
			return Observable.DistinctUntilChanged(source);
		}

		/// <summary>
		/// For nullable items the default comparer treats two consecutive nulls as equal, so the
		/// second null is dropped.
		/// </summary>
		public static IObservable<T?> DistinctUntilChangedStruct<T>(this IObservable<T?> source)
			where T : struct
		{
			return Observable.DistinctUntilChanged(source);
		}

		public static IObservable<T> DistinctUntilChangedStruct<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
			where TKey : struct
		{
			return Observable.DistinctUntilChanged(source, keySelector);
		}

		public static IObservable<T> DistinctUntilChangedStruct<T, TKey>(this IObservable<T> source, Func<T, TKey?> keySelector)
			where TKey : struct
		{
			return Observable.DistinctUntilChanged(source, keySelector);
		}

		/// <summary>
		/// Turns each item into a string with JSONHelpers.SerializeSimple and compares those
		/// strings, so two different instances that yield the same text count as unchanged and the
		/// later one is dropped; T needs no constraint because only the string is compared.
		/// </summary>
		public static IObservable<T> DistinctUntilChangedByDeepPropertyWiseComparison<T>(this IObservable<T> source)
		{
			return source.DistinctUntilChangedSafe<T, string>(JSONHelpers.SerializeSimple);
		}
	}
}
