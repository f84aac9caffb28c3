/*
 * Outgoing patient message: body, signature, optional send time, reply flag, attached document
 * ids, an optional NHS Choices link and a client message id.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System;
using System.Collections.Immutable;

public class Message
{
    public required string MessageBody { get; set; }
    public required string MessageSignature { get; set; }

    public DateTimeOffset? SendTime { get; set; }
    
    /// <summary>
    /// Because it is required, EnablePatientResponse must be set in every initializer, even when
    /// the value is false.
    /// </summary>
    public required bool EnablePatientResponse { get; set; }
    
    public required ImmutableArray<string> AttachedDocumentIds { get; set; }

    public NHSChoicesLink? NhsChoicesLink { get; set; }

    public required string ClientMessageId { get; set; }
}
