/*
 * Relays page navigation routes from the navigation provider to the web side as success messages
 * for one subscription request. Each route from Changes is moved onto the ThreadPool scheduler.
 * _MapToNative then wraps it in a PageNavigationRequestResponse built through the request-bound
 * factory.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribePageNavigationRequestHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribePageNavigationRequest;

        private readonly IPageNavigationProvider _pageNavigationProvider;
        private readonly ISchedulerProvider _schedulerProvider;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribePageNavigationRequestHandler(
            Guid requestId,
            int workspaceId,
            IPageNavigationProvider pageNavigationProvider,
            ISchedulerProvider schedulerProvider)
        {
            // The factory fixes the message type, request id and workspace id for every message
            // this subscription produces.
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(
                WebToNativeMessageType.SubscribePageNavigationRequest,
                requestId,
                workspaceId);
            _pageNavigationProvider = pageNavigationProvider;
            _schedulerProvider = schedulerProvider;
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            // ObserveOn makes the mapping and delivery of each route run on the ThreadPool
            // scheduler instead of the thread that raised the navigation change.
            return _pageNavigationProvider
                .Changes()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapToNative);
        }

        /// <summary>
        /// The route is placed in the response as it arrives, with no validation or translation
        /// here.
        /// </summary>
        private NativeToWebMessage _MapToNative(PageNavigationRoute route)
        {
            return _nativeToWebMessageFactory.CreateSuccessMessage(subscribePageNavigationRequest: new PageNavigationRequestResponse(route));
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribePageNavigationRequest;
    }
}
