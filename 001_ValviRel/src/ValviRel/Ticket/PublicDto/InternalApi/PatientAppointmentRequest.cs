/*
 * Describes a patient's appointment request together with the appointment it concerns and the
 * patient's answered questions. Only the two nested objects are marked required.
 */
using System;

namespace Valvirel.Ticket.PublicDto.InternalApi;

public class PatientAppointmentRequest
{
    /// <summary>
    /// Value-type properties without required fall back to 0 or the default when omitted.
    /// </summary>
    public int Id { get; set; }

    public int WorkspaceId { get; set; }

    public int PatientId { get; set; }

    /// <summary>
    /// Nullable, so a request can exist without an appointment id.
    /// </summary>
    public long? AppointmentId { get; set; }

    public DateTimeOffset CreatedAt { get; set; }

    public PatientAppointmentRequestType Type { get; set; }

    public required AppointmentDetails AppointmentDetails { get; set; }

    public required PatientAppointmentRequestAnsweredQuestions AnsweredQuestions { get; set; }
}

public class AppointmentDetails
{
    public string? ServiceLocation { get; set; }

    public string ServiceName { get; set; }

    public string ClinicianName { get; set; }

    public DateTimeOffset StartTime { get; set; }

    /// <summary>
    /// Optional; when present, its Value must be set.
    /// </summary>
    public SlotTypeDisplayValue? SlotType { get; set; }

    public string? AppointmentType { get; set; }
}

public class SlotTypeDisplayValue
{
    public SlotTypeAlias Alias { get; set; }

    public required string Value { get; set; }
}
