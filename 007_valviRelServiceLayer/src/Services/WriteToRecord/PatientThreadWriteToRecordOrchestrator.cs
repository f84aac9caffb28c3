/*
 * Writes a batch of patient thread items into a patient's medical record as consultation items.
 * WriteItemsToRecord turns the supplied SNOMED codes into coded comment items, groups the thread
 * items by content type and maps each group through the consultation item mapper. SMS, email and
 * NHS App messages are batched by shared timestamp and recipient, while every other type is mapped
 * one item at a time. Validation and staleness problems raised as private exceptions during
 * mapping become failed results before anything is written. The coded items go ahead of the mapped
 * items in one write through ISystemCalls.TaskRun, and the outcome plus attachment statistics are
 * then sent to analytics.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Constants;
using Serilog;
using MedicalCode = valviRel.Shared.MedicalRecord.MedicalCode;

namespace valviRel.ServiceLayer.Services.WriteToRecord
{
    public class PatientThreadWriteToRecordOrchestrator : IPatientThreadWriteToRecordOrchestrator
    {
        private readonly IWriteToRecordOrchestrator _writeToRecordOrchestrator;
        private readonly ISystemCalls _systemCalls;
        private readonly IPatientThreadConsultationItemMapper _patientThreadConsultationItemMapper;
        
        private readonly IMedicalCodeProvider _medicalCodeProvider;

        /// <summary>
        /// Static, so one tracker is created when the type is initialised and shared by every
        /// instance.
        /// </summary>
        private static readonly AnalyticsPatientThreadTracker _patientThreadTracker =
            DesktopAnalytics.Tracker.PatientThread();

        public PatientThreadWriteToRecordOrchestrator(
            IWriteToRecordOrchestrator writeToRecordOrchestrator,
            ISystemCalls systemCalls,
            IPatientThreadConsultationItemMapper patientThreadConsultationItemMapper,
            IMedicalCodeProvider medicalCodeProvider)
        {
            _writeToRecordOrchestrator = writeToRecordOrchestrator;
            _systemCalls = systemCalls;
            _patientThreadConsultationItemMapper = patientThreadConsultationItemMapper;
            _medicalCodeProvider = medicalCodeProvider;
        }

        public async Task<Result<WriteToRecordError>> WriteItemsToRecord(
            OrgId orgId,
            PatientKey patientKey,
            IReadOnlyCollection<PatientThreadItem> items,
            bool createAttachments,
            IReadOnlyCollection<string> snomedCodes,
            ConversationIdentity conversationIdentity)
        {
            // The analytics workflow key is the comma-joined unique ids, e.g. items "a1" and "b2"
            // give "a1,b2".
            var workflowKey = items.Select(i => i.UniqueId).ToJoinedString(",");

            var patientIdentity = patientKey.PatientIdentity;
            // A key without an identity fails straight away, before any code lookup, mapping or
            // analytics tracking.
            if(patientIdentity is null)
            {
                return Result.Fail(WriteToRecordError.ValidationFailed);
            }

            var medicalCodes = await _GetMedicalCodesFromSnomed(snomedCodes);
            // Each resolved code becomes a comment with empty text that carries that single code
            // as its coded term.
            var medicalCodeItems = medicalCodes.ToImmutableArray(x => ConsultationItemHelper.CreateComment(string.Empty, null, CodedTerm.Single(x)));

            var allConsultationItems = new List<ConsultationItem>();
            // GroupBy keeps groups in the order each type first appears in items, so mapped items
            // follow that order.
            var groupedItems = items.GroupBy(x => x.Type);
            foreach(var group in groupedItems)
            {
                // The mapping stream is lazy, so validation exceptions are thrown while it is
                // enumerated here. The first failing group returns a failure, and items already
                // mapped from earlier groups are discarded unwritten.
                try
                {
                    await foreach(var consultationItems in _MapToConsultationItems(orgId, patientKey, group, createAttachments))
                    {
                        allConsultationItems.AddRange(consultationItems);
                    }
                }
                catch(WriteToRecordValidationException)
                {
                    return Result.Fail(WriteToRecordError.ValidationFailed);
                }
                catch(WriteToRecordPossibleStaleNoteException)
                {
                    return Result.Fail(WriteToRecordError.NoteMightBeStale);
                }
            }

            var consultationItemsImmutableArray = allConsultationItems.ToImmutableArray();

            var result = await _WriteToRecord(patientIdentity, consultationItemsImmutableArray, medicalCodeItems);

            // Tracking runs for both successful and failed writes, but not for the early
            // validation or staleness returns. GetAttachmentDetails is recomputed for each of the
            // three counts.
            _patientThreadTracker.TrackWriteToRecord(result.Success, workflowKey,
                _GetProductAnalyticsTicketContext(items),
                GetAttachmentDetails(consultationItemsImmutableArray).AttachmentsCount,
                GetAttachmentDetails(consultationItemsImmutableArray).ImagesCount,
                GetAttachmentDetails(consultationItemsImmutableArray).TotalAttachmentsSizeInKb,
                _GetIsSavedOnSend(items),
                conversationIdentity);

            // Converts the untyped write result into the typed one, with WriteFailed as the error
            // for a failed write.
            return result.OrElse(_ => WriteToRecordError.WriteFailed);
        }

        private static bool? _GetIsSavedOnSend(IReadOnlyCollection<PatientThreadItem> patientThreadItems)
        {
            // A batch of several items is always reported as false, whatever its types.
            if(patientThreadItems.Count > 1)
            {
                return false;
            }

            // An empty collection gives a null type, which matches no case and falls through to
            // null.
            var type = patientThreadItems.SingleOrDefault()?.Type;

            switch(type)
            {
                case PatientThreadContentType.SMS:
                case PatientThreadContentType.PatientEmail:
                case PatientThreadContentType.NhsAppMessage:
                    // A single outbound message of any of these three types gives false. Any other
                    // single type gives null.
                    return false;
            }
            
            return null;
        }

        private string _GetProductAnalyticsTicketContext(IReadOnlyCollection<PatientThreadItem> patientThreadItems)
        {
            // Several items are always treated as an outbound message context, even when their
            // types are mixed.
            if(patientThreadItems.Count > 1)
            {
                return "PatientMessageOutbound";
            }

            var singleMessageType = patientThreadItems.SingleOrDefault()?.Type;

            if(singleMessageType != null)
            {
                switch(singleMessageType)
                {
                    case PatientThreadContentType.SMS:
                    case PatientThreadContentType.PatientEmail:
                    case PatientThreadContentType.NhsAppMessage:
                        return "PatientMessageOutbound";

                    case PatientThreadContentType.Florey:
                        return "PatientMessageInbound";

                    case PatientThreadContentType.PatientInitiated:
                        // If the item is not a PatientThreadPatientInitiated, the cast gives null.
                        // The comparison below is then false, so the result is
                        // "PatientAppointmentInbound".
                        var patientInitiated =
                            patientThreadItems.SingleOrDefault() as PatientThreadPatientInitiated;

                        if(patientInitiated?.Message.ContentRequestType ==
                           PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage)
                        {
                            return "PatientTriageInbound";
                        }
                        else
                        {
                            return "PatientAppointmentInbound";
                        }

                    case PatientThreadContentType.TicketEvent:

                        return "PatientOutcomeSelected";
                }
            }

            // Reached for an empty collection or for any type not listed above.
            return "";
        }

        /// <summary>
        /// Yields one array of consultation items per batch. The caller concatenates them in the
        /// order they are yielded.
        /// </summary>
        private async IAsyncEnumerable<ImmutableArray<ConsultationItem>> _MapToConsultationItems(OrgId orgId, PatientKey patientKey,
            IGrouping<PatientThreadContentType, PatientThreadItem> group, bool createAttachments)
        {
            // Group notes by content type as when writing a message out one content type can contain multiple prescriptions which are saved individually
            switch(group.Key)
            {
                case PatientThreadContentType.SMS:
                {
                    // Validation is lazy, so a non-SMS item only throws when GroupBy enumerates it
                    // at the foreach. That is still inside the caller's try block.
                    var smsGroups = _ValidatePatientThreadItems<PatientThreadSMS>(group.AsEnumerable())
                        .GroupBy(s => (s.CreatedAt, s.Message.MobileNumber, s.IsFromScribeConsultation));

                    foreach(var smsGroup in smsGroups)
                    {
                        yield return _patientThreadConsultationItemMapper.MapFromSms(
                            smsGroup.Select(x => x.Message).ToImmutableArray(),
                            smsGroup.Key.MobileNumber,
                            smsGroup.Key.CreatedAt,
                            smsGroup.Key.IsFromScribeConsultation);
                    }

                    break;
                }

                case PatientThreadContentType.PatientEmail:
                {
                    var emailGroups = _ValidatePatientThreadItems<PatientThreadEmail>(group.AsEnumerable())
                        .GroupBy(s => (s.CreatedAt, s.Message.EmailAddress, s.IsFromScribeConsultation));

                    foreach(var emailGroup in emailGroups)
                    {
                        yield return _patientThreadConsultationItemMapper.MapFromEmail(
                            emailGroup.Select(e => e.Message).ToImmutableArray(),
                            emailGroup.Key.EmailAddress,
                            emailGroup.Key.CreatedAt,
                            emailGroup.Key.IsFromScribeConsultation);
                    }

                    break;
                }

                case PatientThreadContentType.NhsAppMessage:
                {
                    var nhsAppMessageGroups =
                        _ValidatePatientThreadItems<PatientThreadNhsAppMessage>(group.AsEnumerable())
                            .GroupBy(s => (s.CreatedAt, s.IsFromScribeConsultation));

                    foreach(var nhsAppMessageGroup in nhsAppMessageGroups)
                    {
                        yield return _patientThreadConsultationItemMapper.MapFromNhsAppMessage(
                            nhsAppMessageGroup.Select(e => e.Message).ToImmutableArray(),
                            nhsAppMessageGroup.Key.CreatedAt,
                            nhsAppMessageGroup.Key.IsFromScribeConsultation);
                    }

                    break;
                }

                // Complex notes are written to the record one item at a time
                default:
                {
                    // Each item is mapped and awaited in turn through the single-item overload,
                    // which throws for unsupported types.
                    foreach(var item in group.AsEnumerable())
                    {
                        yield return await _MapToConsultationItems(orgId, patientKey, item, createAttachments);
                    }

                    break;
                }
            }
        }

        // Complex Messages can only contain a single note content item
        private async Task<ImmutableArray<ConsultationItem>> _MapToConsultationItems(
            OrgId orgId, PatientKey patientKey, PatientThreadItem item, bool createAttachments)
        {
            // Dispatches on the item's type and validates that the runtime class matches it before
            // mapping.
            var uniqueId = item.UniqueId;
            var noteType = item.Type;
            switch(noteType)
            {
                case PatientThreadContentType.Florey:
                    var floreyItem = _ValidatePatientThreadItem<PatientThreadFlorey>(item);
                    var consultationItems = await _patientThreadConsultationItemMapper
                        .TryMapFromFloreyResponses(floreyItem, orgId, patientKey, createAttachments);

                    // A mapping error is converted into one of the private exceptions. The
                    // batching caller catches these and returns the matching failure.
                    if(consultationItems.Error is { } error)
                    {
                        throw _MapErrorToException(error);
                    }

                    return consultationItems.Result;


                case PatientThreadContentType.PatientInitiated:
                    var phItem = _ValidatePatientThreadItem<PatientThreadPatientInitiated>(item);
                    var phConsultationItems = await _patientThreadConsultationItemMapper
                        .TryMapFromPatientInitiated(phItem, orgId, patientKey, createAttachments);

                    if(phConsultationItems.Error is { } phError)
                    {
                        throw _MapErrorToException(phError);
                    }

                    return phConsultationItems.Result;
                
                case PatientThreadContentType.TicketEvent:
                    // Only a state change whose event is OutcomeSelected passes validation. Any
                    // other event is logged under the "Selected Outcome event Note" name and
                    // throws.
                    var stateChanged = _ValidatePatientThreadItem<PatientThreadStateChange>(item,
                        s => s.Message.Event == PatientThreadContentStateChange.EventType.OutcomeSelected,
                        "Selected Outcome event Note");

                    // Keeps the label text before the first colon, e.g. "Urgent:Follow up" gives
                    // "Urgent". A label with no colon is kept whole, and a null label becomes an
                    // empty string.
                    var conversationLabel = stateChanged.Message.ConversationLabel?.Split(':')[0] ?? string.Empty;
                    var ticketEvent = await _patientThreadConsultationItemMapper
                        .MapFromConversationLabel(conversationLabel, stateChanged.CreatedAt);
                    
                    // The mapper returns a single item, so it is wrapped in a one-element array to
                    // match the other cases.
                    return new[]{ticketEvent}.ToImmutableArray();


                default:
                    // Types handled by the batching method (SMS, email, NHS App) also land here if
                    // passed individually.
                    Log.Error("WriteItemToRecord: Unexpected note type when writing to record {uniqueId} {noteType}",
                        uniqueId, item.Type);
                    throw new WriteToRecordValidationException();
            }
        }

        /// <summary>
        /// Only NoteMightBeStale becomes the staleness exception. Every other mapping error is
        /// treated as a validation failure.
        /// </summary>
        private static Exception _MapErrorToException(MapConsultationError error) => error switch
        {
            MapConsultationError.NoteMightBeStale => new WriteToRecordPossibleStaleNoteException(),
            _ => new WriteToRecordValidationException(),
        };

        // This function will check a thread note is of the expected type
        // and is valid with the extra validation passed in
        private static T _ValidatePatientThreadItem<T>(
            PatientThreadItem patientThreadItem, Func<T, bool> additionalValidation = null, string typeNameOverride = null) where T : valviRel.ServiceLayer.Entities.PatientThreadItem
        {
            // Single cannot see more than one element here. A non-matching item throws inside the
            // iterator before Single gets a value.
            return _ValidatePatientThreadItems<T>(new[] { patientThreadItem }, additionalValidation, typeNameOverride).Single();
        }

        // This function will check thread notes are of the expected type
        // and are valid with the extra validation passed in
        private static IEnumerable<T> _ValidatePatientThreadItems<T>(IEnumerable<PatientThreadItem> patientThreadItems,
            Func<T, bool> additionalValidation = null, string typeNameOverride = null) where T : valviRel.ServiceLayer.Entities.PatientThreadItem
        {
            // As an iterator, validation happens only as the consumer enumerates. Items before the
            // first invalid one have already been yielded when the exception is thrown.
            foreach(var patientThreadItem in patientThreadItems)
            {
                // With no extra validation, the type check alone decides. With one, both the type
                // check and the predicate must pass.
                if(patientThreadItem is T matchingItem && (additionalValidation is null || additionalValidation(matchingItem)))
                {
                    yield return matchingItem;
                }
                else
                {
                    Log.Error("WriteItemToRecord: Expected to find {Type} with UniqueId {uniqueId}",
                        typeNameOverride ?? typeof(T).Name, patientThreadItem.UniqueId);
                    throw new WriteToRecordValidationException();
                }
            }
        }

        private Task<Result> _WriteToRecord(PatientIdentity patientIdentity, ImmutableArray<ConsultationItem> items, ImmutableArray<ConsultationItem> medicalCodeItems)
        {
            // The medical code comments are placed before the mapped thread items in the combined
            // array that is written.
            var allItems = medicalCodeItems.AddRange(items);

            // The write is dispatched through ISystemCalls.TaskRun, passing this method's name to
            // the orchestrator.
            return _systemCalls.TaskRun(() => _writeToRecordOrchestrator.WriteToRecord(patientIdentity, allItems, nameof(_WriteToRecord)));
        }

        public static (int AttachmentsCount, int ImagesCount, int TotalAttachmentsSizeInKb) GetAttachmentDetails(ImmutableArray<ConsultationItem> consultationItems)
        {
           // Attachments with null content are excluded from every count and from the size total.
           var attachmentItems = consultationItems.OfType<AttachmentItem>().Where(x => x.Content != null).ToImmutableArray();
           
            // With no attachments that have content, all three figures are zero.
            if(!attachmentItems.Any())
            {
                return (0, 0, 0);
            }

            return (
                AttachmentsCount: attachmentItems.Length,
                ImagesCount: attachmentItems.Count(x => MessagePatientDocumentAttachConstants.SupportedImageFileExtensions.Contains(Path.GetExtension(x.FileName).ToLowerInvariant())),
                TotalAttachmentsSizeInKb: attachmentItems.Sum(x => x.Content.Length) / 1024);
                
        }

        private async Task<ImmutableArray<MedicalCode>> _GetMedicalCodesFromSnomed(IReadOnlyCollection<string> snomedCodes)
        {
            // Each code is looked up under the SNOMED scheme, and the lookups are collected into
            // one array.
            var medicalCodes = await snomedCodes.ToImmutableArrayAsync(async x =>
                await _medicalCodeProvider.GetMedicalCode(new MedicalCodeIdentity(x, Scheme.SNOMED)));

            // Lookups that come back null are dropped, so an unresolved code silently adds no
            // comment item.
            return medicalCodes.FilterNotNullImmutableArray();
        }
        
        /// <summary>
        /// Used only to carry mapping failures out of the lazy mapping stream to the catch blocks
        /// in WriteItemsToRecord.
        /// </summary>
        private class WriteToRecordValidationException : Exception
        {
        }
        
        /// <summary>
        /// Signals that the mapper reported NoteMightBeStale. It surfaces to the caller as
        /// WriteToRecordError.NoteMightBeStale.
        /// </summary>
        private class WriteToRecordPossibleStaleNoteException : Exception
        {
        }
    }
}
