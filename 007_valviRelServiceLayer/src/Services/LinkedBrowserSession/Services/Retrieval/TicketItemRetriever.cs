/*
 * Resolves requested conversation items against an already-loaded ticket and converts them into
 * entities for saving to a patient record. GetPatientThreadItemsFromTicket has _GetItemsFromTicket
 * find each requested item among the ticket's thread DTOs by mapped content type and id and check
 * that it belongs to the given patient. It then converts each found DTO to a PatientThreadItem
 * through _MapToThreadItem. ValidateAndGetConversationItem takes a separate path for one message:
 * it demands exactly one id, looks the message up among the ticket's message items, and refuses
 * messages sent to a patient recipient. Lookup and validation failures are logged and returned as
 * a failed WrappedResult.
 */
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Conversations;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.PatientThreadService;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;
using PatientThreadContentType = Valvirel.Ticket.PublicDto.PatientThreadContentType;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;
using PatientThreadSMS = Valvirel.Ticket.PublicDto.PatientThreadSMS;
using PatientThreadEmail = Valvirel.Ticket.PublicDto.PatientThreadEmail;
using PatientThreadNhsAppMessage = Valvirel.Ticket.PublicDto.PatientThreadNhsAppMessage;
using PatientThreadItemDto = Valvirel.Ticket.PublicDto.PatientThreadItem;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Retrieval;

/// <summary>
/// Stateless: every method works only on its arguments and logs through the static Serilog logger.
/// </summary>
public static class TicketItemRetriever
{
    /// <summary>
    /// Succeeds only when every requested item is found, belongs to patientId and maps, so one bad
    /// item fails the whole call and the caller never gets a partial list. An empty items list
    /// passes every check and yields an empty collection.
    /// </summary>
    public static WrappedResult<IReadOnlyCollection<PatientThreadItem>, ErrorType> GetPatientThreadItemsFromTicket(TicketIdentity ticketIdentity, string patientId, IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, bool Hide)> items, PatientThreadTicket ticket)
    {
        WrappedResult<IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItemDto? ConversationItem, bool Hide)>, ErrorType> itemsResult = _GetItemsFromTicket(ticketIdentity, patientId, items, ticket);

        if (!itemsResult.Success)
        {
            // Passes the lookup's error type and helper text through unchanged.
            return WrappedResult.Fail<IReadOnlyCollection<PatientThreadItem>, ErrorType>(itemsResult.Error.Value, itemsResult.HelperText);
        }

        // ConversationItem can be dereferenced without a check because _GetItemsFromTicket has
        // already failed if any item was missing. Each request's Hide value goes in as the
        // mapper's third argument.
        ImmutableArray<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItem? ThreadItem)> mappedItems = itemsResult.Result
            .Select(i => (i.ContentType, i.ConversationItemId, ThreadItem: _MapToThreadItem(ticket, i.ConversationItem!, i.Hide)))
            .ToImmutableArray();

        // A null ThreadItem means that the DTO type had no case in _MapToThreadItem or that its
        // mapper threw.
        if (mappedItems.Any(x => x.ThreadItem == null))
        {
            ImmutableArray<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItem? ThreadItem)> failedItems = mappedItems.Where(x => x.ThreadItem == null)
                .ToImmutableArray();
            // Logs all failed ids and types together, so a single warning covers every unmapped
            // item.
            Log.Warning("WriteToRecordDataMapper: Failed to map thread item for ticket {@ticketIdentity} {itemId} {itemType}", ticketIdentity, failedItems.Select(x => x.ConversationItemId), failedItems.Select(x => x.ContentType));
            // No helper text is passed here, unlike the lookup and validation failures.
            return WrappedResult.Fail<IReadOnlyCollection<PatientThreadItem>, ErrorType>(ErrorType.RequestFailed, null);
        }

        // The result keeps the order of the requested items, because Select preserves order.
        return WrappedResult.Create<IReadOnlyCollection<PatientThreadItem>, ErrorType>([.. mappedItems.Select(x => x.ThreadItem!)]);
    }

    public static WrappedResult<MessageConversationItem, ErrorType> ValidateAndGetConversationItem(TicketIdentity ticketIdentity, IReadOnlyCollection<string> conversationItemIds, PatientThreadTicket ticket)
    {
        // An empty list fails here with the same error and text as a list of two or more ids.
        if (conversationItemIds.Count != 1)
        {
            Log.Warning("WriteToRecordDataMapper: Cannot save more than one conversation item to record {@ticketIdentity}. {count} conversation items were provided", ticketIdentity, conversationItemIds.Count);
            return WrappedResult.Fail<MessageConversationItem, ErrorType>(ErrorType.InvalidInput, "Only one conversation item can be saved to record at a time");
        }

        // Counts other than one were rejected just above, so Single() only ever sees a list with
        // exactly one id.
        WrappedResult<MessageConversationItem, ErrorType> itemResult = _GetMessageConversationItem(ticketIdentity, conversationItemIds.Single(), ticket);

        if (!itemResult.Success)
        {
            return WrappedResult.Fail<MessageConversationItem, ErrorType>(itemResult.Error.Value, itemResult.HelperText);
        }

        MessageConversationItem messageConversationItem = itemResult.Result;
        // One notification to a PatientRecipient is enough to reject the whole message; a message
        // with no notifications passes.
        if (messageConversationItem.Notifications.Any(n => n.Recipient is PatientRecipient))
        {
            Log.Warning("WriteToRecordDataMapper: Cannot save conversation item with patient recipients to record {@ticketIdentity}", ticketIdentity);
            return WrappedResult.Fail<MessageConversationItem, ErrorType>(ErrorType.InvalidInput, "Cannot save patient messages to record");
        }

        return WrappedResult.Create<MessageConversationItem, ErrorType>(messageConversationItem);
    }

    /// <summary>
    /// Returns each request paired with its DTO. A duplicated request is looked up again and
    /// appears twice in the result.
    /// </summary>
    private static WrappedResult<IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItemDto? ConversationItem, bool Hide)>, ErrorType> _GetItemsFromTicket(TicketIdentity ticketIdentity, string patientId, IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, bool Hide)> items, PatientThreadTicket ticket)
    {
        // Converts every raw ticket item to its typed thread DTO through PatientThreadHelpers;
        // OfType drops results that are null or not a PatientThreadItemDto, so such entries can
        // never be matched.
        ImmutableArray<PatientThreadItemDto> threadItemDtos = ticket.Items.Value
            .Select(x => PatientThreadHelpers.GetPatientThreadItemFromType(x))
            .OfType<PatientThreadItemDto>().ToImmutableArray();
        // Matches on both mapped content type and id, so an id that exists only under another type
        // counts as missing. SingleOrDefault throws if two DTOs of the same type share an id, and
        // _MapContentType throws for an unlisted content type; neither becomes a failed result.
        var mappedItems = items.Select(it => (it.ContentType, it.ConversationItemId, ConversationItem: threadItemDtos
                .Where(x => _MapContentType(it.ContentType) == x.Type)
                .SingleOrDefault(x => x.Id == it.ConversationItemId), it.Hide)
              )
            .ToImmutableArray();

        // Every missing id is collected before failing, so the log names all of them at once.
        if (mappedItems.Any(x => x.ConversationItem == null))
        {
            IEnumerable<string> missingItems = mappedItems.Where(x => x.ConversationItem == null)
                .Select(x => x.ConversationItemId);
            Log.Warning("TicketItemRetriever: Could not find thread items {threadItemId} in ticket {@ticketIdentity}", missingItems, ticketIdentity);
            return WrappedResult.Fail<IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItemDto? ConversationItem, bool Hide)>, ErrorType>(ErrorType.InvalidInput, "Item could not be found");
        }

        // This check runs only after every item is known to exist, which is why ConversationItem
        // is dereferenced here without a null check. The ids are compared by ordinal string
        // equality, so a difference in case counts as another patient.
        if (mappedItems.Any(x => x.ConversationItem!.PatientValviRelId != patientId))
        {
            IEnumerable<string> incorrectPatientItem = mappedItems.Where(x => x.ConversationItem!.PatientValviRelId != patientId)
                .Select(x => x.ConversationItemId);
            Log.Warning("TicketItemRetriever: Thread items {ticketItemId} not for patient {patientValvirelId}", incorrectPatientItem, patientId);
            return WrappedResult.Fail<IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItemDto? ConversationItem, bool Hide)>, ErrorType>(ErrorType.InvalidInput, "Conversation item not matched to patient");
        }

        // The ImmutableArray is returned as the collection itself, with a non-null
        // ConversationItem in every entry.
        return WrappedResult.Create<IReadOnlyCollection<(ConversationItemContentType ContentType, string ConversationItemId, PatientThreadItemDto? ConversationItem, bool Hide)>, ErrorType>(mappedItems);
    }

    /// <summary>
    /// Unlike _GetItemsFromTicket, this reads ConversationItem directly from the raw items rather
    /// than through PatientThreadHelpers, and it checks no patient id.
    /// </summary>
    private static WrappedResult<MessageConversationItem, ErrorType> _GetMessageConversationItem(TicketIdentity ticketIdentity, string itemId, PatientThreadTicket ticket)
    {
        // The item needs both the Message type and a MessageConversationItem payload; the
        // type-test filter is what keeps x non-null inside SingleOrDefault. Two messages with the
        // same id make SingleOrDefault throw rather than return a failure.
        MessageConversationItem? messageConversationItem = ticket.Items.Value
            .Where(x => x.Type == PatientThreadContentType.Message)
            .Where(x => x.ConversationItem is MessageConversationItem)
            .Select(x => x.ConversationItem as MessageConversationItem)
            .ToImmutableArray()
            .SingleOrDefault(x => x!.Id == itemId);

        if (messageConversationItem == null)
        {
            Log.Warning("TicketItemRetriever: Could not find thread item {threadItemId} in ticket {@ticketIdentity}", itemId, ticketIdentity);
            return WrappedResult.Fail<MessageConversationItem, ErrorType>(ErrorType.InvalidInput, "Item could not be found");
        }

        return WrappedResult.Create<MessageConversationItem, ErrorType>(messageConversationItem);
    }

    /// <summary>
    /// PatientSingleResponse and FloreyResponseNote both map to FloreyResponseNote. A requested item of
    /// either kind can therefore match any single-response entry with the same id.
    /// </summary>
    private static PatientThreadContentType _MapContentType(ConversationItemContentType contentType) =>
        contentType switch
        {
            ConversationItemContentType.PatientSms => PatientThreadContentType.Sms,
            ConversationItemContentType.PatientEmail => PatientThreadContentType.PatientEmail,
            ConversationItemContentType.NhsAppMessage => PatientThreadContentType.NhsAppMessage,
            ConversationItemContentType.PatientSingleResponse => PatientThreadContentType.FloreyResponseNote,
            ConversationItemContentType.FloreyResponseNote => PatientThreadContentType.FloreyResponseNote,
            ConversationItemContentType.PatientTriageRequestNote => PatientThreadContentType.PatientThreadTriageRequestNote,
            ConversationItemContentType.PatientAppointmentRequestNote => PatientThreadContentType.PatientThreadPatientAppointmentRequestNote,
            ConversationItemContentType.LabelTag => PatientThreadContentType.ConversationLabel,
            _ => throw new ArgumentOutOfRangeException(nameof(contentType), contentType, "Invalid content type")
        };

    /// <summary>
    /// Returns null instead of throwing, so GetPatientThreadItemsFromTicket can log and fail on any
    /// item it cannot convert.
    /// </summary>
    private static PatientThreadItem? _MapToThreadItem(PatientThreadTicket ticket, IPatientThreadTransportItem threadItemDto, bool isFromScribeConsultation)
    {
        // The EntityMap is rebuilt from the whole ticket on every call, which means once for each
        // item being mapped.
        EntityMap entityMap = EntityMap.Create(ticket);

        try
        {
            // Only the SMS, email and NHS App message mappers receive the flag; appointment
            // requests get null as their third argument. Labels get the creating user looked up in
            // the entity map, which is passed a null id when Message is null. Any other DTO type
            // gives null.
            return threadItemDto switch
            {
                PatientThreadSMS sms => PatientThreadDtoMappers.MapSms(sms, entityMap, isFromScribeConsultation),
                PatientThreadEmail patientEmail => PatientThreadDtoMappers.MapPatientEmail(patientEmail, entityMap, isFromScribeConsultation),
                PatientThreadNhsAppMessage nhsAppMessage => PatientThreadDtoMappers.MapNhsAppMessage(nhsAppMessage, entityMap, isFromScribeConsultation),
                PatientThreadFloreyResponseNote floreyResponse => PatientThreadDtoMappers.MapFlorey(floreyResponse, entityMap),
                PatientThreadTriageRequestNote triageResponse => PatientThreadDtoMappers.MapPatientTriage(triageResponse, entityMap),
                PatientThreadPatientAppointmentRequestNote appointmentResponse => PatientThreadDtoMappers.MapPatientAppointmentRequest(appointmentResponse, entityMap, null),
                PatientThreadLabel labelResponse => PatientThreadDtoMappers.MapLabel(labelResponse, entityMap,
                    entityMap.TryGetUser(labelResponse.Message?.CreatedByUserId)),
                _ => null
            };
        }
        catch (Exception e)
        {
            // The exception is logged and swallowed here; the caller's warning later adds the item
            // id and type.
            Log.Error(e, "Error while mapping ticket PatientThreadItem dto to PatientThreadItem");
            return null;
        }
    }
}
