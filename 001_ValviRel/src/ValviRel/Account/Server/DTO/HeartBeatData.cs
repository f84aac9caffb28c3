/*
 * Carries one value, the cookie refresh interval as a TimeSpanDto, set by the constructor.
 */
using valviRel.Shared.DTO;

namespace valviRel.Account.Server.DTO {
	public class HeartBeatData {
		
		public HeartBeatData(TimeSpanDto cookieRefreshTimeSpan) {
			CookieRefreshTimeSpan = cookieRefreshTimeSpan;
		}
		public TimeSpanDto CookieRefreshTimeSpan { get; set; }
	}
}
