/*
 * Outcomes of a booking attempt; each member except None carries a readable description through
 * EnumDescription.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public enum BookAppointmentStatus
    {
        None,
        [EnumDescription("Successfully Booked")]
        SuccessfullyBooked,
        [EnumDescription("Could not find Slot")]
        CouldNotFindSlot,
        [EnumDescription("Could not change Slot Type")]
        CouldNotChangeSlotType,
        [EnumDescription("Slot already booked")]
        SlotAlreadyBooked
    }
}
