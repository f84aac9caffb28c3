/*
 * Sends two kinds of patient invitation, a self-book link and a video consult invite, from the
 * advice state of a consultation session. Each public method reads organisation, user, advice
 * status, demographics and consent in one mapped snapshot, validates the invite, then runs a local
 * function that builds the request through MessagePatientRequestMapper and enqueues it. The
 * enqueue is timed by _WithTiming, and the outcome is sent to an analytics tracker whether it
 * succeeded or not. The feature is marked used only when sending succeeded. A missing session or
 * failed validation returns early without enqueueing or tracking.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.Domain.Models;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Ticket;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.PatientMessaging.PublicDto;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.ThreadEvents;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Shared.CircuitBreaking;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.IPC;
using valviRel.ServiceLayer.Services.PatientThreadService;
using Valvirel.Library.Extensions.Analytics.Trackers;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService
    {
        /* Send advice */

        public async Task<WrappedResult<SendAdviceResult>> SendSelfBookLink(
            TicketIdentity ticketIdentity,
            SessionKey sessionKey,
            AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket? patientThreadTicket
        )
        {
            // Collects every value the send needs in one projection, so validation, request
            // building and tracking all use the same snapshot.
            var session = _PerformMapOnConsultationState(
                sessionKey,
                state => new
                {
                    organisation = state.SystemContext.Organisation,
                    user = state.SystemContext.User,
                    status = state.PatientAdviceStatus,
                    demographics = state.PatientDemographics,
                    consent = state.GetConsentPair()
                },
                syncState: true
            );

            // A null result means no state could be mapped for this key; the caller gets a failed
            // result and nothing is enqueued or tracked.
            if (session is null)
            {
                Log.Error("Missing session state in _SendSelfBookLink");

                return _CreateFailSendMessageResult("Failed to send Self Book Link invite");
            }

            // These locals are shared with the local function below, which captures them.
            var status = session.status;
            var demographics = session.demographics;
            var organisation = session.organisation;

            // Validation uses the self-book link's own settings plus the chosen delivery channel
            // and the configured advice message length.
            var validation = status.AdviceSelfBookLink.GetValidation(
                organisation,
                demographics,
                status.MessageDelivery,
                _appSettings.PatientAdviceMessageLength
            );

            // Any failure stops the send; each failure is reduced to its description and message
            // and reported under the SendSelfBookLink advice type.
            if (validation.Failures.Any())
            {
                return _WithSendAdviceFailedValidation(
                    validation.Failures.Select(x => (x.Validity.GetDescription(), x.Message)).ToImmutableArray(),
                    nameof(SendAdviceType.SendSelfBookLink)
                );
            }

            var (result, duration) = await _WithTiming(async () => await _SendAdviceMessage());

            // The tracked text is generated again after the send, as a first send, and
            // GSM-sanitised so the fragment count and unicode flag match the sanitised text.
            var message = SmsCharacterResult.WithGsmSanitisation(
                status.AdviceSelfBookLink.GenerateMessage(organisation, isFirstSend: true)
            );

            // sendTime is 1 when the link is scheduled after the current UTC time and 0 otherwise;
            // tracking runs whether or not the send succeeded.
            _smsTracker.TrackMessageSend(
                sendTime: status.AdviceSelfBookLink.SendTime > DateTime.UtcNow ? 1 : 0,
                messageType: 1,
                saveToRecordOnSend: status.SaveToRecordOnSend,
                deliveryMethod: status.MessageDelivery.ToString(),
                deliveryType: 0,
                medium: 1,
                time: 0,
                origin: appOrigin,
                messageTemplateType: status.AdviceMessages.SelectedMessageTemplate?.TemplateType.GetAnalyticsName(),
                messageTemplateTitle: status.AdviceMessages.SelectedMessageTemplate?.Title,
                isDefaultTemplate: status.AdviceMessages.SelectedMessageTemplate?.Source.IsOneOf(
                    MessageTemplateSource.Organisation,
                    MessageTemplateSource.BuiltIn
                ),
                templateSource: status.AdviceMessages.SelectedMessageTemplate?.Source.ToString(),
                templateType: status.AdviceMessages.SelectedMessageTemplate?.Path?.GetDisplay(),
                selfBookType: status.AdviceSelfBookLink.IsTelephone == true
                    ? PatientSelfBookRequest.SelfBookRequestType.Telephone
                    : PatientSelfBookRequest.SelfBookRequestType.Online,
                templateId: status.AdviceMessages.SelectedMessageTemplate?.Id,
                floreyInterventionId: status.AdviceFlorey.SelectedTemplate?.Id,
                ticketType: patientThreadTicket?.GetDescription(),
                conversationId: ticketIdentity.GetConversationIdentity(),
                fragments: message.CalculateFragments(),
                unicode: message.UsingUnicode
            );

            if (result.Success)
            {
                _MarkFeatureUsed(FeatureName.SelfBookLinksSent);
            }

            return result;

            // Local function capturing the snapshot values above; it only runs after validation
            // has passed.
            async Task<WrappedResult<SendAdviceResult>> _SendAdviceMessage()
            {
                // The self-book request is not asked to try the NHS App, unlike the video consult
                // request.
                var requestData = MessagePatientRequestMapper.GetPopulatePatientDetails<PatientSelfBookRequest>(
                    organisation,
                    status,
                    demographics,
                    ticketIdentity,
                    Assignee_LuceSentinel_IPC(((IMessagePatientService)this).GetAssignee)(session.user),
                    false
                );

                requestData.Direction = PatientSelfBookRequest.SelfBookRequestDirection.Away;
                // Telephone when the link is marked as telephone, otherwise Online; the tracker
                // call above uses the same rule.
                requestData.Type = status.AdviceSelfBookLink.IsTelephone
                    ? PatientSelfBookRequest.SelfBookRequestType.Telephone
                    : PatientSelfBookRequest.SelfBookRequestType.Online;

                var result = await _EnqueuePatientAdvisePatientSelfBookLink(requestData);

                // Enqueue failures keep their error and set PatientAdviseFailed; on success the
                // returned data becomes the string advice id.
                if (!result.Success)
                {
                    return WrappedResult<SendAdviceResult>.CreateFalse(
                        result.Error,
                        new SendAdviceResult { PatientAdviseFailed = true }
                    );
                }

                return WrappedResult<SendAdviceResult>.Create(
                    new SendAdviceResult { PatientAdviceId = result.Data.ToString() }
                );
            }
        }


        public async Task<WrappedResult<SendAdviceResult>> SendVideoConsult(
            TicketIdentity ticketIdentity,
            SessionKey sessionKey,
            AnalyticPropertyValue.AppOrigin appOrigin
        )
        {
            // Same snapshot as in SendSelfBookLink, built by a static lambda that captures no
            // outer state.
            var session = _PerformMapOnConsultationState(
                sessionKey,
                static x => new
                {
                    organisation = x.SystemContext.Organisation,
                    user = x.SystemContext.User,
                    status = x.PatientAdviceStatus,
                    demographics = x.PatientDemographics,
                    consent = x.GetConsentPair()
                },
                syncState: true
            );

            if (session is null)
            {
                Log.Error("Missing session state in _SendVideoConsult");

                return _CreateFailSendMessageResult("Failed to send video consult invite");
            }

            var status = session.status;

            var demographics = session.demographics;
            var organisation = session.organisation;

            var check = status;

            // videoConsult holds the clinician preference, message body and message generation
            // used by every later step.
            var videoConsult = status.AdviceVideoConsult;

            // The clinician's desktop choice and mobile number are saved before validation, so
            // they persist even when the invite is then rejected.
            _localPersistence.SetClinicianVideoConsultPreference(
                session.user.Id,
                videoConsult.IsDesktopConsultation,
                videoConsult.ClinicianMobileNumber
            );

            // Validation here also takes the whole advice status through check, which is the same
            // object as status.
            var validation = videoConsult.GetValidation(
                organisation,
                demographics,
                check,
                _appSettings.PatientAdviceMessageLength
            );

            if (validation.Failures.Any())
            {
                return _WithSendAdviceFailedValidation(
                    validation.Failures.Select(static x => (x.Validity.GetDescription(), x.Message)).ToImmutableArray(),
                    nameof(SendAdviceType.SendVideo)
                );
            }

            // duration is passed to the tracker below and covers only request building and the
            // enqueue.
            var (result, duration) = await _WithTiming(async () => await _SendAdviceMessage());

            // Email context is computed only for Email delivery and is an empty string otherwise;
            // reassign_ticket is true whenever a ticket identity was passed.
            _videoConsultTracker.TrackSentVideoConsult(
                isSent: result.Success,
                duration: duration,
                failureReason: result.Success ? null : result.Error,
                messageBodyLength: videoConsult.MessageBody.Length,
                generatedMessageLength: videoConsult.GenerateMessage(organisation, isFirstSend: true).Length,
                triggerType: session.consent?.SmsConsent?.LoadType.GetDescription(),
                hasConsented: session.consent?.SmsConsent?.HasConsented,
                is_desktop_chw: videoConsult.IsDesktopConsultation,
                delivery_method: check.MessageDelivery.ToString(),
                reassign_ticket: ticketIdentity is not null,
                communication_change: check.MessageDelivery == PatientAdviceMessageDelivery.Email
                    ? _GetEmailContextForAnalytics(check, demographics)
                    : string.Empty,
                contact_detail_change: _HasUserChangedPatientContactDetails(check),
                conversation_id: ticketIdentity?.GetConversationId()
            );

            // Counted as used only on success, after the attempt has been tracked.
            if (result.Success)
            {
                _MarkFeatureUsed(FeatureName.VideoConsultInvitationsSent);
            }

            return result;

            async Task<WrappedResult<SendAdviceResult>> _SendAdviceMessage()
            {
                // Unlike the self-book request, this one sets trySendViaNhsApp and adds the
                // clinician mobile number and the message body.
                var sendVideoConsultRequest =
                    MessagePatientRequestMapper.GetPopulatePatientDetails<PatientVideoConsultRequest>(
                        organisation: organisation,
                        status: status,
                        demographics: demographics,
                        ticketIdentity: ticketIdentity,
                        assignee: Assignee_LuceSentinel_IPC(this.GetAssignee)(session.user),
                        trySendViaNhsApp: true
                    );

                // MessageBody is the text as entered; the tracker separately measures the
                // generated message length.
                sendVideoConsultRequest.ClinicianMobileNumber = videoConsult.ClinicianMobileNumber;
                sendVideoConsultRequest.MessageBody = videoConsult.MessageBody;

                var enqueueResult = await _EnqueuePatientAdviseVideoCall(sendVideoConsultRequest);

                // Failure and success are wrapped the same way as for the self-book link.
                if (!enqueueResult.Success)
                {
                    return WrappedResult<SendAdviceResult>.CreateFalse(
                        enqueueResult.Error,
                        new SendAdviceResult { PatientAdviseFailed = true }
                    );
                }

                return WrappedResult<SendAdviceResult>.Create(
                    new SendAdviceResult { PatientAdviceId = enqueueResult.Data.ToString() }
                );
            }
        }

        /// <summary>
        /// Runs the given send and returns its result with the elapsed time from a stopwatch
        /// started through _systemCalls; if fnPerform throws, the exception propagates and no
        /// duration is returned.
        /// </summary>
        private async Task<(WrappedResult<SendAdviceResult> result, TimeSpan duration)> _WithTiming(
            Func<Task<WrappedResult<SendAdviceResult>>> fnPerform
        )
        {
            var stopwatch = _systemCalls.StopwatchStartNew();

            var result = await fnPerform();

            return (result, stopwatch.Elapsed);
        }
    }
}
