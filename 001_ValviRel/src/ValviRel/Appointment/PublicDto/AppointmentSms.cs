/*
 * Wraps one SelfBookRequest, settable and possibly null, as the SMS payload.
 */
namespace valviRel.Appointment.PublicDto {
    public class AppointmentSms {
        public SelfBookRequest SelfBookRequest { get; set; }
    }
}
