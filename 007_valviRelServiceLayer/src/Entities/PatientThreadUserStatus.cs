using System;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>One organisation user's presence in the patient thread hub.</summary>
    public sealed record PatientThreadUserStatus(PatientThreadUser User, bool IsCurrentUser, DateTimeOffset StatusTime, UserStatusType Status, MachineContext MachineContext = null)
    {
        public PatientThreadUserStatus WithUpdatedMachine(MachineContext machineContext) => this with { MachineContext = machineContext };
    }
}
