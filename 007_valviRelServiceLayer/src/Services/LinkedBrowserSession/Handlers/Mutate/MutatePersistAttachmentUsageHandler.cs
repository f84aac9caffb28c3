/*
 * Handles the request that records attachment usage. It reads nothing from the request: the work
 * handed to ObservableHelpers.CreateSingle with the thread-pool scheduler tells the attachment
 * service that the user viewed attachments and then returns a success reply with no payload. The
 * reply factory is built in the constructor from the request id and workspace id, so every reply
 * carries them.
 */
using System;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Models;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutatePersistAttachmentUsageHandler : IRequestHandler
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IAttachmentService _attachmentService;

        private const WebToNativeMessageType _webToNativeMessageType
            = WebToNativeMessageType.MutatePersistAttachmentUsage;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public MutatePersistAttachmentUsageHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider, IAttachmentService attachmentService)
        {
            _schedulerProvider = schedulerProvider;
            _attachmentService = attachmentService;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.MutatePersistAttachmentUsage, requestId, workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
            => ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () =>
            {
                // The success reply is built only after this call returns, so if it throws, no
                // success message is produced.
                _attachmentService.RegisterUserViewedAttachments();
                return _nativeToWebMessageFactory.CreateSuccessMessage();
            });

        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutatePersistAttachmentUsage;
    }
}
