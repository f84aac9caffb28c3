using Valvirel.Library;
using Valvirel.Library.Extensions;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Threading;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Linq;


namespace Valvirel.Library.Extensions
{
	/// <summary>
	/// Extension helpers over sequences. Methods that return IEnumerable run lazily unless they
	/// return an immutable array or a Task.
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Concatenate to <see cref="IEnumerable{T}"/> a condensed list of additional items (for convenience).
		/// </summary>
		public static IEnumerable<T> ConcatItems<T>(this IEnumerable<T> items, params T[] extraItems)
			=>
			items.Concat( extraItems );

		/// <summary>
		/// Checks if an <see cref="IEnumerable"/> contains no elements - equivalent to <c>Enumerable.Any() == false</c>. (This is not simply <see cref="IEnumerable{T}.None"/> because that is a LINQ method name, which will introduce both bad behavior and confusion.)
		/// </summary>
		public static bool None<T>( this IEnumerable<T> items )
			=>
#pragma warning disable S3242 // Method parameters should be declared with base types -- see rationale on XML doc comment
			!items.Any();
#pragma warning restore S3242

		/// <inheritdoc cref="None{T}(IEnumerable{T})" />
		public static bool None<T>( this ICollection<T> items )
			=>
			items.Count == 0;

		/// <inheritdoc cref="None{T}(IEnumerable{T})" />
		public static bool None<T>( this ImmutableList<T> items )
			=>
			items.IsEmpty;

		/// <summary>
		/// Checks if an <see cref="IEnumerable{T}"/> contains any element for which the given predicate holds - equivalent to <c>Enumerable.Any(Func&lt;t, bool>) == false</c>.
		/// </summary>
		public static bool None<T>( this IEnumerable<T> items, Func<T, bool> select )
			=>
			!items.Any( select );


		/// <summary>
		/// Checks if an <see cref="IEnumerable{T}"/> is <see langword="null"/> or has no elements - equivalent to <c>items == null || items.None()</c>.
		/// </summary>
		public static bool IsNullOrEmpty<T>( this IEnumerable<T> items )
			=>
			items == null || items.None();


		/// <summary>
		/// Validates if any item enumerated has a valid response (rather than saying anything about the predicate action itself).
		/// </summary>
		public static async Task<bool> AnyAsync<T>( this IEnumerable<T> items, Func<T, Task<bool>> predicate )
		{
			// Awaits each predicate in turn and stops at the first true. An empty sequence gives
			// false.
			foreach( T item in items )
				if( await predicate( item ) )
					return true;

			return false;
		}


		/// <summary>
		/// Enumerates an <see cref="IEnumerable{T}"/> but skipping any <see langword="null"/> items in the sequence.
		/// </summary>
		public static IEnumerable<T> WhereNotNull<T>( this IEnumerable<T> items )
			where T : class
			=>
			items
				.Where( x => x != null );

		/// <summary>
		/// Enumerates an <see cref="IEnumerable{T}"/> but skipping any <c>null</c> struct-item in the sequence (<c>Nullable&lt;struct></c>).
		/// </summary>
		public static IEnumerable<T> WhereNotNull<T>( this IEnumerable<T?> items )
			where T : struct
			=>
			items
				.Where( x => x != null )
				.Select( x => x.Value );


		/// <summary>
		/// Just a type-safe/style wrapper for <c>Where( x => !predicate(x) )</c>.
		/// </summary>
		public static IEnumerable<T> WhereNot<T>( this IEnumerable<T> items, Func<T, bool> predicate )
			=>
			items.Where( x => !predicate(x) );


		#region DistinctXxx() - enumerate distinct values in input sequence

		/// <summary>
		/// Returns a new enumerable collection that contains only those items from the source enumeration that are distinct from each other - equivalent to <c>items.Distinct()</c>, and just there for consistency with the other argument-safe methods.
		/// </summary>
		public static IEnumerable<T> DistinctSafe<T>
			( this IEnumerable<T> items )
			where T : IEquatable<T>
			=> items.Distinct();
		// ... all nice, except <T> must implement IEquatable<>, or else we get the lovely compiler error:
		//
		//		"The type 'T' cannot be used as type parameter 'T' in the generic type or method 'EnumerableExtensions.DistinctSafe<T>(IEnumerable<T>)'. There is no implicit reference conversion from 'T' to 'System.IEquatable<T>'."
		//
		// So obviously we still need a strict ValueType version as well:

		/// <summary>
		/// Returns a new enumerable collection that contains only those items from the source enumeration that are distinct from each other - equivalent to <c>items.Distinct()</c>, and just there for consistency with the other argument-safe methods.
		/// </summary>
		public static IEnumerable<T> DistinctSafeStruct<T>( this IEnumerable<T> items )
			where T : struct // since its cheap to call (works by static inferrence) we'll add this one too
			=>
			items.Distinct();

		/// <summary>
		/// Returns a new enumerable collection that contains only distinct items from the source enumeration, calling <see cref="ComparerHelper{T}.CreateFieldEqualityComparer{TSelectComparable}(Func{T, TSelectComparable}, Func{Exception, IEqualityComparer{T}})"/> for correctly handling a field selector of a type which is not safely comparable.
		/// </summary>
		public static IEnumerable<T> DistinctByField<T, U>( this IEnumerable<T> items, Func<T, U> fnGetComparable )
			=>
			items.Distinct( ComparerHelper<T>.CreateFieldEqualityComparer( fnGetComparable ) );



		/// <summary>
		/// Takes `items` sequence and returns the same sequence but where multiple sequential items are merged into "one" 
		/// </summary>
		public static IEnumerable<T> DistinctUntilChanged<T>( this IEnumerable<T> items )
			where T : IEquatable<T>
			=>
			_DistinctUntilChanged( items, ( a, b ) => ValueExtensions.EqualsSafe( a, b ) );


		/// <summary>
		/// Collapses consecutive items whose selected fields fnAreSame reports as equal. The first
		/// item of each run is kept.
		/// </summary>
		public static IEnumerable<T> DistinctUntilChangedByField<T, TEq>( this IEnumerable<T> items, Func<T, TEq> fnSelectField, Func<TEq, TEq, bool> fnAreSame )
			=>
			_DistinctUntilChanged( items, ( a, b ) => fnAreSame( fnSelectField( a ), fnSelectField( b ) ) );

		/// <summary>
		/// Collapses consecutive items that the caller's comparer reports as the same, with the
		/// same rules as the core.
		/// </summary>
		public static IEnumerable<T> DistinctUntilChanged<T>( this IEnumerable<T> items, Func<T, T, bool> fnAreSame )
			=>
			_DistinctUntilChanged( items, fnAreSame );

		/// <summary>
		/// Shared core of the DistinctUntilChanged overloads. It yields an item only when it
		/// differs from the item just before it. For example, 1,1,2,2,1 yields 1,2,1.
		/// </summary>
		private static IEnumerable<T> _DistinctUntilChanged<T>( IEnumerable<T> items, Func<T, T, bool> fnAreSame )
		{
			// This flag avoids comparing the first item against default(T), so a leading default
			// value is never swallowed.
			var		bHaveLast	= false;
			T		lastItem	= default;

			// lastItem is updated even when an item is dropped. Each item is therefore compared
			// with its immediate predecessor, not with the first item of its run. This matters for
			// a non-transitive fnAreSame, such as "within 1": 1,2,3 yields only 1.
			foreach( var item in items )
				if( bHaveLast && fnAreSame( item, lastItem ) )
					lastItem = item;
				else
				{
					yield return item;
					bHaveLast = true;
					lastItem = item;
				}
		}

		/// <summary>
		/// Returns a new enumerable collection that contains only distinct items from the source enumeration, calling <see cref="ComparerHelper{T}.CreateFieldEqualityComparer{TSelectComparable}"/> to get corrected comparer for explicitly for <see cref="IEquatable{T}"/> comparable fields.
		/// </summary>
		public static IEnumerable<T> DistinctByFieldSafe<T, U>( this IEnumerable<T> items, Func<T, U> fnGetComparable )
			where U : IEquatable<U>
			=>
			items.Distinct( ComparerHelper<T>.CreateFieldEqualityComparer( fnGetComparable ) );

		/// <summary>
		/// Returns a new enumerable collection that contains only distinct items from the source enumeration, calling <see cref="ComparerHelper{T}.CreateFieldEqualityComparer{TSelectComparable}"/> to get corrected comparer for explicitly ValueType comparable fields.
		/// </summary>
		public static IEnumerable<T> DistinctByFieldStruct<T, U>( this IEnumerable<T> items, Func<T, U> fnGetComparable )
			where U : struct
			=>
			items.Distinct( ComparerHelper<T>.CreateFieldEqualityComparer( fnGetComparable ) );

		#endregion DistinctXxx() - enumerate distinct values in input sequence




		#region OrderXxx() - enumerate sorted sequence

		/// <summary>
		/// Null safe alias for default homomorphic <see cref="Enumerable.OrderByDescending{TSource,TKey}"/>, and just intended for consistency with the other argument-safe methods. 
		/// </summary>
		public static IOrderedEnumerable<T> OrderByDescendingSafe<T, U>( this IEnumerable<T> items, Func<T, U> fnGetComparable )
			where U : IComparable
			=>
			items.OrderByDescending( fnGetComparable );

		/// <summary>
		/// Null safe sequence sorter, casting a strict <see cref="IComparable"/> subclass to <see cref="IComparable"/> before comparison.
		/// </summary>
		public static IOrderedEnumerable<T> OrderByDescendingSafe<T>( this IEnumerable<T> items )
			where T : IComparable
			=>
			items.OrderByDescending( x => x );


		/// <summary>
		/// Null safe alias for default homomorphic <see cref="Enumerable.OrderByDescending{TSource,TKey}"/>, and just intended for consistency with the other argument-safe methods. 
		/// </summary>
		public static IOrderedEnumerable<T> OrderByDescendingSafe<T,U>( this IEnumerable<T> items, Func<T,U?> fnGetComparable )
			where U : struct, IComparable
			=>
			items.OrderByDescending( fnGetComparable );


		/// <summary>
		/// Null safe sequence sorter, casting a strict <see cref="IComparable"/> subclass to <see cref="IComparable"/> before comparison.
		/// </summary>
		public static IOrderedEnumerable<T> OrderBySafe<T>( this IEnumerable<T> items )
			where T : IComparable
			=>
			items.OrderBy( x => x );

		/// <summary>
		/// Null safe sequence sorter, casting a strict <see cref="IComparable"/> subclass to <see cref="IComparable"/> before comparison.
		/// </summary>
		public static IOrderedEnumerable<T?> OrderBySafe<T>( this IEnumerable<T?> items )
			where T : struct, IComparable
			=>
			items.OrderBy( x => x );



		/// <summary>
		/// Null safe alias for default homomorphic <see cref="Enumerable.OrderBy{TSource,TKey}"/>, and just intended for consistency with the other argument-safe methods - if the field selected is an <see cref="IComparable"/>, then use <see cref="OrderBySafe{T}(IEnumerable{T})"/> instead.
		/// </summary>
		public static IOrderedEnumerable<T> OrderBySafe<T,U>( this IEnumerable<T> items, Func<T, U> fnGetComparable )
			where U : IComparable
			=>
			items.OrderBy( fnGetComparable );

		/// <summary>
		/// Null safe alias for default homomorphic <see cref="Enumerable.OrderBy{TSource,TKey}"/>, and just intended for consistency with the other argument-safe methods.
		/// </summary>
		public static IOrderedEnumerable<T> OrderBySafe<T, U>( this IEnumerable<T> items, Func<T, U?> fnGetComparable )
			where U : struct, IComparable
			=>
			items.OrderBy( fnGetComparable );


		/// <summary>
		/// Adds an ascending secondary key to an existing ordering.
		/// </summary>
		public static IOrderedEnumerable<T> ThenBySafe<T,U>( this IOrderedEnumerable<T> items, Func<T,U> fnGetComparable )
			where U : IComparable
			=>
			items.ThenBy( fnGetComparable );

		/// <summary>
		/// Adds a descending secondary key to an existing ordering.
		/// </summary>
		public static IOrderedEnumerable<T> ThenByDescendingSafe<T,U>( this IOrderedEnumerable<T> items, Func<T,U> fnGetComparable )
			where U : IComparable
			=>
			items.ThenByDescending( fnGetComparable );


		/// <summary>
		/// Any order value other than OrderType.Ascending sorts descending.
		/// </summary>
		public static IOrderedEnumerable<T> OrderByTypeSafe<T, U>( this IEnumerable<T> items, Func<T, U> fnGetComparable, OrderType order )
			where U : IComparable
			=>
			order == OrderType.Ascending ? items.OrderBy( fnGetComparable ) : items.OrderByDescending( fnGetComparable );


		/// <summary>
		/// Any order value other than OrderType.Ascending sorts descending. Only secondary keys are
		/// added, so the earlier ordering is kept.
		/// </summary>
		public static IOrderedEnumerable<T> ThenByTypeSafe<T, U>( this IOrderedEnumerable<T> items, Func<T, U> fnGetComparable, OrderType order )
			where U : IComparable
			=>
			order == OrderType.Ascending ? items.ThenBy( fnGetComparable ) : items.ThenByDescending( fnGetComparable );


		#endregion OrderXxx() - enumerate sorted sequence


		#region FirstOrLastDefault() - FirstOrDefault() / LastrDefault()
		/// <summary>
		/// Returns FirstOrDefault or LastOrDefault based on the <see cref="FirstLast"/> parameter
		/// </summary>
		public static T FirstOrLastDefault<T>( this IEnumerable<T> items, FirstLast type )
			=>
			type == FirstLast.First ? items.FirstOrDefault() : items.LastOrDefault();
		#endregion FirstOrLastDefault() - FirstOrDefault() / LastrDefault()


		#region SelectPairwiseChildren() - for parents list, project each parent onto its children sequence and select those pairings

		/// <summary>
		/// Flattens to one pair per child. A parent with no children produces no pair at all.
		/// </summary>
		public static IEnumerable<ParentChild<TParent, TChild>> SelectPairwiseChildren<TParent, TChild>( this IEnumerable<TParent> parents, Func<TParent, IEnumerable<TChild>> fnSelectChildren )
			=>
			parents.SelectMany( par => fnSelectChildren( par ).Select(  chld => ParentChild.Create<TParent,TChild>( par, chld ) ) );

		#endregion SelectPairwiseChildren() - for parents list, project each parent onto its children sequence and select those pairings



		#region WithIndexes() - select sequence as pair of item and sequence index

		/// <summary>
		/// Converts an input sequence of <typeparam name="T"> items into sequence of <see cref="ItemIndex{T}"/> containing the same items and their originating sequence indexes.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public static IEnumerable<ItemIndex<T>> SelectWithIndexes<T>( this IEnumerable<T> items )
			=>
			items.Select( ItemIndex.Create<T> );


		/// <summary>
		/// The index is the item's position in the source, and fnMap is applied before pairing.
		/// </summary>
		public static IEnumerable<ItemIndex<U>> SelectWithIndexes<T,U>( this IEnumerable<T> items, Func<T,U> fnMap )
			=>
			items.Select( ( x, nx ) => ItemIndex.Create( fnMap( x ), nx ) );

		#endregion WithIndexes() - select sequence as pair of item and sequence index



		#region NextAfter() - first item after given one

		/// <summary>
		/// The class constraint makes != a reference comparison unless T overloads the operator.
		/// The result is default when the marker is absent or is the last item.
		/// </summary>
		public static T NextAfter<T>( this IEnumerable<T> items, T marker ) where T : class // -- since we're really expecting reference-identity it's simpler just to allow null-comparison automatically if it yields the desired result
			=>
			items
				.SkipWhile( x => x  !=  marker )
				.Skip( 1 )
				.FirstOrDefault();

		#endregion NextAfter() - first item after given one



		#region ForEach(), ForEachFunc(), ForEachAsync() - enumerate applying an action

		/// <summary>
		/// Enumerates the items of the <see cref="IEnumerable{T}"/> collection, applying the given action.
		/// </summary>
		public static void ForEach<T>( this IEnumerable<T> items, Action<T> fnAction )
		{
			foreach( var item in items )
				fnAction( item );
		}

		/// <summary>
		/// Enumerates the items of the <see cref="IEnumerable{T}"/> collection, applying the given action, optionally breaking out in-mid-enumeration if the action explicitly fails the sequence with <see cref="Exception"/>.
		/// </summary>
		/// <remarks>
		/// Provided for completeness, but not recommended (sequences which are expected to fail should be instrumented and predicated with <see cref="Enumerable.TakeWhile{TSource}(IEnumerable{TSource}, Func{TSource, bool})"/> or <see cref="TakeUntil{TSource}(IEnumerable{TSource}, Func{TSource, bool})"/>, rather than explicitly failing inside a sequence action).
		/// <para></para>
		/// Kind of trivial anyway, given that actions can already explicitly break out of the loop via a <c>try{...} finally{ break; }</c> block.
		/// </remarks>
		[Obsolete("Should use `ForEachAsync` - enumerated tasks NOT awaited!")]
		public static void ForEach<T>( this IEnumerable<T> items, Func<T,Task> fnAction )
		{
			foreach( var item in items )
				fnAction( item );
		}


		/// <summary>
		/// Enumerates the items of the <see cref="IEnumerable{T}"/> collection, applying the given action (with a 0-based index of each item).
		/// </summary>
		public static void ForEach<T>( this IEnumerable<T> items, Action<T,int> fnAction )
		{
			// The index starts at 0 and counts items in enumeration order.
			var nx = 0;
			foreach( var item in items )
				fnAction( item, nx++ );
		}

		/// <summary>
		/// Enumerates the items of the <see cref="IEnumerable{T}"/> collection, applying the given action (with a 0-based index of each item), optionally breaking out in-mid-enumeration if the action explicitly fails the sequence with <see cref="Exception"/>.
		/// </summary>
		/// <remarks>
		/// Provided for completeness, but not recommended (sequences which are expected to fail should be instrumented and predicated with <see cref="Enumerable.TakeWhile{TSource}(IEnumerable{TSource}, Func{TSource, bool})"/> or <see cref="TakeUntil{TSource}(IEnumerable{TSource}, Func{TSource, bool})"/>, rather than explicitly failing inside a sequence action).
		/// <para></para>
		/// Kind of trivial anyway, given that actions can already explicitly break out of the loop via a <c>try{...} finally{ break; }</c> block.
		/// </remarks>
		[Obsolete( "Should use `ForEachAsync` - enumerated tasks NOT awaited!" )]
		public static void ForEach<T>( this IEnumerable<T> items, Func<T, int, Task> fnAction )
		{
			var nx = 0;
			foreach( var item in items )
				fnAction( item, nx++ );
		}


		/// <summary>
		/// Allows the same method to be provided so we don't have to choose bwteen an action and a function, and let a sequence of delegate methods be invoked clearly (even though this obviously means we're discarding the result of the delegate Func).
		/// </summary>
		public static void ForEachFunc<T,_>( this IEnumerable<T> items, Func<T, _> fnAction )
		{
			foreach( var item in items )
				fnAction( item );
		}


		/// <summary>
		/// Enumerates the items of the <see cref="IEnumerable{T}"/> collection, applying the given action.
		/// </summary>
		public static async Task ForEachAsync<T>( this IEnumerable<T> items, Func<T, Task> fnActionAsync )
		{
			// Each action completes before the next item is read, so actions never overlap.
			foreach( var item in items )
				await fnActionAsync( item );
		}


		/// <summary>
		/// Enumerates the items of the <see cref="IEnumerable{T}"/> collection, applying the given action (with a 0-based index of each item).
		/// </summary>
		public static async Task ForEachAsync<T>( this IEnumerable<T> items, Func<T, int, Task> fnActionAsync )
		{
			// Indexes are assigned in enumeration order, and each action is awaited before the
			// next starts.
			var count = 0;
			foreach( var item in items )
				await fnActionAsync( item, count++ );
		}

		#endregion ForEach(), ForEachFunc(), ForEachAsync() - enumerate applying an action



		/// <summary>
		/// Enumerate the items of <see cref="IEnumerable{T}"/> but stop iterating after a specified item has been returned (<paramref name="fnStopAt"/> is applied to every object in the sequence, until it evaluates <see langword="true"/>).
		/// </summary>
		public static IEnumerable<T> TakeUntil<T>( this IEnumerable<T> items, Func<T, bool> fnStopAt )
		{
			// This flag is captured per call and reset when an enumeration starts, so each pass
			// over the returned sequence stops on its own.
			var		bShouldStop = false;

			return
				items
					.TakeWhile( ( x, nx ) =>
					{
						if( nx == 0 )
							bShouldStop = false;

						if( bShouldStop )
							return false;

						// The item that satisfies fnStopAt is still returned; only the items after
						// it are cut. fnStopAt is never evaluated after it first returns true.
						bShouldStop = fnStopAt( x );
						return true;
					} );
		}


		/// <summary>
		/// Returns the items from <see cref="IEnumerable{T}"/> partitioned into <see cref="ImmutableArray{T}"/> arrays of <paramref name="batchSize"/> size each.
		/// If batchSize == 1 means the source collection "as-is" will be enumerated.
		/// </summary>
		public static ImmutableArray<ImmutableArray<T>> GroupIntoBatches<T>( this ICollection<T> items, int batchSize )
		{
			// With a batch size of 1 or less, every item becomes its own one-element array.
			if( batchSize <= 1 )
				return items.ToImmutableArray( ImmutableArray.Create );

			// Short track branches to reduce stack pressure, when number of items is lesser than the batch size.
			if( items.Count == 0 )
				return ImmutableArray<ImmutableArray<T>>.Empty;

			// A single batch that holds every item, built without the loop.
			if( items.Count <= batchSize )
				return ImmutableArray.Create( ImmutableArray.CreateRange( items ) );

			// Each builder must be exactly full when MoveToImmutable is called, so capacities are
			// fixed in advance. The set count is a ceiling division: 129 items in batches of 60
			// gives (129 + 59) / 60 = 3.
			var sets        = ImmutableArray.CreateBuilder<ImmutableArray<T>>( ( items.Count + batchSize - 1 ) / batchSize );
			var currentSet  = ImmutableArray.CreateBuilder<T>( batchSize );
			
			// "Full batch" - are known with certainly before loop enumaretion - all, except full size batch count, will be full.

			foreach( var item in items )
				if( currentSet.Count < batchSize )
					currentSet.Add( item );
				else
				{
					sets.Add( currentSet.MoveToImmutable() );

					/*
						Create new set with known size. 
						If we have less batches to process than capacity then it is full batch.
						If we left with > 1 item to process this means we have partial batch for which we need to respect batchSize as MOD

						E.g. 
							129 = 2 * 60 + 9 - last batchSize will be 9
					*/
					currentSet = ImmutableArray.CreateBuilder<T>( sets.Count < sets.Capacity - 1 || items.Count % batchSize == 0 ? batchSize : ( items.Count % batchSize ) );
					currentSet.Add( item );
				}

			// The final builder is flushed here, and it has reached its capacity exactly (9 in the
			// example above), as MoveToImmutable requires.
			sets.Add( currentSet.MoveToImmutable() );
			// At this point sets holds exactly Capacity batches, so MoveToImmutable will not
			// throw.
			return sets.MoveToImmutable();
		}


		/// <summary>
		/// Returns the items from <see cref="IEnumerable{T}"/> partitioned into <see cref="ImmutableArray{T}"/> arrays of <paramref name="batchSize"/> size each.
		/// If batchSize == 1 means the source collection "as-is" will be enumerated.
		/// </summary>
		public static IEnumerable<ImmutableArray<T>> GroupIntoBatches<T>( this IEnumerable<T> items, int batchSize )
		{
			// A null builder means no item has been seen yet, so an empty source yields no batches
			// at all. The batches are produced lazily, one per full group as enumeration proceeds.
			ImmutableArray<T>.Builder? currentSet = default;

			foreach ( var item in items )
			{
				if ( currentSet is null )
					currentSet = IntoArrayBuilder( item );
				else if ( currentSet.Count < batchSize )
					currentSet.Add( item );
				else
				{
					// The full batch is emitted before the item that overflowed it starts the next
					// builder.
					yield return currentSet.ToImmutableOptimized();

					currentSet = IntoArrayBuilder( item );
				}
			}

			// Emits the trailing batch, which may be shorter than batchSize.
			if ( currentSet != null && currentSet.Count > 0 )
				yield return currentSet.ToImmutableOptimized();
		}

		/// <summary>
		/// Produce the set difference of two lists - every element of <paramref name="items"/> whose key matches the key of any element in <paramref name="exclude"/> is removed from the result.
		/// </summary>
		public static IEnumerable<TSource> Exclude<TSource, TKey>( this IEnumerable<TSource> items, IEnumerable<TSource> exclude, Func<TSource, TKey> keySelector)
		{
			// The exclusion keys are read once, when the method is called. The items themselves
			// are filtered lazily. Duplicate keys in exclude are harmless.
			var excludedSet = new HashSet<TKey>( exclude.Select( keySelector ) );

			return
				items
					.Where( item => !excludedSet.Contains( keySelector(item) ) );
		}

		/// <summary>
		/// <para>
		/// Yield sequence as ( Last, First, 2nd Last, 2nd First,.. til midpoint ).
		/// Also works for even length sequences.
		/// </para>
		/// </summary>
		/// <returns>Final items in index ordering</returns>
		public static IEnumerable<T> YieldFromEndsToMiddle<T>( this IImmutableList<T> items )
		{
			// Walks inward from both ends, last item first. For 5 items this yields indexes
			// 4,0,3,1; for 4 items it yields 3,0,2,1. An empty list yields nothing.
			for ( int i = 0, j = items.Count - 1; i < j; i++, j-- )
			{
				yield return items[j];
				yield return items[i];
			}

			// For an odd count, the loop leaves out the single middle item. With 5 items, mid is
			// 3, so index 2 is yielded last.
			var mid = ( items.Count + 1 ) / 2;

			if ( items.Count % 2 == 1 )
				yield return items[ mid - 1 ];
		}

		/// <summary>
		/// Returns the elements of a sequence in a random order
		/// </summary>
		public static IEnumerable<T> Shuffle<T>( this IEnumerable<T> source ) =>
			source._ShuffleIterator( new Random() ); // eh... this overload essentially just here for API completeness - really we'd prefer internal callers to provide their own explicit Random instance

		/// <summary>
		/// Lazy Fisher-Yates shuffle. The whole source is copied to an array when enumeration
		/// starts, so an infinite source never yields anything.
		/// </summary>
		private static IEnumerable<T> _ShuffleIterator<T>( this IEnumerable<T> source, Random rng )
		{
			T[] buffer = source.ToArray();
			for ( int i = 0; i < buffer.Length; i++ )
			{
				// j is drawn from the not-yet-yielded range [i, Length), so each remaining item is
				// equally likely to come next.
				int j = rng.Next( i, buffer.Length );
				yield return buffer[j];

				// The unyielded item at i moves into the slot just consumed. Slot i itself is
				// never read again, so it needs no update.
				buffer[j] = buffer[i];
			}
		}


		/// <summary>
		/// A null sequence on either side is treated as empty.
		/// </summary>
		public static IEnumerable<T> CombineSafe<T>( this IEnumerable<T> list, IEnumerable<T> other ) =>
		( list ?? ImmutableArray<T>.Empty ).Concat( other ?? ImmutableArray<T>.Empty );


		/// <summary>
		/// Partition items into <see cref="ImmutableArray{T}"/> arrays of included and excluded items with predicate
		/// </summary>
		public static ( ImmutableArray<T> included, ImmutableArray<T> excluded ) Partition<T>( this IEnumerable<T> items, Predicate<T> predicate )
		{
			var filteredCollection = items.ToFiltered( predicate.Invoke );
			return ( filteredCollection.Included, filteredCollection.Excluded );
		}

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<T>> AsEnumerableAsync<T>( this Task<List<T>> t )
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<T>> AsEnumerableAsync<T>( this Task<T[]> t )
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<T>> AsEnumerableAsync<T>( this Task<ImmutableArray<T>> t )
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<T>> AsEnumerableAsync<T>( this Task<ImmutableList<T>> t )
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<TOut>> AsEnumerableAsync<T, TOut>( this Task<List<T>> t ) where T : class, TOut
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<TOut>> AsEnumerableAsync<T, TOut>( this Task<T[]> t ) where T : class, TOut
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<TOut>> AsEnumerableAsync<T, TOut>( this Task<ImmutableArray<T>> t ) where T : class, TOut
			=>
			await t;

		/// <summary>
		/// Helper for <see cref="ImmutableExtensions.ExtractTableRowsAsync(Task{string},CancellationToken)"/> in order to make asynchronous pipeline more readable
		/// </summary>
		public static async Task<IEnumerable<TOut>> AsEnumerableAsync<T, TOut>( this Task<ImmutableList<T>> t ) where T : class, TOut
			=>
			await t;

		/// <summary>
		/// Starts a builder with default capacity holding one item; it grows as Add is called, so
		/// no exact size is required here.
		/// </summary>
		internal static ImmutableArray<T>.Builder IntoArrayBuilder<T>( T item )
		{
			var builder = ImmutableArray.CreateBuilder<T>();
			builder.Add( item );

			return builder;
		}
	}
}
