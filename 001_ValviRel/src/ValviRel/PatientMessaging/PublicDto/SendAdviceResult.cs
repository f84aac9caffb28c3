namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;
using System.Collections.Immutable;

public class SendAdviceResult
{
    /// <summary>
    /// Patient and TicketIdentity are the only required members, and all members are init-only.
    /// </summary>
    public required PatientThreadPatientId Patient { get; init; }

    public required TicketIdentity TicketIdentity { get; init; }

    /// <summary>
    /// As in MessagePatientResponse, a null channel array is distinct from an empty one.
    /// </summary>
    public ImmutableArray<PatientThreadSMS>? Messages { get; init; }

    public ImmutableArray<PatientThreadEmail>? EmailMessages { get; init; }

    public ImmutableArray<PatientThreadNhsAppMessage>? NhsAppMessages { get; init; }

    /// <summary>
    /// Include this field if a video consult was sent, otherwise exclude it
    /// </summary>
    public string? VideoConsultClinicianUrl { get; init; }

    /// <summary>
    /// Include this field if a video consult was sent, otherwise exclude it
    /// </summary>
    public string? VideoConsultId { get; init; }

    /// <summary>
    /// Whether this request was being replayed by the API or it's a new request.
    /// </summary>
    public bool WasReplayedRequest { get; init; }
}
