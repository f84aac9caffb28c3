/*
 * Reports a booking outcome as one of four named states over BookAppointmentStatus, and the
 * private constructor stops any other state from being made. Each static property builds a new
 * instance on every read, so compare Status or IsSuccess, not references.
 */
using System.Collections.Immutable;

namespace valviRel.Domain
{
    public class BookAppointmentState
    {
        public static BookAppointmentState Success => _Create(BookAppointmentStatus.SuccessfullyBooked);
        public static BookAppointmentState CouldNotFindSlot => _Create(BookAppointmentStatus.CouldNotFindSlot);
        public static BookAppointmentState CouldNotChangeSlotType => _Create(BookAppointmentStatus.CouldNotChangeSlotType);
        public static BookAppointmentState SlotAlreadyBooked => _Create(BookAppointmentStatus.SlotAlreadyBooked);
        
        private static BookAppointmentState _Create(BookAppointmentStatus message) => new BookAppointmentState(message);

        private BookAppointmentState(BookAppointmentStatus status)
        {
            Status = status;
        }

        public BookAppointmentStatus Status { get; }
        
        /// <summary>
        /// Only SuccessfullyBooked counts as success.
        /// </summary>
        public bool IsSuccess => Status == BookAppointmentStatus.SuccessfullyBooked;
    }
}
