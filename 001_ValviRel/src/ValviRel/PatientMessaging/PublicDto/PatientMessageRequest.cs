/*
 * Request to message a patient, extending the patient details request with a required list of
 * messages, each holding a body, signoff, timing, reply flag, attachments, a template and a link.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

public class PatientMessageRequest : PatientDetailsRequest
{
    /// <summary>
    /// Required rejects a missing list, but an empty array is not null, so this attribute lets it
    /// pass.
    /// </summary>
    [Required]
    public ImmutableArray<PatientMessage>? Messages { get; set; }
}

public class PatientMessage
{
    [Required]
    public string MessageBody { get; set; }

    public string MessageSignoff { get; set; }

    public DateTimeOffset? SendTime { get; set; }

    public bool? EnablePatientResponse { get; set; }

    public ImmutableArray<string>? AttachedDocumentIds { get; set; }

    public MessageTemplateWithAttachments MessageTemplate { get; set; }

    public NHSChoicesLink NhsChoicesLink { get; set; }

    public string ClientMessageId { get; set; }
}
