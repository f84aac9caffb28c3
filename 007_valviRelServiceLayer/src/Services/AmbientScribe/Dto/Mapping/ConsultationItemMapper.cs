/*
 * Turns a save-to-record request's consultation item DTOs into record ConsultationItems.
 * MapFromRequest uses saveToSystmOne to decide whether items pass through as they are or History
 * text is split into one item per line. It then maps each DTO through Map and the private enum,
 * code, numeric and unit mappers, and may put a generated timestamp item first. The same flag
 * controls whether text gets a type header and which item type the timestamp uses. Unlisted enum
 * values throw ArgumentOutOfRangeException rather than giving a failed result.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.MedicalRecord;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Dto.Mapping
{
    public class ConsultationItemMapper
    {
        /// <summary>
        /// saveToSystmOne becomes includeHeaders in MapTextValue; Id, Date, TextLabel and FreeText
        /// are copied unchanged.
        /// </summary>
        public static ConsultationItem Map(ConsultationItemDto dto, bool saveToSystmOne) =>
            new(dto.Id,
                Map(dto.Type),
                MapTextValue(dto, saveToSystmOne),
                Map(dto.CodedTerm),
                Map(dto.NumericItem),
                dto.Date,
                dto.TextLabel,
                dto.FreeText);

        public static WrappedResult<ImmutableArray<ConsultationItem>> MapFromRequest(SaveToRecordRequest request, bool saveToSystmOne)
        {
            // This new list is filled only when not saving to SystmOne; otherwise it is replaced
            // by the request's own list, not a copy.
            var consultationsToUse = new List<ConsultationItemDto>();

            if (saveToSystmOne)
            {
                consultationsToUse = request.ConsultationItems;
            }
            else
            {
                foreach (var item in request.ConsultationItems)
                {
                    // Otherwise, each line of the History (presenting-complaint) text becomes its own item
                    // with a new Id. For example, "a\r\n\r\nb" gives two items, "a" and "b". Such
                    // items with null text are dropped entirely.
                    if (item.Type == ConsultationItemTypeEnum.History)
                    {
                        if (item.TextValue != null)
                        {
                            // RemoveEmptyEntries drops blank lines but not lines made only of
                            // spaces, which still become items.
                            var textValueSplit =
                                item.TextValue.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var str in textValueSplit)
                            {
                                // Every field except Id and TextValue is copied from the source
                                // item.
                                var consultationItemDto = new ConsultationItemDto
                                {
                                    Id = Guid.NewGuid(),
                                    Type = item.Type,
                                    TextValue = str,
                                    CodedTerm = item.CodedTerm,
                                    NumericItem = item.NumericItem,
                                    Date = item.Date,
                                    TextLabel = item.TextLabel,
                                    FreeText = item.FreeText
                                };
                                consultationsToUse.Add(consultationItemDto);
                            }
                        }
                    }
                    else
                    {
                        // Non-History items pass through unchanged and keep their Id.
                        consultationsToUse.Add(item);
                    }
                }
            }

            // A failed enum mapping throws here instead of returning a failed WrappedResult.
            var consultationItems = consultationsToUse.ToImmutableArray(x => Map(x, saveToSystmOne));

            // In dictation mode, or with a blank start time, no timestamp item is added and the
            // mapped items are returned as they are.
            if (request.DictationMode || request.ConsultationStartTime.IsNullEmptyOrWhiteSpace())
            {
                return WrappedResult.Create(consultationItems);
            }

            // TryParse uses the current culture. An unparseable time fails the whole request,
            // including the items already mapped.
            if (!DateTime.TryParse(request.ConsultationStartTime, out var consultationStart))
            {
                return WrappedResult.Fail<ImmutableArray<ConsultationItem>>("Failed to parse consultation start time " + request.ConsultationStartTime);
            }

            // The timestamp is stored as a History item when not saving to SystmOne,
            // and as a Comment item when saving there.
            var timestampConsultationItem = _MapConsultationItemFromTimestamp(consultationStart, !saveToSystmOne);

            // Insert returns a new array with the timestamp item at index 0, so it leads the saved
            // items.
            return WrappedResult.Create(consultationItems.Insert(0, timestampConsultationItem));
        }

        /// <summary>
        /// The text uses day-month-year with 24-hour time. The item has no coded term, numeric
        /// item, date, label or free text.
        /// </summary>
        private static ConsultationItem _MapConsultationItemFromTimestamp(DateTime consultationTime, bool saveAsHistory) =>
            new(
                Guid.NewGuid(),
                saveAsHistory ? ConsultationItemType.History : ConsultationItemType.Comment,
                $"Consultation using Valvirel Scribe on {consultationTime:dd-MM-yyyy HH:mm}",
                null,
                null,
                null,
                null,
                null);

        /// <summary>
        /// Each value maps to the ConsultationItemType of the same name; any other value throws.
        /// </summary>
        private static ConsultationItemType Map(ConsultationItemTypeEnum consultationItemType) => consultationItemType switch
        {
            ConsultationItemTypeEnum.Problem => ConsultationItemType.Problem,
            ConsultationItemTypeEnum.History => ConsultationItemType.History,
            ConsultationItemTypeEnum.Examination => ConsultationItemType.Examination,
            ConsultationItemTypeEnum.Comment => ConsultationItemType.Comment,
            ConsultationItemTypeEnum.Additional => ConsultationItemType.Additional,
            ConsultationItemTypeEnum.FamilyHistory => ConsultationItemType.FamilyHistory,
            ConsultationItemTypeEnum.Allergy => ConsultationItemType.Allergy,
            ConsultationItemTypeEnum.Result => ConsultationItemType.Result,
            ConsultationItemTypeEnum.Document => ConsultationItemType.Document,
            ConsultationItemTypeEnum.Social => ConsultationItemType.Social,
            ConsultationItemTypeEnum.TestRequest => ConsultationItemType.TestRequest,
            ConsultationItemTypeEnum.FollowUp => ConsultationItemType.FollowUp,
            ConsultationItemTypeEnum.Medication => ConsultationItemType.Medication,
            ConsultationItemTypeEnum.Procedure => ConsultationItemType.Procedure,
            _ => throw new ArgumentOutOfRangeException(nameof(consultationItemType), consultationItemType, null)
        };

        private static string MapTextValue(ConsultationItemDto dto, bool includeHeaders)
        {
            // A "Description:\n" header is only added when headers are requested and the item is
            // plain text. Coded, numeric, problem and comment (Scribe-consultation) items keep their raw
            // text.
            if (!includeHeaders
                || dto.Type == ConsultationItemTypeEnum.Comment
                || dto.Type == ConsultationItemTypeEnum.Problem
                || dto.CodedTerm != null
                || dto.NumericItem is not null)
            {
                // The text is returned as it is, which may be null.
                return dto.TextValue;
            }

            // With headers, a History item, for example, reads as the type's description, a colon,
            // a newline and then its text.
            return dto.Type.GetDescription() + ":\n" + dto.TextValue;
        }

        /// <summary>
        /// A null or empty code list gives no coded term. Otherwise each code becomes a MedicalCode
        /// in list order, with its scheme mapped by the scheme mapper.
        /// </summary>
        private static CodedTerm? Map(List<MedicalCodeDto>? dto)
        {
            if (dto.IsNullOrEmpty())
            {
                return null;
            }

            return new CodedTerm([
                .. Enumerable.Select(
                    dto,
                    // ReSharper disable once UseObjectOrCollectionInitializer
                    x => new MedicalCode(x.Code, Map(x.CodeScheme), x.Term, x.DescriptionId))
                .ToArray()
            ]);
        }

        /// <summary>
        /// Schemes map one to one by name; any other value throws.
        /// </summary>
        private static Scheme Map(SchemeEnum scheme) => scheme switch
        {
            SchemeEnum.READV2 => Scheme.READV2,
            SchemeEnum.SNOMED => Scheme.SNOMED,
            SchemeEnum.ALTATEC => Scheme.ALTATEC,
            SchemeEnum.OTHER => Scheme.OTHER,
            SchemeEnum.CTV3 => Scheme.CTV3,
            SchemeEnum.MULTILEX => Scheme.MULTILEX,
            SchemeEnum.DMD => Scheme.DMD,
            _ => throw new ArgumentOutOfRangeException(nameof(scheme), scheme, null)
        };

        /// <summary>
        /// A null DTO gives null. Value, operator, minimum and maximum are copied, and only the
        /// unit is converted.
        /// </summary>
        private static NumericItem? Map(NumericItemDto? dto) =>
            dto is not null
                ? new NumericItem(dto.Value, Map(dto.Unit), dto.NumericOperator, dto.NumericMinimum, dto.NumericMaximum)
                : null;

        /// <summary>
        /// A null unit stays null, which is distinct from UnitEnum.None mapping to UoM.None; any
        /// other unlisted value throws.
        /// </summary>
        private static UoM? Map(UnitEnum? dto) => dto switch
        {
            UnitEnum.None => UoM.None,
            UnitEnum.Days => UoM.Days,
            UnitEnum.Months => UoM.Months,
            UnitEnum.Years => UoM.Years,
            UnitEnum.Celsius => UoM.Celsius,
            UnitEnum.Kilograms => UoM.Kilograms,
            UnitEnum.Metres => UoM.Metres,
            UnitEnum.Centimetres => UoM.Centimetres,
            UnitEnum.BloodPressure => UoM.BloodPressure,
            UnitEnum.Percent => UoM.Percent,
            UnitEnum.BeatsPerMinute => UoM.BeatsPerMinute,
            UnitEnum.BreathsPerMinute => UoM.BreathsPerMinute,
            UnitEnum.RespirationsPerMinute => UoM.RespirationsPerMinute,
            UnitEnum.PerMinute => UoM.PerMinute,
            UnitEnum.Seconds => UoM.Seconds,
            UnitEnum.LitresPerMinute => UoM.LitresPerMinute,
            null => null,
            _ => throw new ArgumentOutOfRangeException(nameof(dto), dto, null)
        };
    }
}
