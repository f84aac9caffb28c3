/*
 * Abstraction of a hub connection. It covers start, stop and async disposal, and a callback for
 * the closed event. It invokes server methods by name with zero or one argument, with or without a
 * typed result. It registers handlers taking up to two arguments, each registration returning an
 * IDisposable.
 */
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.HubClients
{
    public interface IHubConnection
    {
        Task StartAsync();
        Task StopAsync();
        Task DisposeAsync();
        void RegisterOnClosedEvent(Func<Exception, Task> callBack);
        Task InvokeAsync(string methodName);
        Task InvokeAsync(string methodName, object arg);
        Task<T> InvokeAsync<T>(string methodName);
        Task<T> InvokeAsync<T>(string methodName, object arg);
        IDisposable On(string methodName, Action handler);
        IDisposable On<T>(string methodName, Action<T> handler);
        IDisposable On<T1, T2>(string methodName, Action<T1, T2> handler);
    }
}
