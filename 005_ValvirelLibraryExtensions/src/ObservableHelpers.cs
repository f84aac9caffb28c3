/*
 * Collects Rx building blocks: Unit projections, running accumulations, timed pulses and polling
 * loops, scheduler-bound observable factories and subscription helpers. Most factories take an
 * IScheduler so work and timing run on it, which lets a virtual-time scheduler drive them. The
 * polling loops chain downward: PerformWorkOnLoopWithDelay builds a single-shot observable through
 * CreateSingle, CreateSequence and _Create, and _RepeatWithDelay appends a delayed empty sequence
 * and repeats the whole thing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
	public static class ObservableHelpers
    {
        static public IObservable<Unit> ToObsUnit<T>(this IObservable<T> obs, bool withInitialValue = false)
        {
            var taken = obs.Select(_ => Unit.Instance);
            // With withInitialValue, subscribers get one Unit immediately, before any source item.
            return withInitialValue ? taken.StartWith(Unit.Instance) : taken;
        }

        /// <summary>
        /// Each emission is a new immutable list of every item so far, e.g. a, b, c yields [a],
        /// [a,b], [a,b,c]; size grows with the sequence.
        /// </summary>
        static public IObservable<ImmutableList<T>> ScanTrack<T>(this IObservable<T> obs) 
            => obs.Scan(ImmutableList<T>.Empty, (agg, x) => agg.Add(x));

        static public IObservable<T> PassThroughWith<T>(this IObservable<T> items, Action<T> fnOnNext) 
            => items.Select(x => { fnOnNext(x); return x; });

        static public IObservable<ImmutableList<T>> ScanLastItemsToLimit<T>(this IObservable<T> obs, int countLimit) {
            ImmutableList<T> _aggOp(ImmutableList<T> acc, T val) {
                var result = acc.Add(val);
                // Adds first, then trims from the front: with countLimit 3 and acc [a,b,c], adding
                // d gives four items and GetRange(1, 3) keeps [b,c,d]. A countLimit of 0 yields
                // empty lists; a negative one makes GetRange throw.
                return result.Count <= countLimit
                    ? result
                    : result.GetRange(result.Count - countLimit, countLimit);
            }
            return obs.Scan(ImmutableList<T>.Empty, _aggOp);
        }
        
        static public IObservable<ItemIndex<T>> SelectWithIndex<T>(this IObservable<T> obs)
            => obs.Select(ItemIndex.Create);
        
        static public IObservable<Unit> GeneratePulseAtInterval(IScheduler scheduler, TimeSpan pollInterval, bool withInitial) 
        {
            // fnContinue is always true, so the pulse does not end on its own; ObserveOn moves
            // both the initial Unit and the ticks onto the scheduler.
            var pulse = GenerateAtIntervalFixed(scheduler, scheduler, pollInterval, _ => true, _ => Unit.Instance);
            return withInitial
                    ? pulse.StartWith(Unit.Instance).ObserveOn(scheduler)
                    : pulse.ObserveOn(scheduler);
        }

        static public IObservable<T> GenerateAtIntervalFixed<T>(this IScheduler scheduler, TimeSpan pollInterval, Func<long, bool> fnContinue, Func<long,T> fnGetResult)
            => GenerateAtIntervalFixed<T>(scheduler, scheduler, pollInterval, fnContinue, fnGetResult);

        /// <summary>
        /// Interval emits 0, 1, 2, … every pollInterval; TakeWhile ends the sequence at the first
        /// tick count where fnContinue is false, and Sample at the same period forwards only the
        /// latest tick per window and nothing for an empty window.
        /// </summary>
        static public IObservable<T> GenerateAtIntervalFixed<T>(IScheduler intervalScheduler, IScheduler sampleScheduler, TimeSpan pollInterval, Func<long, bool> fnContinue, Func<long,T> fnGetResult)
            => Observable.Interval(pollInterval, intervalScheduler)
                        .TakeWhile(fnContinue)
                        .Sample(pollInterval, sampleScheduler)
                        .Select(fnGetResult);

        /// <summary>
        /// Adapts the void action to the generic loop by making it return Unit.
        /// </summary>
        static public IObservable<Unit> PerformWorkOnLoopWithDelay(IScheduler scheduler, Action doWork, TimeSpan delay) =>
            PerformWorkOnLoopWithDelay<Unit>(scheduler, doWork.BindWithFixedReturn(Unit.Instance), delay);

        /// <summary>
        /// Each cycle runs doWork once on the scheduler, emits its result and completes, then waits
        /// delay before Repeat resubscribes, so runs are spaced by delay after each one finishes
        /// rather than at a fixed rate.
        /// </summary>
        static public IObservable<T> PerformWorkOnLoopWithDelay<T>(IScheduler scheduler, Func<T> doWork, TimeSpan delay) =>
            _RepeatWithDelay(scheduler, delay, ObservableHelpers.CreateSingle<T>(scheduler, doWork, autoRaiseComplete: true));

        /// <summary>
        /// FromAsync starts a new task on each subscription and passes a token that is cancelled
        /// when that subscription is disposed, so disposing the loop cancels in-flight work.
        /// </summary>
        static public IObservable<T> PerformTaskWorkOnLoopWithDelay<T>(IScheduler scheduler, Func<System.Threading.CancellationToken, Task<T>> doWork, TimeSpan delay) =>
            _RepeatWithDelay(scheduler, delay, Observable.FromAsync(doWork, scheduler));

        static private IObservable<T> _RepeatWithDelay<T>(IScheduler scheduler, TimeSpan delay, IObservable<T> source)
        {
            // The delayed empty sequence emits nothing and completes only after delay, which makes
            // the pause between repeats; an error from source stops Repeat and propagates.
            var repacedEmpty = Observable.Empty<T>().Delay(delay, scheduler);
            return source.Concat(repacedEmpty).Repeat();
        }

        /// <summary>
        /// fnSingleOnNext is called inside the scheduled work of each subscription, not when the
        /// observable is built.
        /// </summary>
        static public IObservable<T> CreateSingle<T>(IScheduler scheduler, Func<T> fnSingleOnNext, bool autoRaiseComplete = true) => 
            CreateSequence(scheduler, () => new[]{fnSingleOnNext()}, autoRaiseComplete);

        /// <summary>
        /// CompositeDisposable disposes in the order added, so the inner subscription is released
        /// before unsubscribe runs.
        /// </summary>
        static public IObservable<T> OnUnsubscribe<T>(this IObservable<T> source, Action unsubscribe) =>
            Observable.Create<T>(o => new CompositeDisposable(source.Subscribe(o), Disposable.Create(unsubscribe)));

        static public IObservable<T> CreateSingleAsync<T>(IScheduler scheduler, Func<IObserver<T>, Task> fnSingleOnNext, bool autoRaiseComplete = true) => 
            _CreateAsync<T>(scheduler, async obs => await fnSingleOnNext(obs), autoRaiseComplete);

        /// <summary>
        /// The enumerable is enumerated inside scheduled work, so a lazy sequence runs on the
        /// scheduler and each subscription enumerates it again.
        /// </summary>
        static public IObservable<T> CreateSequence<T>(this IScheduler scheduler, Func<IEnumerable<T>> fnGetOnNexts, bool autoRaiseComplete = true) => 
            _Create<T>(scheduler, obs => { foreach (var on in fnGetOnNexts()) obs.OnNext(on); }, autoRaiseComplete);

        // INFO - done to allow for thread redirection, but otherwise would stay in same thread - can observeOn easily after completion anyway, then is async subscribe to task
        static public IObservable<T> Create<T>(IScheduler scheduler, Action<IObserver<T>> fnPerformOnNexts, bool autoRaiseComplete) => 
            _Create<T>(scheduler, fnPerformOnNexts, autoRaiseComplete);

        /// <summary>
        /// The disposable from Schedule goes back to Rx, so disposing before the work starts
        /// cancels it, while disposing mid-run does not stop fnPerformOnNexts. With
        /// autoRaiseComplete false, the callback must complete or error the observer itself or the
        /// sequence stays open.
        /// </summary>
        static private IObservable<T> _Create<T>(IScheduler scheduler, Action<IObserver<T>> fnPerformOnNexts, bool autoRaiseComplete) =>
            Observable.Create<T>(obs => scheduler.Schedule(() => {
                fnPerformOnNexts(obs);
                if (autoRaiseComplete) obs.OnCompleted();
            }));

        static public IObservable<T> CreateAsync<T>(IScheduler scheduler, Func<IObserver<T>, Task> fnPerformOnNexts, bool autoRaiseComplete) => _CreateAsync<T>(scheduler, fnPerformOnNexts, autoRaiseComplete);

        static private IObservable<T> _CreateAsync<T>(IScheduler scheduler, Func<IObserver<T>, Task> fnPerformOnNexts, bool autoRaiseComplete) =>
            Observable.Create<T>(obs => scheduler.Schedule(async () => {
                await fnPerformOnNexts(obs);
                if (autoRaiseComplete) obs.OnCompleted();
            }));

        static private bool _EnsureIsNotAsync<T>(Action<T> action) => _EnsureIsNotAsync(action.GetMethodInfo());
        static private bool _EnsureIsNotAsync<T>(Func<T> func) => _EnsureIsNotAsync(func.GetMethodInfo());

        static private bool _EnsureIsNotAsync(MethodInfo methodInfo) => !methodInfo.IsDefined(typeof(AsyncStateMachineAttribute), false);

        /// <summary>
        /// Defers subscribing to source by scheduling it on the current-thread trampoline; on
        /// dispose the pending schedule is cancelled, onSubscriptionDispose runs, then the inner
        /// subscription is disposed if it was made.
        /// </summary>
        static public IObservable<T> BindOnDispose<T>(this IObservable<T> source, Action onSubscriptionDispose) =>
            Observable.Create<T>(obs => {
                IDisposable? innerSub = null;
                // When a trampoline is already running on this thread the subscription is queued,
                // so innerSub can still be null when the disposer runs; the null check covers
                // that.
                var scheduleDispose = Scheduler.Schedule(Scheduler.CurrentThread, () => 
                    innerSub = source.Subscribe(obs.OnNext, obs.OnError, obs.OnCompleted));

                return () => {
                    scheduleDispose.Dispose();
                    onSubscriptionDispose();
                    innerSub?.Dispose();
                };
            });
        /// <summary>
        /// Emits an item, then drops following items until span has passed since the last emitted
        /// one, so a burst within span yields only its first item.
        /// </summary>
        static public IObservable<T> TypingSample<T>(this IObservable<T> items, TimeSpan span, IScheduler scheduler) where T: class
        {
            (bool ShouldRaise, T Value, DateTimeOffset Time) _sel(
                    (bool ShouldRaise, T Value, DateTimeOffset Time) agg, T nxt) 
            {
                var now = scheduler.Now; // ensure wall time (so all rx nodes are the same time for a given moment (virtual scheduler functional-composition))
                // default seeds Value with null, which marks the first item; e.g. with span 300
                // ms, items at 0, 100 and 350 ms give emissions at 0 and 350, since 350 - 0 >=
                // 300.
                return agg.Value == null || now - agg.Time >= span
                        ? (true, nxt, now)
                        : (false, agg.Value, agg.Time);
            }
            return items.ObserveOn(scheduler).Scan(default((bool ShouldRaise, T Value, DateTimeOffset Time)), _sel).Where(x=>x.ShouldRaise).Select(x => x.Value);
        }

        /// <summary>
        /// FromAsync here takes no token, so disposing the returned subscription detaches it
        /// without cancelling the started task.
        /// </summary>
        static public IDisposable RunAsync(Func<Task> fnPerform) => Observable.FromAsync(fnPerform).Run();

        static public IDisposable RunAsync(Func<Task> fnPerform, IScheduler scheduler) => Observable.FromAsync(fnPerform, scheduler).Run();

        static public IDisposable Run<T>(this IObservable<T> obs) => obs.Subscribe();

        static public IDisposable Run<T>(this IObservable<T> obs, Action<Exception> onError) => obs.Subscribe(_ => { }, onError);

        static public IObservable<T> WhereNotNull<T>(this IObservable<T> obs) where T : class => obs.Where(x => x != null);

        static public IObservable<T> WhereHasValue<T>(this IObservable<T?> obs) where T : struct => obs.Where(x => x.HasValue).Select(x => x.Value);

        /// <summary>
        /// Any emission from either source becomes a Unit; the merged sequence completes only after
        /// both sources complete.
        /// </summary>
        static public IObservable<Unit> MergeToUnit<T1, T2>(IObservable<T1> obs1, IObservable<T2> obs2) => Observable.Merge(obs1.Select(_ => Unit.Instance), obs2.Select(_ => Unit.Instance));

        static public IObservable<Unit> MergeToUnit<T1, T2, T3>(IObservable<T1> obs1, IObservable<T2> obs2, IObservable<T3> obs3) => Observable.Merge(MergeToUnit(obs1, obs2), obs3.Select(_ => Unit.Instance));

        /// <summary>
        /// Completes on the first item of obs or when timeout elapses, whichever is first, without
        /// telling them apart; an error from obs before then faults the task.
        /// </summary>
        static public async Task TakeFirstWithTimeout<T>(this IObservable<T> obs, TimeSpan timeout, IScheduler scheduler) =>
            await
            obs.ToObsUnit(false).ObserveOn(scheduler)
            .Merge(Observable.Timer(timeout, scheduler).ToObsUnit(false)) // whichever goes first, abort
            .Take(1);

        static public IDisposable SubscribeWithContext<T>(this IObservable<T> obs, Action<T> onNext, string logPropertyName, object logValue)
            => obs.Subscribe(x => PushProperty.PerformWithPushProperty(() => onNext(x), logPropertyName, logValue));

        /// <summary>
        /// Goes through SubscribeAsync, so items are handled one at a time on scheduler, each
        /// wrapped with the same property name and value.
        /// </summary>
        static public IDisposable SubscribeAsyncWithContext<T>(this IObservable<T> obs, IScheduler scheduler, Func<T, Task> onNext, string logPropertyName, object logValue)
            => obs.SubscribeAsync(scheduler, x => PushProperty.PerformWithPushPropertyAsync(() => onNext(x), logPropertyName, logValue));
    }
}
