using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.MedicalCodes;

namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// The record codes that say a patient gave or declined consent to SMS messages, each with
    /// what the consent covers. READ codes are the ones Vision writes.
    /// </summary>
    public static class SmsConsentCodes
    {
        private static readonly ImmutableArray<(MedicalCode given, MedicalCode declined, ConsentCommunicationContentType type)> _codes = ImmutableArray.Create(
            (new MedicalCode(ConsentSnomedCodes.Sms.CommunicationGiven.ConceptId, Scheme.SNOMED, ConsentSnomedCodes.Sms.CommunicationGiven.Term, ConsentSnomedCodes.Sms.CommunicationGiven.DescriptionId),
                new MedicalCode(ConsentSnomedCodes.Sms.CommunicationDeclined.ConceptId, Scheme.SNOMED, ConsentSnomedCodes.Sms.CommunicationDeclined.Term, ConsentSnomedCodes.Sms.CommunicationDeclined.DescriptionId),
                ConsentCommunicationContentType.All),
            (new MedicalCode(ConsentSnomedCodes.Sms.TestResultsGiven.ConceptId, Scheme.SNOMED, ConsentSnomedCodes.Sms.TestResultsGiven.Term, ConsentSnomedCodes.Sms.TestResultsGiven.DescriptionId),
                new MedicalCode(ConsentSnomedCodes.Sms.TestResultsDeclined.ConceptId, Scheme.SNOMED, ConsentSnomedCodes.Sms.TestResultsDeclined.Term, ConsentSnomedCodes.Sms.TestResultsDeclined.DescriptionId),
                ConsentCommunicationContentType.TestResults),
            (new MedicalCode("9NdP.", Scheme.READV2, ConsentSnomedCodes.Sms.CommunicationGiven.Term),
                new MedicalCode("9NdQ.", Scheme.READV2, ConsentSnomedCodes.Sms.CommunicationDeclined.Term),
                ConsentCommunicationContentType.All));

        public static ImmutableArray<MedicalCode> SmsConsentGiven { get; } = _codes.Select(x => x.given).ToImmutableArray();
        public static ImmutableArray<MedicalCode> SmsConsentDeclined { get; } = _codes.Select(x => x.declined).ToImmutableArray();
        public static ImmutableArray<(MedicalCode, MedicalCode)> ConsentPairs { get; } = _codes.Select(x => (x.given, x.declined)).ToImmutableArray();

        public static (MedicalCode, ConsentCommunicationContentType)? TryGetConsentGiven(MedicalCodeIdentity code) => ConsentCodeLookup.Find(_codes.Select(x => (x.given, x.type)), code);
        public static (MedicalCode, ConsentCommunicationContentType)? TryGetConsentDeclined(MedicalCodeIdentity code) => ConsentCodeLookup.Find(_codes.Select(x => (x.declined, x.type)), code);
    }

    /// <summary>
    /// The record codes that say a patient gave or declined consent to e-mail.
    /// </summary>
    public static class EmailConsentCodes
    {
        private static readonly ImmutableArray<(MedicalCode given, MedicalCode declined, ConsentCommunicationContentType type)> _codes = ImmutableArray.Create(
            (new MedicalCode(ConsentSnomedCodes.Email.CommunicationGiven.ConceptId, Scheme.SNOMED, ConsentSnomedCodes.Email.CommunicationGiven.Term, ConsentSnomedCodes.Email.CommunicationGiven.DescriptionId),
                new MedicalCode(ConsentSnomedCodes.Email.CommunicationDeclined.ConceptId, Scheme.SNOMED, ConsentSnomedCodes.Email.CommunicationDeclined.Term, ConsentSnomedCodes.Email.CommunicationDeclined.DescriptionId),
                ConsentCommunicationContentType.All),
            (new MedicalCode("9NdS.", Scheme.READV2, ConsentSnomedCodes.Email.CommunicationGiven.Term),
                new MedicalCode("9Ndy.", Scheme.READV2, ConsentSnomedCodes.Email.CommunicationDeclined.Term),
                ConsentCommunicationContentType.All));

        public static ImmutableArray<MedicalCode> EmailConsentGiven { get; } = _codes.Select(x => x.given).ToImmutableArray();
        public static ImmutableArray<MedicalCode> EmailConsentDeclined { get; } = _codes.Select(x => x.declined).ToImmutableArray();
        public static ImmutableArray<(MedicalCode, MedicalCode)> ConsentPairs { get; } = _codes.Select(x => (x.given, x.declined)).ToImmutableArray();

        public static (MedicalCode, ConsentCommunicationContentType)? TryGetConsentGiven(MedicalCodeIdentity code) => ConsentCodeLookup.Find(_codes.Select(x => (x.given, x.type)), code);
        public static (MedicalCode, ConsentCommunicationContentType)? TryGetConsentDeclined(MedicalCodeIdentity code) => ConsentCodeLookup.Find(_codes.Select(x => (x.declined, x.type)), code);
    }

    internal static class ConsentCodeLookup
    {
        public static (MedicalCode, ConsentCommunicationContentType)? Find(System.Collections.Generic.IEnumerable<(MedicalCode code, ConsentCommunicationContentType type)> codes, MedicalCodeIdentity identity)
        {
            foreach (var x in codes)
            {
                if (x.code.MatchesIdentity(identity))
                    return (x.code, x.type);
            }
            return null;
        }
    }
}
