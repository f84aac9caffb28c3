/*
 * Adapts a SignalR HubConnection to IHubConnection by passing every call straight through to the
 * wrapped connection. It adds no state or logic of its own, so starting, stopping, invoking hub
 * methods and handling closure all behave exactly as the underlying connection does. The Wrap
 * extension at the end is how the factory creates it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

namespace valviRel.ServiceLayer.HubClients
{
    public class HubConnectionWrapper : IHubConnection
    {
        private readonly HubConnection _connection;

        public HubConnectionWrapper(HubConnection connection)
        {
            _connection = connection;
        }

        public Task StartAsync()
        {
            return _connection.StartAsync();
        }

        public Task StopAsync()
        {
            return _connection.StopAsync();
        }

        public Task DisposeAsync()
        {
            // The underlying DisposeAsync returns a ValueTask, and AsTask converts it to the Task
            // that IHubConnection expects.
            return _connection.DisposeAsync().AsTask();
        }

        public void RegisterOnClosedEvent(Func<Exception, Task> callBack)
        {
            // This adds to the Closed event rather than replacing it, so every registered callback
            // runs when the connection closes, and the wrapper has no way to remove one.
            _connection.Closed += callBack;
        }

        public Task InvokeAsync(string methodName)
        {
            return _connection.InvokeAsync(methodName);
        }

        public Task InvokeAsync(string methodName, object arg)
        {
            return _connection.InvokeAsync(methodName, arg);
        }

        public Task<T> InvokeAsync<T>(string methodName)
        {
            return _connection.InvokeAsync<T>(methodName);
        }

        public Task<T> InvokeAsync<T>(string methodName, object arg)
        {
            return _connection.InvokeAsync<T>(methodName, arg);
        }

        /// <summary>
        /// Disposing the returned subscription unregisters the handler from the hub method.
        /// </summary>
        public IDisposable On(string methodName, Action handler)
        {
            return _connection.On(methodName, handler);
        }

        public IDisposable On<T>(string methodName, Action<T> handler)
        {
            return _connection.On(methodName, handler);
        }

        public IDisposable On<T1, T2>(string methodName, Action<T1, T2> handler)
        {
            return _connection.On(methodName, handler);
        }
    }

    public static class HubConnectionHelpers
    {
        public static IHubConnection Wrap(this HubConnection connection)
        {
            return new HubConnectionWrapper(connection);
        }
    }
}
