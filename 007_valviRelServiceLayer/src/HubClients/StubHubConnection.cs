/*
 * Supplies the shared lifecycle part of hub connections that run without a server. Start, stop and
 * dispose only log and wait one second, while close callbacks are queued and invoked together by a
 * single timer. Derived connections use the protected helpers to cast results, log calls and build
 * the exception for method names they do not handle.
 */
using System.Collections.Concurrent;
using Valvirel.Library.Extensions;
using Serilog;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Timers;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    /// Base class for mocking HubConnection functionality.
    /// Recommend to ctrl+click on types inside below methods to view the C# SignalR code. Example "IDisposable" vs "IHubConnection"
    /// </summary>
    public abstract class StubHubConnection
    {
        readonly IDisposable _dispose;
        /// <summary>
        /// Queue order is the order callbacks run in. The timer fires only once, so a callback
        /// registered after it has fired is never invoked.
        /// </summary>
        readonly ConcurrentQueue<Func<Exception, Task>> _mapOnCloseCallBacks = new ConcurrentQueue<Func<Exception, Task>>();
        static readonly TimeSpan _autoCloseHubTimePeriod = TimeSpan.FromMinutes(30);
      
        protected StubHubConnection(ISchedulerProvider schedulerProvider)
        {
            // Observable.Timer emits once after 30 minutes. Each queued callback is then awaited
            // in turn, in registration order, and each gets a new exception.
            this._dispose = Observable.Timer(_autoCloseHubTimePeriod)
                .SubscribeAsync(schedulerProvider.ThreadPool,
                    async x =>
                    {
                        foreach (var cb in _mapOnCloseCallBacks)
                        {
                            await cb(new Exception("AutoRestart connection"));
                        }
                    });
        }

        public Task StartAsync() // Called by:- HubClient.Start()
        {
            _Trace("Start");
            return Task.Delay(TimeSpan.FromSeconds(1));
        }
        public Task StopAsync()  // Called by:- HubClient_Disconnect()/AbortConnection
        {
            _Trace("Stop");
            return Task.Delay(TimeSpan.FromSeconds(1));
        }
        public Task DisposeAsync()
        {
            _Trace("Dispose");
            // Ends the pending timer subscription before the registered callbacks are cleared.
            _dispose.Dispose();
            _mapOnCloseCallBacks.DequeueAll();
            return Task.Delay(TimeSpan.FromSeconds(1));
        }
        public void RegisterOnClosedEvent(Func<Exception, Task> callBack) // Called by:- HubClient.HubConnection_Closed
        {
            _Trace("Register on Close");
            _mapOnCloseCallBacks.Enqueue(callBack);
        }
        protected static T _Cast<T>(object obj)
        {
            // Unboxes or casts directly, so a value of another type throws InvalidCastException at
            // the point of use.
            return (T) obj;
        }
        protected static void _Trace(string call)
        {
            Log.Verbose($"Mock Hub Connection:\n{call}");
        }
        /// <summary>
        /// Returns rather than throws, so callers write throw _UnhandledMethod(name) and the
        /// compiler sees that branch as ending.
        /// </summary>
        protected static Exception _UnhandledMethod(string methodName)
        {
            return new NotImplementedException($"Unexpected method: {methodName}");
        }
    }
}
