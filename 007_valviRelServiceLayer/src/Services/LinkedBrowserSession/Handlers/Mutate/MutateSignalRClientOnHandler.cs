/*
 * Handles a web request to start listening for a named SignalR client method. Through
 * ObservableHelpers.CreateSingle on the thread-pool scheduler it registers a callback with the
 * SignalR proxy, then replies with a payload-free success, or with a request-failed error if
 * registering threw. The reply reports only the setup: each later invocation of that method is
 * wrapped with its method name and arguments and pushed to the shared message provider, not
 * returned as part of this request's reply.
 */
using System;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Models;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutateSignalRClientOnHandler : IRequestHandler
    {
        private readonly MutateSignalRClientOnRequest _request;
        private readonly IWebViewSignalRProxyMessageProvider _messageProvider;
        private readonly IWebViewSignalRProxy _signalRProxy;
        private readonly ISchedulerProvider _schedulerProvider;
        private const WebToNativeMessageType _webToNativeMessageType 
            = WebToNativeMessageType.MutateSignalRClientOn;

        private const string _listenerSetupErrorMessage = "Setting up the SignalR listener failed.";

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public MutateSignalRClientOnHandler(Guid requestId, int workspaceId, MutateSignalRClientOnRequest request, IWebViewSignalRProxyMessageProvider messageProvider, IWebViewSignalRProxy signalRProxy, ISchedulerProvider schedulerProvider)
        {
            _request = request;
            _messageProvider = messageProvider;
            _signalRProxy = signalRProxy;
            _schedulerProvider = schedulerProvider;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.MutateSignalRClientOn, requestId, workspaceId);
        }
        
        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateSignalRClientOn;

        public IObservable<NativeToWebMessage> GetObservableMessages()
            => ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _HandleInvocation);

        private NativeToWebMessage _HandleInvocation()
        {
            var result = _SetupListener();
            // The web side gets only the fixed listener-setup message; the exception text stored
            // in the failed Result is not passed on to it.
            if (!result.Success)
                return _nativeToWebMessageFactory.CreateRequestFailedError(_listenerSetupErrorMessage);

            return _nativeToWebMessageFactory.CreateSuccessMessage();
        }
        
        private Result _SetupListener()
        {
            try
            {
                // The callback closes over _request, so every invocation it reports carries this
                // request's method name next to the arguments SignalR delivered.
                _signalRProxy.On(_request.MethodName, args =>
                {
                    var response = new SignalRInvocationsResponse(_request.MethodName, args);
                    _messageProvider.Update(response);
                });
            }
            catch (Exception ex)
            {
                // The exception is logged as a warning and turned into a failed Result, so it does
                // not escape the observable's work and _HandleInvocation chooses the error reply.
                Log.Warning(ex, _listenerSetupErrorMessage);
                return Result.Fail(ex.ToString());
            }
            return Result.Succeed();
        }
    }
}
