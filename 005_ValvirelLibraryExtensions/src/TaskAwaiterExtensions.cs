/*
 * Blocks the calling thread until a Task or ValueTask finishes and returns its result, with
 * GetResult rethrowing the task's own exception rather than an AggregateException.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
	public static class TaskAwaiterExtensions
	{
		public static T GetAwaiterResult<T>(this Task<T> task)
		{
			return task.GetAwaiter().GetResult();
		}

		public static void GetAwaiterResult(this Task task)
		{
			task.GetAwaiter().GetResult();
		}

		public static T GetAwaiterResult<T>(this ValueTask<T> task)
		{
			return task.GetAwaiter().GetResult();
		}

		public static void GetAwaiterResult(this ValueTask task)
		{
			task.GetAwaiter().GetResult();
		}
	}
}
