/*
 * Runs caller delegates inside try/catch so that a failure becomes a logged Serilog event and a
 * fallback return value instead of a thrown exception. Most public members hand off to _Perform or
 * one of the _PerformTask overloads. The async members await inside the try, so both a synchronous
 * throw and a faulted task are caught. The NoLog members swallow failures without logging
 * anything. PerformSafeAggregator instead queues each failure from its tracked calls and writes
 * them as one event when it is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
	public static class PerformSafe
	{
		private const LogEventLevel _defaultExceptionLogLevel = LogEventLevel.Error;

		/// <summary>
		/// On failure this returns null, so null cannot be told apart from a delegate that returned
		/// null.
		/// </summary>
		public static T Perform<T> (
			Func<T> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
			where T : class
		{
			return _Perform (fnPerform, null, message, level);
		}

		/// <summary>
		/// Obsolete as an error, so any call fails to compile. Without it, an async lambda would
		/// bind to Perform&lt;T&gt; with T = Task, and only the creation of the task would be
		/// guarded; an exception inside the returned task would escape unlogged.
		/// </summary>
		[Obsolete ("Prevents a common usage error of the API. Use PerformSafe.PerformTask instead.", true)]
		public static Task Perform (
			Func<Task> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			return Task.FromException (new NotImplementedException ());
		}

		/// <summary>
		/// Same guard for delegates that return Task&lt;T&gt;, which would otherwise be treated as
		/// plain reference results.
		/// </summary>
		[Obsolete ("Prevents a common usage error of the API. Use PerformTask instead.", true)]
		public static Task<T> Perform<T> (
			Func<Task<T>> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
			where T : class
		{
			return Task.FromException<T>(new NotImplementedException ());
		}

		/// <summary>
		/// Returns false both when the delegate throws and when it returns false.
		/// </summary>
		public static bool Perform (
			Func<bool> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			return _Perform (fnPerform, false, message, level);
		}

		/// <summary>
		/// For value types the result is lifted to T?, and null means the delegate threw.
		/// </summary>
		public static T? Perform<T> (
			Func<T?> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
			where T : struct
		{
			return _Perform (fnPerform, null, message, level);
		}

		/// <summary>
		/// Accepts any T, reference or value, and the caller chooses what is returned on failure.
		/// </summary>
		public static T PerformWithDefault<T> (
			Func<T> fnPerform,
			T failValue,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			return _Perform (fnPerform, failValue, message, level);
		}

		/// <summary>
		/// Wraps the plain Task in a lambda that returns true so it can share
		/// _PerformTask&lt;bool&gt;. The resulting task completes with false, not faulted, when
		/// fnPerform throws or its task faults.
		/// </summary>
		public static Task<bool> PerformTask (
			Func<Task> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			return _PerformTask<bool>(
				async () =>
				{
					await fnPerform ();
					return true;
				},
				false,
				message,
				level);
		}

		public static Task<T> PerformTask<T>(
			Func<Task<T>> fnPerform,
			T failValue,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			return _PerformTask<T>(fnPerform, failValue, message, level);
		}

		/// <summary>
		/// Template overload: propertyValues fill the Serilog message template, and level comes
		/// before the template so that the params array can come last.
		/// </summary>
		[MessageTemplateFormatMethod("messageTemplate")]
		public static Task<bool> PerformTask(
			Func<Task> fnPerform,
			LogEventLevel level,
			string messageTemplate,
			params object[] propertyValues
		)
		{
			return _PerformTask<bool>(
				async () =>
				{
					await fnPerform();
					return true;
				},
				false,
				level,
				messageTemplate,
				propertyValues);
		}
		
		[MessageTemplateFormatMethod("messageTemplate")]
		public static Task<T> PerformTask<T>(
			Func<Task<T>> fnPerform,
			T failValue,
			LogEventLevel level,
			string messageTemplate,
			params object[] propertyValues
		)
		{
			return _PerformTask<T>(fnPerform, failValue, level, messageTemplate, propertyValues);
		}

		/// <summary>
		/// getFailValue runs only after a failure, so the fallback is built only when it is needed.
		/// A null getFailValue yields null, and an exception thrown by getFailValue itself is not
		/// caught.
		/// </summary>
		public static T PerformWithDeferredFail<T> (
			Func<T> fnPerform,
			Func<T> getFailValue,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
			where T : class
		{
			try
			{
				return fnPerform();
			}
			catch (Exception ex)
			{
				Log.Write (level, ex, message);
				return getFailValue?.Invoke () ?? null;
			}
		}

		[Obsolete ("Prevents a common usage error of the API. Use PerformSafe.ActionTask instead.", true)]
		public static Task Action (
			Func<Task> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			return Task.FromException (new NotImplementedException ());
		}

		public static bool Action (
			Action fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			try
			{
				fnPerform ();
				return true;
			}
			catch (Exception ex)
			{
				Log.Write (level, ex, message);
				return false;
			}
		}

		[System.Obsolete ("Prevents a common usage error of the API. Use PerformSafe.ActionTaskWithTemplatedMessage instead.", true)]
		public static Task ActionWithTemplatedMessage (
			Func<Task> fnPerform,
			string message,
			params object[] propertyValues
		)
		{
			return Task.FromException (new NotImplementedException ());
		}

		/// <summary>
		/// The templated variants always log at Error, because they take no level parameter.
		/// </summary>
		[MessageTemplateFormatMethod ("messageTemplate")]
		public static bool ActionWithTemplatedMessage (
			Action fnPerform,
			string messageTemplate,
			params object[] propertyValues
		)
		{
			try
			{
				fnPerform ();
				return true;
			}
			catch (Exception ex)
			{
				Log.Write (_defaultExceptionLogLevel, ex, messageTemplate, propertyValues.ToArray ());
				return false;
			}
		}

		[MessageTemplateFormatMethod("messageTemplate")]
		public static async Task<bool> ActionTaskWithTemplatedMessage(
			Func<Task> fnPerform,
			string messageTemplate,
			params object[] propertyValues
		)
		{
			try
			{
				await fnPerform();
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(_defaultExceptionLogLevel, ex, messageTemplate, propertyValues.ToArray());
				return false;
			}
		}

		/// <summary>
		/// Struct counterpart of ActionWithTemplatedMessage&lt;T&gt;: a throw gives null rather
		/// than a value, so a zero result and a failure stay distinguishable.
		/// </summary>
		[MessageTemplateFormatMethod("messageTemplate")]
		public static T? ActionWithTemplatedMessageStruct<T>(
			Func<T> fnPerform,
			string messageTemplate,
			params object[] propertyValues
		)
			where T : struct
		{
			try
			{
				return fnPerform();
			}
			catch (Exception ex)
			{
				Log.Write(_defaultExceptionLogLevel, ex, messageTemplate, propertyValues.ToArray());
				return null;
			}
		}

		[MessageTemplateFormatMethod("messageTemplate")]
		public static T ActionWithTemplatedMessage<T>(
			Func<T> fnPerform,
			string messageTemplate,
			params object[] propertyValues
		)
			where T : class
		{
			try
			{
				return fnPerform();
			}
			catch (Exception ex)
			{
				Log.Write (_defaultExceptionLogLevel, ex, messageTemplate, propertyValues.ToArray ());
				return null;
			}
		}

		public static async Task<bool> ActionTask (
			Func<Task> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
		{
			try
			{
				await fnPerform ();
				return true;
			}
			catch (Exception ex)
			{
				Log.Write (level, ex, message);
				return false;
			}
		}

		/// <summary>
		/// The delegate's result is discarded; only whether it threw is reported.
		/// </summary>
		public static bool PerformWithBool<T>(
			Func<T> fnPerform,
			string message,
			LogEventLevel level = _defaultExceptionLogLevel
		)
			where T : class
		{
			try
			{
				fnPerform();
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(level, ex, message);
				return false;
			}
		}

		/// <summary>
		/// Shared synchronous core: logs the exception with the plain message at the given level
		/// and returns failValue.
		/// </summary>
		private static T _Perform<T> (
			Func<T> fnPerform,
			T failValue,
			string message,
			LogEventLevel level
		)
		{
			try
			{
				return fnPerform ();
			}
			catch (Exception ex)
			{
				Log.Write (level, ex, message);
				return failValue;
			}
		}

		/// <summary>
		/// Cancellation also ends up here, because the exception thrown when awaiting a cancelled
		/// task derives from Exception, and it is logged like any other failure.
		/// </summary>
		private static async Task<T> _PerformTask<T> (
			Func<Task<T>> fnPerform,
			T failValue,
			string message,
			LogEventLevel level
		)
		{
			try
			{
				return await fnPerform ();
			}
			catch (Exception ex)
			{
				Log.Write (level, ex, message);
				return failValue;
			}
		}

		[MessageTemplateFormatMethod ("messageTemplate")]
		private static async Task<T> _PerformTask<T> (
			Func<Task<T>> fnPerform,
			T failValue,
			LogEventLevel level,
			string messageTemplate,
			params object[] propertyValues
		)
		{
			try
			{
				return await fnPerform ();
			}
			catch (Exception ex)
			{
				Log.Write (level, ex, messageTemplate, propertyValues);
				return failValue;
			}
		}

		#region Silent Performs
		public static T PerformNoLog<T> (
			Func<T> fnPerform
		)
			where T : class
		{
			return PerformNoLog(fnPerform, null);
		}

		public static T? PerformNoLogStruct<T>(
			Func<T> fnPerform
		)
			where T : struct
		{
			// The lambda turns T into T? so that PerformNoLog is instantiated with T?, which lets
			// null stand for failure.
			return PerformNoLog<T?>(() => fnPerform(), null);
		}

		public static T? PerformNoLogStruct<T> (
			Func<T?> fnPerform
		)
			where T : struct
		{
			return PerformNoLog<T?>(fnPerform, null);
		}

		/// <summary>
		/// The untyped catch traps every exception and returns defaultValue as passed.
		/// </summary>
		public static T PerformNoLog<T> (
			Func<T> fnPerform,
			T defaultValue
		)
		{
			try
			{
				return fnPerform ();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
				return defaultValue;
			}
		}

		public static async Task<T> PerformTaskNoLog<T> (
			Func<Task<T>> fnPerform,
			T failValue
		)
		{
			try
			{
				return await fnPerform();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
				return failValue;
			}
		}

		public static void ActionNoLog(
			Action fnPerform
		)
		{
			try
			{
				fnPerform();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch { }
		}

		/// <summary>
		/// Because the await is inside the try, a synchronous throw and a faulted task are both
		/// swallowed, and the returned task completes normally.
		/// </summary>
		public static async Task ActionTaskNoLog(
			Func<Task> fnPerform
		)
		{
			try
			{
				await fnPerform();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch { }
		}
		#endregion
	}

	/// <summary>
	/// Collects failures from many tracked calls and logs them together in Dispose. The
	/// ConcurrentQueue lets tracked calls run on several threads, but a failure queued after
	/// Dispose has read the queue is not logged.
	/// </summary>
	public class PerformSafeAggregator : IDisposable
	{
		private const LogEventLevel _defaultExceptionLogLevel = LogEventLevel.Error;

		private readonly string _parentContext;

		/// <summary>
		/// Each item runs in its own tracked call, so one item's failure neither stops the loop nor
		/// hides the others. The using block logs all failures once the loop ends.
		/// </summary>
		public static void Loop<T> (
			IEnumerable<T> items,
			Action<T> fnPerform,
			string parentContext,
			LogEventLevel? overrideLevel = null
		)
		{
			using (PerformSafeAggregator agg = new PerformSafeAggregator (parentContext))
				items.ForEach (x =>
				{
					agg.PerformSafeTracked (() => fnPerform (x), overrideLevel: overrideLevel);
				});
		}

		public PerformSafeAggregator(string parentContext)
		{
			_parentContext = parentContext;
		}

		/// <summary>
		/// Wraps the action to return true so it can share _PerformSafe. False means its exception
		/// was queued with the given context and level.
		/// </summary>
		public bool PerformSafeTracked(Action fnPerform, string context = null, LogEventLevel? overrideLevel = null)
		{
			return _PerformSafe(
				() =>
				{
					fnPerform();
					return true;
				},
				false,
				context,
				overrideLevel);
		}

		public T PerformSafeTracked<T>(Func<T> fnPerform, string context = null, LogEventLevel? overrideLevel = null)
			where T : class
		{
			return _PerformSafe<T>(fnPerform, null, context, overrideLevel);
		}

		/// <summary>
		/// Overload for any type: the caller supplies the value returned when fnPerform throws.
		/// </summary>
		public T PerformSafeTracked<T>(Func<T> fnPerform, T defaultValue, string context = null, LogEventLevel? overrideLevel = null)
		{
			return _PerformSafe<T>(fnPerform, defaultValue, context, overrideLevel);
		}

		public void Dispose()
		{
			// Nothing is logged when every tracked call succeeded.
			switch (_exceptions.Count)
			{
				case 0:
					break;

				// A single failure is logged alone, with parentContext and its own context on two
				// lines, at its override level or at Error.
				case 1:
					(string context, Exception exception, var level) = _exceptions.First();
					Log.Write(
						level ?? _defaultExceptionLogLevel,
						exception,
						$"{_parentContext}\n{context}"
					);
					break;

				default:
					// Orders the non-null override levels in descending order and takes the first.
					// Since LogEventLevel runs from Verbose to Fatal, the most severe requested
					// level wins; Error is used when no call set a level.
					var effectiveLevel = _exceptions
						.Select(x => x.OverrideLevel)
						.WhereNotNull()
						.OrderByDescendingSafe()
						.FirstOrDefaultStruct()
						?? _defaultExceptionLogLevel;

					var exceptions = _exceptions
						.Select(x => x.Exception)
						.WhereNotNull()
						.ToArray();

					var aggEx = exceptions.Any() ? new AggregateException(exceptions) : null;

					// Contexts are numbered from 1: contexts "a" and "b" become "1: a" and "2: b"
					// on separate lines, and a null context leaves only "1: ".
					var combinedContext = _exceptions
						.Select((x, nx) => $"{nx + 1}: {x.Context}")
						.ToJoinedWithNewline();

					Log.Write(
						effectiveLevel,
						aggEx,
						$"{_parentContext}\n{combinedContext}"
					);
					break;
			}
		}

		/// <summary>
		/// Each entry holds the caller's context, the caught exception and the optional level
		/// override. _PerformSafe adds entries and Dispose reads them.
		/// </summary>
		private readonly ConcurrentQueue<(string Context, Exception Exception, LogEventLevel? OverrideLevel)> _exceptions = 
			new ConcurrentQueue<(string Context, Exception Exception, LogEventLevel? OverrideLevel)>();

		/// <summary>
		/// Exceptions are queued here, not logged, and logging waits until Dispose.
		/// </summary>
		private T _PerformSafe<T>(Func<T> fnPerform, T defaultValue, string context, LogEventLevel? overrideLevel)
		{
			try
			{
				return fnPerform();
			}
			catch(Exception ex)
			{
				_exceptions.Enqueue((context, ex, overrideLevel));
				return defaultValue;
			}
		}
	}
}
