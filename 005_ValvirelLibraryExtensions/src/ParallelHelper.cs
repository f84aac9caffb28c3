/*
 * Runs a delegate over a sequence, either with Parallel.ForEach or one item at a time, and maps a
 * sequence in parallel. Select processes every item before it returns and collects the results in
 * a ConcurrentQueue, so they come back in completion order, not input order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
	public static class ParallelHelper
	{
		public static void ForEach<T>(IEnumerable<T> items, Action<T> action, bool allowParallel)
		{
			if (allowParallel)
			{
				Parallel.ForEach(items, action);
			}
			else
			{
				items.ForEach(action);
			}
		}

		public static ImmutableArray<TOut> ToImmutableArray<TIn, TOut>(IEnumerable<TIn> items, Func<TIn, TOut> select)
		{
			return Select(items, select).ToImmutableArray();
		}

		public static IEnumerable<TOut> Select<TIn, TOut>(IEnumerable<TIn> items, Func<TIn, TOut> select)
		{
			var queue = new ConcurrentQueue<TOut>();

			Parallel.ForEach(items, x =>
				{
					var transformed = select(x);
					queue.Enqueue(transformed);
				});

			return queue;
		}
	}
}
