/*
 * Sorts consent medical codes by date and reduces them to the latest entries per SMS or email
 * consent pair; undated codes sort first in one method and are dropped in the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    public static class ConsentMedicalCodeExtensions
    {
        public static ImmutableArray<ConsentMedicalCode> OrderOldestToNewest(
                this IEnumerable<ConsentMedicalCode> codes)
        {
            // Null dates become DateTime.MinValue so they sort first; on equal dates, non-consent
            // comes before consent.
            return codes.OrderBySafe(x => x.Date ?? DateTime.MinValue)
                        .ThenBySafe(x => x.HasConsented)
                        .ToImmutableArray();
        }

        public static IEnumerable<ConsentMedicalCode> FilterToLatestConsentMedicalCodes(
                this IEnumerable<ConsentMedicalCode> codes,
                ConsentType type)
        {
            return codes.Select(x =>
             {
                 // Any type other than SMS uses the email pairs; a code matches a pair when it
                 // equals either code in it.
                 var match = type == ConsentType.SMS
                     ? SmsConsentCodes.ConsentPairs.FirstOrDefaultStruct(
                         p => p.Item1.Code.EqualsSafe(x.CodeTerm.Code) ||
                              p.Item2.Code.EqualsSafe(x.CodeTerm.Code))
                     : EmailConsentCodes.ConsentPairs.FirstOrDefaultStruct(
                         p => p.Item1.Code.EqualsSafe(x.CodeTerm.Code) ||
                              p.Item2.Code.EqualsSafe(x.CodeTerm.Code));

                 // Codes that match no pair or have no date are dropped next.
                 return (raw: x, match, date: x.Date ?? DateTime.MinValue);
             }).Where(x => x.match != null && x.date != DateTime.MinValue)
              .GroupBy(x => x.match)
              .SelectMany(y =>
             {
                 var latest = y.Select(x => x.date).Max();
                 // Every code tied at the latest date is kept, so a consent and a non-consent on
                 // one date both survive, with consent ordered first.
                 return y.FilterToImmutableArray(a => a.date == latest);
             })
              .OrderBySafe(x => x.date)
              .ThenByDescendingSafe(x => x.raw.HasConsented)
              .Select(x => x.raw);
        }
    }
}
