/*
 * Hour-based timings for video consultation rooms: lifetime, reuse period and link lead time.
 */
namespace valviRel.Shared.Constants
{
	public class VideoConsultationConstants
	{
		public const int RoomTimeLengthInHours = 24;
		public const int RoomReusePeriodInHours = 1;
		public const int RoomLinksSentBeforeAppointmentInHours = 18;
	}
}
