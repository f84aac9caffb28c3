/*
 * Sends advice messages to patients and builds the advice state that is shown for a consultation
 * ticket. SendAdviceMessage loads a writable consultation state and seeds it with the selected
 * template. It then branches on MessageSendType to a Florey enrolment, a patient message request,
 * a video consult request or a self-referral link request, records the outcome as an attempted
 * action and writes the state back. GetState reads the stored state, saves a recomputed advice
 * status, and adds code descriptions and Florey enrolment eligibility. SendAdviceMessageManual
 * works from the ticket it is given rather than from stored state: it builds a preview state and
 * delivers its first message with one attachment. Several paths call AssertIsNotMainThread, so
 * callers must run them off the main thread.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.Domain.Exceptions;
using valviRel.Domain.PatientAdviceMessages;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.Extensions;
using valviRel.ServiceLayer.Interfaces.Entities;
using valviRel.Shared;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Shared.MedicalRecord;
using Serilog.Events;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Services
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.MessageSend)]
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        /// <summary>
        /// Fetches the "folders" resource with the session's access token and returns its
        /// MessageTemplates when the call succeeds. The second lambda supplies a failed result with
        /// no message for any other outcome.
        /// </summary>
        public async Task<WrappedResult<ImmutableArray<MessageTemplate>>> GetMessageTemplates(SessionKey sessionKey)
        {
            var result = await _apiClient.Get<FolderResponse>(new[] { "folders" }, sessionKey.AccessToken);

            return result.OnSuccessReturn(r => r.MessageTemplates, () => WrappedResult.Fail<ImmutableArray<MessageTemplate>>());
        }

        /// <summary>
        /// Returns the handler's task without awaiting it, so any failure of the increment surfaces
        /// only to a caller that awaits this task.
        /// </summary>
        public Task IncrementMessageTemplateUsageCount(SessionKey sessionKey, int messageTemplateId)
            => ApiClientResponseHandler.IncrementMessageTemplateUsageCount(_apiClient, sessionKey.AccessToken, new IncrementFrequencyCountRequest(messageTemplateId));

        /// <summary>
        /// Returns null when no template selection can be found for the identity, and in that case
        /// writes nothing. Otherwise it always writes the state and throws
        /// StateModificationFailureException if that write fails. Whether the send itself succeeded
        /// is kept only in the attempted action that is stored with the state.
        /// </summary>
        public async Task<PatientAdviceDetails> SendAdviceMessage(
            ConsultationMessageIdentity consultationMessageIdentity,
            TicketIdentity ticketIdentity,
            SessionKey sessionKey,
            TicketScenario ticketScenario,
            Analytics analytics)
        {
            UpdateData<PatientAdviceDetails> updateData;

            // The awaited state load, network sends and state write below are all expected to run
            // off the main thread.
            _systemCalls.AssertIsNotMainThread();

            // One state object threads through the whole method: it is seeded with the template,
            // the send outcome is added to it, and then it is converted and written at the end.
            var state = await new UpdateConsultationStateCommand(_readerFactory, _updateReaderFactory, _updateWriterFactory)
                        .GetUpdatableState();

            WrappedResult<SendAdviceResult> messageResult;

            // The selection check reads the freshly loaded state. When it fails, control skips
            // straight to the null return.
            if (TryGetMessageTemplateSelection(consultationMessageIdentity, (IReadConsultationState)state, out var messageTemplate))
            {
                // Each case follows the same three steps: seed the state with the template, send,
                // then record an attempted action tagged with the matching AdviceType. The first
                // argument to InitialiseStateWithDomainTemplates is false only in the Florey case.
                switch (consultationMessageIdentity.MessageSendType)
                {
                    case MessageSendType.Florey:
                        // The Florey case builds its template identity from
                        // consultationMessageIdentity.TemplateId rather than using the
                        // messageTemplate returned by the selection check.
                        InitialiseStateWithDomainTemplates(false, state, analytics, sessionKey,
                            new FloreyTemplateIdentity(consultationMessageIdentity.TemplateId), appOrigin: consultationMessageIdentity.AppOriginType);
                        // If the send task fails, PerformSafe returns the supplied failed result
                        // instead and logs the message at Error level, so the attempted action
                        // below is still recorded and the state is still written.
                        messageResult = await PerformSafe.PerformTask(() =>
                            _SendFlorey(sessionKey, ticketIdentity, consultationMessageIdentity.AppOriginType, consultationMessageIdentity.PatientThreadTicket),
                            WrappedResult.Fail<SendAdviceResult>("Error Sending Florey"), "Error Sending Florey", LogEventLevel.Error);
                        state.AddAttemptedAction(valviRel.Domain.ActionTypeSuccess.MapFromResult(AdviceType.Florey, messageResult));
                        break;
                    case MessageSendType.NhsAppPrompt:
                        InitialiseStateWithDomainTemplates(true, state, analytics, sessionKey,
                            new FloreyTemplateIdentity(consultationMessageIdentity.TemplateId), appOrigin: consultationMessageIdentity.AppOriginType);
                        // The app-prompt case uses the same message request path as the default
                        // case, but it is wrapped in PerformSafe and recorded under a different
                        // AdviceType.
                        messageResult = await PerformSafe.PerformTask(() =>
                            _PerformSendMessageRequest(sessionKey, ticketIdentity, consultationMessageIdentity.AppOriginType, consultationMessageIdentity.PatientThreadTicket),
                            WrappedResult.Fail<SendAdviceResult>("Error Sending SMS Pathway"), "Error Sending SMS Pathway", LogEventLevel.Error);
                        state.AddAttemptedAction(valviRel.Domain.ActionTypeSuccess.MapFromResult(AdviceType.PromptToPatientToDownloadTheNHSApp, messageResult));
                        break;
                    case MessageSendType.VideoConsult: 
                        InitialiseStateWithDomainTemplates(true, state, analytics, sessionKey,
                            new FloreyTemplateIdentity(consultationMessageIdentity.TemplateId),
                            appOrigin: consultationMessageIdentity.AppOriginType);
                        // Status, demographics and organisation are read from the state after it
                        // has been seeded and are captured before the send lambda runs.
                        var status = ((IReadConsultationState)state).PatientAdviceStatus;
                        var demographics = ((IReadConcernState)state).PatientDemographics;
                        var organisation = ((IReadConcernState)state).SystemContext.Organisation;
                        // Unlike the Florey and app-prompt cases, only a fail value is passed
                        // here, with no separate log message or level.
                        messageResult = await PerformSafe.PerformTask(() => _PerformSendVideoConsultRequest(status, demographics, organisation, ticketIdentity), failValue: WrappedResult.Fail<SendAdviceResult>("Error sending video consult request"));
                        state.AddAttemptedAction(valviRel.Domain.ActionTypeSuccess.MapFromResult(AdviceType.Video, messageResult));
                        break;
                    case MessageSendType.NhsSelfRefer:
                        InitialiseStateWithDomainTemplates(true, state, analytics, sessionKey,
                            new FloreyTemplateIdentity(consultationMessageIdentity.TemplateId),
                            appOrigin: consultationMessageIdentity.AppOriginType);
                        var statusClinicianRecommended = ((IReadConsultationState)state).PatientAdviceStatus;
                        var demographicsClinicianRecommended = ((IReadConcernState)state).PatientDemographics;
                        var organisationClinicianRecommended = ((IReadConcernState)state).SystemContext.Organisation;
                        messageResult = await PerformSafe.PerformTask(() => _PerformSendSelfBookLinkRequest(statusClinicianRecommended, demographicsClinicianRecommended, organisationClinicianRecommended, ticketIdentity),
                            failValue: WrappedResult.Fail<SendAdviceResult>("Error Sending Self Referral Pathway"));
                        state.AddAttemptedAction(valviRel.Domain.ActionTypeSuccess.MapFromResult(AdviceType.SelfReferralRecommendation, messageResult));
                        break;
                    // The default case seeds the state with the messageTemplate found by the
                    // selection. Its send is awaited directly, so an exception from it propagates
                    // and skips both the attempted action and the state write.
                    default:
                        InitialiseStateWithDomainTemplates(true, state, analytics, sessionKey, messageTemplate, appOrigin: consultationMessageIdentity.AppOriginType);
                        messageResult = await _PerformSendMessageRequest(sessionKey, ticketIdentity, consultationMessageIdentity.AppOriginType, consultationMessageIdentity.PatientThreadTicket);
                        state.AddAttemptedAction(valviRel.Domain.ActionTypeSuccess.MapFromResult(AdviceType.PrimaryMessage, messageResult));
                        break;
                }

                // The write happens after the attempted action is added, so the stored
                // StateActionSet includes this send attempt.
                updateData = await state.ToUpdatableData().Update(_updateWriterFactory);

                // The returned details are built from the written status with a false flag and a
                // success result, even when messageResult failed.
                return !updateData.Success
                    ? throw new StateModificationFailureException()
                    : _MapPatientAdviceDetails(updateData.Data.Status, updateData.Data.StateActionSet, false, WrappedResult.Success());
            }

            return null;
        }

        /// <summary>
        /// Builds the video consult request from the advice status. For example, with InstanceId 42
        /// both ConsultationId and the thread identifier's second part are 42, and ClientMessageId
        /// becomes "Video_42".
        /// </summary>
        private Task<WrappedResult<SendAdviceResult>> _PerformSendVideoConsultRequest(PatientAdviceStatus status, IPatientDemographics demographics,
            OrganisationIdentity organisation, TicketIdentity ticketIdentity)
        {

            var request = new VideoConsultationRequest
            {
                IsCurrentThread = true,
                ConsultationId = status.InstanceId,
                DurationInSeconds = status.VideoConsultationDurationInSeconds,
                OrganisationName = organisation.Name,
                ClientMessageId = $"Video_{status.InstanceId}",
                ThreadTicketIdentifier = new ThreadTicketIdentifier(ticketIdentity.SurgeryId, status.InstanceId),
            };
            return ApiClientResponseHandler.SendVideoConsultMessageAdvice(_apiClient, request);
        }
        /// <summary>
        /// This request has the same shape as the video request but carries no duration. With
        /// InstanceId 42, ClientMessageId becomes "SelfBookLink_42".
        /// </summary>
        private Task<WrappedResult<SendAdviceResult>> _PerformSendSelfBookLinkRequest(PatientAdviceStatus status, IPatientDemographics demographics,
            OrganisationIdentity organisation, TicketIdentity ticketIdentity)
        {

            var request = new SelfReferralLinkRequest
            {
                IsCurrentThread = true,
                ConsultationId = status.InstanceId,
                OrganisationName = organisation.Name,
                ClientMessageId = $"SelfBookLink_{status.InstanceId}",
                ThreadTicketIdentifier = new ThreadTicketIdentifier(ticketIdentity.SurgeryId, status.InstanceId),
            };
            return ApiClientResponseHandler.SendSelfReferralLinkAdvice(_apiClient, request);
        }


        /// <summary>
        /// Converts the HTTP-level result from the supplied sender into a WrappedResult. The first
        /// text describes the error, and failMessage is the text the failed result carries.
        /// </summary>
        private Task<WrappedResult<SendAdviceResult>> _PerformSendMessage(PatientMessageRequest request, Func<PatientMessageRequest, Task<WrappedHttpResult<SendAdviceResult>>> send)
            => send(request)
                .FromWrappedHttpResult("Error sending message to patient", failMessage: "Message failed to send, see the logs for more information.");

        /// <summary>
        /// Turns each scheduled message on the thread ticket into a PatientMessage, keeps their
        /// order, and posts them all in one request.
        /// </summary>
        private Task<WrappedResult<SendAdviceResult>> _PerformSendMessageRequest(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket patientThreadTicket)
        {
            // With a null ticket this whole expression is null, and the Messages line below falls
            // back to an empty array. Select is lazy and runs when ToImmutableArray is called.
            // ClientMessageId uses a 1-based index, so for ticket Id T with three messages the ids
            // are Advice_T_1, Advice_T_2 and Advice_T_3. A null SendTime stays null. A set one
            // becomes a DateTimeOffset whose offset follows the DateTime's Kind, which is zero for
            // Utc and the local offset otherwise. An NhsChoicesLink is built only when the message
            // has a Link.
            var combinedMessages = patientThreadTicket?.ScheduledMessages
                .Select((x, nx) => new PatientMessage
                {
                    MessageBody = x.Message.MessageBody,
                    MessageSignoff = x.Message.MessageSignoff,
                    SendTime = x.SendTime.HasValue ? new DateTimeOffset(x.SendTime.Value).AsNullable() : null,
                    EnablePatientResponse = x.Message.ShouldAllowPatientResponse,
                    AttachedDocumentIds = x.Message.DocumentTracker.UploadedDocumentServerIds,
                    MessageTemplate = _MapToMessageTemplateIfAvailable(x.MessageTemplate.TemplateId, x.Message.DocumentTracker.TemplateAttachmentIds),
                    NhsChoicesLink = x.Message.Link != null ? new NHSChoicesLink
                    {
                        Name = x.Message.Link.Name,
                        Url = x.Message.Link.Url,
                    } : null,
                    ClientMessageId = $"Advice_{patientThreadTicket.Id}_{nx + 1}",
                });

            // ConcernId, ConsultationId and the thread identifier's encounter part all become null
            // when the ticket is null. AppOrigin is sent as the enum member's name.
            var request = new PatientMessageRequest
            {
                ConcernId = patientThreadTicket?.ConcernId,
                ConsultationId = patientThreadTicket?.EncounterId,
                Messages = combinedMessages?.ToImmutableArray() ?? ImmutableArray<PatientMessage>.Empty,
                MessageAction = MessageAction.PATIENT_MESSAGE_DEFAULTACTION,
                IsCurrentThread = true,
                ThreadTicketIdentifier = new ThreadTicketIdentifier(ticketIdentity.SurgeryId, patientThreadTicket?.EncounterId),
                AppOrigin = appOrigin.ToString(),
            };

            // Passes the adapter a lambda, so the actual post happens inside _PerformSendMessage.
            return _PerformSendMessage(request, (x) => ApiClientResponseHandler.SendPatientMessageWithResponse(_apiClient, x));
        }

        /// <summary>
        /// Florey send from the ticket's scheduled messages. It first unenrols, then enrols using
        /// the template of the first mapped schedule, and saves Florey metadata only when enrolment
        /// succeeds.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _SendFlorey(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket patientThreadTicket)
        {
            _systemCalls.AssertIsNotMainThread();
            var scheduledMessages = _floreyMapper.MapMessageSchedulesToDomainObject(patientThreadTicket?.ScheduledMessages);
            // The unenrol result is discarded, so enrolment is attempted whether or not
            // unenrolling worked.
            _ = await _floreyEnrolmentService.UnEnrol(sessionKey, ticketIdentity);

            // First() throws InvalidOperationException when the mapped schedule list is empty, so
            // at least one scheduled message is required.
            var result =  await _floreyEnrolmentService.EnrolFromFlorey(sessionKey, ticketIdentity, _MapToMessageTemplate(scheduledMessages.First().MessageTemplate),
                _floreyMapper.MapMessageSchedulesToApiObject(scheduledMessages));
            if (result.Success)
            {
                _SaveFloreyMetadata(patientThreadTicket, ticketIdentity);
            }

            return result;
        }

        /// <summary>
        /// Enrols from a Florey template supplied by the caller rather than from the ticket's
        /// scheduled messages. The assignee is derived from the ticket's concern.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _SendFlorey(
            SessionKey sessionKey,
            TicketIdentity ticketIdentity,
            AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket patientThreadTicket,
            RichConsultationApiModel richConsultationApiModel,
            FloreyMessageTemplate floreyMessageTemplate)
        {
            _systemCalls.AssertIsNotMainThread();
            // Unenrolling comes before enrolling, as in the other overload, and its result is
            // ignored here too.
            _ = await _floreyEnrolmentService.UnEnrol(sessionKey, ticketIdentity);

            var assignee = _MapConcernToAssignee(sessionKey, ticketIdentity, patientThreadTicket);
            var result = await _floreyEnrolmentService.EnrolFromTemplate(sessionKey, ticketIdentity, floreyMessageTemplate, assignee);
            if (result.Success)
            {
                _SaveFloreyMetadata(patientThreadTicket, ticketIdentity);
            }

            return result;
        }

        /// <summary>
        /// Persists the Florey enrolment against the ticket's encounter. A fresh concern state
        /// writer gets a new offline schedule context holding a single message group, and the
        /// enrolment records that same group.
        /// </summary>
        private void _SaveFloreyMetadata(PatientThreadTicket patientThreadTicket, TicketIdentity ticketIdentity)
        {
            // The using declaration disposes the writer when the method ends, after Save has run.
            using var updater = _updateWriterFactory.Create(new TicketIdentifier(ticketIdentity.SurgeryId, patientThreadTicket?.EncounterId));

            // The state is built from the ticket's template identity and the writer's consultation
            // state factory, so the changes below go through this writer.
            var state = new ConcernState(_systemCalls, _readerFactory, updater.ConsultationStateFactory, new FloreyTemplateIdentity(patientThreadTicket), _featureFlagService).ToWriter();

            // This replaces any existing scheduled-message context, and it must be set before
            // MessageGroups is assigned on it two lines down.
            state.ConsultationContext.ScheduledMessages = new OfflineScheduleMessageContext();
            // The group id comes from the first scheduled message. It is null when the ticket is
            // null or has no scheduled messages, because of the ?. operators.
            var floreyMessageGroup = new FloreyMessageGroup(patientThreadTicket?.ScheduledMessages.FirstOrDefault()?.Id.ToString());
            state.FloreyEnrolment = new FloreyEnrolment(floreyMessageGroup);
            // The same group instance is referenced by both FloreyEnrolment and MessageGroups, so
            // the enrolment and the schedule stay linked.
            state.ConsultationContext.ScheduledMessages.MessageGroups = ImmutableArray.Create(floreyMessageGroup);

            updater.UpdateConcernState(state);
            updater.Save();
        }

        /// <summary>
        /// Reads the stored consultation state, saves a recomputed advice status, and then adds
        /// code descriptions and enrolment eligibility to the result. A failed save throws
        /// StateModificationFailureException.
        /// </summary>
        public async Task<MessagePatientState> GetState(SessionKey sessionKey, ConsultationMessageIdentity consultationMessageIdentity)
        {
            var state = await new ReadConsultationStateCommand(_readerFactory).GetState();

            // Default details start from an empty action set with the flag set to true, and they
            // serve as the base that _MapDomainStatus works from.
            Func<PatientAdviceStatus, PatientAdviceDetails> fnCreatePatientAdviceDetails = status => _MapPatientAdviceDetails(status, StateActionSet.Empty, true, WrappedResult.Success());

            // Resolves descriptions for both templates in turn. A null template yields null codes,
            // which _GetCodeDescriptions turns into an empty array.
            Func<(MultiMessageTemplate, FloreyMessageTemplate), Task<(ImmutableArray<string>, ImmutableArray<string>)>> fnGetCodeDescriptions =
                async x => (await _GetCodeDescriptions(x.Item1?.Codes), await _GetCodeDescriptions(x.Item2?.Codes));

            // Combines the practice-level consent from the system context with the patient's own
            // consent record.
            var communicationConsent = _MapConsent(state.SystemContext.CommunicationConsent, state.PatientDemographics.CommunicationConsent);
            var domainTemplates = await _GetTemplateSelection(consultationMessageIdentity, state);

            var newStatus = _MapDomainStatus(state, fnCreatePatientAdviceDetails(state.PatientAdviceStatus));

            var result = await state.ToUpdatableData().Update<IConsultationState>(x => x.UpdatePatientAdviceStatus(newStatus), _updateWriterFactory);

            if (!result.Success)
            {
                throw new StateModificationFailureException();
            }

            // Applies the update's StateActionResult to the stored action set. The resulting set
            // drives both the enrolment check and the returned details.
            var stateActionSet = result.Data.Status.StateActionSet
                .Apply(result.Data.StateActionResult);

            var (displayText, floreyDisplayText) = await fnGetCodeDescriptions(domainTemplates);

            // Enrolment is queried only when the action set allows modification; see
            // _CheckCanEnrol.
            var domainTemplatesCanEnrol = await _CheckCanEnrol(stateActionSet, sessionKey, result.Data.Status.State, domainTemplates);

            return _MapPatientAdviceDetails(state.SystemContext, communicationConsent, result.Data.Status, stateActionSet, domainTemplatesCanEnrol, displayText, floreyDisplayText);
        }

        /// <summary>
        /// canEnrol.Item1 becomes DisablePatientAdviceTimingOptions, and Item2 is passed on to the
        /// inner details mapping.
        /// </summary>
        private MessagePatientState _MapPatientAdviceDetails(SystemContext systemContext, valviRel.ServiceLayer.Entities.CommunicationConsent communicationConsent, PatientAdviceStatus patientAdviceStatus, SentAdviceStateActionSet sentStateActionSet, ValueTuple<bool, FloreyCanEnrolResult> canEnrol, ImmutableArray<string> displayText, ImmutableArray<string> floreyDisplayText)
            => new MessagePatientState
            {
                PatientAdviceDetails = _MapPatientAdviceDetails(systemContext, patientAdviceStatus, sentStateActionSet, canEnrol.Item2),
                CommunicationConsent = communicationConsent,
                DisplayText = displayText,
                DisablePatientAdviceTimingOptions = canEnrol.Item1,
                FloreyDisplayText = floreyDisplayText,
            };

        /// <summary>
        /// When the action set cannot be modified, the enrolment service is not called and default
        /// is returned, which is (false, null).
        /// </summary>
        private async Task<ValueTuple<bool, FloreyCanEnrolResult>> _CheckCanEnrol(SentAdviceStateActionSet stateActionSet, SessionKey sessionKey, ConsultationState consultationState,
            (MultiMessageTemplate, FloreyMessageTemplate) domainTemplates)
            => stateActionSet.CanModify
                ? await _floreyEnrolmentService.IsEnrolled(sessionKey, domainTemplates, consultationState)
                : default;

        /// <summary>
        /// Returns an empty array for null, default or empty input. Otherwise it returns one
        /// description per code, in order, awaiting the lookups one after another.
        /// </summary>
        private async Task<ImmutableArray<string>> _GetCodeDescriptions(ImmutableArray<MedicalCodeIdentity>? codes)
        {
            if (codes is null || codes.Value.IsDefaultOrEmpty)
            {
                return ImmutableArray<string>.Empty;
            }

            var codeDescriptions = ImmutableArray.CreateBuilder<string>();

            // A consultation-coded item is looked up through the system call, while other items
            // use their own Description. For example, codes [A consultation-coded, B other] give
            // [lookup of A, B.Description].
            foreach (var item in codes.Value)
            {
                codeDescriptions.Add(item.CodingType == TemplateCodingType.ConsultationCodingType
                    ? await _systemCalls.GetMedicalCodeDescription(new[] { item.Code })
                    : item.Description);
            }

            return codeDescriptions.ToImmutableArray();
        }

        /// <summary>
        /// Delivers the first message of the selected template together with one attachment, using
        /// state built from the ticket alone. It returns a completed task when no template
        /// selection is found.
        /// </summary>
        public Task SendAdviceMessageManual(PatientThreadTicket ticket,
            byte[] attachment,
            string fileName,
            TicketIdentity ticketIdentity,
            OrganisationIdentity organisationIdentity,
            IPatientDemographics patientDemographics,
            ConsultationMessageIdentity messageTypeIdentity,
            IConsentRecord consentRecord)
        {
            if (!TryGetMessageTemplateSelection(messageTypeIdentity, ticket, out MessageTemplate messageTemplate))
                return Task.CompletedTask;
            // The thread check runs only after the selection test, so the early return above is
            // allowed on the main thread.
            _systemCalls.AssertIsNotMainThread();

            MessagePatientState selectedState;
            // Florey, VideoConsult and NhsSelfRefer all build the Florey state from TemplateId.
            // NhsAppPrompt builds a single-preview state, and every other type builds the
            // multi-message state.
            switch (messageTypeIdentity.MessageSendType)
            {
                case MessageSendType.Florey:
                    selectedState = _CreateSelectedFloreyState(new FloreyTemplateIdentity(messageTypeIdentity.TemplateId), ticket, organisationIdentity, patientDemographics, consentRecord);
                    break;
                case MessageSendType.VideoConsult:
                    selectedState = _CreateSelectedFloreyState(new FloreyTemplateIdentity(messageTypeIdentity.TemplateId), ticket, organisationIdentity, patientDemographics, consentRecord);
                    break;
                case MessageSendType.NhsSelfRefer:
                    selectedState = _CreateSelectedFloreyState(new FloreyTemplateIdentity(messageTypeIdentity.TemplateId), ticket, organisationIdentity, patientDemographics, consentRecord);
                    break;
                case MessageSendType.NhsAppPrompt:
                    selectedState = _CreateFloreyPromptToDownloadTheNHSAppState(messageTemplate, ticket, organisationIdentity, patientDemographics, consentRecord);
                    break;
                default:
                    selectedState = _CreateSelectedMultiMessageState(messageTemplate, ticket, organisationIdentity, patientDemographics, consentRecord);
                    break;
            }

            // A ticket closed manually uses the read-only multi-message state instead. The
            // selected state above has still been built first, so any exception it throws still
            // occurs.
            var isManuallyClosed = ticket != null
                && ticket.Status == TicketStatus.Closed
                && ticket.ClosingReason == ClosingReason.ManualClosed;

            var messagePatientState = isManuallyClosed
                ? _CreateReadOnlyMultimessageTemplateState(messageTemplate, ticket, organisationIdentity, consentRecord)
                : selectedState;

            // Only the first scheduled message of the chosen state is sent. FirstOrDefault passes
            // null to the mapper when there are none.
            var entity = AdviceMessage.Mapper.MapFromPatientMessage(messagePatientState.PatientAdviceDetails.ScheduledAdviceDeliveryMessages.FirstOrDefault());
            // Convert.ToBase64String throws ArgumentNullException for a null attachment.
            // GetMimeMapping chooses the type from the file name's extension and falls back to
            // application/octet-stream for unknown extensions.
            var fileAttachment = new Attachment
            {
                Content = Convert.ToBase64String(attachment),
                FileName = fileName,
                MimeType = System.Web.MimeMapping.GetMimeMapping(fileName),
            };
            // From here ticket is used without null checks, so it must be non-null.
            var patientMessage = AdviceMessage.Mapper.MapToPatientMessage(entity, patientDemographics.Identity, ImmutableArray.Create(fileAttachment), ticket.Id, false);
            // This request uses the literal "deliver" action instead of
            // PATIENT_MESSAGE_DEFAULTACTION, and its origin is always Desktop.
            var request = new PatientMessageRequest
            {
                ConcernId = ticket.ConcernId,
                ConsultationId = ticket.EncounterId,
                Messages = ImmutableArray.Create(patientMessage),
                MessageAction = "deliver",
                IsCurrentThread = true,
                ThreadTicketIdentifier = new ThreadTicketIdentifier(ticketIdentity.SurgeryId, ticket.EncounterId),
                AppOrigin = AnalyticPropertyValue.AppOrigin.Desktop.ToString(),
            };
            // The returned task completes when the post completes. Because the method returns a
            // plain Task, its result value is not passed on to callers.
            return ApiClientResponseHandler.SendPatientMessageWithResponse(_apiClient, request);
        }

        /// <summary>
        /// Builds a Florey advice state from the ticket's own templates. It throws when the
        /// template id is not among the ticket's Florey templates or when the status transformation
        /// fails.
        /// </summary>
        private MessagePatientState _CreateSelectedFloreyState(
            FloreyTemplateIdentity templateIdentity,
            PatientThreadTicket ticket,
            OrganisationIdentity organisationIdentity,
            IPatientDemographics patientDemographics,
            IConsentRecord consentRecord)
        {
            PatientAdviceSmsChars patientAdviceSmsChars = new PatientAdviceSmsChars();
            PatientMedication[] patientMedications = Array.Empty<PatientMedication>();
            
            // The lambda takes the organisation's configured e-booking waiting time when one
            // exists and otherwise takes the default configuration's.
            EbookingWaitingTimeConfig ebookingWaitingTimeConfig = _GetWithFallback((organisationIdentity.Configurations?.EBooking, organisationIdentity.DefaultConfigurations.EBooking), x => x.Item1?.WaitingTimeConfig ?? x.Item2.WaitingTimeConfig);
            // A template id that does not match throws a generic Exception, so none of the
            // following steps run.
            RichConsultationApiModel richConsultationApiModel = ticket.MessengerTemplates.TryGetMessageTemplate(templateIdentity.Id, out valviRel.Domain.FloreyMessageTemplate domainFloreyTemplate)
                ? ticket.MessengerTemplates.BuildConsultationViewModel(_ConvertMessageConfigDto(ebookingWaitingTimeConfig), _clinicianIdentity, patientMedications, organisationIdentity.Settings, patientDemographics.Identity.DateOfBirth, ticket.UnifiedId, patientAdviceSmsChars)
                : throw new Exception("Failed to render ticket template: Does not map to any known template");
            // Timing options are disabled exactly when the Florey template is not e-booking ready.
            bool disableTimingOptions = !domainFloreyTemplate.IsEbookingReady<Valvirel.PatientMessaging.PublicDto.ConsultationMessageTemplate>();
            // Enrolment is always reported as allowed here, and the selected pair carries no
            // multi-message template.
            FloreyCanEnrolResult floreyCanEnrolResult = FloreyCanEnrolResult.FloreyCanEnrolSuccess();
            (valviRel.Domain.MultiMessageTemplate, FloreyMessageTemplate) selectedTemplates = (null, domainFloreyTemplate);
            var enrolState = (disableTimingOptions, floreyCanEnrolResult, selectedTemplates);
            // Converts the ticket into a consultation state. The next two calls turn its status
            // into a Florey advice status that keeps the existing delay result, then ensure it can
            // be modified for the organisation's default clinician, and both throw on failure.
            valviRel.Domain.IReadConsultationState consultationState = ticket.AsConsultationState(organisationIdentity, patientDemographics, consentRecord, _systemCalls, _featureFlagService);
            consultationState.TransformStatusThrowOnFailure<valviRel.Domain.PatientAdviceFlorey>((state, a) => valviRel.Domain.PatientAdviceStatus.CreatePatientAdviceFlorey(state.SystemContext, domainFloreyTemplate, state.PatientAdviceStatus.MessageDelayResult, null));
            consultationState.EnsureAndThrowOnModifyStateFailure(_systemCalls, ((IReadConcernState)consultationState).SystemContext.Organisation.DefaultClinicianIdentity);
            // The state is wrapped with no payload so that Data.Status and Data.StateActionSet can
            // be read from it.
            var data = new UpdateData<object>(consultationState, default(object));
            return _MapPatientAdviceDetails(data.Data.Status, data.Data.StateActionSet, enrolState.Item1, enrolState.Item2, enrolState.Item3);
        }

        /// <summary>
        /// Builds one preview for the app-prompt template. Its text is the template rendered for
        /// the patient, a blank line and the normalised sign-off, so "Download the app" with
        /// sign-off "Surgery team" becomes "Download the app\n\nSurgery team".
        /// </summary>
        private MessagePatientState _CreateFloreyPromptToDownloadTheNHSAppState(MessageTemplate messageTemplate, PatientThreadTicket ticket, OrganisationIdentity organisationIdentity, IPatientDemographics patientDemographics, IConsentRecord consentRecord)
        {
            string normalisedClinicianSignoff = _textUtilityWrapper.NormaliseForSmsSignOff(_clinicianIdentity.Signoff);
            Func<IMessageTemplate, string> func = template => template.Render(_MapToMessageTemplatePatient(patientDemographics.Identity)) + "\n\n" + normalisedClinicianSignoff;
            MessagePatientState messagePatientState;
            // On a miss, the else branch returns an error preview with a cannot-enrol result.
            if (ticket.MessengerTemplates.TryGetMessageTemplate(new Guid(messageTemplate.Id), out valviRel.Domain.FloreyMessageTemplate floreyTemplate))
            {
                valviRel.Domain.IMessageTemplate preferred = floreyTemplate;
                Task<ImmutableArray<string>> codeDescriptions;
                if (floreyTemplate == null)
                {
                    codeDescriptions = null;
                }
                else
                {
                    ImmutableArray<MedicalCodeIdentity>? codes = floreyTemplate.Codes;
                    // Code descriptions are started on a separate task and handed to the preview
                    // unawaited.
                    codeDescriptions = _systemCalls.TaskRunTask(() => _GetCodeDescriptions(codes));
                }
                // The preview has no day count, so the single message it produces has no send day.
                var data = new TemplatePreview(func(preferred), null, codeDescriptions);
                messagePatientState = _MapPatientAdviceDetails(organisationIdentity, FloreyCanEnrolResult.FloreyCanEnrolSuccess(), consentRecord, new TemplatePreview[1]
                {
                  data
                });
            }
            else
            {
                // The error text becomes both the preview body and, through the cannot-enrol
                // result, each message's validation result and the advice error.
                messagePatientState = _MapPatientAdviceDetails(organisationIdentity, FloreyCanEnrolResult.FloreyCannotEnrol(new Exception("Could not find the selected template")), consentRecord, new TemplatePreview[1]
                {
                    new TemplatePreview($"An unknown message template has been specified\n\n{normalisedClinicianSignoff}")
                });
            }
            return messagePatientState;
        }

        /// <summary>
        /// Delegates to the read-only builder, so a selected multi-message state and a manually
        /// closed one look the same.
        /// </summary>
        private MessagePatientState _CreateSelectedMultiMessageState(MessageTemplate messageTemplate, PatientThreadTicket ticket, OrganisationIdentity organisationIdentity, IPatientDemographics patientDemographics, IConsentRecord consentRecord)
        {
            return this._CreateReadOnlyMultimessageTemplateState(messageTemplate, ticket, organisationIdentity, consentRecord);
        }

        /// <summary>
        /// Renders previews for the patient identity carried on the organisation. It tries a
        /// multi-message template first, then a single Florey template, and finally falls back to
        /// an error preview.
        /// </summary>
        private MessagePatientState _CreateReadOnlyMultimessageTemplateState(MessageTemplate messageTemplate, PatientThreadTicket ticket, OrganisationIdentity organisationIdentity, IConsentRecord consentRecord)
        {
            var patient = _MapToMessageTemplatePatient(organisationIdentity.PatientIdentity);
            string signOff = _textUtilityWrapper.NormaliseForSmsSignOff(_clinicianIdentity.Signoff);
            Func<IMessageTemplate, string> func = (IMessageTemplate template) => template.Render(patient) + "\n\n" + signOff;
            if (ticket.MessengerTemplates.TryGetMultiMessageTemplate(new Guid(messageTemplate.Id), out var multiTemplate))
            {
                // Produces one preview per sub-template, using its delay in days. Descriptions
                // come from the multi-template's codes and are waited on synchronously for every
                // sub-template. For example, delays of 0, 2 and 7 days give Messages 1 to 3 with
                // DayCount 0, 2 and 7.
                return _MapPatientAdviceDetails(organisationIdentity, FloreyCanEnrolResult.FloreyCanEnrolSuccess(), consentRecord, multiTemplate.Templates
                    .Select(x => new TemplatePreview(func(x), x.Delay.Days, null, _systemCalls.TaskRunTask(() => _GetCodeDescriptions(multiTemplate.Codes)).GetAwaiterResult()))
                    .ToArray());
            }

            if (ticket.MessengerTemplates.TryGetMessageTemplate(new Guid(messageTemplate.Id), out var floreyTemplate))
            {
                // A single Florey template gives one preview with no day count, and its
                // descriptions are passed as an unawaited task.
                var templatePreview = new TemplatePreview(func(floreyTemplate), null, _systemCalls.TaskRunTask(() => _GetCodeDescriptions(floreyTemplate.Codes)));
                return _MapPatientAdviceDetails(organisationIdentity, FloreyCanEnrolResult.FloreyCanEnrolSuccess(), consentRecord, templatePreview);
            }

            // Error preview used when neither template kind matches; its text ends with the
            // sign-off after a blank line.
            var templateError = new TemplatePreview($"An unknown message template has been specified\n\n{signOff}");

            return _MapPatientAdviceDetails(organisationIdentity, FloreyCanEnrolResult.FloreyCannotEnrol(new Exception("Could not find the selected template")), consentRecord, templateError);
        }

        /// <summary>
        /// Maps previews to scheduled messages in order. Each message gets a fresh Guid id on every
        /// call, a 1-based Order, and a Subject of "Message N: subject". For example, the second
        /// preview with Days 2 becomes Order 2, "Message 2: …", with a SendTime two days after
        /// DateTimeNow. A validation result is attached only when enrolResult carries an Error.
        /// MessageAction is the default action when enrolment is allowed and "None" otherwise.
        /// </summary>
        private MessagePatientState _MapPatientAdviceDetails(
            OrganisationIdentity organisationIdentity,
            FloreyCanEnrolResult enrolResult,
            IConsentRecord consentRecord,
            params TemplatePreview[] templatePreview)
            => new MessagePatientState
            {
                PatientAdviceDetails = new PatientAdviceDetails
                {
                    ScheduledAdviceDeliveryMessages = ImmutableArray.Create(
                        templatePreview.Select((preview, order) => new ScheduledMessage
                        {
                            Id = Guid.NewGuid().ToString(),
                            MessageBody = preview.Text,
                            Subject = $"Message {order + 1}: {preview.Subject}",
                            Order = order + 1,
                            DisplayText = preview.DisplayText,
                            ValidationResult = (enrolResult?.Error?.Message).AsNullable(_ => new valviRel.Desktop.Shared.MessageValidation.MessageValidationResult(MessageValidations.Validity.InvalidTemplate, _)),
                            SendTime = preview.Days.AsNullable(x => _systemCalls.DateTimeNow.AddDays(x ?? 0)),
                            DayCount = preview.Days,
                        })
                        .ToArray()),
                    FloreySendSuccess = enrolResult.IsEnrolmentAllowed,
                    PatientAdviceResponseMessengerError = enrolResult.Error?.Message,
                    RecordedState = new RecordedState
                    {
                        MessageAction = enrolResult.IsEnrolmentAllowed ? MessageAction.PATIENT_MESSAGE_DEFAULTACTION : "None",
                        ConsentStatus = consentRecord.ConsentStatus,
                        SatchelAccountHolderName = organisationIdentity.ServiceIdentifier.AccountHolderName,
                        SatchelAccountNumber = organisationIdentity.ServiceIdentifier.AccountNumber,
                        SatchelConsentReference = consentRecord.ConsentReference,
                    },
                },
                CommunicationConsent = _MapConsent(organisationIdentity.CommunicationConsent, consentRecord),
            };
    }
}
