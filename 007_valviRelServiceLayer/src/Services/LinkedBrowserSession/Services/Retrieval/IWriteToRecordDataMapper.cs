/*
 * Turns an already fetched patient thread ticket into write-to-record inputs. One method selects
 * patient thread items from tuples of content type, conversation item id and a reference-only
 * flag. The other checks a set of conversation item ids and yields a single message conversation
 * item. Both report failure as an outbound ErrorType.
 */
using System.Collections.Generic;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Ticket.PublicDto;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Retrieval
{
    public interface IWriteToRecordDataMapper
    {
        WrappedResult<IReadOnlyCollection<PatientThreadItem>, ErrorType> GetPatientThreadItemsFromTicket(TicketIdentity ticketIdentity, string patientId,
            IReadOnlyCollection<(ConversationItemContentType contentItemType, string conversationItemId, bool referenceOnly)> items,
            PatientThreadTicket ticket);

        WrappedResult<Valvirel.Ticket.PublicDto.Conversations.MessageConversationItem, ErrorType> ValidateAndGetConversationItem(TicketIdentity
            ticketIdentity, IReadOnlyCollection<string> conversationItemIds, PatientThreadTicket ticket);
    }
}
