using valviRel.Shared.Classes;

using System.Collections.Immutable;

namespace valviRel.Appointment.PublicDto;

public class AppointmentConfiguration
{
    public int SelfBookSchedulingWeeksIntoFuture { get; set; }

    /// <summary>
    /// Indicates if the future scheduling setting has been locked and disabled for the 
    /// organisation's workspace admin to control. 
    /// </summary>
    [Legacy("Removed references from desktop and fleming, remove once desktop wave has sufficiently progressed", UsedByClientsUpToVersion = "4.189.35184.0")]
    public bool SelfBookSchedulingIntoFutureEnabled { get; set; }
    public int SelfBookMaxAppointmentAvailabilityWeeks { get; set; }
    /// <summary>
    /// Starts as Empty rather than default(ImmutableArray), which throws when enumerated. A value
    /// missing from the JSON therefore still reads as an empty list.
    /// </summary>
    public ImmutableArray<CrossOrgBookableOrganisation> SelfBookCrossOrgBookableOrganisations { get; set; } = ImmutableArray<CrossOrgBookableOrganisation>.Empty;
}
