/*
 * Async helpers for running a function over a sequence with bounded concurrency and for racing a
 * task against a timeout or a cancellation token. The parallel select methods run through
 * ForEachAsync, collect indexed results in a concurrent queue and sort them back to source order.
 * The non-generic timeout methods wrap the task as a Unit or bool task and reuse the generic ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library;

namespace Valvirel.Library.Extensions
{
	public static class TaskExtensions
	{
		public static async Task<ImmutableArray<T>> ToImmutableArrayParallelAsync<TIn, T>(this IEnumerable<TIn> source, Func<TIn, Task<T>> fnCreateTask, int degreeOfParallelism)
			=> (await source._SelectParallelAsync(fnCreateTask, degreeOfParallelism)).ToImmutableArray();

		public static async Task<ImmutableList<T>> ToImmutableListParallelAsync<TIn, T>(this IEnumerable<TIn> source, Func<TIn, Task<T>> fnCreateTask, int degreeOfParallelism)
			=> (await source._SelectParallelAsync(fnCreateTask, degreeOfParallelism)).ToImmutableList();

		private static async Task<IEnumerable<T>> _SelectParallelAsync<TIn, T>(this IEnumerable<TIn> source, Func<TIn, Task<T>> fnCreateTask, int degreeOfParallelism)
		{
			var queue = new ConcurrentQueue<(int index, T item)>();
			await source.SelectWithIndexes().ForEachAsync(async x =>
			{
				queue.Enqueue((x.Index, await fnCreateTask(x.Item)));
			}, degreeOfParallelism);
			// Results arrive in completion order, and sorting by index restores source order: a
			// queue of (2,c), (0,a), (1,b) becomes a, b, c.
			return queue.OrderBySafe(x => x.index).Select(x => x.item);
		}

		public static Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> fnCreateTask, int degreeOfParallelism)
		{
			// Partitioner hands out degreeOfParallelism partitions that pull from the shared
			// source, and each partition awaits its calls one at a time, so at most that many run
			// at once; a partition stops at its first exception, and WhenAll then faults.
			return Task.WhenAll(Partitioner.Create(source).GetPartitions(degreeOfParallelism).Select(partition => Task.Run(async () =>
			{
				using (partition)
				{
					while (partition.MoveNext())
					{
						await fnCreateTask(partition.Current);
					}
				}
			})));
		}

		public static Task TimeoutAfter(this Task task, TimeSpan timeout, Action onTimeout)
		{
			return _ToUnit(task)
				.TimeoutAfter(timeout, () =>
				{
					onTimeout();
					return Unit.Instance;
				});
		}

		public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout, Func<T> onTimeout)
		{
			using (var tokenSource = new CancellationTokenSource())
			{
				// If the delay wins, onTimeout's value is returned while the original task keeps
				// running; if the task wins, the delay is cancelled and awaiting the task unwraps
				// its result or exception.
				var otherTask = await Task.WhenAny(task, Task.Delay(timeout, tokenSource.Token));
				if (otherTask != task)
				{
					return onTimeout();
				}
				tokenSource.Cancel();
				return await task;
			}
		}

		public static Task<bool> TimeoutWithToken(this Task task, CancellationToken token)
		{
			return task._ToTrue().TimeoutWithToken(false, token);
		}

		public static async Task<T> TimeoutWithToken<T>(this Task<T> task, T timeoutValue, CancellationToken token)
		{
			var cs = new TaskCompletionSource<object>();
			// The registration is disposed once the wait ends, so the callback does not stay
			// attached to the token after this method returns.
			using (token.Register(() => cs.TrySetCanceled()))
			{
				await Task.WhenAny(task, cs.Task);
			}
			var ex = task.Exception;
			if (ex != null)
			{
				throw (ex.InnerExceptions.Count == 1) ? ex.InnerExceptions[0] : ex;
			}
			// A cancelled task has no Exception and is not RanToCompletion, so it also yields
			// timeoutValue, as does the token firing first.
			return (task.Status == TaskStatus.RanToCompletion) ? task.Result : timeoutValue;
		}

		private static async Task<bool> _ToTrue(this Task task)
		{
			await task;
			return true;
		}

		public static async Task<Unit> WithUnit(Func<Task> fnTask)
		{
			await fnTask();
			return Unit.Instance;
		}

		internal static async Task<Unit> _ToUnit(Task task)
		{
			await task;
			return Unit.Instance;
		}
	}
}
