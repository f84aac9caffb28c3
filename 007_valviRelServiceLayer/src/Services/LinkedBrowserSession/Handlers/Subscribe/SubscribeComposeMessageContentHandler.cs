/*
 * Streams compose-message text from IComposeContentService to the web side. Each non-null content
 * value is moved to the thread pool scheduler, wrapped as a SubscribeComposeMessageContent success
 * reply, and then cleared from the service. The factory built in the constructor fixes the type,
 * request id and workspace id on every reply, so the handler keeps no other state.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeComposeMessageContentHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeComposeMessageContent;

        public SubscribeComposeMessageContentHandler(Guid requestId, 
            int workspaceId,
            ISchedulerProvider schedulerProvider, 
            IComposeContentService composeContentService)
        {
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
            _schedulerProvider = schedulerProvider;
            _composeContentService = composeContentService;
        }
        
        /// <summary>
        /// Do runs after Select for each value, so ClearMessageContent is called only once that
        /// content has been mapped. Null values are dropped by WhereNotNull before either step and
        /// trigger no clear.
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() => 
            _composeContentService
                .ObservableMessageContent()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .WhereNotNull()
                .Select(_MapToNative)
                .Do(_ => _composeContentService.ClearMessageContent());

        /// <summary>
        /// Every reply has null patient demographics and uses the Sms contact method, whatever the
        /// content.
        /// </summary>
        private NativeToWebMessage _MapToNative(string messageContent) => 
            _nativeToWebMessageFactory.CreateSuccessMessage(
                subscribeComposeMessageContent: new SubscribeComposeMessageContentResponse(
                    messageContent: messageContent, 
                    patientDemographics: null, 
                    contactMethod: ComposeMessageContentContactMethod.Sms));

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeComposeMessageContent;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
        private readonly IComposeContentService _composeContentService;
    }
}
