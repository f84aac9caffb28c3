/*
 * Forwards each conversation id change from IConversationIdProvider to the web side as a
 * SubscribeConversationId success reply, observed on the thread pool scheduler. The factory made
 * in the constructor stamps every reply with the request and workspace ids.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeConversationIdHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeConversationId;

        public SubscribeConversationIdHandler(Guid requestId,
            int workspaceId,
            IConversationIdProvider conversationIdProvider, 
            ISchedulerProvider schedulerProvider)
        {
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
            _conversationIdProvider = conversationIdProvider;
            _schedulerProvider = schedulerProvider;
        }
        
        /// <summary>
        /// No filter is applied, so every value the provider emits, a null id included, becomes a
        /// reply. Completion and errors from the provider's stream pass straight through ObserveOn
        /// and Select.
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() =>  _conversationIdProvider.Changes()
            .ObserveOn(_schedulerProvider.ThreadPool)
            .Select(_MapToNative);

        /// <summary>
        /// Wraps the id unchanged in a ConversationIdResponse.
        /// </summary>
        private NativeToWebMessage _MapToNative(string conversationId) =>
            _nativeToWebMessageFactory.CreateSuccessMessage(
                subscribeConversationId: new ConversationIdResponse(conversationId));

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeConversationId;

        private readonly IConversationIdProvider _conversationIdProvider;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
    }
}
