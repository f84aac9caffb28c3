/*
 * Typed lookups of booked, arrived and sent-in appointments over a window given by two ints, plus
 * a status update that takes an AppointmentStatus and an AltatecId. Unlike the raw GetArrived and
 * GetSentIn, no appsite is passed.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using System.Collections.Immutable;
using valviRel.Shared.Patient;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiWrapperBookedStatus
    {
        SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> GetBookedPatients(int within, int before);
        SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> GetArrived(int within, int before);
        SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> GetSentIn(int within, int before);
        SystemProviderResult<Unit> SetAppointmentStatus(int slotId, AltatecId patientId, AppointmentStatus status);
    }
}
