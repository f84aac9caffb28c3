/*
 * Collects subscriptions to .NET events and to observables so that they can all be ended with one
 * Dispose call. Event subscriptions are built with FromEventPattern from add and remove handler
 * delegates. Async handlers run through SubscribeAsync on the scheduler given. Every subscription
 * made here is added to one list.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public class TrackedObservables : IDisposable
    {
        private readonly List<IDisposable> _eventDisposables = new List<IDisposable>();

        public void SubscribeAndRegister<TDelegate, TEventArgs>(
            Action<TDelegate> addHandler,
            Action<TDelegate> removeHandler,
            Action<EventPattern<TEventArgs>> fnSubscribe
        )
        {
            // Turns the event into an observable and subscribes the synchronous handler to it.
            _SubscribeAndRegister<TDelegate, TEventArgs>(addHandler, removeHandler, x => x.Subscribe(fnSubscribe));
        }

        public void SubscribeAsyncAndRegister<TDelegate, TEventArgs>(
            Action<TDelegate> addHandler,
            Action<TDelegate> removeHandler,
            Func<EventPattern<TEventArgs>, Task> fnSubscribeAsync,
            IScheduler scheduler
        )
        {
            // Like the synchronous version, but the handler returns a Task and is run through
            // SubscribeAsync on the given scheduler.
            _SubscribeAndRegister<TDelegate, TEventArgs>(addHandler, removeHandler, x => x.SubscribeAsync(scheduler, fnSubscribeAsync));
        }

        private void _SubscribeAndRegister<TDelegate, TEventArgs>(
            Action<TDelegate> addHandler,
            Action<TDelegate> removeHandler,
            Func<IObservable<EventPattern<TEventArgs>>, IDisposable> subscribe
            )
        {
            // FromEventPattern attaches the handler through addHandler when subscribed, and
            // removes it through removeHandler when that subscription is disposed. So disposing
            // the registered subscription detaches the event.
            var observable = Observable.FromEventPattern<TDelegate, TEventArgs>(addHandler, removeHandler);
            var disposable = subscribe(observable);
            _eventDisposables.Add(disposable);
        }

        public void SubscribeAsyncAndRegister<T>(
            IObservable<T> obs,
            Func<T, Task> fnSubscribeAsync,
            IScheduler scheduler
        )
        {
            var disposable = obs.SubscribeAsync(scheduler, fnSubscribeAsync);
            _eventDisposables.Add(disposable);
        }

        public void SubscribeAndRegister<T>(
            IObservable<T> obs,
            Action<T> fnSubscribe
        )
        {
            var disposable = obs.Subscribe(fnSubscribe);
            _eventDisposables.Add(disposable);
        }

        /// <summary>
        /// Adopts a subscription made elsewhere, so this object's Dispose ends it too.
        /// </summary>
        public void RegisterSubscription(IDisposable subscription)
        {
            _eventDisposables.Add(subscription);
        }

        public void Dispose()
        {
            // Subscriptions are disposed in the order they were registered, and then the list is
            // cleared. So a second Dispose does nothing, and anything registered afterwards starts
            // a new list.
            _eventDisposables.ForEach(x => x.Dispose());
            _eventDisposables.Clear();
        }
    }
}
