/*
 * Sends a consultation's patient advice in one of two ways: as a batch of scheduled messages
 * through the API client, or as a Florey enrolment through the Florey enrolment service. Both
 * methods read the same slice of consultation state from the session and return a failure result
 * early when that state is missing or validation fails. Otherwise they time the send, report it to
 * the trackers whether it succeeded or not, and mark feature usage only after a success. The steps
 * run in a fixed order: validate, build, send, track, mark.
 */
namespace valviRel.ServiceLayer.Services
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Domain;
    using Desktop.Shared;
    using Desktop.Shared.MessageValidation;
    using Valvirel.Library.Extensions;
    using Valvirel.Library.Extensions.Analytics;
    using Valvirel.Library.Extensions.Analytics.Trackers;
    using Valvirel.PatientMessaging.PublicDto;
    using Shared;
    using Shared.Classes;
    using Shared.Constants;
    using Shared.DTO;
    using Shared.MedicalRecord;
    using Entities;
    using SessionKey = valviRel.Domain.SessionKey;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
    using Extensions;
    using Interfaces;
    using Serilog;
    using Valvirel.Ticket.PublicDto;
    using valviRel.ServiceLayer.Services.PatientThreadService;

    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        /// <summary>
        /// Sends every scheduled advice message in one request and returns the API result
        /// unchanged, after tracking it.
        /// </summary>
        public async Task<Result> SendMessages(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket patientThreadTicket)
        {
            // The projection keeps only the organisation, advice status, demographics and consent
            // pair. A null result means the session has no consultation state.
            var state = _PerformMapOnConsultationState(sessionKey, x => new { x.SystemContext.Organisation, x.PatientAdviceStatus, x.PatientDemographics, Consent = x.GetConsentPair() });

            // Returning here skips validation, sending and all tracking.
            if (state == null)
            {
                Log.Error($"Missing session state in _PerformSendMessageRequest");
                return _CreateFailSendMessageResult($"Failed to send Pathway");
            }

            var status = state.PatientAdviceStatus;
            var organisation = state.Organisation;
            // This is true only when the demographics, the contact and the email address are all
            // present.
            var hasEmail = state.PatientDemographics?.Contact?.GetEmailAddress() != null;

            var smsConsent = state.Consent?.SmsConsent;
            var emailConsent = state.Consent?.EmailConsent;
            var advice = status.AdviceMessages;

            // The configured message length and the maximum pathway message count both feed the
            // validation. Any failure returns before a request is built, so nothing is sent and
            // nothing is tracked.
            var validation = advice.GetValidation(organisation, state.PatientDemographics, status.MessageDelivery, _appSettings.PatientAdviceMessageLength, _appSettings.MaxPathwayMessageCount);
            if (validation.Failures.Any())
            {
                // Each failure becomes a pair of its validity description and its message.
                // "SendMessages" labels which send path failed.
                return _WithSendAdviceFailedValidation(validation.Failures.ToImmutableArray(x => (x.Validity.GetDescription(), x.Message)), "SendMessages");
            }

            // Each scheduled message maps through _MapToPatientMessage, and the result keeps the
            // same order.
            var messages = status.AdviceMessages.ScheduledMessages.ToImmutableArray(_MapToPatientMessage);

            // An assignee is set only when at least one scheduled message allows a reply, the
            // advice has an assignee and the ticket is local. A user id wins over the user group
            // id. For example, a local ticket with one reply-enabled message and an assignee whose
            // UserId is null gives a user-group assignee. A non-local ticket gives null.
            var assignees = status.AdviceMessages.ScheduledMessages.Any(x => x.Message.ShouldAllowPatientResponse) && status.AdviceMessages.Assignee != null && ticketIdentity.IsLocal
                ? status.AdviceMessages.Assignee.UserId != null
                    ? PatientThreadAssignee.ForUser(status.AdviceMessages.Assignee.UserId)
                    : PatientThreadAssignee.ForUserGroup(status.AdviceMessages.Assignee.UserGroupId)
                : null;
            // The mapper fills the patient and ticket details and receives the SMS-via-NHS-App
            // feature flag. The messages are set afterwards on the returned request.
            var request = MessagePatientRequestMapper.GetPopulatePatientDetails<PatientMessageRequest>(state.Organisation, state.PatientAdviceStatus, state.PatientDemographics, ticketIdentity, assignees, _appSettings.IsFeatureEnabled(FeatureName.SendSmsViaNhsApp));
            request.Messages = messages;

            // _WithTiming yields a pair: the send result and the elapsed time, which the trackers
            // report.
            var withTiming = await _WithTiming(() => _PerformSendMessage(request, x => _apiClient.SendPatientMessageWithResponse(x)));
            var result = withTiming.Item1;
            var time = withTiming.Item2;

            // This is the number of reply-enabled messages. For instance, three scheduled messages
            // with one allowing a reply give 1.
            var scheduledMessagesCount = advice.ScheduledMessages.Count(x => x.Message.ShouldAllowPatientResponse);
            // Tracking runs whether or not the send succeeded. The error is passed only on
            // failure.
            _smsTracker.TrackMessage(result.Success,
                result.Success ? null : result.Error,
                time,
                advice.SelectedMessageTemplate?.GetSafeDescriptionWithoutSensitiveData() ?? "No template",
                scheduledMessagesCount,
                state.PatientAdviceStatus.MessageDelivery.ToString(),
                advice.ScheduledMessages.ToImmutableArray(x => x.Message.Link is not null),
                advice.ScheduledMessages.ToImmutableArray(x => x.Message.MessageBody.Length),
                advice.ScheduledMessages.ToImmutableArray(x => SmsCharacterResult.WithGsmSanitisation(x.Message.MessageBody).CharacterCount),
                smsConsent?.LoadType.GetDescription(),
                smsConsent?.HasConsented,
                emailConsent?.LoadType.GetDescription(),
                emailConsent?.HasConsented,
                advice.ScheduledMessages.ToImmutableArray(x => x.Message.ShouldAllowPatientResponse),
                request.Assignee is not null,
                advice.ScheduledMessages.ToImmutableArray(x => x.Message.DocumentTracker.Documents.Any()),
                !ticketIdentity.IsLocal,
                state.PatientAdviceStatus.AdviceMessages.ScheduledMessages.Length,
                ticketIdentity?.ToTicketIdentityDto()?.GetConversationId(),
                state.PatientAdviceStatus.SaveToRecordOnSend,
                advice.ScheduledMessages.ToImmutableArray(x => x.Message.MessageEditState != MessageEditState.UnmodifiedByUser),
                _HasUserChangedPatientContactDetails(state.PatientAdviceStatus),
                hasEmail);

            // The lambda captures the flag, which becomes true once any message needs Unicode
            // after GSM sanitisation. The sum adds the sanitised character counts. For example,
            // messages of 100 and 50 sanitised characters give 150, and the flag is true if either
            // uses Unicode.
            bool withUnicodeCharacter = false;
            int totalMessageCharacterCount = advice.ScheduledMessages.Sum(x =>
            {
                var characters = SmsCharacterResult.WithGsmSanitisation(x.Message.MessageBody);
                withUnicodeCharacter = (withUnicodeCharacter || characters.UsingUnicode);
                return characters.CharacterCount;
            });

            // This second event also runs on failure. It carries per-send totals instead of
            // per-message arrays.
            _smsTracker.TrackMessageSend(
                scheduledMessagesCount,
                advice.ScheduledMessages.Length,
                state.PatientAdviceStatus.SaveToRecordOnSend,
                state.PatientAdviceStatus.MessageDelivery.ToString(),
                advice.ScheduledMessages.Count(x => x.Message.DocumentTracker.Documents.Any()),
                advice.ScheduledMessages.Count(x => x.Message.ShouldAllowPatientResponse),
                advice.ScheduledMessages.Count(x => x.Message.Link is not null),
                appOrigin,
                advice.SelectedMessageTemplate?.TemplateType.GetAnalyticsName(),
                advice.SelectedMessageTemplate?.Title,
                advice.SelectedMessageTemplate?.Source.IsOneOf(MessageTemplateSource.User, MessageTemplateSource.Organisation),
                advice.SelectedMessageTemplate?.Source.ToString(),
                advice.SelectedMessageTemplate?.Path?.GetDisplay(),
                null,
                null,
                advice.SelectedMessageTemplate?.Id,
                patientThreadTicket?.GetDescription(),
                ticketIdentity.GetConversationIdentity(),
                totalMessageCharacterCount,
                withUnicodeCharacter);

            // Feature usage is recorded only for a successful send. A failed send is still tracked
            // above.
            if (result.Success)
            {
                // PatientSingleResponse is marked when any message allows a reply.
                if (advice.ScheduledMessages.Any(x => x.Message.ShouldAllowPatientResponse))
                {
                    _MarkFeatureUsed(FeatureName.PatientSingleResponse);
                }

                // SmsAttachDocuments is marked when any message carries at least one uploaded
                // document.
                if (advice.ScheduledMessages.Any(x => x.Message.DocumentTracker.Documents.Any()))
                {
                    _MarkFeatureUsed(FeatureName.SmsAttachDocuments);
                }
            }

            return result;
        }

        /// <summary>
        /// One scheduled message as the server takes it: its text, send time, reply option,
        /// uploaded documents, information link and the template it came from.
        /// </summary>
        private static PatientMessage _MapToPatientMessage(PatientAdviceMessages.ScheduledMessage scheduled)
        {
            // The template is included only when it exists and its TemplateId has a value. The
            // link is included only when one is set. ClientMessageId carries the scheduled
            // message's own Id.
            var message = scheduled.Message;
            var template = scheduled.MessageTemplate;
            return new PatientMessage
            {
                MessageBody = message.MessageBody,
                MessageSignoff = message.MessageSignoff,
                SendTime = scheduled.SendTime,
                EnablePatientResponse = message.ShouldAllowPatientResponse,
                AttachedDocumentIds = message.DocumentTracker.Documents.ToImmutableArray(x => x.ServerId),
                MessageTemplate = template?.TemplateId is int templateId
                    ? new MessageTemplateWithAttachments { Id = templateId, AttachmentIds = template.Attachments.ToImmutableArray(x => x.Id) }
                    : null,
                NhsChoicesLink = message.Link == null ? null : new NHSChoicesLink { Name = message.Link.Name, Url = message.Link.Url },
                ClientMessageId = scheduled.Id
            };
        }

        /// <summary>
        /// Enrols the patient in a Florey from the selected template through the enrolment service,
        /// tracks the attempt with two trackers, and returns the service's result.
        /// </summary>
        public async Task<WrappedResult<SendAdviceResult>> SendFlorey(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket patientThreadTicket)
        {
            // This is the same projection as in SendMessages. Null means no session state.
            var state = _PerformMapOnConsultationState(sessionKey, x => new { x.SystemContext.Organisation, x.PatientAdviceStatus, x.PatientDemographics, Consent = x.GetConsentPair() });

            if (state == null)
            {
                Log.Error($"Missing session state in - SendFlorey");
                return _CreateFailSendMessageResult("Failed to send Florey");
            }

            var patientAdviceStatus = state.PatientAdviceStatus;
            var florey = patientAdviceStatus.AdviceFlorey;
            var floreyMessageTemplate = florey.SelectedTemplate;

            // The pattern binds the template's condition for tracking later. It fails when no
            // template is selected, when the condition is not an ICondition, or when the
            // template's availability says it is not available.
            if (floreyMessageTemplate?.Condition is not ICondition condition ||
                !floreyMessageTemplate.FloreyAvailability.IsAvailable())
            {
                Log.Error("Expected an available florey template to be selected.");
                return _CreateFailSendMessageResult("Failed to send Florey");
            }

            // Unlike SendMessages, the Florey validation takes no maximum message count.
            var validation = florey.GetValidation(state.Organisation, state.PatientDemographics, patientAdviceStatus.MessageDelivery, _appSettings.PatientAdviceMessageLength);
            if (validation.Failures.Any())
            {
                return _WithSendAdviceFailedValidation(validation.Failures.ToImmutableArray(x => (x.Validity.GetDescription(), x.Message)), "SendFlorey");
            }

            // Only a user group can be the assignee here, and any user id is ignored. When there
            // is no user group id, the assignee is null.
            var assignee = florey.Assignee?.UserGroupId != null ? PatientThreadAssignee.ForUserGroup(florey.Assignee?.UserGroupId) : null;

            // The enrolment request goes through the Florey enrolment service, timed for the
            // trackers.
            var withTiming = await _WithTiming(() => _floreyEnrolmentService.EnrolFromTemplate(sessionKey, ticketIdentity, floreyMessageTemplate, assignee));
            var result = withTiming.Item1;
            var time = withTiming.Item2;

            var smsConsent = state.Consent?.SmsConsent;
            // This records success or error, the timing, the condition name, and the lengths of
            // both the raw body and the generated message. It also records whether a non-zero
            // schedule was selected, whether the ticket is remote, and whether the default
            // assignee or the contact details changed.
            _floreyTracker.TrackSentFlorey(result.Success,
                result.Success ? null : result.Error,
                time,
                floreyMessageTemplate.GetSafeDescriptionWithoutSensitiveData(),
                condition.Name,
                florey.MessageBody.Length,
                florey.GenerateMessage(state.Organisation, true).Length,
                smsConsent?.LoadType.GetDescription(),
                smsConsent?.HasConsented,
                patientAdviceStatus.AdviceFlorey.SelectedSchedule != 0,
                patientAdviceStatus.MessageDelivery.ToString(),
                florey.ScheduleTimes.Length,
                ticketIdentity != null && !ticketIdentity.IsLocal,
                floreyMessageTemplate.FloreyAvailability.GetDescription(),
                _HasUserChangedPatientContactDetails(patientAdviceStatus),
                _HasUserChangedDefaultAssignee(assignee, floreyMessageTemplate),
                ticketIdentity?.ToTicketIdentityDto()?.GetConversationId());

            // The message is generated again from the organisation so its GSM-sanitised characters
            // can be measured. Its fragment count then fills the slot where SendMessages passes
            // the total character count.
            var smsCharacterResult =
                SmsCharacterResult.WithGsmSanitisation(florey.GenerateMessage(state.Organisation, true));

            // A Florey counts as one message that allows a reply, with no documents and no link.
            // The first argument is the number of schedule times.
            _smsTracker.TrackMessageSend(
                florey.ScheduleTimes.Length,
                1,
                patientAdviceStatus.SaveToRecordOnSend,
                patientAdviceStatus.MessageDelivery.ToString(),
                0,
                1,
                0,
                appOrigin,
                patientAdviceStatus.AdviceFlorey.SelectedTemplate?.TemplateType.GetAnalyticsName(),
                patientAdviceStatus.AdviceFlorey.SelectedTemplate?.Title,
                patientAdviceStatus.AdviceFlorey.SelectedTemplate?.Source.IsOneOf(MessageTemplateSource.User, MessageTemplateSource.Organisation),
                patientAdviceStatus.AdviceFlorey.SelectedTemplate?.Source.ToString(),
                patientAdviceStatus.AdviceFlorey.SelectedTemplate?.Path?.GetDisplay(),
                null,
                conditionId: patientAdviceStatus.AdviceFlorey.SelectedTemplate?.Id,
                null,
                patientThreadTicket?.GetDescription(),
                ticketIdentity.GetConversationIdentity(),
                smsCharacterResult.CalculateFragments(),
                smsCharacterResult.UsingUnicode);

            // The Florey feature is marked only when enrolment succeeded.
            if (result.Success)
            {
                _MarkFeatureUsed(FeatureName.Florey);
            }

            return result;
        }
    }
}
