/*
 * The two concrete message directions, each fixing its Type through a read-only override. Sender
 * and recipient swap types: an outgoing message is sent by an internal user to an external
 * contact, and an incoming one the other way.
 */
using System;
using valviRel.Shared.DTO.ClinicianMessaging;

namespace valviRel.Shared.DTO.ExternalEmail.ExternalEmailMessages;

/// <summary>
/// The "sent" part of a conversation
/// </summary>
public class ExternalEmailOutgoingMessage : ExternalEmailMessage
{
    /// <summary>
    /// Getter-only override, so the value is computed rather than set.
    /// </summary>
    public override ExternalEmailMessageType Type => ExternalEmailMessageType.Outgoing;
    public PatientThreadUser Sender { get; set; }
    public ExternalEmailContact Recipient { get; set; }
    public DateTimeOffset? SentTime { get; set; }
}

/// <summary>
/// The "received" part of the conversation
/// </summary>
public class ExternalEmailIncomingMessage : ExternalEmailMessage
{
    public override ExternalEmailMessageType Type => ExternalEmailMessageType.Incoming;
    public ExternalEmailContact Sender { get; set; }
    public PatientThreadUser Recipient { get; set; }
    public DateTimeOffset? ReceivedTime { get; set; }
    /// <summary>
    /// Separate from ReceivedTime and from per-user states; nullable until set.
    /// </summary>
    public DateTimeOffset? DateReadByGp { get; set; }
}
