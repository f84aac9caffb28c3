/*
 * Holds the fields shared by requests to message a patient: contact details, body and footer,
 * video-consult and send times, attachments or a template, reply permission, patient-list and
 * ticket links, assignee, condition, self-booking, an NHS Choices link and NHS App delivery.
 * Subclasses add how the patient is identified. MessageTemplateWithAttachments describes a chosen
 * template through integer attachment ids, unlike the string document ids used here.
 */
using Valvirel.Ticket.PublicDto;

using System.Collections.Immutable;

namespace Valvirel.PatientMessaging.PublicDto;

public abstract class MessagePatientRequestBase
{
    public string? NhsNumber { get; set; }
    public string? MobileNumber { get; set; }
    public string? EmailAddress { get; set; }
    public string? MessageBody { get; set; }
    public string? MessageFooter { get; set; }
    public bool? IsVideoConsult { get; set; }
    public DateTimeOffset? VideoConsultTime { get; set; }
    public int? OrganisationId { get; set; }
    public string? ClientMessageId { get; set; }
    /// <summary>
    /// A null value means not supplied, which differs from an empty array.
    /// </summary>
    public ImmutableArray<string>? AttachedDocumentIds { get; set; }
    public MessageTemplateWithAttachments? MessageTemplate { get; set; }
    public bool? EnablePatientResponse { get; set; }
    public int? PatientListEntryId { get; set; }
    public int? PatientListId { get; set; }
    public TicketIdentity? TicketIdentity { get; set; }
    /// <summary>
    /// This member is declared without ?, unlike every other member here, so it is not marked as
    /// optional.
    /// </summary>
    public PatientThreadAssignee Assignee { get; set; }
    public Guid? ConditionId { get; set; }
    public string? ConditionName { get; set; }
    public DateTimeOffset? SendTime { get; set; }
    public SelfBookForMessagePatientRequest? SelfBook { get; set; }
    public NHSChoicesLink? NhsChoicesLink { get; set; }
    public bool? TrySendViaNhsApp { get; set; }
    public ImmutableArray<Message>? Messages { get; set; }
}

public class MessageTemplateWithAttachments
{
    public int Id { get; set; }
    /// <summary>
    /// Not nullable, unlike the base request's AttachedDocumentIds. If it is left unset it is a
    /// default ImmutableArray, and enumerating that throws, so check IsDefault before use.
    /// </summary>
    public ImmutableArray<int> AttachmentIds { get; set; }
    public bool? IsPreset { get; set; }
    public string? Group { get; set; }
    public string? Name { get; set; }
    public string? Level { get; set; }
}
