/*
 * Declares one asynchronous step that writes a single message conversation item, tied to a ticket
 * and passed with SNOMED code strings, to a patient's record, reporting failure as a
 * WriteToRecordError.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto.Conversations;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public interface IConversationItemWriteToRecordOrchestrator
    {
        Task<Result<WriteToRecordError>> WriteConversationItemsToRecord(OrgId orgId, PatientKey patientKey,
            IReadOnlyCollection<string> snomedCodes, Valvirel.Ticket.PublicDto.TicketIdentity ticketIdentity,
            MessageConversationItem conversationItem, bool createAttachment);
    }
}
