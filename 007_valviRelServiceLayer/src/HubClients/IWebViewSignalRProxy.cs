/*
 * Hub proxy routed through a web view. InvokeAsync reports a bool result, and handlers receive
 * untyped object arguments. Unlike IHubConnection.On, On returns nothing, so single registrations
 * cannot be disposed; ResetSignalRProxy is the only reset exposed.
 */
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.HubClients
{
    public interface IWebViewSignalRProxy
    {
        Task<bool> InvokeAsync(string methodName);
        Task<bool> InvokeAsync(string methodName, object arg);
        void On(string methodName, Action<object> handler);
        void ResetSignalRProxy();
    }
}
