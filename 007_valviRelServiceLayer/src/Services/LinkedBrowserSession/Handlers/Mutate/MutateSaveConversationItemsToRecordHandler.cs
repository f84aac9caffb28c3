/*
 * Saves the conversation items chosen on the web page into the patient record. Each requested item
 * is reduced to a tuple of content type, item id and scribe flag. An empty selection is rejected.
 * The service then receives the workspace, ticket, patient, tuples, attachment flag and SNOMED
 * codes, and its result becomes an error reply or a success reply. It runs through
 * CreateSingleAsync and pushes replies onto the observer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

public class MutateSaveConversationItemsToRecordHandler : IRequestHandler
{
    private const WebToNativeMessageType _webToNativeMessageType =
        WebToNativeMessageType.MutateSaveConversationItemsToRecord;

    /// <summary>
    /// The workspace id is kept on its own because the save call needs it as well as the factory.
    /// </summary>
    private readonly int _workspaceId;
    private readonly ISchedulerProvider _schedulerProvider;

    private readonly ISaveConversationItemsToRecordService
        _saveConversationItemsToRecordService;

    private readonly SaveConversationItemsToRecordRequest _request;

    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateSaveConversationItemsToRecordHandler(Guid requestId, int workspaceId,
        ISchedulerProvider schedulerProvider,
        ISaveConversationItemsToRecordService saveConversationItemsToRecordService,
        SaveConversationItemsToRecordRequest request)
    {
        _workspaceId = workspaceId;
        _schedulerProvider = schedulerProvider;
        _saveConversationItemsToRecordService = saveConversationItemsToRecordService;
        _request = request;
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        return ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool, async obs =>
        {
            // GetValueOrDefault turns a missing scribe flag into false. For example, an item with
            // IsFromScribeConsultation null becomes (ContentType, ItemId, false). The immutable
            // array fixes the selection before the await.
            var conversationItemsToSave = _request.ConversationItems
                .Select(x => (x.ContentType, x.ItemId,
                    x.IsFromScribeConsultation.GetValueOrDefault()))
                .ToImmutableArray();

            // With no items, an InvalidInput error is sent and the service is never called.
            if (conversationItemsToSave.None())
            {
                obs.OnNext(_nativeToWebMessageFactory.CreateErrorMessage(ErrorType.InvalidInput,
                    "No conversation items were provided"));
                return;
            }

            var result = await _saveConversationItemsToRecordService.FetchTicketAndWriteCategorisedItemsToRecord(
                _workspaceId, _request.TicketIdentity, _request.PatientId,
                conversationItemsToSave, _request.CreateAttachments, _request.SnomedCodes);

            if (!result.Success)
            {
                // This relies on every failed result carrying an Error value. HelperText becomes
                // the message shown alongside it.
                obs.OnNext(_nativeToWebMessageFactory.CreateErrorMessage(result.Error!.Value, result.HelperText));
            }
            else
            {
                // Success is sent only when the service reports Success.
                obs.OnNext(_nativeToWebMessageFactory.CreateSuccessMessage());
            }
        });
    }

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateSaveConversationItemsToRecord;
}
