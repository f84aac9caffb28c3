/*
 * Plain transfer objects for external email conversations: full conversation snapshots,
 * incremental updates, contacts and directories, and send, upload, update and mark-as-read
 * requests. A conversation or update holds messages as ExternalEmailMessageItem wrappers whose
 * Type says whether Outgoing or Incoming applies. Contacts carry two base64 row-version strings
 * that the two partial update requests send back under the same names. The only logic is a pair of
 * extension methods that decode an attachment upload's base64 data and default its source.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO.ClinicianMessaging;
using valviRel.Shared.DTO.ExternalEmail.ExternalEmailMessages;
using valviRel.Shared.DTO.RecordView;
using Valvirel.Ticket.PublicDto;

namespace valviRel.Shared.DTO.ExternalEmail;

public class ConversationUpdateCollection
{
    /// <summary>
    /// Expression-bodied, so each read builds a fresh instance; a caller that mutates one cannot
    /// change what the next caller gets.
    /// </summary>
    public static ConversationUpdateCollection Empty =>
        new ConversationUpdateCollection { Updates = ImmutableArray<ConversationUpdate>.Empty };

    /// <summary>
    /// Not initialised, so an instance made with new rather than Empty holds a default
    /// ImmutableArray, which throws on enumeration or Length until it is assigned.
    /// </summary>
    public ImmutableArray<ConversationUpdate> Updates { get; set; }
}

/// <summary>
/// One incremental change to a conversation: identity and header fields, plus an optional Event
/// and/or Message; the class does not force exactly one of them to be set.
/// </summary>
public class ConversationUpdate
{
    public string ConversationId { get; set; }
    public string WorkspaceConversationId { get; set; }
    public int? OrganisationId { get; set; }
    public string CaseReference { get; set; }
    public string ConversationSubject { get; set; }
    public PatientThreadPatientId PatientThreadPatientId { get; set; }
    public bool ConversationIsArchived { get; set; }
    public Assignee Assignee { get; set; }

    /// <summary>
    /// Carries the Legacy attribute but is still a settable member, so removing or renaming it
    /// changes the serialized shape.
    /// </summary>
    [Legacy("Not used anymore", UsedByClientsUpToVersion = "4.87")]
    public RecordViewSolveLinData RecordViewData { get; set; }

    /// <summary>
    /// Legacy counterpart of Event; the two are set independently and nothing here copies one into
    /// the other.
    /// </summary>
    [Legacy("Use Event instead", DateMadeLegacy = "2023-05-12", UsedByClientsUpToVersion = "4.38")]
    public AssignedEvent AssignedEvent { get; set; }

    public ConversationEvent Event { get; set; }
    public ExternalEmailMessageItem Message { get; set; }
    /// <summary>
    /// Nullable here, unlike ExternalEmailConversation.LastUpdated, so an update may omit the
    /// timestamp.
    /// </summary>
    public DateTimeOffset? LastUpdated { get; set; }
    public string WorkspaceConversationRowVersion { get; set; }
}

public class ConversationEvent
{
    /// <summary>
    /// The Required marks are checked only when DataAnnotations validation runs; setting the
    /// properties directly is never blocked.
    /// </summary>
    [Required]
    public EventType Type { get; set; }

    [Required]
    public string Id { get; set; }

    [Required]
    public DateTimeOffset RaisedAt { get; set; }

    public string Notes { get; set; }
    public Assignee Assignee { get; set; }
    public PatientThreadUser RaisedByUser { get; set; }

    /// <summary>
    /// Defaults to Empty so an event built without notifications still enumerates safely; a
    /// deserializer or caller may overwrite it.
    /// </summary>
    [Required]
    public ImmutableArray<EventNotification> EventNotifications { get; set; } = ImmutableArray<EventNotification>.Empty;
}

/// <summary>
/// Per-user read status for one event; ReadAt is nullable and is not tied to HasRead by any code
/// here.
/// </summary>
public class EventNotification
{
    public string UserId { get; set; }
    public bool HasRead { get; set; }
    public DateTimeOffset? ReadAt { get; set; }
}

/// <summary>
/// AssigneeType is stored alongside both a user and a user group reference; nothing in the class
/// stops both or neither from being set.
/// </summary>
public class Assignee
{
    public AssigneeType AssigneeType { get; set; }
    public PatientThreadUser AssignedUser { get; set; }
    public PatientThreadUserGroup AssignedUserGroup { get; set; }
}

public class ExternalEmailConversationCollection
{
    /// <summary>
    /// Returns a new instance with an empty array rather than null, so callers can enumerate
    /// Conversations.Value without a null check.
    /// </summary>
    public static ExternalEmailConversationCollection Empty =>
        new ExternalEmailConversationCollection { Conversations = ImmutableArray<ExternalEmailConversation>.Empty };

    /// <summary>
    /// Nullable, so a payload can tell an absent list (null) from an empty one.
    /// </summary>
    public ImmutableArray<ExternalEmailConversation>? Conversations { get; set; }
}

public class ExternalEmailConversation
{
    public string EmailConversationId { get; set; }
    public string WorkspaceConversationId { get; set; }
    /// <summary>
    /// Nullable, so a missing archive flag stays distinct from false.
    /// </summary>
    public bool? IsArchived { get; set; }
    public string CaseReference { get; set; }
    public string ConversationSubject { get; set; }
    public PatientThreadPatientDetails PatientThreadPatient { get; set; }
    public Assignee Assignee { get; set; }
    /// <summary>
    /// Nullable, like Conversations, so an absent message list is distinct from an empty one.
    /// </summary>
    public ImmutableArray<ExternalEmailMessageItem>? Messages { get; set; }
    public DateTimeOffset LastUpdated { get; set; }
    public string WorkspaceConversationRowVersion { get; set; }

    [Legacy("Use Events instead", DateMadeLegacy = "2023-05-12", UsedByClientsUpToVersion = "4.38")]
    public ImmutableArray<AssignedEvent> AssignedEvents { get; set; } = ImmutableArray<AssignedEvent>.Empty;

    /// <summary>
    /// Initialised to Empty so an unset list enumerates safely; the legacy AssignedEvents above is
    /// initialised the same way.
    /// </summary>
    public ImmutableArray<ConversationEvent> Events { get; set; } = ImmutableArray<ConversationEvent>.Empty;
}

public class ExternalEmailUploadAttachmentResponse
{
    public string ExternalEmailAttachmentId { get; set; }
    /// <summary>
    /// Neither array is initialised, so both stay default ImmutableArray values until set.
    /// </summary>
    public ImmutableArray<string> EmailAddresses { get; set; }
    public ImmutableArray<ScannedAddress> ScannedAddresses { get; set; }
}

public class ScannedAddress
{
    public string EmailAddress { get; set; }
    public ExternalEmailContact Contact { get; set; }
}

public class ExternalEmailAttachmentUpload
{
    public string FileName { get; set; }
    public ExternalEmailAttachmentSource? Source { get; set; }

    /// <summary>
    /// Base64 text of the file; GetDataAsBytes decodes it.
    /// </summary>
    public string Data { get; set; }
}

public static class ExternalEmailAttachmentUploadExtensions
{
    /// <summary>
    /// Decodes on every call and returns a new array each time. It throws ArgumentNullException
    /// when Data is null, FormatException when Data is not valid base64, and NullReferenceException
    /// when upload itself is null.
    /// </summary>
    public static byte[] GetDataAsBytes(this ExternalEmailAttachmentUpload upload) =>
        Convert.FromBase64String(upload.Data);

    /// <summary>
    /// Falls back when Source was not supplied: Source null gives LocalFile, and any set value is
    /// returned as is.
    /// </summary>
    public static ExternalEmailAttachmentSource GetSource(this ExternalEmailAttachmentUpload upload) =>
        upload.Source ?? ExternalEmailAttachmentSource.LocalFile;
}

public class ExternalEmailContactsResponse
{
    /// <summary>
    /// Organisation and national lists are separate and each may be null.
    /// </summary>
    public ImmutableArray<ExternalEmailContact>? OrganisationContacts { get; set; }
    public ImmutableArray<ExternalEmailContact>? NationalContacts { get; set; }
}

public class ExternalEmailContact
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string OrganisationName { get; set; }
    public bool? IsHidden { get; set; }
    public bool? IsNationallyAvailable { get; set; }

    /// <summary>
    /// Computed from Service with no setter, so it cannot be set independently; the Obsolete mark
    /// gives a compiler warning wherever it is used.
    /// </summary>
    [Obsolete("Use Service?.Name instead")]
    public string ServiceName => Service?.Name;

    public ExternalEmailContactService Service { get; set; }

    /// <summary>
    /// Same pattern as ServiceName: derived from Institution, read-only, and null when Institution
    /// is null.
    /// </summary>
    [Obsolete("Use Institution?.Name instead")]
    public string InstitutionName => Institution?.Name;

    public ExternalEmailContactInstitution Institution { get; set; }
    public string Notes { get; set; }
    public string PhoneNumber { get; set; }
    public string WebsiteUrl { get; set; }
    /// <summary>
    /// Sent back unchanged as UpdateContactRequest.RowVersionBase64 or
    /// UpdateGlobalContactRequest.RowVersionBase64.
    /// </summary>
    public string RowVersionBase64 { get; set; }
    /// <summary>
    /// Separate version for the organisation-level fields, sent back as
    /// UpdateOrganisationContactDataRequest.RowVersionBase64 or in UpdateContactRequest.
    /// </summary>
    public string OrganisationContactDataRowVersionBase64 { get; set; }
}

public class ExternalEmailContactService
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class ExternalEmailContactInstitution
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class NationalDirectoryEmailContact
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string OrganisationName { get; set; }
    public bool? IsHidden { get; set; }
    public string PostCode { get; set; }
}

/// <summary>
/// The name and contact fields pair with UpdateOrganisationContactDataRequest, and the two ids pair
/// with UpdateGlobalContactRequest; UpdateContactRequest carries all of them at once.
/// </summary>
public class BaseContactRequest
{
    public string DisplayName { get; set; }
    public string Notes { get; set; }
    public string PhoneNumber { get; set; }
    public string WebsiteUrl { get; set; }

    /// <summary>
    /// Nullable int ids of the same kind as ExternalEmailContactService.Id and
    /// ExternalEmailContactInstitution.Id.
    /// </summary>
    public int? ServiceId { get; set; }
    public int? InstitutionId { get; set; }
}

/// <summary>
/// Refers to service and institution by name rather than by id, unlike BaseContactRequest.
/// </summary>
public class ContactUpload
{
    public string EmailAddress { get; set; }
    public string DisplayName { get; set; }
    public string ServiceName { get; set; }
    public string InstitutionName { get; set; }
    public string Notes { get; set; }
    public string PhoneNumber { get; set; }
    public string WebsiteUrl { get; set; }
}

/// <summary>
/// Adds both row-version strings to the full field set, so one request carries the version for each
/// group of fields it changes.
/// </summary>
public class UpdateContactRequest : BaseContactRequest
{
    public string RowVersionBase64 { get; set; }
    public string OrganisationContactDataRowVersionBase64 { get; set; }
}

/// <summary>
/// Covers only service and institution, checked against the contact's RowVersionBase64.
/// </summary>
public class UpdateGlobalContactRequest
{
    public string RowVersionBase64 { get; set; }

    public int? ServiceId { get; set; }
    public int? InstitutionId { get; set; }
}

public class UpdateGlobalContactResponse
{
    public ExternalEmailContact Contact { get; set; }
}

/// <summary>
/// Covers only display name, notes, phone and website, with the organisation-data row version.
/// </summary>
public class UpdateOrganisationContactDataRequest
{
    public string RowVersionBase64 { get; set; }
    public string DisplayName { get; set; }
    public string Notes { get; set; }
    public string PhoneNumber { get; set; }
    public string WebsiteUrl { get; set; }
}

public class UpdateOrganisationContactDataResponse
{
    public ExternalEmailContact Contact { get; set; }
}

public class ExternalEmailContactServicesResponse
{
    public ImmutableArray<ExternalEmailContactService> Services { get; set; }
}

public class ExternalEmailContactInstitutionsResponse
{
    public ImmutableArray<ExternalEmailContactInstitution> Institutions { get; set; }
}

/// <summary>
/// Inherits EmailId and the optional message Type from ExternalEmailId, so a single message is
/// identified by those two fields.
/// </summary>
public class ExternalEmailMarkAsWrittenToRecordRequest : ExternalEmailId
{
    public int? ValviRelOrgId { get; set; }
    public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
    public string CaseReference { get; set; }
}

/// <summary>
/// Starts a conversation, so it carries Subject and a patient id; the reply request carries
/// CaseReference in their place.
/// </summary>
public class ExternalEmailSendInitialRequest
{
    public int? ValviRelOrgId { get; set; }
    public string Subject { get; set; }
    public string BodyTextContent { get; set; }
    public PatientExternalIdentityDto PatientId { get; set; }
    public ExternalEmailContact Recipient { get; set; }
    /// <summary>
    /// Nullable, so no attachments can be sent as null or as an empty array.
    /// </summary>
    public ImmutableArray<string>? ExternalEmailAttachmentIds { get; set; }
    public bool? WithPatientRecordSummary { get; set; }
    public SendMessageMetadata Metadata { get; set; }
}

public class ExternalEmailSendReplyRequest
{
    public int? ValviRelOrgId { get; set; }
    public string BodyTextContent { get; set; }
    public ExternalEmailContact Recipient { get; set; }
    public string CaseReference { get; set; }
    public ImmutableArray<string>? ExternalEmailAttachmentIds { get; set; }
    public bool? WithPatientRecordSummary { get; set; }
    public SendMessageMetadata Metadata { get; set; }
}

public class ExternalEmailSentResponse
{
    public string Id { get; set; }
    public string CaseReference { get; set; }
    public string WorkspaceConversationId { get; set; }
    public string EmailConversationId { get; set; }
    public string ExternalEmailContactId { get; set; }
}

public class GetContactResponse
{
    public ExternalEmailContact Contact { get; set; }
}

public class GetContactMetadataResponse
{
    /// <summary>
    /// Figures arrive as strings, so they are shown as given rather than computed from.
    /// </summary>
    public string NumberOfMessagesSentToContact { get; set; }
    public string OpenRate { get; set; }
    public string ResponseRate { get; set; }
}

public class GetContactDirectoryMetadataResponse
{
    /// <summary>
    /// Nullable flags and figures, so each one may be missing from a response.
    /// </summary>
    public bool? CanDisplayMetadata { get; set; }
    public string NumberOfMessagesSentToContact { get; set; }
    public string NumberOfMessagesBadge { get; set; }
    public string AverageResponseTime { get; set; }
    public string ResponseTimeBadge { get; set; }
    public double? ResponseTimeDays { get; set; }
    public double? DaysSinceLastMessage { get; set; }
    public int? NumberOfMessagesSentInLastMonth { get; set; }
}

/// <summary>
/// Shares its simple name with System.IO.Directory, so a file importing both namespaces must
/// qualify one of them.
/// </summary>
public class Directory
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class GetDirectoriesResponse
{
    public ImmutableArray<Directory> Directories { get; set; }
    public string OrganisationDirectoryId { get; set; }
    /// <summary>
    /// Ids of the same kind as Directory.Id; OrganisationDirectoryId names one directory
    /// separately.
    /// </summary>
    public ImmutableArray<string> SubscribedDirectoryIds { get; set; }
}

public class GetSubscribedDirectoriesResponse
{
    public ImmutableArray<Directory> SubscribedDirectories { get; set; }
    public string OrganisationDirectoryId { get; set; }
}

public class GetNdrContactResponse
{
    public NdrDetails NdrDetails { get; set; }
}

public class NdrDetails
{
    public DateTimeOffset NdrReceivedAt { get; set; }
}

public class PatientMatchingRequest
{
    public PatientExternalIdentityDto PatientId { get; set; }
}

public class ExternalEmailMessageItemSummary
{
    public string CaseReference { get; set; }
    public PatientThreadPatientId PatientThreadPatientId { get; set; }
    public ExternalEmailMessageItem Message { get; set; }
}

public class ExternalEmailAttachment
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}

/// <summary>
/// Wrapper that puts either message subtype behind one property type; readers branch on Type
/// instead of testing which property is non-null.
/// </summary>
public class ExternalEmailMessageItem
{
    /// <summary>
    /// This should be used when deciding whether a message is outgoing or incoming. The otherwise check is not reliable as outgoing might serialize with `Incoming: null`.
    /// </summary>
    public ExternalEmailMessageType Type { get; set; }
    
    public ExternalEmailMessages.ExternalEmailOutgoingMessage Outgoing { get; set; }
    public ExternalEmailMessages.ExternalEmailIncomingMessage Incoming { get; set; }
}

public class ExternalEmailArchiveState
{
    public bool IsArchived { get; set; }
}

public class ExternalEmailAutoReply
{
    public string Email { get; set; }
    public DateTimeOffset? LastUpdated { get; set; }
    public string Text { get; set; }
    public string SummaryText { get; set; }
}

public class ExternalEmailUserState
{
    public string UserId { get; set; }
    
    public bool HasRead { get; set; }
    
    public DateTimeOffset? ReadAt { get; set; }
}

public class ExternalEmailWriteToRecordState
{
    public bool? HasWrittenToRecord { get; set; }
    public string WrittenByUserId { get; set; }
    public string WrittenByUserName { get; set; }
    public DateTimeOffset? WriteTime { get; set; }
}

public class MarkAsReadRequest
{
    /// <summary>
    /// Required on a nullable array fails validation only when it is null; an empty array passes.
    /// OutgoingMessageIds has no such check, so it may be omitted.
    /// </summary>
    [Required]
    public ImmutableArray<string>? IncomingMessageIds { get; set; }

    public ImmutableArray<string>? OutgoingMessageIds { get; set; }
    
    [Required]
    public ImmutableArray<string>? EventIds { get; set; }
}

/// <summary>
/// Abstract, so it is used only through a subclass; it groups message ids that share one case
/// reference and organisation.
/// </summary>
public abstract class ExternalEmailsFromSameConversation
{
    public int? ValviRelOrgId { get; set; }
    public ImmutableArray<ExternalEmailId>? EmailIds { get; set; }
    public string CaseReference { get; set; }
}

public class ExternalEmailId
{
    public string EmailId { get; set; }
    /// <summary>
    /// Nullable, so an id may be sent without saying whether it is incoming or outgoing.
    /// </summary>
    public ExternalEmailMessageType? Type { get; set; }
}

/// <summary>
/// Shared fields of both message directions; each subclass fixes Type as a constant, so it is never
/// sent by the client.
/// </summary>
public abstract class ExternalEmailMessage
{
    public string Id { get; set; }
    public string EmailConversationId { get; set; }
    public int? OrganisationId { get; set; }
    public string CaseReference { get; set; }

    public string PatientValviRelId { get; set; }
    public TicketIdentity TicketIdentity { get; set; }
    /// <summary>
    /// Flat text body kept beside the structured MessageBody; the two are set independently.
    /// </summary>
    public string BodyTextContent { get; set; }
    public MessageBody MessageBody { get; set; }
    public bool? IsTruncated { get; set; }
    public ExternalEmailWriteToRecordState WriteToRecordState { get; set; }
    public ImmutableArray<ExternalEmailAttachment>? Attachments { get; set; }
    public ImmutableArray<ExternalEmailContact>? OtherRecipients { get; set; }
    public ImmutableArray<ExternalEmailUserState>? UserStates { get; set; }

    /// <summary>
    /// Archive state on each message is Legacy; ExternalEmailConversation.IsArchived holds the same
    /// fact for the whole conversation.
    /// </summary>
    [Legacy("Use archive state on conversation", DateMadeLegacy = "2024-01-28", UsedByClientsUpToVersion = "4.153")]
    public ExternalEmailArchiveState ArchiveState { get; set; }

    public abstract ExternalEmailMessageType Type { get; }
}

/// <summary>
/// "Body" is basically _just_ the "Main Message Text Box" that the user writes.
/// </summary>
public class MessageBody
{
    /// <summary>
    /// Prefix, main text and earlier quoted messages are held apart, so each part can be shown or
    /// handled on its own.
    /// </summary>
    public string MessagePrefix { get; set; }
    public string MainMessage { get; set; }
    public string PreviousMessages { get; set; }
}
