/*
 * Declares four asynchronous notifications that tell a desktop client appointment work is ready:
 * booking, cancelling, self-book scraping and self-book patient booking.
 */
using System.Threading.Tasks;

namespace valviRel.Appointment.PublicDto
{
    public interface IAppointmentPracticeHubDesktop
    {
        Task NotifyAppointmentBookWorkAvailable(AppointmentBookWorkAvailable appointmentBookWork);
        Task NotifyAppointmentCancelWorkAvailable(AppointmentCancelWorkAvailable appointmentCancelWork);

        /// <summary>
        /// Carries the self-book scrape payload, not a booking one.
        /// </summary>
        Task NotifyBookableAppointmentBookWorkAvailable(SelfBookScrapeWorkAvailable selfBookScrapeWorkAvailable);
        Task NotifyAppointmentPatientBookingWorkAvailable(SelfBookPatientBookingWorkAvailable selfBookPatientBookingWorkAvailable);
    }
}
