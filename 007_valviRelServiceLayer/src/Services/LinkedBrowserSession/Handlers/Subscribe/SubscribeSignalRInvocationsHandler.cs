/*
 * Passes SignalR invocation messages from the web view proxy provider to the web side for one
 * subscription request. Values from Changes already have the outbound response type. After
 * switching to the ThreadPool scheduler, _MapToNative only wraps each one in a success message
 * from the request-bound factory.
 */
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeSignalRInvocationsHandler : IRequestHandler
    {
        private readonly IWebViewSignalRProxyMessageProvider _messageProvider;
        private readonly ISchedulerProvider _schedulerProvider;

        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeSignalRInvocations;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribeSignalRInvocationsHandler(
            Guid requestId,
            int workspaceId,
            IWebViewSignalRProxyMessageProvider messageProvider,
            ISchedulerProvider schedulerProvider)
        {
            _messageProvider = messageProvider;
            _schedulerProvider = schedulerProvider;

            // Built once so every invocation message is tagged with the same message type, request
            // id and workspace id.
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(
                WebToNativeMessageType.SubscribeSignalRInvocations,
                requestId,
                workspaceId);
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeSignalRInvocations;

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            // ObserveOn moves wrapping and delivery of each invocation onto the ThreadPool
            // scheduler, away from the thread on which the provider emitted it.
            return _messageProvider.Changes()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapToNative);
        }

        /// <summary>
        /// The provider's response object is attached directly as the subscribeSignalRInvocations
        /// payload, with no translation.
        /// </summary>
        private NativeToWebMessage _MapToNative(
            SignalRInvocationsResponse message)
            => _nativeToWebMessageFactory.CreateSuccessMessage(
                subscribeSignalRInvocations: message);
    }
}
