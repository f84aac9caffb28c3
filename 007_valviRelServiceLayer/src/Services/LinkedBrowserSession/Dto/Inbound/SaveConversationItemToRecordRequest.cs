/*
 * Inbound payload naming which conversation item, in which ticket, to write to which patient's
 * record; CreateAttachments and SnomedCodes are optional, and the handler treats a missing
 * CreateAttachments as false.
 */
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class SaveConversationItemToRecordRequest
    {
        public string ItemId { get; set; }
        public string PatientId { get; set; }
        public TicketIdentity TicketIdentity { get; set; }
        public ConversationItemContentType ContentType { get; set; }
        public bool? CreateAttachments { get; set; }
        public ImmutableArray<string>? SnomedCodes { get; set; }
    }
}
