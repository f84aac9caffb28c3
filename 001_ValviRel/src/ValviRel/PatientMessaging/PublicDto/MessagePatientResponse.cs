/*
 * Result of messaging a patient: a required ticket identity, optional video consult URL and id,
 * and per-channel arrays of SMS, email and NHS App messages.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using Valvirel.Ticket.PublicDto;
using valviRel.Shared.Classes;
using System.Collections.Immutable;

public class MessagePatientResponse
{
    public string VideoConsultUrl { get; init; }
    public string VideoConsultId { get; init; }
    public required TicketIdentity TicketIdentity { get; init; }
    /// <summary>
    /// Marked legacy in favour of the three per-channel arrays below; it is the only property here
    /// with a public setter, and the rest are init-only.
    /// </summary>
    [Legacy("Use Messages, EmailMessages, or NhsAppMessages instead")]
    public string MessageText { get; set; }
    public ImmutableArray<PatientThreadSMS>? Messages { get; init; }
    public ImmutableArray<PatientThreadEmail>? EmailMessages { get; init; }
    public ImmutableArray<PatientThreadNhsAppMessage>? NhsAppMessages { get; init; }
}
