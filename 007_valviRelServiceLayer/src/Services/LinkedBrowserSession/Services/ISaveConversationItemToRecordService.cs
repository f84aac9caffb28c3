/*
 * Contract for fetching a ticket and writing one of its thread items, with optional SNOMED codes,
 * to the record; failures come back as an ErrorType.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Ticket.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public interface ISaveConversationItemToRecordService
    {
        Task<Result<ErrorType>> FetchTicketAndWrite(int orgId, TicketIdentity ticketIdentity, string patientId,
            string itemId,
            ConversationItemContentType contentType, bool createAttachments, ImmutableArray<string>? snomedCodes);
    }
}
