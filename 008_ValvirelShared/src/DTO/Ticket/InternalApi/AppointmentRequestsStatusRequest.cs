/*
 * Asks for the status of several appointment requests in one workspace. Both values are nullable
 * so Required rejects them when missing, while an empty id list passes.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO.Ticket.InternalApi;

public class AppointmentRequestsStatusRequest
{
    public AppointmentRequestsStatusRequest(ImmutableArray<int>? patientAppointmentRequestIds, int? workspaceId)
    {
        PatientAppointmentRequestIds = patientAppointmentRequestIds;
        WorkspaceId = workspaceId;
    }

    [Required]
    public ImmutableArray<int>? PatientAppointmentRequestIds { get; }

    [Required]
    public int? WorkspaceId { get; }
}
