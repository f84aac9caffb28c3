/*
 * Holds a cookie refresh interval as a TimeSpanDto. The constructor sets it, and it can be changed
 * afterwards.
 */
using valviRel.Shared.DTO;

namespace Valvirel.Account.PublicDto
{
    public class HeartBeatData
    {
        public HeartBeatData(TimeSpanDto cookieRefreshTimeSpan)
        {
            CookieRefreshTimeSpan = cookieRefreshTimeSpan;
        }

        public TimeSpanDto CookieRefreshTimeSpan { get; set; }
    }
}
