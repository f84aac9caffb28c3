/*
 * Turns a CreateConsultation into an ALTATEC record for one patient. GetNewConsultation validates
 * the push data, which supplies the author, person and location identities, then _GetEvents maps
 * each item. Attachment items become an AttachmentType with base64 file content or, failing that,
 * an EventType carrying the URL. Every other item becomes a coded EventType whose code, term and
 * problem details come from _GetCodeType, _GetProblem and the IMedicalCodeProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Shared.Xml;
using JetBrains.Annotations;
using Serilog;
using AttachmentType = valviRel.Shared.Xml.AttachmentType;

namespace valviRel.Shared.MedicalRecord.ALTATEC
{
    /// <summary>
    /// Builds an ALTATEC MedicalRecordType holding a single consultation, with one element per
    /// consultation item.
    /// </summary>
    public class MedicalRecordCreator
    {
        /// <summary>
        /// Returns null without logging when there is no consultation, and null with an error log
        /// when the push data is null or fails IsValid. Otherwise the record holds exactly one
        /// person and one location type, both taken from the push data.
        /// </summary>
        public static async Task<MedicalRecordType> GetNewConsultation(IMedicalCodeProvider medicalCodeProvider, string patientId,
            [CanBeNull] MedicalRecordPushData pushData, [CanBeNull] CreateConsultation consultation)
        {
            if (consultation == null)
                return null;

            if (pushData == null || !pushData.IsValid())
            {
                // An empty instance stands in for missing push data so the error log can still be
                // built, showing null fields.
                var data = pushData ?? MedicalRecordPushData.Empty();
                var json = new
                {
                    author = data.GetAuthor(),
                    person = data.GetPerson(),
                    location = data.GetLocationType(),
                    locationId = data.GetLocationTypeId()
                }.SerializeSimple();
                Log.Error("Invalid consultation data: Push data should be non null and valid:\n{json}", json);
                return null;
            }

            var consultationDate = consultation.Date;

            var recordType = new MedicalRecordType
            {
                PatientID = patientId
            };

            var author = pushData.GetAuthor();

            var consultationType = new ConsultationType
            {
                GUID = consultation.Id.ToString(),
                AssignedDate = $"{consultationDate.ToUKDate()} {consultationDate:T}",
                DatePart = 4,
                DatePartSpecified = true,
                UserID = author,
                LocationTypeID = pushData.GetLocationTypeId(),
                OriginalAuthor = new AuthorType
                {
                    User = author
                },
                ElementList = await _GetEvents(medicalCodeProvider, consultation, author)
            };

            recordType.ConsultationList = new[]
            {
                consultationType
            };
            recordType.PeopleList = new[]
            {
                pushData.GetPerson()
            };

            // No record-level attachments are written; attachment items are instead placed inside
            // consultation elements by _GetEvents.
            recordType.AttachmentList = new AttachmentType[0];
            recordType.LocationTypeList = new[] { pushData.GetLocationType() };

            return recordType;
        }

        /// <summary>
        /// Items are sorted by Type before numbering, so DisplayOrder runs 0, 1, 2 in type order
        /// rather than input order. Every element shares the same RefID and problem section, and
        /// every item is dated with the consultation date rather than a date of its own.
        /// </summary>
        private static async Task<ElementListTypeConsultationElement[]> _GetEvents(IMedicalCodeProvider medicalCodeProvider, CreateConsultation consultation, IdentType author)
        {
            const sbyte altatecProblemSection = 1;
            short displayOrder = 0;
            var list = new List<ElementListTypeConsultationElement>();
            var orderedItems = consultation.Items.OrderBySafe(d => d.Type);
            foreach (var consultationItem in orderedItems)
            {
                var element = new ElementListTypeConsultationElement
                {
                    RefID = "1",
                    ProblemSection = altatecProblemSection,
                    ProblemSectionSpecified = true,
                    DisplayOrder = displayOrder++,
                    DisplayOrderSpecified = true,
                    Header = new IntegerCodeType
                    {
                        Term = consultationItem.Type.ToString()
                    }
                };

                if (consultationItem is AttachmentItem attachmentItem)
                {
                    element.Header.Value = "23";

                    var attachmentDate = consultation.Date;
                    // An embedded attachment needs both content and a file name; with either
                    // missing, the item falls back to a URL event.
                    if (attachmentItem.Content != null && attachmentItem.FileName != null)
                    {
                        element.Item = new AttachmentType
                        {
                            RefID = "1",
                            GUID = Guid.NewGuid().ToString(),
                            AssignedDate = attachmentDate.ToUKDate(),
                            DatePartSpecified = true,
                            DatePart = 4,
                            AssignedTime = attachmentDate.ToString("T"),
                            AuthorID = author,
                            OriginalAuthor = new AuthorType
                            {
                                User = author
                            },
                            DescriptiveText = consultationItem.FreeText.IsNullOrEmpty() ? null : consultationItem.FreeText,
                            Title = attachmentItem.Title,
                            Address = attachmentItem.FileName,
                            AttachmentData = Convert.ToBase64String(attachmentItem.Content)
                        };
                    }
                    else
                    {
                        // With neither content nor a URL, element.Item stays null, but the element
                        // is still added with its header.
                        if (attachmentItem.Url != null)
                        {
                            element.Item = new EventType
                            {
                                RefID = "1",
                                GUID = Guid.NewGuid().ToString(),
                                AssignedDate = attachmentDate.ToUKDate(),
                                DatePartSpecified = true,
                                DatePart = 4,
                                AssignedTime = attachmentDate.ToString("T"),
                                AuthorID = author,
                                OriginalAuthor = new AuthorType
                                {
                                    User = author
                                },
                                DescriptiveText = attachmentItem.Url.ToString()
                            };
                        }
                    }
                }
                else
                {
                    // Each coded item queries the provider three times: once here for the display
                    // term, then twice inside _GetCodeType. displayTerm is null when there is no
                    // coded term, and an empty string when the provider returns no preferred code.
                    var codedItem = consultationItem.CodedTerm;
                    var preferableCode = await medicalCodeProvider.GetPreferableMedicalCode(codedItem);
                    var displayTerm = codedItem is null ? null : (preferableCode?.Term ?? string.Empty);

                    var date = consultation.Date;

                    var eventType = new EventType
                    {
                        Problem = _GetProblem(consultationItem),
                        RefID = "1",
                        GUID = Guid.NewGuid().ToString(),
                        AssignedDate = date.ToUKDate(),
                        DatePartSpecified = true,
                        DatePart = 4,
                        AssignedTime = date.ToString("T"),
                        AuthorID = author,
                        OriginalAuthor = new AuthorType
                        {
                            User = author
                        },
                        DisplayTerm = displayTerm,
                        Code = await _GetCodeType(medicalCodeProvider, codedItem),
                        TermID = await _GetCodeType(medicalCodeProvider, codedItem, x => x?.Replace(".", "")),
                        DescriptiveText = consultationItem.FreeText.IsNullOrEmpty() ? null : consultationItem.FreeText,
                        EventType1 = consultationItem.NumericItem != null ? EventTypeEventType.Observation : EventTypeEventType.Regular,
                        EventType1Specified = true,
                        NumericValue = consultationItem.NumericItem == null
                            ? null
                            : new NumericValueType
                            {
                                Value = consultationItem.NumericItem.Value,
                                Units = UoMMapper.ConvertToAltatec(consultationItem.NumericItem.Units),
                                ValueSpecified = true
                            }
                    };

                    // Only review problems set Episodicity; other events leave it unspecified.
                    if (consultationItem is ProblemItem problem && problem.IsReview)
                    {
                        eventType.EpisodicitySpecified = true;
                        eventType.Episodicity = 3;
                    }

                    element.Item = eventType;
                }

                list.Add(element);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns null for anything that is not a ProblemItem with a Problem. Status is 1 for
        /// Active and 0 for every other status; significance is 1 for Significant and 2 otherwise.
        /// ExpectedDuration is the whole-day count as text, and the end date flag is set only when
        /// an end date exists.
        /// </summary>
        private static ProblemType _GetProblem(ConsultationItem item)
        {
            var problem = (item as ProblemItem)?.Problem;
            if (problem is null) return null;

            sbyte status = (sbyte)(problem.Status == ProblemStatus.Active ? 1 : 0);
            sbyte significance = problem.Severity == Severity.Significant ? (sbyte)1 : (sbyte)2;

            var problemType = new ProblemType
            {
                ProblemStatusSpecified = true,
                ProblemStatus = status,
                GroupingStatusSpecified = true,
                GroupingStatus = 0,
                ProblemType1Specified = true,
                ProblemType1 = 1,
                ExpectedDuration = problem.Duration?.Days.ToString(),
                SignificanceSpecified = true,
                Significance = significance,
                ParentProblem = null,
                EndDatePartSpecified = problem.EndDate != null,
                EndDate = problem.EndDate.HasValue ? problem.EndDate.Value.ToUKDate() : null
            };

            return problemType;
        }

        /// <summary>
        /// Returns null when there is no coded term or it has no codes. The provider's preferred
        /// code is used with its own term; without one, the first listed code is used and its code
        /// string doubles as the term. The transform changes only Value, and a null result from it
        /// falls back to the untransformed code.
        /// </summary>
        private static async Task<StringCodeType> _GetCodeType(IMedicalCodeProvider medicalCodeProvider, CodedTerm codedTerm, Func<string, string> fnTransformCode = null)
        {
            if (codedTerm is null || codedTerm.Codes.None()) return null;

            var preferableCode = await medicalCodeProvider.GetPreferableMedicalCode(codedTerm);

            string displayTerm;
            MedicalCode selectedMedicalCode;

            if (preferableCode != null)
            {
                displayTerm = preferableCode.Term;
                selectedMedicalCode = preferableCode;
            }
            else
            {
                selectedMedicalCode = codedTerm.Codes.First();
                displayTerm = selectedMedicalCode.Code;
            }

            var code = fnTransformCode?.Invoke(selectedMedicalCode.Code) ?? selectedMedicalCode.Code;

            // Only SNOMED and Read v2 can be written. ALTATEC, OTHER, None and CTV3 are logged and
            // give null, so the event carries no code, while any other enum value throws.
            switch (selectedMedicalCode.CodeScheme)
            {
                case Scheme.SNOMED:
                    return new StringCodeType
                    {
                        Scheme = StringCodeTypeScheme.SNOMED,
                        Value = code,
                        Term = displayTerm,
                        SchemeSpecified = true
                    };
                case Scheme.READV2:
                    return new StringCodeType
                    {
                        Scheme = StringCodeTypeScheme.READ2,
                        Term = displayTerm,
                        Value = code,
                        SchemeSpecified = true
                    };
                case Scheme.ALTATEC:
                case Scheme.OTHER:
                case Scheme.None:
                    Log.Error("Could not write coded term to record: {term}", codedTerm.DebugDisplay);
                    return null;
                case Scheme.CTV3:
                    Log.Error("Altatec does not support CTV3");
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
