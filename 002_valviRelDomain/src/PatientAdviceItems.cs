/*
 * Wraps the consultation items produced for one session's sent advice. Empty is one shared
 * instance holding an empty array, returned when nothing was sent.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Domain;

namespace valviRel.Domain
{
    public class PatientAdviceItems
    {
        public PatientAdviceItems(ImmutableArray<ConsultationItem> smsItems)
        {
            SMSItems = smsItems;
        }

        public ImmutableArray<ConsultationItem> SMSItems { get; }

        public static PatientAdviceItems Empty { get; } = new PatientAdviceItems(ImmutableArray<ConsultationItem>.Empty);
    }
}
