/*
 * Relays SignalR connection lifecycle events from the web view proxy to the web side for one
 * subscription request. ConnectionState emits values already typed as the outbound response. Each
 * one is moved to the ThreadPool scheduler and wrapped by _MapToNative in a success message from
 * the factory bound to this request's id and workspace.
 */
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeSignalRLifecycleEventsHandler : IRequestHandler
    {
        private readonly IWebViewSignalRProxyConnectionLifecycleEventProvider _connectionProvider;
        private readonly ISchedulerProvider _schedulerProvider;

        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeSignalRLifecycleEvents;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribeSignalRLifecycleEventsHandler(
            Guid requestId,
            int workspaceId,
            IWebViewSignalRProxyConnectionLifecycleEventProvider eventsProvider,
            ISchedulerProvider schedulerProvider)
        {
            // The constructor parameter named eventsProvider is stored as _connectionProvider,
            // which is the only source GetObservableMessages reads.
            _connectionProvider = eventsProvider;
            _schedulerProvider = schedulerProvider;

            _nativeToWebMessageFactory = new NativeToWebMessageFactory(
                WebToNativeMessageType.SubscribeSignalRLifecycleEvents,
                requestId,
                workspaceId);
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeSignalRLifecycleEvents;

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            // ObserveOn moves wrapping and delivery of each event onto the ThreadPool scheduler,
            // so consumers do not run on the thread that raised the state change.
            return _connectionProvider.ConnectionState()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapToNative);
        }

        /// <summary>
        /// Each lifecycle event is passed unchanged as the subscribeSignalRLifecycleEvents payload
        /// of a success message.
        /// </summary>
        private NativeToWebMessage _MapToNative(
            SignalRLifecycleEventsResponse @event)
            => _nativeToWebMessageFactory.CreateSuccessMessage(
                subscribeSignalRLifecycleEvents: @event);
    }
}
