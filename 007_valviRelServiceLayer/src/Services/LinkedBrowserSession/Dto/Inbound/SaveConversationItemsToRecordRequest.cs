/*
 * Inbound payload for saving conversation items to a patient record. It names the patient, the
 * ticket, the items with their content types, optional SNOMED codes, and whether attachments
 * should be created.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class ConversationItem
{
    public string ItemId { get; set; }

    public ConversationItemContentType ContentType { get; set; }

    /// <summary>
    /// Nullable, so a null value here means the sender did not say whether the item comes from a
    /// scribe consultation.
    /// </summary>
    public bool? IsFromScribeConsultation { get; set; }
}

public class SaveConversationItemsToRecordRequest
{
    public ImmutableArray<ConversationItem> ConversationItems{ get; set; }

    public string PatientId { get; set; }

    public TicketIdentity TicketIdentity {get; set;}

    public bool CreateAttachments { get; set; }

    /// <summary>
    /// An uninitialised ImmutableArray throws on enumeration, so check IsDefault before reading it
    /// when the payload leaves it out.
    /// </summary>
    public ImmutableArray<string> SnomedCodes { get; set; }
}
