/*
 * Forwards a SignalR method call from the web page through IWebViewSignalRProxy and replies with
 * success once the call completes. It replies with a request-failed error if the call throws.
 * _HandleInvocation runs through CreateSingleAsync on the thread pool and pushes its reply onto
 * the observer, and _InvokeSignalRMethodAsync picks the proxy overload to use.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutateSignalRClientInvokeHandler : IRequestHandler
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly MutateSignalRClientInvokeRequest _request;
        private readonly IWebViewSignalRProxy _signalRProxy;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        private const WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.MutateSignalRClientInvoke;

        public MutateSignalRClientInvokeHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider,
            MutateSignalRClientInvokeRequest request,
            IWebViewSignalRProxy signalRProxy)
        {
            _schedulerProvider = schedulerProvider;
            _request = request;
            _signalRProxy = signalRProxy;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateSignalRClientInvoke;

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            return ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool,
                _HandleInvocation);
        }

        /// <summary>
        /// Any exception from the call is caught here and becomes a reply, so a failed invoke still
        /// answers the web page.
        /// </summary>
        private async Task _HandleInvocation(IObserver<NativeToWebMessage> obs)
        {
            try
            {
                await _InvokeSignalRMethodAsync();
            }
            catch (Exception err)
            {
                Log.Error(err, "There was an error trying to invoke a SignalR method.");
                obs.OnNext(_nativeToWebMessageFactory.CreateRequestFailedError(
                    "There was an error trying to invoke a SignalR method."));
                // Returning here stops a success message from following the error reply.
                return;
            }

            // Success is sent only after the awaited invoke finishes without throwing.
            obs.OnNext(_nativeToWebMessageFactory.CreateSuccessMessage());
        }

        private async Task _InvokeSignalRMethodAsync()
        {
            // A null Parameter picks the overload that takes only the method name, so no null
            // argument is sent to the hub.
            if (_request.Parameter != null)
            {
                await _signalRProxy.InvokeAsync(_request.MethodName, _request.Parameter);
            }
            else
            {
                await _signalRProxy.InvokeAsync(_request.MethodName);
            }
        }
    }
}
