/*
 * Fetches a ticket and writes the chosen conversation items to a patient's record asynchronously,
 * failing with an outbound ErrorType. Each item is a tuple of content type, item id and a Selected
 * flag. Attachment creation and SNOMED codes apply to the whole call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using ConversationItem = Valvirel.Ticket.PublicDto.Conversations.ConversationItem;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public interface ISaveConversationItemsToRecordService
    {
        Task<Result<ErrorType>> FetchTicketAndWriteCategorisedItemsToRecord(int orgId, TicketIdentity ticketIdentity, string patientId,
            IReadOnlyCollection<(ConversationItemContentType ContentType, string ItemId, bool Selected)> items, bool createAttachments,
            IReadOnlyCollection<string> snomedCodes);
    }
}
