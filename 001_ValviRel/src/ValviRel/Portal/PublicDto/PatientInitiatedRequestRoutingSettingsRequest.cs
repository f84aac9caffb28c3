/*
 * Nests one routine-appointment enabled flag inside two wrappers. The reference properties are
 * null until they are assigned.
 */
namespace valviRel.Portal.PublicDto;

public class FlowRequest
{
    public FlowCollection Flows { get; set; }
}

public class FlowCollection
{
    public RoutineAppointment RoutineAppointment { get; set; }
}

public class RoutineAppointment
{
    public bool IsEnabled { get; set; }
}
