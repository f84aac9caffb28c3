/*
 * Reads booked and bookable appointment slots for an organisation between two date-times. Bookable
 * slots take a slot-type filter, which is a nullable ImmutableArray and can therefore be passed as
 * null.
 */
using System.Collections.Immutable;

using Valvirel.Library.Extensions;

using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface ISystemProviderAppointments
    {
        WrappedResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointments(OrganisationData orgData, System.DateTime startFromDateTime, System.DateTime endAtDateTime);

        WrappedResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointments(OrganisationData orgData, System.DateTime startFromDateTime, System.DateTime endAtDateTime, ImmutableArray <string>? slotTypes);
    }
}
