/*
 * Handles a web request to save one conversation item to a patient's medical record.
 * GetObservableMessages runs the work on the thread-pool scheduler through
 * ObservableHelpers.CreateSingleAsync. It passes the request fields and the workspace id to
 * ISaveConversationItemToRecordService.FetchTicketAndWrite and then emits one reply. On failure
 * that reply is an error message carrying the service's error type and helper text; otherwise it
 * is a success message.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutateSaveConversationItemToRecordHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.MutateSaveConversationItemToRecord;
        private readonly int _workspaceId;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ISaveConversationItemToRecordService _saveConversationItemToRecordService;
        private readonly SaveConversationItemToRecordRequest _request;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        /// <summary>
        /// The workspace id is kept both for the reply factory and as the organisation id passed to
        /// the service.
        /// </summary>
        public MutateSaveConversationItemToRecordHandler(Guid requestId,
                                                         int workspaceId,
                                                         ISchedulerProvider schedulerProvider,
                                                         ISaveConversationItemToRecordService saveConversationItemToRecordService,
                                                         SaveConversationItemToRecordRequest request)
        {
            _workspaceId = workspaceId;
            _schedulerProvider = schedulerProvider;
            _saveConversationItemToRecordService = saveConversationItemToRecordService;
            _request = request;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.MutateSaveConversationItemToRecord, requestId, workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            return ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool, async (IObserver<NativeToWebMessage> obs) =>
            {
                // GetValueOrDefault turns a missing CreateAttachments into false, while
                // SnomedCodes passes through as nullable and the service treats null as no codes.
                var result = await _saveConversationItemToRecordService.FetchTicketAndWrite(_workspaceId, _request.TicketIdentity, _request.PatientId, _request.ItemId, _request.ContentType,
                    _request.CreateAttachments.GetValueOrDefault(), _request.SnomedCodes);
                
                // On failure result.Error is read with .Value, so a failed result is expected to
                // carry an error type.
                if (!result.Success)
                {
                    obs.OnNext(_nativeToWebMessageFactory.CreateErrorMessage(result.Error.Value, result.HelperText));
                    return;
                }
                
                obs.OnNext(_nativeToWebMessageFactory.CreateSuccessMessage());
            });
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateSaveConversationItemToRecord;
    }
}
