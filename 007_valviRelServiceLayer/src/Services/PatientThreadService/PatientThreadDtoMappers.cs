/*
 * Converts patient-thread items from ticket-service DTOs into the service layer's own
 * patient-thread types. The items are notes, SMS, emails, NHS App messages, link notes,
 * patient-initiated requests, Florey responses, generic notes, state changes and labels. Most
 * public extension methods return null for a null item, read the item's Message and resolve user,
 * user-group and patient ids through the shared EntityMap. Ids that cannot be resolved are logged
 * and then dropped or left null rather than thrown. Two shared helpers build the per-user and
 * per-group read and archive states, and small switch helpers translate DTO enums and status
 * strings, falling back to Unknown, NoMatch or null. Several mappers return null for the whole
 * item when a required value cannot be mapped, so callers must expect null results even for
 * non-null input.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    using valviRel.ServiceLayer.Entities;

    public static partial class PatientThreadDtoMappers
    {
        /// <summary>
        /// Maps a free-text note into content built from ordered segments, the resolved author and
        /// the read/archive states, all seen from the point of view of currentUser.
        /// </summary>
        public static PatientThreadNote MapNote(this Valvirel.Ticket.PublicDto.PatientThreadNote note,
            EntityMap entityMap,
            PatientThreadUser currentUser)
        {
            if (note is null)
            {
                return null;
            }

            var dtoMsg = note.Message;

            // Tags whose user is not in entityMap are dropped from the segments here, but they
            // still count in the direct-tag check below, because that check reads the raw DTO
            // tags.
            var mappedSegments = _MapSegments(dtoMsg.Segments, entityMap);
            var mappedCreatedBy = entityMap.TryGetUser(dtoMsg.CreatedByUserId);
            // A note counts as from the current user only when its author resolved. An unknown
            // CreatedByUserId gives a null author and false.
            var isFromCurrent = mappedCreatedBy != null && mappedCreatedBy.EqualsSafe(currentUser);

            // Evaluates to false when there are no segments or no tags, through the ?? false
            // fallback.
            var currentUserIsDirectlyNoteTagged = dtoMsg.Segments?.Tags?.Any(x => x.UserId == currentUser?.Id)
                                    ?? false;

            var noteUserStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);

            var mappedMessage = new PatientThreadContentNote(mappedCreatedBy,
                isFromCurrent,
                mappedSegments,
                currentUserIsDirectlyNoteTagged,
                noteUserStates,
                noteUserGroupStates);

            return new PatientThreadNote(note.Id, note.CreatedAt, mappedMessage);
        }

        /// <summary>
        /// Rebuilds a note body from three separate DTO lists (texts, user tags, user-group tags)
        /// into one sequence ordered by each entry's Order value.
        /// </summary>
        private static ImmutableArray<NoteSegment> _MapSegments(NoteSegments dto,
            EntityMap entityMap)
        {
            // Empty or null texts are skipped. Each of the three queries yields null when dto or
            // its list is null, because the ?. chain makes the result a nullable ImmutableArray.
            var texts = dto?.Texts?.Where(x => !x.Text.IsNullOrEmpty())
                .Select(x => new {o = x.Order, s = new NoteTextSegment(x.Text) as NoteSegment})
                .ToImmutableArray();

            // A tag with a null UserId, or one the map cannot resolve, gives a null user and is
            // filtered out. The tag is removed from the note without any log entry.
            var userTags = dto?.Tags?.Select(x => new {o = x.Order, u = x.UserId != null ? entityMap.TryGetUser(x.UserId) : null})
                .Where(x => x.u != null)
                .Select(x => new {x.o, s = new NoteTagSegment(x.u) as NoteSegment})
                .ToImmutableArray();

            var userGroupTags = dto?.UserGroupTags?.Select(x => new {o = x.Order, ug = x.UserGroupId != null ? entityMap.TryGetUserGroup(x.UserGroupId) : null})
                .Where(x => x.ug != null)
                .Select(x => new {x.o, s = new NoteUserGroupTagSegment(x.ug) as NoteSegment})
                .ToImmutableArray();

            // Sorting on o restores the interleaving. For example, text at order 0, a user tag at
            // order 1 and text at order 2 come out as [text, tag, text]. A dropped tag leaves a
            // gap in the order but does not reorder the rest.
            var mappedSegments = texts.CombineSafe(userTags)
                .CombineSafe(userGroupTags)
                .OrderBySafe(x => x.o)
                .Select(x => x.s)
                .ToImmutableArray();

            return mappedSegments;
        }

        /// <summary>
        /// Maps an SMS item. isFromScribeConsultation is not read from the DTO; it is passed
        /// straight through from the caller and defaults to false.
        /// </summary>
        public static PatientThreadSMS MapSms(this Valvirel.Ticket.PublicDto.PatientThreadSMS sms,
            EntityMap entityMap, bool isFromScribeConsultation = false)
        {
            if (sms is null)
            {
                return null;
            }

            var dtoMsg = sms.Message;

            // The sender is null either when the DTO has no SentByUserId or when the map cannot
            // resolve it. Only the id check avoids calling the map.
            var sentBy = dtoMsg.SentByUserId != null ? entityMap.TryGetUser(dtoMsg.SentByUserId) : null;
            var mappedMessage = _MapSmsContent(dtoMsg, sentBy);

            return new PatientThreadSMS(sms.Id, sms.CreatedAt, mappedMessage, isFromScribeConsultation);
        }

        /// <summary>
        /// Shares the status and write-state translation with the email and NHS App mappers. The
        /// SMS-specific field is the mobile number.
        /// </summary>
        private static PatientThreadContentSMS _MapSmsContent(Valvirel.Ticket.PublicDto.PatientThreadContentSMS dtoMsg,
            PatientThreadUser sentBy)
        {
            var medicalRecordWriteStatus = _MapMedicalRecordWriteStatus(dtoMsg.MedicalRecordWriteState);
            var mappedDeliveryStatus = _MapMessageDeliveryStatus(dtoMsg.DeliveryStatus, dtoMsg.DeliveryScheduledAt);

            return new PatientThreadContentSMS(sentBy, dtoMsg.MessageBody, mappedDeliveryStatus,
                dtoMsg.DeliveryStatusUpdatedAt, dtoMsg.DeliveryScheduledAt, dtoMsg.MobileNumber, medicalRecordWriteStatus);
        }

        /// <summary>
        /// Mirrors MapSms for email. The only difference is that the content carries the email
        /// address instead of a mobile number.
        /// </summary>
        public static PatientThreadEmail MapPatientEmail(this Valvirel.Ticket.PublicDto.PatientThreadEmail email,
            EntityMap entityMap, bool isFromScribeConsultation = false)
        {
            if (email is null)
            {
                return null;
            }

            var dtoMsg = email.Message;

            var sentBy = dtoMsg.SentByUserId != null ? entityMap.TryGetUser(dtoMsg.SentByUserId) : null;
            var mappedMessage = _MapEmailContent(dtoMsg, sentBy);

            return new PatientThreadEmail(email.Id, email.CreatedAt, mappedMessage, isFromScribeConsultation);
        }

        private static PatientThreadContentEmail _MapEmailContent(Valvirel.Ticket.PublicDto.PatientThreadContentEmail dtoMsg,
            PatientThreadUser sentBy)
        {
            var medicalRecordWriteStatus = _MapMedicalRecordWriteStatus(dtoMsg.MedicalRecordWriteState);
            var mappedDeliveryStatus = _MapMessageDeliveryStatus(dtoMsg.DeliveryStatus, dtoMsg.DeliveryScheduledAt);

            return new PatientThreadContentEmail(sentBy, dtoMsg.MessageBody, mappedDeliveryStatus,
                dtoMsg.DeliveryStatusUpdatedAt, dtoMsg.DeliveryScheduledAt, dtoMsg.EmailAddress, medicalRecordWriteStatus);
        }

        /// <summary>
        /// Same sender, delivery-status and write-state mapping as SMS and email, but the content
        /// has no recipient address field.
        /// </summary>
        public static PatientThreadNhsAppMessage MapNhsAppMessage(
            this Valvirel.Ticket.PublicDto.PatientThreadNhsAppMessage nhsAppMessage,
            EntityMap entityMap, bool isFromScribeConsultation = false)
        {
            if (nhsAppMessage is null)
            {
                return null;
            }

            var dtoMsg = nhsAppMessage.Message;

            var sentBy = dtoMsg.SentByUserId != null ? entityMap.TryGetUser(dtoMsg.SentByUserId) : null;
            var medicalRecordWriteState = _MapMedicalRecordWriteStatus(dtoMsg.MedicalRecordWriteState);
            var mappedDeliveryStatus = _MapMessageDeliveryStatus(dtoMsg.DeliveryStatus, dtoMsg.DeliveryScheduledAt);
            var message = new PatientThreadContentNhsAppMessage(sentBy, dtoMsg.MessageBody, mappedDeliveryStatus,
                dtoMsg.DeliveryStatusUpdatedAt, dtoMsg.DeliveryScheduledAt, medicalRecordWriteState);

            return new PatientThreadNhsAppMessage(nhsAppMessage.Id, nhsAppMessage.CreatedAt, message, isFromScribeConsultation);
        }

        /// <summary>
        /// Translates the DTO write-to-record enum one to one. Any value outside the three named
        /// members is logged at Information level and treated as Unknown rather than failing the
        /// item.
        /// </summary>
        private static PatientThreadContentMessage.MedicalRecordWriteStatus _MapMedicalRecordWriteStatus(Valvirel.Ticket.PublicDto.PatientThreadContentMessage.MedicalRecordWriteStatus status)
        {
            switch (status)
            {
                case Valvirel.Ticket.PublicDto.PatientThreadContentMessage.MedicalRecordWriteStatus.Unknown:
                    return PatientThreadContentMessage.MedicalRecordWriteStatus.Unknown;
                case Valvirel.Ticket.PublicDto.PatientThreadContentMessage.MedicalRecordWriteStatus.Success:
                    return PatientThreadContentMessage.MedicalRecordWriteStatus.Success;
                case Valvirel.Ticket.PublicDto.PatientThreadContentMessage.MedicalRecordWriteStatus.Failed:
                    return PatientThreadContentMessage.MedicalRecordWriteStatus.Failed;
                default:
                    Log.Information("Could not map write to record state: {status}", status);
                    return PatientThreadContentMessage.MedicalRecordWriteStatus.Unknown;
            }
        }

        /// <summary>
        /// Translates the free-text delivery status case-insensitively, since the string is
        /// lower-cased with the invariant culture first. A null status skips every case, so it is
        /// logged and becomes Unknown.
        /// </summary>
        private static PatientThreadContentMessage.MessageDeliveryStatus _MapMessageDeliveryStatus(string status, DateTimeOffset? deliveryScheduledFor)
        {
            switch (status?.ToLowerInvariant())
            {
                case "unknown":
                    return PatientThreadContentMessage.MessageDeliveryStatus.Unknown;
                // A queued message is shown as Scheduled when it has a scheduled delivery time,
                // and as Sending otherwise. For example, "Queued" with DeliveryScheduledAt set
                // maps to Scheduled.
                case "queued":
                    return deliveryScheduledFor != null
                        ? PatientThreadContentMessage.MessageDeliveryStatus.Scheduled
                        : PatientThreadContentMessage.MessageDeliveryStatus.Sending;
                case "cancelled":
                    return PatientThreadContentMessage.MessageDeliveryStatus.Cancelled;
                case "sent":
                    return PatientThreadContentMessage.MessageDeliveryStatus.Sent;
                case "delivered":
                    return PatientThreadContentMessage.MessageDeliveryStatus.Delivered;
                // Both "failed" and "invalidcredentials" map to Failed, so the two causes are not
                // told apart after mapping.
                case "failed":
                case "invalidcredentials":
                    return PatientThreadContentMessage.MessageDeliveryStatus.Failed;
            }

            // Reached only for strings that match no case above, including null.
            Log.Warning("Could not map delivery status: {status}", status);
            return PatientThreadContentMessage.MessageDeliveryStatus.Unknown;
        }

        /// <summary>
        /// Builds link-note content pointing at an SMS, then lets _MapLinkNote pick the kind of
        /// link item from LinkType.
        /// </summary>
        public static PatientThreadMessageNoteLink MapSmsLinkNote(
            this Valvirel.Ticket.PublicDto.PatientThreadSmsLinkNote note,
            EntityMap entityMap,
            PatientThreadUser currentUser)
        {
            if (note is null)
            {
                return null;
            }

            var dtoMsg = note.Message;
            // The user and group states are mapped before the link type is checked. If
            // _MapLinkNote then returns null, this work is discarded.
            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            var message =
                PatientThreadContentMessageNoteLink.ForSmsNoteLink(noteStates, noteUserGroupStates, dtoMsg.LinkedSmsId);

            return _MapLinkNote(note, dtoMsg, message);
        }

        /// <summary>
        /// Same flow as MapSmsLinkNote, but the content refers to a patient email through
        /// LinkedEmailId.
        /// </summary>
        public static PatientThreadMessageNoteLink MapEmailLinkNote(
            this Valvirel.Ticket.PublicDto.PatientThreadEmailLinkNote note,
            EntityMap entityMap,
            PatientThreadUser currentUser)
        {
            var dtoMsg = note.Message;
            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            var message =
                PatientThreadContentMessageNoteLink.ForPatientEmailNoteLink(noteStates, noteUserGroupStates, dtoMsg.LinkedEmailId);

            return _MapLinkNote(note, dtoMsg, message);
        }

        /// <summary>
        /// Same flow as the other link-note mappers, with the content referring to an NHS App
        /// message.
        /// </summary>
        public static PatientThreadMessageNoteLink MapNhsAppMessageLinkNote(
            this Valvirel.Ticket.PublicDto.PatientThreadNhsAppMessageLinkNote note,
            EntityMap entityMap,
            PatientThreadUser currentUser)
        {
            if (note is null)
            {
                return null;
            }

            var dtoMsg = note.Message;
            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            var message = PatientThreadContentMessageNoteLink.ForNhsAppMessageNoteLink(noteStates, noteUserGroupStates,
                dtoMsg.LinkedNhsAppMessageId);

            return _MapLinkNote(note, dtoMsg, message);
        }

        /// <summary>
        /// Shared by the three link-note mappers. It takes the item as IPatientThreadTransportItem
        /// so it can read Id and CreatedAt whichever DTO type called it. The result is null for a
        /// video consult with no clinician URL and for any LinkType not listed, so a non-null note
        /// can still map to null.
        /// </summary>
        private static PatientThreadMessageNoteLink _MapLinkNote(
            IPatientThreadTransportItem note,
            PatientThreadContentLinkNote dtoMsg,
            PatientThreadContentMessageNoteLink message)
        {
            switch (dtoMsg.LinkType)
            {
                case PatientThreadContentLinkNote.NoteLinkType.FailedDeliveryReceipt:
                    return PatientThreadMessageNoteLink.CreateFailedDeliveryReceipt(note.Id, note.CreatedAt, message);
                case PatientThreadContentLinkNote.NoteLinkType.FallbackFailed:
                    return PatientThreadMessageNoteLink.CreateFallbackFailed(note.Id, note.CreatedAt, message);
                case PatientThreadContentLinkNote.NoteLinkType.VideoConsult:
                {
                    // The clinician URL is required only for video consults, and it is the only
                    // extra value passed to that factory.
                    var url = dtoMsg.ClinicianUrl;
                    if (url == null)
                    {
                        Log.Warning("Patient Thread: Map Video Consult with missing clinician URL");
                        return null;
                    }
                    return PatientThreadMessageNoteLink.CreateVideoConsult(note.Id, note.CreatedAt, message, url);
                }
                default:
                    Log.Information("Patient Thread: Could not map LinkType {type}", dtoMsg.LinkType);
                    return null;
            }
        }

        /// <summary>
        /// Maps a patient appointment request into patient-initiated content, with read/archive
        /// states built from the note's user and group lists.
        /// </summary>
        public static PatientThreadPatientInitiated MapPatientAppointmentRequest(
            this Valvirel.Ticket.PublicDto.PatientThreadPatientAppointmentRequestNote note,
            EntityMap entityMap, PatientThreadUser currentUser)
        {
            if (note == null)
            {
                return null;
            }

            var dtoMsg = note.Message;
            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            var content = _MapAppointmentRequestContent(entityMap, dtoMsg, noteStates, noteUserGroupStates);

            return new PatientThreadPatientInitiated(note.Id, note.CreatedAt, content);
        }

        /// <summary>
        /// Appointment requests have no suggested patient details here. The patient info is always
        /// null, the match type is always Verified and the request type is always Appointment.
        /// </summary>
        private static PatientThreadContentPatientInitiated _MapAppointmentRequestContent(EntityMap entityMap,
            PatientThreadPatientAppointmentRequest dtoMsg,
            ImmutableArray<NoteUserState>? noteStates = null,
            ImmutableArray<NoteUserGroupState>? noteUserGroupStates = null)
        {
            var description = dtoMsg.PatientRequestType.GetDescription();
            // A null Responses list gives an empty array. Responses that map to null are removed
            // by the filter rather than kept as gaps.
            var responses = dtoMsg.Responses?.Select(x => _MapFloreyResponse(x, entityMap)).FilterNotNullImmutableArray() ??
                            ImmutableArray<PatientThreadContentFlorey.Response>.Empty;
            var writeEvents = _MapWriteAttemptsEvents(dtoMsg.WriteToRecordState, entityMap);

            var patientInitiatedContent = new PatientThreadContentPatientInitiated(noteStates ?? ImmutableArray<NoteUserState>.Empty,
                noteUserGroupStates ?? ImmutableArray<NoteUserGroupState>.Empty,
                responses, description, null, PatientThreadContentPatientInitiated.PatientMatchType.Verified,
                writeEvents,
                PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Appointment);

            return patientInitiatedContent;
        }

        /// <summary>
        /// Triage requests may be mapped without a current user. In that case no state entry is
        /// marked as the current user's, because membership and identity are compared against null.
        /// </summary>
        public static PatientThreadPatientInitiated MapPatientTriage(
            this Valvirel.Ticket.PublicDto.PatientThreadTriageRequestNote note,
            EntityMap entityMap, PatientThreadUser currentUser = null)
        {
            if (note == null)
            {
                return null;
            }

            var dtoMsg = note.Message;
            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            var content = _MapPatientTriageContent(entityMap, dtoMsg, noteStates, noteUserGroupStates);

            return new PatientThreadPatientInitiated(note.Id, note.CreatedAt, content);
        }

        /// <summary>
        /// Gathers everything a triage request shows: description, responses, write history,
        /// suggested patient details, match state, submission note, reception flag and translation
        /// language.
        /// </summary>
        private static PatientThreadContentPatientInitiated _MapPatientTriageContent(
            EntityMap entityMap,
            PatientThreadTriageRequest dtoMsg,
            ImmutableArray<NoteUserState>? noteStates = null,
            ImmutableArray<NoteUserGroupState>? noteUserGroupStates = null)
        {
            var description = _MapPatientTriageRequestType(dtoMsg.PatientRequestType);
            var responses = dtoMsg.Responses?.Select(x => _MapFloreyResponse(x, entityMap)).FilterNotNullImmutableArray() ??
                            ImmutableArray<PatientThreadContentFlorey.Response>.Empty;
            var writeAttemptsEvents = _MapWriteAttemptsEvents(dtoMsg.WriteToRecordState, entityMap);

            var suggestedMatch = _TryGetDemographicsFromSuggestedMatch(dtoMsg.SuggestedMatch);
            // Patient info is filled only when the suggested match exists and its external
            // identity could be mapped. Otherwise it stays null even when the match state is
            // Suggested.
            var patientInfo = suggestedMatch != null ? DomainMapper.MapPatientInfo(suggestedMatch) : null;
            var patientMatchType = _MapPatientMatchType(dtoMsg.InitialRequestMatchState);

            var submissionNote = _MapSubmissionNote(entityMap, dtoMsg.PatientTriageProxyInformation,
                dtoMsg.RequestReceptionData);
            // The request counts as a reception-flow request (recorded by reception staff)
            // whenever reception data carries a non-empty user id.
            var isReceptionFlow = !string.IsNullOrEmpty(dtoMsg.RequestReceptionData?.UserId);
            
            var patientInitiatedContent = new PatientThreadContentPatientInitiated(noteStates ?? ImmutableArray<NoteUserState>.Empty,
                noteUserGroupStates ?? ImmutableArray<NoteUserGroupState>.Empty,
                responses, description, patientInfo, patientMatchType,
                writeAttemptsEvents, PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage,
                isReceptionFlow,
                submissionNote, dtoMsg.TranslationLanguage);

            return patientInitiatedContent;
        }

        /// <summary>
        /// Builds the line describing who submitted and who recorded the request. With proxy names
        /// A and B, relationship C and recorder name R, it returns "This request was submitted by a
        /// contact of the patient: A B (C), and recorded by: R". With proxy only, it drops the
        /// recorder clause. With recorder only, it returns "This request was recorded by: R". With
        /// neither, it returns null.
        /// </summary>
        private static string _MapSubmissionNote(EntityMap entityMap, PatientThreadTriageProxyInformation proxyInformation, RequestReceptionData receptionData)
        {
            // receptionData may be null, in which case TryGetUser is called with a null id. A
            // recorder counts only if the user resolves and has a non-null Name.
            var recipientUser = entityMap.TryGetUser(receptionData?.UserId);
            // Kept as a local function so the proxy fields are read only on branches where
            // proxyInformation has been checked for null.
            string Submission() =>
                $"This request was submitted by a contact of the patient: {proxyInformation.ProxyFirstName} {proxyInformation.ProxyLastName} ({proxyInformation.ProxyRelationshipToPatient})";

            if (proxyInformation != null && recipientUser?.Name != null)
            {
                var submission = Submission();

                return $"{submission}, and recorded by: {recipientUser.Name}";
            }

            if (proxyInformation != null)
            {
                return Submission();
            }

            if (recipientUser?.Name != null)
            {
                return $"This request was recorded by: {recipientUser.Name}";
            }

            return null;
        }

        /// <summary>
        /// Translates the request's initial match state. An unexpected value is logged as a warning
        /// and shown as NoMatch, so no patient is implied.
        /// </summary>
        private static PatientThreadContentPatientInitiated.PatientMatchType _MapPatientMatchType(
            PatientThreadTriageRequest.MatchState requestMatchState)
        {
            switch (requestMatchState)
            {
                case PatientThreadTriageRequest.MatchState.NoMatch:
                    return PatientThreadContentPatientInitiated.PatientMatchType.NoMatch;
                case PatientThreadTriageRequest.MatchState.Verified:
                    return PatientThreadContentPatientInitiated.PatientMatchType.Verified;
                case PatientThreadTriageRequest.MatchState.Suggested:
                    return PatientThreadContentPatientInitiated.PatientMatchType.Suggested;
                default:
                    Log.Warning("Unexpected patient match type {matchState}", requestMatchState);
                    return PatientThreadContentPatientInitiated.PatientMatchType.NoMatch;
            }
        }

        /// <summary>
        /// Returns basic demographics for a suggested patient, or null when there is no suggestion
        /// or its external identity cannot be turned into a patient id. A failed identity mapping
        /// therefore hides the whole suggestion.
        /// </summary>
        private static PatientDemographicsBasic _TryGetDemographicsFromSuggestedMatch(
            PatientThreadSuggestedPatientDetails suggestedMatch)
        {
            if (suggestedMatch == null)
            {
                return null;
            }

            var identity = PatientIdentityMapper.MapToPatientId(suggestedMatch.PatientExternalIdentity);
            if (identity == null)
            {
                return null;
            }

            var namedata = NameData.CreateFromServer(suggestedMatch.Names);
            var dob = suggestedMatch.DateOfBirth?.DateTime;
            // A gender value that cannot be parsed becomes Gender.Unknown instead of failing the
            // mapping.
            var gender = suggestedMatch.Gender.TryParseWithDefault(Gender.Unknown);

            return PatientDemographicsBasic.FromServerSuggestedMatchDemographics(identity, namedata, dob, gender,
                suggestedMatch.PostCode);
        }

        /// <summary>
        /// Passes the request type through unchanged when it has content. A null, empty or
        /// whitespace value is logged and returned as null, which leaves the description null.
        /// </summary>
        private static string _MapPatientTriageRequestType(string serverRequestType)
        {
            if (serverRequestType.IsNullEmptyOrWhiteSpace())
            {
                Log.Warning("Patient Thread: Map Triage: Expected non-empty requestType: {requestType}",
                    serverRequestType);
                return null;
            }

            return serverRequestType;
        }

        /// <summary>
        /// Maps one write-to-record attempt. Both the user and the patient must resolve in
        /// entityMap; if either is missing the event is logged and null is returned.
        /// </summary>
        private static PatientThreadWriteEvent _MapWriteAttemptEvent(
            PatientThreadWriteToRecordAttemptEvent writeEvent, EntityMap entityMap)
        {
            var user = entityMap.TryGetUser(writeEvent.UserId);
            if (user == null)
            {
                Log.Warning("Patient Thread: Map Write Events: missing user id");
                return null;
            }

            var writeTime = writeEvent.WriteTime;
            var patient = entityMap.TryGetPatient(writeEvent.PatientValviRelId);

            if (patient == null)
            {
                Log.Warning("Patient Thread: Map Write Events: missing patient id");
                return null;
            }

            return new PatientThreadWriteEvent(user, writeTime, patient, writeEvent.WriteSuccess);
        }

        /// <summary>
        /// Maps a Florey response note. The name and the single-response flag come straight from
        /// the DTO message; everything else goes through MapFloreyContent.
        /// </summary>
        public static PatientThreadFlorey MapFlorey(this Valvirel.Ticket.PublicDto.PatientThreadFloreyResponseNote note,
            EntityMap entityMap, PatientThreadUser currentUser = null)
        {
            if (note == null)
            {
                return null;
            }

            var dtoMsg = note.Message;
            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            var content = MapFloreyContent(entityMap, dtoMsg, noteStates, noteUserGroupStates);

            return new PatientThreadFlorey(note.Id, note.CreatedAt, content, dtoMsg.FloreyName,
                dtoMsg.IsPatientSingleResponse);
        }

        /// <summary>
        /// Public and separate from MapFlorey so that Florey content can be built from a responses
        /// DTO directly. Omitted state arrays become empty.
        /// </summary>
        public static PatientThreadContentFlorey MapFloreyContent(
            EntityMap entityMap,
            PatientThreadFloreyResponses dtoMsg,
            ImmutableArray<NoteUserState>? noteStates = null,
            ImmutableArray<NoteUserGroupState>? noteUserGroupStates = null)
        {
            // Codes and responses use the same pattern: a null list gives an empty array, and
            // entries that map to null are removed.
            var floreyCodes = dtoMsg.Codes?.Select(FloreyMappingHelpers.MapFloreyCode).FilterNotNullImmutableArray() ??
                              ImmutableArray<FloreyCode>.Empty;
            var mappedResponses = dtoMsg.Responses?.Select(x => _MapFloreyResponse(x, entityMap))
                .FilterNotNullImmutableArray() ??
                ImmutableArray<PatientThreadContentFlorey.Response>.Empty;

            // Returns a pair. The first item decides isWrittenToRecord, and both items are passed
            // to the content unchanged.
            var write =
                _MapLastSuccessWriteAttempt(dtoMsg.WriteToRecordState, entityMap);
            
            // A reference is created only when its text is present. The link may still be null.
            var reference = dtoMsg.Reference?.Text != null
                ? new PatientThreadContentFlorey.FloreyReference(dtoMsg.Reference.Text, dtoMsg.Reference.Link)
                : null;

            // The two flags can differ. One failed attempt sets hasWrittenToRecordAttempt to true
            // because it only checks that attempt events exist, while isWrittenToRecord depends
            // solely on the first item above being non-null.
            var isWrittenToRecord = write.Item1 != null;

            var hasWrittenToRecordAttempt = dtoMsg.WriteToRecordState?.WriteToRecordAttemptEvents?.Any() ?? false;

            var patientInitiatedContent = new PatientThreadContentFlorey(noteStates ?? ImmutableArray<NoteUserState>.Empty,
                noteUserGroupStates ?? ImmutableArray<NoteUserGroupState>.Empty,
                floreyCodes, mappedResponses,
                hasWrittenToRecordAttempt,
                isWrittenToRecord,
                dtoMsg.LinkedSmsId,
                dtoMsg.LinkedEmailId,
                dtoMsg.LinkedNhsAppMessageId,
                reference,
                dtoMsg.PatientThreadMarkdown,
                write.Item1,
                write.Item2);

            return patientInitiatedContent;
        }

        /// <summary>
        /// Builds per-user read and archive states. A null DTO array gives an empty result. Entries
        /// whose user id is null or unresolved are logged as errors and dropped. The rest are
        /// marked as the current user's entry by comparison with currentUser, and their timestamps
        /// are converted to local time.
        /// </summary>
        private static ImmutableArray<NoteUserState> _MapUserStates(EntityMap entityMap,
            ImmutableArray<Valvirel.Ticket.PublicDto.NoteUserState>? userStates, PatientThreadUser currentUser)
        {
            if (userStates is null)
            {
                return ImmutableArray<NoteUserState>.Empty;
            }

            return userStates.Value.Select(x =>
                {
                    var userId = x.UserId;
                    var user = userId != null ? entityMap.TryGetUser(userId) : null;

                    if (user == null)
                    {
                        // Logged at Error level, unlike the Warning used for unresolved ids
                        // elsewhere, though the entry is still only skipped.
                        Log.Error("Patient Thread Map Note: Could not find User with id {userId}", userId);
                        return null;
                    }

                    var isFromCurrentUser = user.EqualsSafe(currentUser);
                    var stateUser = user;
                    var stateIsFromCurrentUser = isFromCurrentUser;
                    var hasRead = x.HasRead;
                    var readAt = x.ReadAt?.ToLocalTime();
                    var isArchived = x.IsArchived;
                    var archivedAt = x.ArchivedAt?.ToLocalTime();
                    return new NoteUserState(stateUser, stateIsFromCurrentUser,
                        hasRead, readAt, isArchived,
                        archivedAt);
                })
                .WhereNotNull()
                .OrderByReadStatus();
        }

        /// <summary>
        /// Builds per-group archive states. Groups carry no read flag. Unresolved or missing group
        /// ids are logged and dropped, as with users.
        /// </summary>
        private static ImmutableArray<NoteUserGroupState> _MapUserGroupStates(EntityMap entityMap,
            ImmutableArray<Valvirel.Ticket.PublicDto.NoteUserGroupState>? userGroupStates, PatientThreadUser currentUser)
        {
            if (userGroupStates is null)
            {
                return ImmutableArray<NoteUserGroupState>.Empty;
            }

            return userGroupStates.Value.Select(x =>
            {
                var userGroupId = x.UserGroupId;
                var userGroup = userGroupId != null ? entityMap.TryGetUserGroup(userGroupId) : null;

                if (userGroup == null)
                {
                    Log.Error("Patient Thread Map Note: Could not find UserGroup with id {userGroupId}", userGroupId);
                    return null;
                }

                // Membership is decided by entityMap.IsCurrentUserMemberForNote. It receives the
                // member ids stored on the state at note creation as well as the group itself.
                var isFromCurrentUserGroup = entityMap.IsCurrentUserMemberForNote(currentUser, userGroup, x.UserIdsInGroupAtNoteCreate);
                var stateUserGroup = userGroup;
                var stateIsFromCurrentUserGroup = isFromCurrentUserGroup;
                var isArchived = x.IsArchived;
                var archivedAt = x.ArchivedAt?.ToLocalTime();
                return new NoteUserGroupState(stateUserGroup, stateIsFromCurrentUserGroup,
                    isArchived,
                    archivedAt);
            }).FilterNotNullImmutableArray();
        }

        /// <summary>
        /// Takes no EntityMap or current user. The content is never marked as from the current user
        /// and has no user or group states.
        /// </summary>
        public static PatientThreadGenericNote MapGenericNote(this Valvirel.Ticket.PublicDto.PatientThreadGenericNote genericNote)
        {
            if (genericNote is null)
            {
                return null;
            }

            var dtoMsg = genericNote.Message;

            var theme = _MapGenericNoteTheme(dtoMsg.Theme);
            // An unknown or missing theme drops the whole note, not just the theme.
            if (theme is null)
            {
                return null;
            }

            var content = new PatientThreadContentGenericNote(
                false, ImmutableArray<NoteUserState>.Empty, ImmutableArray<NoteUserGroupState>.Empty,
                dtoMsg.Markdown, dtoMsg.DisplaySender, theme.Value);

            return new PatientThreadGenericNote(genericNote.Id, genericNote.CreatedAt, content);
        }

        /// <summary>
        /// Returns null, without logging, for a null theme or any value other than Information,
        /// Warning or Alarm.
        /// </summary>
        private static PatientThreadContentGenericNote.GenericNoteTheme? _MapGenericNoteTheme(Valvirel.Ticket.PublicDto.PatientThreadGenericNoteContent.GenericNoteTheme? theme)
        {
            switch (theme)
            {
                case Valvirel.Ticket.PublicDto.PatientThreadGenericNoteContent.GenericNoteTheme.Information:
                    return PatientThreadContentGenericNote.GenericNoteTheme.Information;
                case Valvirel.Ticket.PublicDto.PatientThreadGenericNoteContent.GenericNoteTheme.Warning:
                    return PatientThreadContentGenericNote.GenericNoteTheme.Warning;
                case Valvirel.Ticket.PublicDto.PatientThreadGenericNoteContent.GenericNoteTheme.Alarm:
                    return PatientThreadContentGenericNote.GenericNoteTheme.Alarm;
            }

            return null;
        }

        /// <summary>
        /// Maps a ticket state change. If _MapEventType cannot translate the state, the whole item
        /// is null.
        /// </summary>
        public static PatientThreadStateChange MapStateChange(
            this Valvirel.Ticket.PublicDto.PatientThreadTicketStateChangeNote note,
            EntityMap entityMap,
            PatientThreadUser currentUser)
        {
            if (note == null)
            {
                return null;
            }

            var dtoMsg = note.Message;

            var eventType = _MapEventType(dtoMsg.State);

            if (eventType == null)
            {
                return null;
            }

            var createdBy = entityMap.TryGetUser(dtoMsg.CreatedByUserId);
            var isFromCurrent = createdBy != null && createdBy.EqualsSafe(currentUser);

            var noteStates = _MapUserStates(entityMap, dtoMsg.UserStates, currentUser);
            var noteUserGroupStates = _MapUserGroupStates(entityMap, dtoMsg.UserGroupStates, currentUser);
            // Passes this method's name explicitly so that assignee lookup failures are logged
            // against it.
            var ticketAssignee = MapTicketAssignee(dtoMsg.Assignee, entityMap, nameof(MapStateChange));

            // The last two content values are left null for state changes. MapLabel uses them for
            // the label text and write events instead.
            var content = new PatientThreadContentStateChange(isFromCurrent,
                noteStates, noteUserGroupStates,
                eventType.Value,
                createdBy,
                ticketAssignee,
                null,
                null);

            return new PatientThreadStateChange(note.Id, note.CreatedAt, content);
        }

        /// <summary>
        /// Returns null when the assignee or its type is null, or when the type is neither User nor
        /// UserGroup. When the caller argument is omitted, CallerMemberName fills it with the
        /// calling member's name for the log message.
        /// </summary>
        public static TicketAssignee MapTicketAssignee(this PatientThreadAssignee assignee, EntityMap entityMap, [System.Runtime.CompilerServices.CallerMemberName] string caller = default)
        {
            var assigneeType = assignee?.Type;

            if (assigneeType != null)
            {
                switch (assigneeType.Value)
                {
                    case PatientThreadAssignee.AssigneeType.User:
                        // Only UserId is read for a user assignee and only UserGroupId for a group
                        // assignee. An id missing from the map is logged with the caller's name
                        // and gives null.
                        var user = entityMap.TryGetUser(assignee.UserId);
                        if (user == null)
                        {
                            Log.Error("Patient Thread: Could not map User Assignee - missing in map {userId}. {caller}", assignee.UserId, caller);
                            return null;
                        }

                        return TicketAssignee.FromUser(user);
                    case PatientThreadAssignee.AssigneeType.UserGroup:
                        var userGroup = entityMap.TryGetUserGroup(assignee.UserGroupId);
                        if (userGroup == null)
                        {
                            Log.Error("Patient Thread: Could not map UserGroup Assignee - missing in map {userGroupId}. {caller}", assignee.UserGroupId, caller);
                            return null;
                        }

                        return TicketAssignee.FromUserGroup(userGroup);
                }
            }

            return null;
        }

        /// <summary>
        /// Translates the DTO ticket state into a display event. Several members are renamed along
        /// the way, for example Done becomes TicketDone and PatientMatch becomes MatchPatient.
        /// </summary>
        private static PatientThreadContentStateChange.EventType? _MapEventType(
            Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState state)
        {
            switch (state)
            {
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.Assignment:
                    return PatientThreadContentStateChange.EventType.Assignment;
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.Done:
                    return PatientThreadContentStateChange.EventType.TicketDone;
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.ReOpened:
                    return PatientThreadContentStateChange.EventType.TicketReOpened;
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.Urgent:
                    return PatientThreadContentStateChange.EventType.TicketUrgent;
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.NonUrgent:
                    return PatientThreadContentStateChange.EventType.TicketNonUrgent;
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.PatientMatch:
                    return PatientThreadContentStateChange.EventType.MatchPatient;
                case Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote.TicketState.UnmatchPatient:
                    return PatientThreadContentStateChange.EventType.UnmatchPatient;
            }

            // Reached for any state not listed above. The null return makes MapStateChange discard
            // the note.
            Log.Error("Patient Thread: Could not map state change type: {type}", state);
            return null;
        }

        /// <summary>
        /// A label is shown as a state change. currentUser is used only to decide whether the label
        /// was created by the current user.
        /// </summary>
        public static PatientThreadStateChange MapLabel(
            this Valvirel.Ticket.PublicDto.PatientThreadLabel note,
            EntityMap entityMap,
            PatientThreadUser currentUser)
        {
            if (note == null)
            {
                return null;
            }

            var dtoMsg = note.Message;

            var createdBy = entityMap.TryGetUser(dtoMsg.CreatedByUserId);
            var isFromCurrent = createdBy != null && createdBy.EqualsSafe(currentUser);

            var content = _MapLabelContent(entityMap, dtoMsg, isFromCurrent, createdBy);

            return new PatientThreadStateChange(note.Id, note.CreatedAt, content);
        }

        /// <summary>
        /// Label content always uses the OutcomeSelected event with no user or group states and no
        /// assignee. It carries the label text and the mapped write-to-record events.
        /// </summary>
        private static PatientThreadContentStateChange _MapLabelContent(
            EntityMap entityMap,
            PatientThreadContentLabel dtoMsg,
            bool isFromCurrent,
            PatientThreadUser createdBy)
        {
            var writeAttemptsEvents = _MapWriteAttemptsEvents(dtoMsg.WriteToRecordState, entityMap);
            return new PatientThreadContentStateChange(isFromCurrent, ImmutableArray<NoteUserState>.Empty,
                ImmutableArray<NoteUserGroupState>.Empty,
                PatientThreadContentStateChange.EventType.OutcomeSelected, createdBy, null, dtoMsg.LabelText,
                writeAttemptsEvents);
        }
    }
}
