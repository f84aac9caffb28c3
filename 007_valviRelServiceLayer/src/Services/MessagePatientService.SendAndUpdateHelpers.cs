/*
 * Supports the patient messaging service in three ways: it loads and ranks NHS Choices links from
 * a local file, it sends video consultation and self-book link requests, and it applies immutable
 * updates to single sections of a consultation's patient advice status. Each send goes through
 * _ExecuteSend, which takes one snapshot of session state and hands it to a request builder. The
 * builder fills a request through MessagePatientRequestMapper and passes it to an API client call.
 * Each update goes through _PerformOnConsultationState with a predicate that can veto the command
 * and a map that builds the new section, which is cloned into a new PatientAdviceStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.EventSystem;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Extensions;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Extensions;
using Serilog;
using Serilog.Events;
using AnalyticPropertyValue = Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue;
using valviRel.Desktop.Shared;
using Valvirel.Ticket.PublicDto;
using SessionKey = valviRel.Domain.SessionKey;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using FloreyMessageTemplate = valviRel.Domain.FloreyMessageTemplate;
using PatientAdviceMessageDelivery = valviRel.Domain.PatientAdviceMessageDelivery;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        /// <summary>
        /// Never throws for a bad file: a failed read falls back to the default passed to
        /// PerformWithDefault, and a failed deserialisation yields null, which becomes an empty
        /// array.
        /// </summary>
        private ImmutableArray<NHSApiLink> _LoadNHSChoicesFile()
        {
            // The path is resolved against the executing location before reading, so the file must
            // ship beside the application.
            const string relativeFilePath = @"SourceDataFiles\NHSChoicesSource.txt";

            var nhsChoicesData = JSONHelpers.DeserializeSafeIgnoreCase<ImmutableArray<NHSApiLink>?>(
                PerformSafe.PerformWithDefault(() =>
                {
                    var absolutePath = _systemCalls.GetFullPathRelativeToExecuting(relativeFilePath);
                    return _systemCalls.FileReadAllText(absolutePath);
                }, "", "Error loading nhs choices data from file"),
                "Could not deserialise NHS Choices file", null);

            // Drops null entries and entries with a blank name or URL, so every returned link has
            // both a name and a URL to show and rank.
            return (nhsChoicesData ?? ImmutableArray<NHSApiLink>.Empty).FilterToImmutableArray(x =>
                x is not null && !string.IsNullOrWhiteSpace(x.Name) && !string.IsNullOrWhiteSpace(x.Url));
        }

        /// <summary>
        /// Builds the search terms for one link, ranked by field: name 0, alternate names 1, URL 2.
        /// Blank terms are dropped, the rest are ordered by rank and lowercased. For example, name
        /// "Asthma" with alternate "Wheeze" gives (0,"asthma"), (1,"wheeze"), then (2, the
        /// lowercased URL). A null AlternateNames list counts as no alternates.
        /// </summary>
        private static NhsChoicesSearchData _CreateSearchData(NHSApiLink apiLink)
        {
            var alternativeNames = (apiLink.AlternateNames ?? Array.Empty<string>()).ToImmutableArray();
            var ranks = new (int, string)[]
            {
                (0, apiLink.Name),
                (2, apiLink.Url)
            }
            .Concat(alternativeNames.Select(at => (1, at)))
            .Where(x => !string.IsNullOrWhiteSpace(x.Item2))
            .OrderBySafe(x => x.Item1)
            .Select(x => (x.Item1, x.Item2.ToLower()))
            .ToImmutableArray();

            return new NhsChoicesSearchData(new PatientInformationLink(apiLink.Name, apiLink.Url), ranks);
        }

        /// <summary>
        /// Finds, for each search string, the first term in rank order that contains it. Terms are
        /// lowercased and Contains is case-sensitive here, so only lowercase search strings can
        /// match. With the terms above, searches ["asth","whe"] match (0,"asthma") and (1,"wheeze")
        /// and give rank 0. A lower rank means a match on a more important field.
        /// </summary>
        private static (int?, PatientInformationLink) _GetSearchRank(string[] searches, NhsChoicesSearchData choicesData)
        {
            var ranksForSearches = searches.ToImmutableArray(srch =>
                choicesData.SearchTerms.FirstOrDefaultStruct(rnk => rnk.Item2.Contains(srch)));

            // Every search string must match some term, otherwise the link is excluded with a null
            // rank and link.
            if (!ranksForSearches.All(x => x.HasValue))
                return (null, null);

            // Only the first search string's match sets the rank; the other strings only have to
            // be present somewhere.
            return (ranksForSearches[0]!.Value.Item1, choicesData.Entity);
        }

        /// <summary>
        /// Issues an ApplyVideoConsultCode command whose predicate always passes and whose map
        /// returns the section unchanged. The command is recorded with merging enabled and a Unit
        /// identity, even though the video consult section itself does not change.
        /// </summary>
        private void _LoadVideoConsultCodes(SessionKey sessionKey)
        {
            _PerformPatientAdviceVideoConsultUpdate(
                sessionKey,
                ConsultationStateCommandType.ApplyVideoConsultCode,
                _ => true,
                (_, existing) => existing,
                true,
                Unit.Instance);
        }

        /// <summary>
        /// Sends the video consultation built from the session snapshot taken in _ExecuteSend.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _SendVideoConsult(SessionKey sessionKey, TicketIdentity ticketIdentity)
        {
            return await _ExecuteSend(sessionKey, async state =>
            {
                return await _PerformSendVideoConsultRequest(
                    state.PatientAdviceStatus,
                    state.Demographics,
                    state.OrganisationIdentity,
                    ticketIdentity);
            });
        }

        /// <summary>
        /// Sends the self-book link built from the session snapshot; the request is filled only
        /// from that snapshot and ticketIdentity.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _SendSelfBookLink(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket patientThreadTicket)
        {
            return await _ExecuteSend(sessionKey, state => _PerformSendSelfBookLinkRequest(
                state.PatientAdviceStatus,
                state.Demographics,
                state.OrganisationIdentity,
                ticketIdentity));
        }

        /// <summary>
        /// Runs a send against one snapshot of the session's advice status, demographics and
        /// organisation; with no session state the send fails without a request.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _ExecuteSend(SessionKey sessionKey,
            Func<(PatientAdviceStatus PatientAdviceStatus, IPatientDemographics Demographics, OrganisationIdentity OrganisationIdentity), Task<WrappedResult<SendAdviceResult>>> fnSend)
        {
            // Projects all three values in one call, so the send sees advice status, demographics
            // and organisation from the same state.
            var state = _PerformMapOnConsultationState(sessionKey, x => new { x.PatientAdviceStatus, x.PatientDemographics, x.SystemContext.Organisation });
            // A null projection is treated as missing session state: the error is logged and a
            // failed result is returned without calling fnSend.
            if (state == null)
            {
                Log.Error("Missing session state in _ExecuteSend");
                return _CreateFailSendMessageResult("Failed to send message");
            }

            return await fnSend((state.PatientAdviceStatus, state.PatientDemographics, state.Organisation));
        }

        /// <summary>
        /// Classifies the patient's recorded email against the address in the advice status,
        /// comparing both in lowercase. A blank recorded email gives "Missing". Addresses that
        /// differ only in case give "MatchesUserInput". A null status address next to a recorded
        /// email gives "DifferentToUserInput".
        /// </summary>
        private static string _GetEmailContextForAnalytics(PatientAdviceStatus status, IPatientDemographics demographics)
        {
            var patientDemographicsData = demographics.Contact.Email;

            if (patientDemographicsData.IsNullEmptyOrWhiteSpace())
            {
                return "Missing";
            }
            else if (status.EmailAddress?.ToLower() == patientDemographicsData?.ToLower())
            {
                return "MatchesUserInput";
            }
            else
            {
                return "DifferentToUserInput";
            }
        }

        /// <summary>
        /// Returns a template only when an id is given and at least one attachment exists, so a
        /// template id with an empty attachment list also yields null.
        /// </summary>
        private MessageTemplateWithAttachments? _MapToMessageTemplateIfAvailable(int? templateId, ImmutableArray<int> attachments)
        {
            if (templateId is null || attachments.IsEmpty)
            {
                return null;
            }

            return new MessageTemplateWithAttachments
            {
                Id = templateId.Value,
                AttachmentIds = attachments
            };
        }

        /// <summary>
        /// A null assignee counts as unchanged. Otherwise any user group other than the template's
        /// default counts as a change.
        /// </summary>
        private static bool _HasUserChangedDefaultAssignee(PatientThreadAssignee? assignee, FloreyMessageTemplate floreyMessageTemplate)
            => assignee != null && assignee.UserGroupId != floreyMessageTemplate.DefaultUserGroupId;

        /// <summary>
        /// When contact contact method has changed, requires a re assign as the prior assigned user may no longer be
        /// able to view the response if the contact is restricted.
        /// </summary>
        private static bool _HasUserChangedPatientContactDetails(PatientAdviceStatus status)
        {
            // Only the Email and Sms delivery methods are checked, each against its own initial
            // value. Any other delivery method returns false, whatever the stored addresses.
            return
                (status.MessageDelivery == PatientAdviceMessageDelivery.Email && status.EmailAddress != status.InitialEmailAddress) ||
                (status.MessageDelivery == PatientAdviceMessageDelivery.Sms && status.SMSNumber != status.InitialSMSNumber);
        }

        /// <summary>
        /// Logs the context and every failure pair, then builds one error whose text joins the
        /// failure messages after the prefix with ToCommaSeperated; the failure types are kept only
        /// in the log.
        /// </summary>
        private static WrappedResult<SendAdviceResult> _WithSendAdviceFailedValidation(ImmutableArray<(string type, string message)> failTypeAndMessage, string context)
        {
            Log.Error("User blocked from sending message: suggests UI race. {context} {typeAndMessage}", context, failTypeAndMessage);

            return _CreateFailSendMessageResult("Could not send message: " + failTypeAndMessage.ToImmutableArray(x => x.message).ToCommaSeperated());
        }

        private static WrappedResult<SendAdviceResult> _CreateFailSendMessageResult(string error)
        {
            return WrappedResult.Fail<SendAdviceResult>(error);
        }

        private Task<WrappedResult<SendAdviceResult>> _PerformSendVideoConsultRequest(
            PatientAdviceStatus status,
            IPatientDemographics demographics,
            OrganisationIdentity organisation,
            TicketIdentity ticketIdentity)
        {

            var videoConsult = status.AdviceVideoConsult;

            // Patient, organisation and ticket details come from the shared mapper, which is also
            // told whether SMS goes via the NHS App. Only the video-specific fields are set
            // afterwards.
            var request = MessagePatientRequestMapper.GetPopulatePatientDetails<PatientVideoConsultRequest>(organisation, status, demographics, ticketIdentity, null, _appSettings.IsFeatureEnabled(FeatureName.SendSmsViaNhsApp));

            // The clinician's mobile is left out for desktop consultations and when
            // MobileNumberHelper marks the number as NA.
            var clinicianMobileNumber =
                videoConsult.IsDesktopConsultation || MobileNumberHelper.IsNA(videoConsult.ClinicianMobileNumber)
                    ? null
                    : videoConsult.ClinicianMobileNumber;

            request.MessageBody = videoConsult.MessageBody;
            request.MessageFooter = videoConsult.MessageSignoff;
            request.ClinicianMobileNumber = clinicianMobileNumber;
            // The prefix keeps this send's id apart from the self-book send for the same advice
            // instance, which uses "SolicitedAppointment_".
            request.ClientMessageId = $"Video_{status.InstanceId}";

            return _PerformSendVideoConsult(request, (x) => _apiClient.SendPatientVideoConsultationWithResponse(x));
        }

        private Task<WrappedResult<SendAdviceResult>> _PerformSendSelfBookLinkRequest(
            PatientAdviceStatus status,
            IPatientDemographics demographics,
            OrganisationIdentity organisation,
            TicketIdentity ticketIdentity)
        {

            var selfBookLink = status.AdviceSelfBookLink;

            // Same shared population as the video request; the lines below add the
            // booking-specific fields.
            var request = MessagePatientRequestMapper.GetPopulatePatientDetails<PatientSelfBookRequest>(organisation, status, demographics, ticketIdentity, null, _appSettings.IsFeatureEnabled(FeatureName.SendSmsViaNhsApp));

            request.MessageBody = selfBookLink.MessageBody;
            request.MessageFooter = selfBookLink.MessageSignOff;
            request.ClientMessageId = $"SolicitedAppointment_{status.InstanceId}";
            request.SlotType = selfBookLink.SlotType;
            request.TargetOdsCode = selfBookLink.TargetOdsCode;
            request.SnomedConceptId = selfBookLink.SnomedConceptId;
            // A null IsTelephone is treated as a face-to-face booking.
            request.Type = selfBookLink.IsTelephone == true ? PatientSelfBookRequest.SelfBookRequestType.Telephone : PatientSelfBookRequest.SelfBookRequestType.FaceToFace;
            request.TimeoutDays = selfBookLink.LinkExpiryInDays;
            request.SpecificClinicianEnabled = selfBookLink.IsSpecificClinicianPatientExperienceEnabled;
            // A null group list stays null rather than becoming an empty list, so the request can
            // tell "not set" from "no groups".
            request.ClinicianGroupIds = 
                selfBookLink.ClinicianGroupIds is { } ids 
                ? ids.ToImmutableList(x => x) 
                : null;

            request.SendTime = selfBookLink.SendTime;

            var availabilityRestriction = selfBookLink.AvailabilityRestriction;

            // The restriction is set only when both ends are present; a one-sided range leaves the
            // request's restriction unset.
            DateTime? fromDateTime = availabilityRestriction?.Item1;
            DateTime? toDateTime = availabilityRestriction?.Item2;
            if (fromDateTime.HasValue && toDateTime.HasValue)
            {
                request.AvailabilityRestriction = new AvailabilityRestriction()
                {
                    From = fromDateTime.Value,
                    To = toDateTime.Value
                };
            }

            return _PerformSendSolicitedAppointmentBookingLink(request, (x) => _apiClient.SendPatientSelfBookWithResponse(x));
        }

        /// <summary>
        /// Reads the current AdviceMessages inside the state command. When fnShouldPerformUpdate
        /// returns false, the command returns false and nothing is written. Otherwise fnMap builds
        /// the new messages, they are cloned into a new PatientAdviceStatus, and the result of
        /// UpdatePatientAdviceStatus becomes the command's result. tryMergeCommands and identity
        /// are passed through unchanged to _PerformOnConsultationState.
        /// </summary>
        private void _PerformPatientAdviceMessagesUpdate<T>(
                SessionKey sessionKey,
                ConsultationStateCommandType commandAction,
                Func<PatientAdviceMessages, bool> fnShouldPerformUpdate,
                Func<IReadConsultationState, PatientAdviceMessages, PatientAdviceMessages> fnMap,
                bool tryMergeCommands,
                T identity)
            where T : IEquatable<T>
        {
            _PerformOnConsultationState(sessionKey, commandAction, (state) =>
            {
                var currentMessages = state.PatientAdviceStatus.AdviceMessages;
                if (!fnShouldPerformUpdate.Invoke(currentMessages)) return false;

                var newMessages = fnMap(state, currentMessages);
                var newPatientAdviceStatus = state.PatientAdviceStatus.CloneWithAdviceMessages(newMessages);
                return state.UpdatePatientAdviceStatus(newPatientAdviceStatus);
            }, tryMergeCommands, identity);
        }

        /// <summary>
        /// Same veto, map and clone sequence as the messages update, applied to the Florey section.
        /// </summary>
        private void _PerformPatientAdviceFloreyUpdate<T>(
            SessionKey sessionKey,
            ConsultationStateCommandType commandAction,
            Func<PatientAdviceFlorey, bool> fnHasChanged,
            Func<IReadConsultationState, PatientAdviceFlorey, PatientAdviceFlorey> fnMap,
            bool tryMergeCommands,
            T identity)
            where T : IEquatable<T>
        {
            _PerformOnConsultationState(sessionKey, commandAction, (state) =>
            {
                var current = state.PatientAdviceStatus.AdviceFlorey;
                if (!fnHasChanged.Invoke(current)) return false;

                var newFlorey = fnMap(state, current);
                var newPatientAdviceStatus = state.PatientAdviceStatus.CloneWithAdviceFlorey(newFlorey);
                return state.UpdatePatientAdviceStatus(newPatientAdviceStatus);
            }, tryMergeCommands, identity);
        }

        /// <summary>
        /// Same veto, map and clone sequence, applied to the video consult section.
        /// </summary>
        private void _PerformPatientAdviceVideoConsultUpdate<T>(
            SessionKey sessionKey,
            ConsultationStateCommandType commandAction,
            Func<PatientAdviceVideoConsult, bool> fnHasChanged,
            Func<IReadConsultationState, PatientAdviceVideoConsult, PatientAdviceVideoConsult> fnMap,
            bool tryMergeCommands,
            T identity)
            where T : IEquatable<T>
        {
            _PerformOnConsultationState(sessionKey, commandAction, (state) =>
            {
                var current = state.PatientAdviceStatus.AdviceVideoConsult;
                if (!fnHasChanged.Invoke(current)) return false;

                var newVc = fnMap(state, current);
                var newPatientAdviceStatus = state.PatientAdviceStatus.CloneWithAdviceVideoConsult(newVc);
                return state.UpdatePatientAdviceStatus(newPatientAdviceStatus);
            }, tryMergeCommands, identity);
        }

        /// <summary>
        /// Updates one scheduled message by id. The predicate applies fnUpdate and vetoes the
        /// command when the message is missing or AreSameContent reports no change. The map applies
        /// fnUpdate again to the current message, so fnUpdate must give the same result for the
        /// same input. These commands always merge and use a Unit identity.
        /// </summary>
        private void _UpdateMessagesSingleMessage(SessionKey sessionKey, string messageId, Func<PatientAdviceMessages.ScheduledMessage, PatientAdviceMessages.ScheduledMessage> fnUpdate, ConsultationStateCommandType commandType, Func<IReadConsultationState, PatientAdviceMessages, PatientAdviceMessages>? fnMap = null)
        {
            _PerformPatientAdviceMessagesUpdate(sessionKey, commandType, cur =>
                {
                    // Only the first message with this id is considered; a later duplicate id is
                    // never updated.
                    var existing = cur.ScheduledMessages.FirstOrDefault(x => x.Id == messageId);
                    if (existing is null)
                    {
                        Log.Warning("Trying to update ScheduledMessage for Template {messageId} in Pathway {PathwayId} which doesn't exist", messageId, cur.SelectedMessageTemplate?.Id);
                        return false;
                    }
                    var updated = fnUpdate(existing);
                    return !existing.AreSameContent(updated);
                },
                (state, existing) =>
                {
                    var existingMessage = existing.ScheduledMessages.FirstOrDefault(x => x.Id == messageId);
                    if (existingMessage is null)
                    {
                        Log.Warning("Trying to update ScheduledMessage for Template {messageId} in Pathway {PathwayId} which doesn't exist", messageId, existing.SelectedMessageTemplate?.Id);
                        // The lookup is repeated here because the map gets its own messages
                        // argument; if the message is missing it logs and returns the messages
                        // unchanged.
                        return existing;
                    }

                    var updated = fnUpdate(existingMessage);
                    // ImmutableArray.Replace swaps the first element equal to existingMessage,
                    // returning a new array and leaving the original untouched.
                    var updatedMessages = existing.ScheduledMessages.Replace(existingMessage, updated);
                    var newMessages = _CreateMessagesFromUpdate(existing, updatedMessages);
                    // fnMap is an optional extra step on the rebuilt messages. Both a missing
                    // fnMap and a null result from it fall back to the rebuilt messages.
                    return fnMap?.Invoke(state, newMessages) ?? newMessages;
                }, true, Unit.Instance);
        }

        /// <summary>
        /// Same veto, map and clone sequence, applied to the self-book link section.
        /// </summary>
        private void _PatientAdviceSelfBookLinkUpdate<T>(
            SessionKey sessionKey,
            ConsultationStateCommandType commandAction,
            Func<PatientAdviceSelfBookLink, bool> fnHasChanged,
            Func<IReadConsultationState, PatientAdviceSelfBookLink, PatientAdviceSelfBookLink> fnMap,
            bool tryMergeCommands,
            T identity)
            where T : IEquatable<T>
        {
            _PerformOnConsultationState(sessionKey, commandAction, (state) =>
            {
                var current = state.PatientAdviceStatus.AdviceSelfBookLink;
                if (!fnHasChanged.Invoke(current)) return false;

                var newSbl = fnMap(state, current);
                var newPatientAdviceStatus = state.PatientAdviceStatus.CloneWithAdviceSelfBookLink(newSbl);
                return state.UpdatePatientAdviceStatus(newPatientAdviceStatus);
            }, tryMergeCommands, identity);
        }

        // The forms without an identity: commands of one type merge only when tryMergeCommands is set.
        private void _PerformPatientAdviceMessagesUpdate(SessionKey sessionKey, ConsultationStateCommandType commandAction, Func<PatientAdviceMessages, bool> fnShouldPerformUpdate,
            Func<IReadConsultationState, PatientAdviceMessages, PatientAdviceMessages> fnMap, bool tryMergeCommands = false) =>
            _PerformPatientAdviceMessagesUpdate(sessionKey, commandAction, fnShouldPerformUpdate, fnMap, tryMergeCommands, Unit.Instance);

        /// <summary>
        /// The Florey form without an identity, which uses Unit.Instance.
        /// </summary>
        private void _PerformPatientAdviceFloreyUpdate(SessionKey sessionKey, ConsultationStateCommandType commandAction, Func<PatientAdviceFlorey, bool> fnHasChanged,
            Func<IReadConsultationState, PatientAdviceFlorey, PatientAdviceFlorey> fnMap, bool tryMergeCommands = false) =>
            _PerformPatientAdviceFloreyUpdate(sessionKey, commandAction, fnHasChanged, fnMap, tryMergeCommands, Unit.Instance);

        /// <summary>
        /// The video consult form without an identity, which uses Unit.Instance.
        /// </summary>
        private void _PerformPatientAdviceVideoConsultUpdate(SessionKey sessionKey, ConsultationStateCommandType commandAction, Func<PatientAdviceVideoConsult, bool> fnHasChanged,
            Func<IReadConsultationState, PatientAdviceVideoConsult, PatientAdviceVideoConsult> fnMap, bool tryMergeCommands = false) =>
            _PerformPatientAdviceVideoConsultUpdate(sessionKey, commandAction, fnHasChanged, fnMap, tryMergeCommands, Unit.Instance);

        /// <summary>
        /// The self-book link form without an identity, which uses Unit.Instance.
        /// </summary>
        private void _PatientAdviceSelfBookLinkUpdate(SessionKey sessionKey, ConsultationStateCommandType commandAction, Func<PatientAdviceSelfBookLink, bool> fnHasChanged,
            Func<IReadConsultationState, PatientAdviceSelfBookLink, PatientAdviceSelfBookLink> fnMap, bool tryMergeCommands = false) =>
            _PatientAdviceSelfBookLinkUpdate(sessionKey, commandAction, fnHasChanged, fnMap, tryMergeCommands, Unit.Instance);

        /// <summary>
        /// Rebuilds the messages with only the scheduled list replaced; the selected template and
        /// the assignee carry over unchanged.
        /// </summary>
        private PatientAdviceMessages _CreateMessagesFromUpdate(PatientAdviceMessages existing, ImmutableArray<PatientAdviceMessages.ScheduledMessage> updatedMessages)
        {
            return new PatientAdviceMessages(updatedMessages, existing.SelectedMessageTemplate, existing.Assignee);
        }

        /// <summary>
        /// Fetches the remaining feature usage for the organisation. A missing result, null counts
        /// or an empty count set all give FeatureLimitState.Empty(true). Only a non-empty count set
        /// is mapped and marked as fully loaded.
        /// </summary>
        private async Task<FeatureLimitState> _LoadFeatureLimitsFromServer(int orgId)
        {
            var response = await _apiClient.GetFeatureUsageRemainingWithResponse(orgId);
            return response.Result?.Counts is { } counts && counts.Any()
                ? FeatureLimitState.FromFullyLoaded(_ToMapFeatureRemaining(counts))
                : FeatureLimitState.Empty(true);
        }
    }
}
