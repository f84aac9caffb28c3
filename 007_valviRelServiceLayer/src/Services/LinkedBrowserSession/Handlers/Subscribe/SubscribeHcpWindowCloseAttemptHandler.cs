/*
 * Forwards each close attempt on the HCP compose window to the web side as a success message with
 * no payload, for one subscription request. GetObservableMessages subscribes to the service's
 * Changes stream and moves delivery to the scheduler provider's ThreadPool scheduler. It maps each
 * Unit through _MapToNative.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeHcpWindowCloseAttemptHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeHcpWindowCloseAttempt;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IHcpComposeWindowCloseAttemptService _hcpComposeWindowCloseAttemptService;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribeHcpWindowCloseAttemptHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IHcpComposeWindowCloseAttemptService hcpComposeWindowCloseAttemptService)
        {
            // Binds the message type, request id and workspace id once, so each emitted message is
            // correlated to the request that opened the subscription.
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(
                WebToNativeMessageType.SubscribeHcpWindowCloseAttempt,
                requestId,
                workspaceId);
            _schedulerProvider = schedulerProvider;
            _hcpComposeWindowCloseAttemptService = hcpComposeWindowCloseAttemptService;
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            // ObserveOn means building and delivering the message happens on the ThreadPool
            // scheduler rather than on the thread that reported the close attempt.
            return _hcpComposeWindowCloseAttemptService
                .Changes()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapToNative);
        }

        /// <summary>
        /// The Unit carries no data; the arrival of a message is itself the signal that a close was
        /// attempted, so no payload is attached.
        /// </summary>
        private NativeToWebMessage _MapToNative(Unit a)
        {
            return _nativeToWebMessageFactory.CreateSuccessMessage();
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeHcpWindowCloseAttempt;
    }
}
