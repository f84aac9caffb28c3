/*
 * Describes a consultation to be created. The static factories stamp a fresh id and a date.
 * CopySanitized returns a twin whose free-text item fields have gone through the XML helper, and
 * it leaves the original untouched.
 */
using System;
using System.Diagnostics;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class CreateConsultation
    {
        public string DebugDisplay => $"Items: {Items.Length}";

        /// <summary>
        /// This is not a cached singleton: each call gets its own new id and the current local
        /// time, with no items.
        /// </summary>
        public static CreateConsultation Empty() => Generate(ImmutableArray<ConsultationItem>.Empty);

        /// <summary>
        /// A new id is created on every call. The date defaults to local DateTime.Now, and a
        /// missing type becomes Valvirel in the constructor.
        /// </summary>
        public static CreateConsultation Generate(ImmutableArray<ConsultationItem> items, DateTime? overrideDate = default, CreateConsultationType? consultationType = default)
        {
            return new CreateConsultation(Guid.NewGuid(), overrideDate ?? DateTime.Now, items, consultationType);
        }

        public CreateConsultation(Guid id, DateTime date, ImmutableArray<ConsultationItem> items, CreateConsultationType? consultationType = default)
        {
            Id = id;
            Date = date;
            Items = items;
            // Because of this fallback, ConsultationType is not null on any constructed instance,
            // even though its type is nullable.
            ConsultationType = consultationType ?? CreateConsultationType.Valvirel;
        }

        public Guid Id { get; }
        public DateTime Date { get; }
        public ImmutableArray<ConsultationItem> Items { get; }
        public CreateConsultationType? ConsultationType { get; }

        /// <summary>
        /// Id, Date and ConsultationType are kept, so the copy still refers to the same
        /// consultation; only Items is rebuilt through _Sanitize.
        /// </summary>
        public CreateConsultation CopySanitized() => new CreateConsultation(Id, Date, Items.ToImmutableArray(_Sanitize), ConsultationType);

        /// <summary>
        /// TextValue, TextLabel and FreeText go through ReplaceInvalidXmlCharacters. The id, type,
        /// coded term, numeric item and date are passed on unchanged.
        /// </summary>
        private static ConsultationItem _Sanitize(ConsultationItem consultationItem) =>
            new ConsultationItem(consultationItem.Id,
                consultationItem.Type,
                XMLHelpers.ReplaceInvalidXmlCharacters(consultationItem.TextValue),
                consultationItem.CodedTerm,
                consultationItem.NumericItem,
                consultationItem.Date,
                XMLHelpers.ReplaceInvalidXmlCharacters(consultationItem.TextLabel),
                XMLHelpers.ReplaceInvalidXmlCharacters(consultationItem.FreeText));
    }
}
