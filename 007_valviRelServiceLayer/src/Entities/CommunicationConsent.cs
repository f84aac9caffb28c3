/*
 * Holds SMS and email consent, each as a ModeConsent that pairs a load status with a list of
 * consent entries. The constructor is private, so instances come only from NotLoaded, FromBoth or
 * FromSmsOnly, and FromSmsOnly leaves email not loaded. GetAggregate reduces one mode's entries to
 * a single summary value.
 */
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    public class CommunicationConsent
    {
        public static CommunicationConsent NotLoaded { get; } = new CommunicationConsent(ModeConsent.ModeNotLoaded, ModeConsent.ModeNotLoaded);

        public static CommunicationConsent FromBoth(ModeConsent sms, ModeConsent email) => new CommunicationConsent(sms, email);
        public static CommunicationConsent FromSmsOnly(ConsentLoadedStatus consentLoadedStatus, ImmutableArray<ConsentInfo> consentInfos) => new CommunicationConsent(
            smsConsent: new ModeConsent(consentLoadedStatus, consentInfos),
            emailConsent: ModeConsent.ModeNotLoaded);
        
        private CommunicationConsent(ModeConsent smsConsent, ModeConsent emailConsent)
        {
            SmsConsent = smsConsent;
            EmailConsent = emailConsent;
        }

        public ModeConsent SmsConsent { get; }
        public ModeConsent EmailConsent { get; }
        
        public class ModeConsent
        {
            public ModeConsent(ConsentLoadedStatus loadedStatus, ImmutableArray<ConsentInfo> codes)
            {
                LoadedStatus = loadedStatus;
                Codes = codes;
            }

            public ConsentLoadedStatus LoadedStatus { get; }
            public ImmutableArray<ConsentInfo> Codes { get; }

            /// <summary>
            /// True for every status except IsNotLoaded, so IsNotAvailable and
            /// IsAvailableButCouldNotLoad also count as loaded here.
            /// </summary>
            public bool IsLoaded => LoadedStatus != ConsentLoadedStatus.IsNotLoaded;
            public ConsentAggregate GetAggregate()
            {
                var codes = Codes;
                // This check must come first because All returns true on an empty sequence, so
                // without it an empty list would report AllConsented.
                if (codes.IsEmpty)
                {
                    return ConsentAggregate.Empty;
                }

                if (codes.All(x => x.HasConsented))
                {
                    return ConsentAggregate.AllConsented;
                }

                if (codes.All(x => !x.HasConsented))
                {
                    return ConsentAggregate.AllDeclined;
                }

                // Reached only when the entries disagree; for example, [consented, declined,
                // consented] gives Mixed.
                return ConsentAggregate.Mixed;
            }

            /// <summary>
            /// Shared empty, not-loaded mode used for both halves of NotLoaded and for the email
            /// half of FromSmsOnly.
            /// </summary>
            public static ModeConsent ModeNotLoaded { get; } = new ModeConsent(ConsentLoadedStatus.IsNotLoaded, ImmutableArray<ConsentInfo>.Empty);
        }

        public enum ConsentAggregate
        {
            /// <summary>
            /// There are no consents to look at
            /// </summary>
            Empty,
            AllConsented,
            AllDeclined,
            Mixed
        }

        public enum ConsentLoadedStatus
        {
            IsNotLoaded,
            IsNotAvailable,
            IsAvailableButCouldNotLoad,
            IsAvailableAndLoaded
        }
    }
}
