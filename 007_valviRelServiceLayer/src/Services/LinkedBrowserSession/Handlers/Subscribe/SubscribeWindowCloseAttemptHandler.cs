/*
 * Forwards close attempts on the compose window to the web side. Each Unit emitted by the
 * close-attempt service's Changes stream is moved onto the thread pool and turned into a success
 * message with no payload. That message comes from a factory bound to this request id and
 * workspace id. Nothing is filtered or deduplicated, so every close attempt produces one message
 * for as long as the service's stream runs.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeWindowCloseAttemptHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.SubscribeWindowCloseAttempt;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IComposeWindowCloseAttemptService _composeWindowCloseAttemptService;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribeWindowCloseAttemptHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider, IComposeWindowCloseAttemptService composeWindowCloseAttemptService)
        {
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.SubscribeWindowCloseAttempt, requestId, workspaceId);
            _schedulerProvider = schedulerProvider;
            _composeWindowCloseAttemptService = composeWindowCloseAttemptService;
        }

        /// <summary>
        /// ObserveOn comes before Select, so building each message runs on the thread-pool
        /// scheduler rather than on the thread that raised the change.
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            _composeWindowCloseAttemptService.Changes().ObserveOn(_schedulerProvider.ThreadPool).Select(_MapToNative);

        /// <summary>
        /// The Unit argument carries no data and is ignored; only the fact that an event occurred
        /// reaches the web side.
        /// </summary>
        private NativeToWebMessage _MapToNative(Unit a) =>
        _nativeToWebMessageFactory.CreateSuccessMessage();

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeWindowCloseAttempt;

    }
}
