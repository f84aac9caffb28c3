/*
 * Delivery channels for patient advice messages. Each member carries a display description and a
 * separate analytics name.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.ServiceLayer.Entities
{
    public enum PatientAdviceMessageDelivery
    {
        /// <summary>
        /// The analytics name differs from the display text, so analytics report "Mobile" where the
        /// UI shows "SMS".
        /// </summary>
        [EnumDescription("SMS")]
        [AnalyticsName("Mobile")]
        Sms = 0,
        [EnumDescription("Email")]
        [AnalyticsName("Email")]
        Email = 1
    }
}
