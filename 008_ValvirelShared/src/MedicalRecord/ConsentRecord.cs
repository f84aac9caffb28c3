/*
 * Pairs an SMS consent with an email consent in one immutable value. The constructor is private,
 * so the two static members are the only way to build one.
 */
namespace valviRel.Shared.MedicalRecord
{
    public class ConsentRecord : IConsentRecord
    {
        /// <summary>
        /// One shared instance, created once when the type initialises, with both channels set to
        /// EmptyCouldNotLoad.
        /// </summary>
        public static IConsentRecord CreateEmptyCouldNotLoad { get; } = new ConsentRecord(CommunicationConsent.EmptyCouldNotLoad, CommunicationConsent.EmptyCouldNotLoad);
        public static IConsentRecord FromConsent(CommunicationConsent smsConsent, CommunicationConsent emailConsent) => new ConsentRecord(smsConsent, emailConsent);

        ConsentRecord(CommunicationConsent smsConsent, CommunicationConsent emailConsent)
        {
            SmsConsent = smsConsent;
            EmailConsent = emailConsent;
        }

        public CommunicationConsent SmsConsent { get; }
        public CommunicationConsent EmailConsent { get; }
    }
}
