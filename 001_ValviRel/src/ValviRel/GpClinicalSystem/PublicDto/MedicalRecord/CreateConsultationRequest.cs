/*
 * Request shapes for creating a consultation on a patient's record. The patient is identified by
 * an external identity, the consultation date is required, and the consultation itself is an
 * ordered, immutable list of items. The item and attachment types hold optional content, so the
 * shape alone does not limit how many of them one item fills in.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;

namespace valviRel.GpClinicalSystem.PublicDto.MedicalRecord;

public class CreateConsultationRequest
{
    public required PatientExternalIdentityDto ExternalIdentity { get; init; }
    /// <summary>
    /// ImmutableArray keeps the item list from changing after the request is built.
    /// </summary>
    public required ImmutableArray<ConsultationItemRequest> Consultation { get; init; }
    public required DateTime Date { get; init; }
}


public class ConsultationItemRequest
{
    public string? FreeText { get; init; }
    public CodedTerm? CodedTerm { get; init; }
    public NumericItem? NumericItem { get; init; }

    /// <summary>
    /// Optional and separate from the consultation-level Date above, so one item can carry a date
    /// of its own.
    /// </summary>
    public DateTime? Date { get; init; }
    public ConsultationAttachmentRequest? Attachment { get; init; }
}


public class ConsultationAttachmentRequest
{
    /// <summary>
    /// The only required attachment field; title, URL, file name and inline content are all
    /// optional.
    /// </summary>
    public required string ValvirelId { get; init; }
    public string? Title { get; init; }
    public Uri? Url { get; init; }
    public string? FileName { get; init; }
    /// <summary>
    /// Base 64 encoding of an attachment as byte[].
    /// </summary>
    public string? ContentBase64 { get; init; }
}
