/*
 * Runs task-returning callbacks from observables one at a time in arrival order. Each item is
 * moved onto the given scheduler and turned into a deferred observable of its task via FromAsync;
 * Concat subscribes to the next one only after the previous completes, so tasks never overlap and
 * results keep source order. The obsolete Subscribe overloads instead pass an async lambda as the
 * void onNext, so each task starts without the pipeline waiting for it and later items can run
 * concurrently.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
	public static class ObservableAsync
    {
        const string _obsolete = "Subscribe 'onNext' is void so should not take a task - handle with SubscribeAsync";

        [Obsolete(_obsolete)]
        static public IDisposable Subscribe<T>(this IObservable<T> obs, Func<T, Task> onNext, Action? onCompleted = null)
            => ObservableExtensions.Subscribe<T>(obs, async t => await onNext(t), onCompleted ?? (() => { }));

        [Obsolete(_obsolete)]
        static public IDisposable Subscribe<T, TRet>(this IObservable<T> obs, Func<T, Task<TRet>> onNext) 
            => ObservableExtensions.Subscribe<T>(obs, async t => await onNext(t));

        static public IDisposable SubscribeAsync<T>(this IObservable<T> obs, IScheduler scheduler, Func<T, Task> onNext, Action? onCompleted = null)
            => _SubscribeAsync<T, Task>(obs, scheduler, onNext, onCompleted);

        static public IDisposable SubscribeAsync<T, TRet>(this IObservable<T> obs, IScheduler scheduler, Func<T, Task<TRet>> onNext, Action? onCompleted = null)
            => _SubscribeAsync<T, Task<TRet>>(obs, scheduler, onNext, onCompleted);

        static private IDisposable _SubscribeAsync<T, TTask>(IObservable<T> obs, IScheduler scheduler, Func<T, TTask> onNext, Action? onCompleted) where TTask : Task
        {
            var subsObs = obs.ObserveOn(scheduler).Select(x => Observable.FromAsync(() => onNext(x), scheduler)).Concat();
            // Subscribing is what starts the chain; without it no task would ever run.
            return onCompleted == null ? subsObs.Subscribe() : subsObs.Subscribe(_ => {}, onCompleted);
        }

        static public IObservable<TRes> SelectAsync<T, TRes>(this IObservable<T> obs, Func<T, Task<TRes>> fnGetTask, IScheduler scheduler) 
            => obs.ObserveOn(scheduler).Select(x => Observable.FromAsync(() => fnGetTask(x), scheduler)).Concat();

        /// <summary>
        /// The index is the item's zero-based position in the source, captured before the task is
        /// created.
        /// </summary>
        static public IObservable<TRes> SelectAsync<T, TRes>(this IObservable<T> obs, Func<T, int, Task<TRes>> fnGetTask, IScheduler scheduler) 
            => obs.ObserveOn(scheduler).Select((x, nx) => Observable.FromAsync(() => fnGetTask(x, nx), scheduler)).Concat();

    }
}
