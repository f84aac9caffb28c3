/*
 * Builds immutable consent records that reduce a list of consent codes to one current answer. The
 * load type is chosen by the factory: EmptyCouldNotLoad has no codes, LoadSuccess takes codes, and
 * LoadSuccessWithoutCodes takes an answer directly with no date. Both coded factories go through
 * _CreateSmsConsent. It orders the codes and copies HasConsented and Date from the last one, so
 * with no codes both stay null. ConsentMedicalCode holds one coded entry with its answer, date and
 * content type.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class CommunicationConsent
    {
        public string DebugDisplay => $"Consent - {HasConsented} ({Date:yyyy-MM-dd HH:mm})";

        /// <summary>
        /// One shared instance, marked CouldNotLoad with no codes, so its HasConsented and Date are
        /// both null.
        /// </summary>
        public static CommunicationConsent EmptyCouldNotLoad { get; } =
            _CreateSmsConsent(CommunicationConsentLoadType.CouldNotLoad, ImmutableArray<ConsentMedicalCode>.Empty);

        public static CommunicationConsent LoadSuccess(ImmutableArray<ConsentMedicalCode> codes)
            => _CreateSmsConsent(CommunicationConsentLoadType.Loaded, codes);

        /// <summary>
        /// The answer is passed through as given, null included. Date stays null and Codes stays
        /// empty, so nothing records when the answer was given.
        /// </summary>
        public static CommunicationConsent LoadSuccessWithoutCodes(bool? consented)
            => new CommunicationConsent(
                loadType: CommunicationConsentLoadType.Loaded,
                hasConsented: consented,
                date: null,
                codes: ImmutableArray<ConsentMedicalCode>.Empty);


        private static CommunicationConsent _CreateSmsConsent(
            CommunicationConsentLoadType loadType,
            ImmutableArray<ConsentMedicalCode> codes)
        {
            // The reordered sequence, not the caller's order, is what gets stored in Codes.
            var conclusiveCodes = codes.OrderOldestToNewest();

            // The last code in the ordered sequence wins. For example, codes answering true then
            // false give HasConsented false with the second code's date. With no codes,
            // HasConsented is null, which is kept apart from an explicit false.
            var commConsent = new CommunicationConsent(
                loadType,
                conclusiveCodes,
                hasConsented: conclusiveCodes.Any()
                    ? conclusiveCodes.Last().HasConsented.AsNullable()
                    : default(bool?),
                date: conclusiveCodes.Any()
                    ? conclusiveCodes.Last().Date
                    : default(DateTime?));

            return commConsent;
        }

        public CommunicationConsent(
            CommunicationConsentLoadType loadType,
            ImmutableArray<ConsentMedicalCode> codes,
            bool? hasConsented,
            DateTime? date)
        {
            LoadType = loadType;
            Codes = codes;
            HasConsented = hasConsented;
            Date = date;
        }

        public CommunicationConsentLoadType LoadType { get; }
        public ImmutableArray<ConsentMedicalCode> Codes { get; }
        public bool? HasConsented { get; }
        public DateTime? Date { get; }
    }

    public class ConsentMedicalCode
    {
        public ConsentMedicalCode(MedicalCode codeTerm, bool hasConsented, DateTime? date, ConsentCommunicationContentType communicationContentType)
        {
            CodeTerm = codeTerm;
            HasConsented = hasConsented;
            Date = date;
            CommunicationContentType = communicationContentType;
        }

        public ConsentCommunicationContentType CommunicationContentType { get; }
        public MedicalCode CodeTerm { get; }
        public bool HasConsented { get; }
        public DateTime? Date { get; }
    }
}
