/*
 * Typed appointment calls on the clinical system. They take DateTime, int and AltatecId arguments,
 * unlike the raw string and boxed forms of IAltatecInterface. Every result is wrapped in
 * SystemProviderResult, with Unit used for calls that return no data.
 */
using valviRel.Domain;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiWrapperAppointments
    {
        SystemProviderResult<ImmutableList<ALTATECAppointmentSlot>> GetPatientAppointments(AltatecId patientId, DateTime startDate, DateTime endDate);

        SystemProviderResult<ALTATECAppointmentConfiguration> GetAppointmentConfiguration(DateTime startDate, DateTime endDate);

        // A session is a immutable list of appointment block
        SystemProviderResult<ImmutableList<AppointmentSession>> GetAppointmentSessions(string slotTypeId, DateTime startDateInclusive, DateTime endDateInclusive);
        /// <summary>
        /// Needs the session date as well as its id, whereas the raw GetSlotsForSession takes only
        /// the id.
        /// </summary>
        SystemProviderResult<ImmutableList<ALTATECSlot>> GetSlotsForSession(int appointmentSessionId, DateTime dateOfSession);
        SystemProviderResult<Unit> SetSlotType(int slotId, string newType, string note);

        SystemProviderResult<ALTATECBookedSlot> BookAppointment(string currentUser, int slotId, AltatecId patientIdentifier, string reason, string bookingNote);

        SystemProviderResult<Unit> CancelAppointment(int slotId, AltatecId patientIdentifier);
    }
}
