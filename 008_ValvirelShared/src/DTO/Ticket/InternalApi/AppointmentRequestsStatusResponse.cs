/*
 * Reports appointment request status at two levels: per-request in-progress flags, and an
 * aggregate whose three flags are derived from a list of those per-request entries. Both levels
 * inherit the three flags from the legacy single-response base. A reader of only the top-level
 * flags therefore still learns whether any listed request has that kind of work in progress.
 */
using valviRel.Shared.Classes;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace valviRel.Shared.DTO.Ticket.InternalApi;

public class AppointmentRequestsStatusResponse : AppointmentRequestStatusResponse
{
    /// <summary>
    /// Computes each base flag before the list is stored: a flag is true when at least one item
    /// reports that kind of request in progress. Example: cancel flags true, null and false give
    /// true; reschedule flags that are all null give false.
    /// </summary>
    public AppointmentRequestsStatusResponse(ImmutableArray<AppointmentRequestStatus>? patientAppointmentRequests) 
        : base(Any(patientAppointmentRequests, x => x.CancelRequestInProgress), Any(patientAppointmentRequests, x => x.RescheduleRequestInProgress), Any(patientAppointmentRequests, x => x.GeneralRequestInProgress)) 
    {
        PatientAppointmentRequests = patientAppointmentRequests;
    }

    [Required]
    public ImmutableArray<AppointmentRequestStatus>? PatientAppointmentRequests { get; }

    /// <summary>
    /// Returns false for a null, default or empty list, so the aggregate flags are never null. A
    /// null item flag counts as false through GetValueOrDefault.
    /// </summary>
    private static bool Any(ImmutableArray<AppointmentRequestStatus>? requests, System.Func<AppointmentRequestStatus, bool?> inProgress) =>
        requests is { IsDefaultOrEmpty: false } && requests.Value.Any(x => inProgress(x).GetValueOrDefault());
}

public class AppointmentRequestStatus : AppointmentRequestStatusResponse
{
    public AppointmentRequestStatus(int? patientAppointmentRequestId, bool? cancelRequestInProgress, bool? rescheduleRequestInProgress, bool? generalRequestInProgress)
        : base(cancelRequestInProgress, rescheduleRequestInProgress, generalRequestInProgress) 
    {
        PatientAppointmentRequestId = patientAppointmentRequestId;
    }

    [Required]
    public int? PatientAppointmentRequestId { get; }
}

[Legacy("Request supplied multiple IDs, response needs to support the same", DateMadeLegacy = "2022-10-28")]
public class AppointmentRequestStatusResponse
{
    public AppointmentRequestStatusResponse(bool? cancelRequestInProgress, bool? rescheduleRequestInProgress, bool? generalRequestInProgress)
    {
        CancelRequestInProgress = cancelRequestInProgress;
        RescheduleRequestInProgress = rescheduleRequestInProgress;
        GeneralRequestInProgress = generalRequestInProgress;
    }

    [Required]
    public bool? CancelRequestInProgress { get; }

    [Required]
    public bool? RescheduleRequestInProgress { get; }

    [Required]
    public bool? GeneralRequestInProgress { get; }
}
