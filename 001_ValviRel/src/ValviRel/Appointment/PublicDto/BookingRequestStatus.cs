/*
 * Read-only wrapper around a single SelfBookRequestStatus, set once through the constructor.
 */
namespace valviRel.Appointment.PublicDto {
    public class BookingRequestStatus {
        public BookingRequestStatus(SelfBookRequestStatus status) {
            Status = status;
        }

        public SelfBookRequestStatus Status { get; }
    }
}
