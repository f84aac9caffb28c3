/*
 * Gates an advice button status on SMS consent. When sending without loaded consent is disallowed
 * and consent isn't loaded, a disabled status with no text is returned; otherwise the input status
 * passes through unchanged.
 */
using valviRel.ServiceLayer.Entities;
using static Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue;

namespace valviRel.UI.MessagePatient
{
    public static class ConsentCodeViewModelValidity
    {
        private static readonly bool _allowSendingWithoutLoadedConsent = true;

        public static AdviceButtonStatus WithConsentCode(AdviceButtonStatus buttonStatus, CommunicationConsent communicationConsent, AppOrigin appOrigin)
        {
            if (!_allowSendingWithoutLoadedConsent && !communicationConsent.SmsConsent.IsLoaded)
            {
                return AdviceButtonStatus.CreateDisabled(string.Empty, AdviceButtonStatusTextType.None, origin: appOrigin);
            }

            return buttonStatus;
        }
    }
}
