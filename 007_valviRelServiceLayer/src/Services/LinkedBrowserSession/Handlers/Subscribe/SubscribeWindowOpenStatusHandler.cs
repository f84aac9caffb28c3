/*
 * Streams the web view window's visibility to the web side as an open or closed flag. The injected
 * visibility observable is observed on the thread pool. Each value is wrapped in a
 * WindowOpenStatusResponse inside a success message from a factory bound to this request id and
 * workspace id. The handler adds no state or filtering, so its output mirrors the source stream
 * value for value.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeWindowOpenStatusHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.SubscribeWindowOpenStatus;
        private readonly IObservable<WebViewWindowVisibility> _windowStateObservable;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribeWindowOpenStatusHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IObservable<WebViewWindowVisibility> windowStateObservable)
        {
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.SubscribeWindowOpenStatus, requestId, workspaceId);
            _schedulerProvider = schedulerProvider;
            _windowStateObservable = windowStateObservable;
        }

        /// <summary>
        /// There is no DistinctUntilChanged here, so repeated identical visibility values produce
        /// repeated identical messages.
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            _windowStateObservable.ObserveOn(_schedulerProvider.ThreadPool).Select(_MapToNative);

        /// <summary>
        /// Only WebViewWindowVisibility.Visible maps to true, and every other value reports false.
        /// The response goes in the fourteenth payload slot, after thirteen nulls.
        /// </summary>
        private NativeToWebMessage _MapToNative(WebViewWindowVisibility visibility) =>
        _nativeToWebMessageFactory.CreateSuccessMessage(null, null, null, null, null, null, null, null, null, null, null, null, null,
            new WindowOpenStatusResponse(visibility == WebViewWindowVisibility.Visible));

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeWindowOpenStatus;

    }
}
