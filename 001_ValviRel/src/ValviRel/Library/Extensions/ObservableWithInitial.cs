using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Serilog;

namespace Valvirel.Library.Extensions
{
	/// <summary>
	/// Extension method for Observable that will raise the value returned by a function,
	/// or any other values from the observable. It will raise the initial value immediately when
	/// subscribed, and if changes are then raised from the underlying observable, they will be 
	/// emitting AFTER the initial value The scheduler can be specifed so that the function can 
	/// be performed either immediately, or deferred until the scheduler dispatches.
	/// </summary>
	public static class ObservableWithInitial
	{
		/// <summary>
		/// Uses Scheduler.CurrentThread, so the initial value and the hookup to the live sequence
		/// run on the subscribing thread. They are queued behind any work already running on that
		/// thread's trampoline.
		/// </summary>
		public static IObservable<T> WithInitialValue<T>(
			this IObservable<T> changes,
			Func<T> fnGetInitialValue,
			// Caller name filled automatically.
			[CallerMemberName] string caller = null)
		{
			return changes.WithInitialValue(Scheduler.CurrentThread, fnGetInitialValue, caller);
		}

		/// <summary>
		/// autoRaiseComplete is false, so completion reaches the subscriber only when the hot
		/// sequence itself completes.
		/// </summary>
		public static IObservable<T> WithInitialValue<T>(
			// it is hot so setup not applicable
			this IObservable<T> hotSequence,
			IScheduler scheduler,
			Func<T> fnGetInitialValue,
			// Caller name filled automatically.
			[CallerMemberName] string caller = null)
		{
			return _CreateWithDispose<T>(
				scheduler,
				obs => HotObservableWithInitial<T>.RaiseChanges(obs, fnGetInitialValue, hotSequence),
				autoRaiseComplete : false,
				caller
			);
		}

		/// <summary>
		/// One instance exists per subscription. It subscribes to the hot sequence first and then
		/// raises the initial value, unless a live item or completion has already claimed the first
		/// slot.
		/// </summary>
		private class HotObservableWithInitial<T> : IDisposable
		{
			private readonly IObserver<T>       _observer;

			// Function used to populate the initial value.
			private readonly Func<T>            _fnGetInitialValue;

			// Hot sequence, hooked up in CTOR for underlying hot sequence used only for change notifications.
			private readonly IObservable<T>     _hotSequence;

			// Initial-value manager.
			private readonly ItemWrapper<bool>  _prevRaisedWrap;
			private readonly IDisposable		_disposable;

			public static IDisposable RaiseChanges(
				IObserver<T>    observer,
				Func<T>         fnGetInitialValue,
				IObservable<T>  hotSequence)
			{
				return new HotObservableWithInitial<T>(observer, fnGetInitialValue, hotSequence);
			}

			private HotObservableWithInitial(
				IObserver<T>    observer,
				Func<T>         fnGetInitialValue,
				IObservable<T>  hotSequence)
			{
				// Save seed value/function
				_observer			= observer;
				_fnGetInitialValue	= fnGetInitialValue;
				_hotSequence		= hotSequence;

				// The flag becomes true once anything has been delivered: the initial value, the
				// first live item, or completion.
				_prevRaisedWrap		= ItemWrapper.Create(false);

				// After initial setup, we now wire ourselves up to the given live (hot) sequence
				_disposable			= _hotSequence.Subscribe(
										_OnNextGeneral,
										_OnError,
										_OnCompleted);

				// This must come after the Subscribe call above. A change raised between reading
				// the initial value and subscribing would otherwise be lost. If the hot sequence
				// pushed an item during Subscribe, the initial value is skipped.
				_OnNextIfFirst();
			}

			public void Dispose()
			{
				_disposable.Dispose();
			}

			/// <summary>
			/// Once the flag is set, items pass straight through without the lock. Before that, the
			/// lock makes the first live item wait for an initial value already being raised, and
			/// marks the slot as taken.
			/// </summary>
			private void _OnNextGeneral(T item)
			{
				// The first object after subscribe will be the correct
				// latest value, in which case we just pass it along.
				if(_prevRaisedWrap.Item)
				{ 
					_observer.OnNext(item);

					return;
				}

				lock(_prevRaisedWrap)
				{
					_observer.OnNext(item);

					_prevRaisedWrap.Item = true;
				}
			}
			private void _OnNextIfFirst()
			{
				if(!_prevRaisedWrap.Item)
				{
					lock(_prevRaisedWrap)
					{
						// Defensive double checked locking.
						if(!_prevRaisedWrap.Item)
						{
							// Even though no changes have been raised on the live sequence, 
							// we return all the items that are currently in our internal collection.
							_observer.OnNext(_fnGetInitialValue());
							
							_prevRaisedWrap.Item = true;
						}
					}
				}
			}
			/// <summary>
			/// Completion also sets the flag, so a sequence that completes during Subscribe
			/// suppresses the initial value.
			/// </summary>
			private void _OnCompleted()
			{
				if(_prevRaisedWrap.Item)
				{
					_observer.OnCompleted();

					return;
				}

				lock(_prevRaisedWrap)
				{
					_observer.OnCompleted();

					_prevRaisedWrap.Item = true;
				}
			}
			private void _OnError(Exception ex)
			{
				_observer.OnError(ex);
			}
		}

		/// <summary>
		/// Runs fnPerformOnNexts on the scheduler once per subscription. The returned disposable
		/// cancels the scheduled work and tears down whatever that work created.
		/// </summary>
		private static IObservable<T> _CreateWithDispose<T>(
			IScheduler scheduler,
			Func<IObserver<T>, IDisposable> fnPerformOnNexts,
			// If true, taken care of after PerformOnNexts - i.e. the observer disposes itself at the end,
			// if false - you must dispose afterwards.
			bool autoRaiseComplete,
			string caller)
		{
			return Observable
				.Create<T>
				(
					obs =>
					{
						// This is declared outside the scheduled action so the disposal lambda can
						// reach a subscription made later on the scheduler.
						IDisposable	observerDispose		= null;

						var			scheduleDispose		= scheduler.Schedule
						(
							() =>
							{
								try
								{
									observerDispose		= fnPerformOnNexts(obs);
								}
								catch (Exception ex)
								{
									// Failures are logged, tagged with the caller name, and then
									// passed to the subscriber as OnError.
									Log.Error(ex,
										$"ObservableWithInitial fnPerformOnNexts failed: {caller}");
									obs.OnError(ex);
								}
								finally
								{
									// This runs in finally, so completion is raised even when
									// fnPerformOnNexts threw; after that OnError it is ignored.
									if (autoRaiseComplete)
									{
										obs.OnCompleted();
									}
								}
							}
						);

						// If disposal happens before the scheduled work runs, observerDispose is
						// still null and only the pending schedule is cancelled.
						return
						(() =>
						{
							scheduleDispose.Dispose();
							observerDispose?.Dispose();
						});
					}
				);
		}
	}
}
