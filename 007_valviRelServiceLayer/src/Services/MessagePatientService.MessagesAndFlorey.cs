/*
 * Handles a consultation's patient advice messages and its Florey questionnaire. It adds, removes
 * and edits scheduled messages, predicts whether an SMS is likely to fail, selects and edits the
 * Florey template, its text and schedule dates, sends it and fetches a preview link, and uploads
 * document attachments. Each change names a ConsultationStateCommandType and hands a predicate and
 * an updater to _PerformOnConsultationState, _PerformPatientAdviceMessagesUpdate or
 * _PerformPatientAdviceFloreyUpdate, while reads go through _PerformMapOnConsultationState.
 * Scheduled messages are kept numbered 0..n-1 by template Order after every add or remove.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Enums.Logging;
using valviRel.Shared.Extensions;
using Serilog;
using SessionKey = valviRel.Domain.SessionKey;
using ScheduledMessageTemplate = valviRel.Domain.ScheduledMessageTemplate;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        #region IMessagePatientService Members

        #region SingleMessage

        /// <summary>
        /// The predicate passes only when a message with messageId exists and its DocumentTracker
        /// holds the attachment. The updater then swaps in a copy whose tracker has that attachment
        /// removed, so removing an unknown attachment or using an unknown id changes nothing.
        /// </summary>
        public void UpdateSingleMessageRemoveAttachment(SessionKey sessionKey, string messageId, Attachment attachment)
        {
            _PerformPatientAdviceMessagesUpdate(
                sessionKey,
                ConsultationStateCommandType.UpdatePatientMessageRemoveDocument,
                cur => 
                    _ShouldUpdateMessageInMessages(
                        cur, 
                        messageId, 
                        msg => msg.Message.DocumentTracker.ContainsDocument(attachment)),
                (_, existing) =>
                    _UpdateMessageInMessages(
                        existing, 
                        messageId,
                        msg => msg.WithNewDoc(msg.Message.DocumentTracker.WithRemovedDocumentFromAttachment(attachment))),
                true);
        }

        #endregion

        #region Messages

        /// <summary>
        /// Appends a blank scheduled message to the end of the list, set to send now, with no send
        /// time and a new GUID in "D" format.
        /// </summary>
        public void AddMessage(SessionKey sessionKey)
        {
            _PerformOnConsultationState(
                sessionKey,
                ConsultationStateCommandType.AddPatientAdviceMessage,
                state =>
                {
                    var existing = state.PatientAdviceStatus.AdviceMessages;
                    // Existing messages are sorted by template Order and renumbered from zero
                    // before the new one is added at order = old count. For example, orders 2, 5
                    // and 7 become 0, 1 and 2, and the new message gets 3, so gaps left by earlier
                    // edits are closed.
                    var updatedMessages = _CreateMessagesFromUpdate(existing,
                        existing
                            .ScheduledMessages
                            .OrderBySafe(x => x.MessageTemplate.Order)
                            .Select(
                                (x, i) => x.WithMessageTemplate(x.MessageTemplate.WithDifferentOrder(i)))
                            .ToImmutableArray()
                            .Add(_CreateEmptyScheduledMessage(
                            state: state,
                            id: Guid.NewGuid().ToString("D"),
                            sendTime: null,
                            selectedSchedule: valviRel.ServiceLayer.Entities.SelectedSchedule.Now,
                            smartDelaySendTime: null,
                            order: existing.ScheduledMessages.Length)));
                    // The selected template title is passed null-safely, so tracking still runs
                    // when no template is selected.
                    _smsTracker.TrackAddPatientMessage(existing.SelectedMessageTemplate?.Title);
                    var updatedStatus = state.PatientAdviceStatus.CloneWithAdviceMessages(updatedMessages);
                    return state.UpdatePatientAdviceStatus(updatedStatus);
                });
        }
        
        /// <summary>
        /// Builds a message with an empty template at the given order and a fresh advice message
        /// made from the state's SystemContext. The entity schedule is mapped to the domain
        /// schedule through _MapSelectedSchedule.
        /// </summary>
        private static PatientAdviceMessages.ScheduledMessage _CreateEmptyScheduledMessage(
            IReadConsultationState state, 
            string id,
            DateTime? sendTime,
            DateTime? smartDelaySendTime,
            ServiceLayer.Entities.SelectedSchedule selectedSchedule,
            int order)
        {
            return new PatientAdviceMessages.ScheduledMessage(
                    id: id,
                    message: PatientAdviceStatus
                        .CreatePatientAdviceMessageForPathwayScheduledMessage(state.SystemContext),
                    sendTime: sendTime,
                    smartDelaySendTime: smartDelaySendTime,
                    messageTemplate: ScheduledMessageTemplate.EmptyTemplate(order),
                    selectedSchedule: _MapSelectedSchedule(selectedSchedule));
        }

        /// <summary>
        /// Drops the message with messageId, then renumbers the remaining ones by template Order.
        /// For example, orders 0, 1 and 2 with the middle one removed become 0 and 1.
        /// </summary>
        public void RemoveMessage(
            SessionKey sessionKey,
            string messageId)
        {
            _PerformOnConsultationState(
                sessionKey,
                ConsultationStateCommandType.RemovePatientAdviceMessage,
                state =>
                {
                    var existing = state.PatientAdviceStatus.AdviceMessages;
                    // Tracking runs before the count check below, so it is recorded even when
                    // nothing ends up being removed.
                    _smsTracker.TrackRemovePatientMessage(existing.SelectedMessageTemplate?.Title);
                    var updated = existing
                        .ScheduledMessages
                        .Where(x => x.Id != messageId)
                        .OrderBySafe(x => x.MessageTemplate.Order)
                        .Select((message, index) => 
                            message.WithMessageTemplate(message.MessageTemplate.WithDifferentOrder(index)))
                        .ToImmutableArray();
                    // Exactly one message must disappear. If the id is absent, or more than one
                    // message shares it, the count is off, a warning is logged and the callback
                    // returns false instead of an updated state.
                    if (updated.Length != existing.ScheduledMessages.Length - 1)
                    {
                        Log.Warning(
                            "Trying to remove ScheduledMessage {messageId} in Pathway {PathwayId} " +
                            "but got a mismatch. Expected {expectedCount} message left, but had {actualCount} messages left",
                            messageId, existing.SelectedMessageTemplate?.Id, existing.ScheduledMessages.Length - 1, updated.Length);
                        return false;
                    }
                    var updatedMessages = _CreateMessagesFromUpdate(existing, updated);
                    var updatedStatus = state.PatientAdviceStatus.CloneWithAdviceMessages(updatedMessages);
                    return state.UpdatePatientAdviceStatus(updatedStatus);
                });
        }

        #endregion

        /// <summary>
        /// The fallback reports the message as not likely to fail, so any missing data or failed
        /// call leaves sending unblocked.
        /// </summary>
        public async Task<SmsSuccessPredictionResponse> GetSmsSuccessPrediction(SessionKey sessionKey, string mobileNumber)
        {
            var defaultValue = new SmsSuccessPredictionResponse { IsMessageLikelyToFail = false };
            var patientState = _PerformMapOnConsultationState(
                sessionKey,
                x => new
                {
                    Organisation = x.SystemContext.Organisation,
                    PatientDemographics = x.PatientDemographics
                });
            // With no consultation state for the session, the API is not called and the default is
            // returned.
            if(patientState is null)
            {
                Log.Warning("Missing session state in {MethodName}", nameof(GetSmsSuccessPrediction));
                return defaultValue;
            }

            var org = patientState.Organisation;
            // PatientExternalIds is null when the patient has no PatientIdentity. The
            // organisation's ValviRelId is sent as stored.
            var request = new SmsSuccessPredictionRequest
            {
                OrganisationId = org.ValviRelId,
                MobileNumber = mobileNumber,
                PatientExternalIds = patientState.PatientDemographics.PatientIdentity?.ToPatientExternalIdListDto()
            };

            // The API call is wrapped in PerformSafe with a null second argument, an error text
            // and Warning level. The null check on the response below covers the case where no
            // response comes back.
            var response = await PerformSafe.PerformTask(
                () => ApiClientResponseHandler.GetSmsSuccessPredictionWithResponse(_apiClient, request), 
                null,
                "Error making GetSmsSuccessPrediction API call",
                Serilog.Events.LogEventLevel.Warning);

            // The API result is used only when the response exists, succeeded and carries a
            // non-null IsMessageLikelyToFail. Otherwise the default is returned.
            return !(response is null) && response.Success && response.Result.IsMessageLikelyToFail != null 
                ? response.Result 
                : defaultValue;
        }
        
        #endregion

        #region IMessagePatientService Florey Members

        /// <summary>
        /// Each emission of domain Florey templates is mapped to entity templates, so subscribers
        /// get a fresh immutable array on every change.
        /// </summary>
        public IObservable<ImmutableArray<FloreyTemplate>> GetObservableFloreyTemplates()
        {
            return _messageTemplateService.GetObservableFloreyMessageTemplates()
                .Select(floreyTemplates => floreyTemplates.Select(x => x.ToEntities()).ToImmutableArray());
        }

        public void SelectFloreyTemplate(SessionKey sessionKey, FloreyTemplate floreyTemplate)
        {
            // A null template is logged as an error and ignored, leaving the state unchanged.
            if (floreyTemplate == null)
            {
                Log.Error($"Message Patient: Should have set florey template.");
                return;
            }
            // The template is looked up again by id among the service's domain templates, and only
            // that domain copy is used. The caller's entity object supplies nothing but the id.
            var domainFloreyTemplate = _messageTemplateService
                .GetFloreyMessageTemplates()
                .FirstOrDefault(x => x.Id == floreyTemplate.Id);
            if (domainFloreyTemplate == null)
            {
                Log.Warning("Could not find florey template with id {FloreyTemplateId}.", floreyTemplate.Id);
                return;
            }

            // A template that exists but is not available under its FloreyAvailability is rejected
            // with a warning.
            if (!domainFloreyTemplate.FloreyAvailability.IsAvailable())
            {
                Log.Warning("Selected florey template with id {FloreyTemplateId} not available.", floreyTemplate.Id);
                return;
            }
            // Only a description stripped of sensitive data is sent to analytics.
            _floreyTracker.TrackSelectedFloreyTemplate(domainFloreyTemplate.GetSafeDescriptionWithoutSensitiveData());
            // The predicate is always true, so the current Florey is replaced by a new one built
            // from the domain template, discarding any edited text or schedule.
            _PerformPatientAdviceFloreyUpdate(
                sessionKey,
                ConsultationStateCommandType.SelectFloreyTemplate,
                cur => true,
                (state, _) => PatientAdviceStatus.CreatePatientAdviceFlorey(state.SystemContext, domainFloreyTemplate),
                false);
        }

        public void UpdateFloreyTextMessageBody(SessionKey sessionKey, string messageBody)
        {
            // The update runs only when the body differs. A null body is stored as an empty
            // string, so null still counts as a change against an existing empty body and rewrites
            // it.
            _PerformPatientAdviceFloreyUpdate(
                sessionKey,
                ConsultationStateCommandType.UpdatePatientFloreyTextBody,
                cur => cur.MessageBody != messageBody,
                (_, existing) => existing.WithMessageBody(messageBody ?? string.Empty),
                true);
        }

        public void UpdateFloreyTextMessageSignoff(SessionKey sessionKey, string messageSignoff)
        {
            // Same rule as the body: the update runs only on a change, and a null sign-off is
            // stored as empty.
            _PerformPatientAdviceFloreyUpdate(
                sessionKey,
                ConsultationStateCommandType.UpdatePatientFloreyTextSignoff,
                cur => cur.MessageSignoff != messageSignoff,
                (_, existing) => existing.WithMessageSignoff(messageSignoff ?? string.Empty),
                true);
        }

        /// <summary>
        /// Checks the Florey body and sign-off for profanity against the user, demographics and
        /// patient name.
        /// </summary>
        public bool DoesFloreyMessageContainProfaneLanguage(SessionKey sessionKey)
        {
            var result = _PerformMapOnConsultationState(
                sessionKey, 
                x => 
                    new {
                        PatientAdviceStatus = x.PatientAdviceStatus,
                        PatientDemographics = x.PatientDemographics,
                        User = x.SystemContext.User
                    });

            // With no session state the check answers false, meaning not profane.
            if (result == null)
            {
                return false;
            }

            var adviceFlorey = result.PatientAdviceStatus?.AdviceFlorey;
            // The body or sign-off entries may be null when there is no Florey or no
            // PatientAdviceStatus. Both are passed on as they are.
            return _DoMessagesContainProfaneLanguage(
                result.User, 
                result.PatientDemographics, 
                result.PatientAdviceStatus?.PatientName,
                new[] { adviceFlorey?.MessageBody, adviceFlorey?.MessageSignoff });
        }
        
        /// <summary>
        /// Adds one more schedule date after the last one in the array.
        /// </summary>
        public void AddFloreyScheduleDate(SessionKey sessionKey)
        {
            _PerformPatientAdviceFloreyUpdate(
                sessionKey,
                ConsultationStateCommandType.AddFloreyScheduleDate,
                cur => true,
                (state, existFlorey) =>
                {
                    var dates = existFlorey.ScheduleTimes;
                    // With existing dates, the new one is the day after the array's last element
                    // at the default hour. For example, day D at 14:30 gives day D+1 at
                    // SmartDelayConstants.ScheduleDefaultHour. With no dates, the only date
                    // becomes the current time. The last element is taken by position, not sorted.
                    var updatedDates = dates.Any()
                        ? dates
                            .Last()
                            .Date
                            .AddDays(1)
                            .Add(SmartDelayConstants.ScheduleDefaultHour)
                            .Apply(x => dates.Add(x))
                        : ImmutableArray.Create(_systemCalls.DateTimeNow);

                    return existFlorey.WithScheduleDates(updatedDates);
                },
                true);
        }
        
        public void UpdateFloreySendDate(SessionKey sessionKey, DateTime? sendDate, valviRel.ServiceLayer.Entities.SelectedSchedule selectedSchedule)
        {
            // The entity schedule is mapped once here so the predicate and updater compare and
            // store the same domain value.
            var mappedSelectedSchedule = _MapSelectedSchedule(selectedSchedule);
            
            // The update is skipped only when the schedule matches, at least one date exists and
            // the first date equals sendDate. Any other combination rewrites the schedule and
            // dates through WithSelectedScheduleAndDates.
            _PerformPatientAdviceFloreyUpdate(
                sessionKey,
                ConsultationStateCommandType.UpdateFloreyScheduleTime,
                
                cur => 
                    (cur.SelectedSchedule != mappedSelectedSchedule || cur.ScheduleTimes.Length< 1 || cur.ScheduleTimes.First() != sendDate),
                
                    (_, existFlorey) =>
                        existFlorey.WithSelectedScheduleAndDates(sendDate, mappedSelectedSchedule),
                true);
        }
        
        public void SetFloreyScheduleDates(SessionKey sessionKey, ImmutableArray<DateTime> scheduleDates)
        {
            // Dates are sorted and then de-duplicated, so passing the same set in a different
            // order does not count as a change.
            var datesWithTimes = scheduleDates.OrderBySafe().DistinctSafe().ToImmutableArray();
            _PerformPatientAdviceFloreyUpdate(
                sessionKey,
                ConsultationStateCommandType.SetFloreyScheduleDates,
                cur =>
                    !cur.ScheduleTimes.SequenceEqual(datesWithTimes), 
                (_, existing) => existing.WithScheduleDates(datesWithTimes),
                true);
        }

        /// <summary>
        /// Passes straight through to SendFlorey and returns its Result unchanged.
        /// </summary>
        public async Task<Result> SendFloreyMessage(
            SessionKey sessionKey, 
            TicketIdentity ticketIdentity,
            AnalyticPropertyValue.AppOrigin appOrigin,
            ServiceLayer.Entities.PatientThreadTicket patientThreadTicket)
        {
            return await SendFlorey(sessionKey, ticketIdentity, appOrigin, patientThreadTicket);
        }

        /// <summary>
        /// Returns the enrolment URL for previewing a Florey template, or null when no preview can
        /// be made.
        /// </summary>
        public async Task<string> TryGetFloreyPreviewUrl(SessionKey sessionKey, valviRel.ServiceLayer.Entities.MessageTemplate template)
        {
            switch (template.Source)
            {
                case valviRel.ServiceLayer.Entities.MessageTemplate.MessageTemplateSource.Florey:
                case valviRel.ServiceLayer.Entities.MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                    // The Florey condition comes from the domain template whose id matches the
                    // entity template. It is null when no template matches.
                    var floreyCondition = _messageTemplateService
                        .GetFloreyMessageTemplates()
                        .FirstOrDefault(x => x.Id == template.Id)
                        ?.Condition;
                    var organisationId = _PerformMapOnConsultationState(sessionKey, x => x.SystemContext.Organisation.ValviRelId);
                    // Without a condition or an organisation id no request is sent and null is
                    // returned.
                    if (floreyCondition is null ||organisationId is null)
                    {
                        return null;
                    }
                    var getPreviewUrlResponse = await ApiClientResponseHandler.GetPreviewFloreyUrlWithResponse(_apiClient, organisationId.Value, floreyCondition.Id);
                    // Either a null response or a null result gives null.
                    return getPreviewUrlResponse?.Result?.EnrolmentUrl;
                default:
                    // Non-Florey template sources are logged and yield null.
                    Log.Warning("Florey Preview attempt for {templateType}", template.Source);
                    return null;                
            }
        }
        
        #endregion
        
        #region File Uploads

        /// <summary>
        /// Uploads an attachment for one message. fnGetMessage finds the target message in the
        /// state, fnMarkLoading runs just before the upload, and fnUpdateStateWithDocument receives
        /// the response, document id and link afterwards. Every early failure returns before the
        /// state is marked as loading.
        /// </summary>
        private async Task<WrappedResult<string>> _UploadDocument(
            SessionKey sessionKey, 
            Attachment attachment, 
            Func<IReadConsultationState, PatientAdviceMessage> fnGetMessage,
            Action fnMarkLoading,
            Action<WrappedHttpResult<DocumentUploadResponse>, string, string> fnUpdateStateWithDocument)
        {
            var state = _workflowStateHelper.GetConsultationState(sessionKey);
            if (state == null)
            {
                return WrappedResult.Fail<string>("Missing domain state");
            }
            
            var msg = fnGetMessage(state);
            if (msg == null)
            {
                Log.Error("ScheduledMessage should be set for UpdateSingleMessageUploadDocumentAsync");
                return WrappedResult.Fail<string>("Missing message for attachment");
            }

            var contents = attachment.Contents;
            // Missing contents, a missing file name or a zero size fail with the generic upload
            // message before any content type is looked up.
            if (contents == null || attachment.FileName == null || attachment.Size == 0)
            {
                return _FileUploadFailResult();
            }
            
            // The content type is derived from the file name; any exception there is logged and
            // yields an empty result, caught by the next check.
            var contentType = PerformSafe.Perform(
                () => System.Web.MimeMapping.GetMimeMapping(attachment.FileName),
                "Could not find ContentType", 
                Serilog.Events.LogEventLevel.Error);
            
            if (contentType.IsNullOrEmpty())
            {
                return WrappedResult.Fail<string>("Could not find file type");
            }

            // 3145728 bytes is 3 × 1024 × 1024, the 3 MB limit named in the message. A file of
            // exactly that size is still accepted.
            if (attachment.Size > 3145728)
            {
                return WrappedResult.Fail<string>(
                        "Unfortunately the file that you've chosen exceeds our file size limit (3 MBs)."
                    , "Please click okay and try again with a smaller file.");
            }

            var orgId = state.SystemContext.Organisation.ValviRelId;

            // The organisation id is required by the upload call, so a missing id is logged and
            // fails before the loading mark is set.
            if(orgId is null)
            {
                Log.Error("Message Patient: Unset OrgId when uploading document to SMS");
                return _FileUploadFailResult();
            }
            
            fnMarkLoading();

            var response = await ApiClientResponseHandler.PatientAdviceUploadDocumentWithResponse(_apiClient, contents, attachment.FileName, contentType, orgId.Value);
            
            // Id and link are read null-safely from Result. The state callback is still called
            // when the response failed, so it can reset the tracker.
            var documentId = response.Result?.Id;
            var fileLink = response.Result?.Link;
            
            fnUpdateStateWithDocument(response, documentId, fileLink);
            
            // fnGetMessage is called again on the same state object. A null result is treated as
            // the message having been removed during the upload.
            var updatedMsg = fnGetMessage(state);
            if (updatedMsg == null)
            {
                Log.Information("ScheduledMessage was removed by User during UpdatePathwayScheduledMessageUploadDocumentAsync");
                return _FileUploadFailResult();
            }

            // Success needs both the link and the id, and the message's tracker must now hold that
            // document id. Otherwise the generic failure is returned.
            return fileLink != null && documentId != null && updatedMsg.DocumentTracker.ContainsDocument(documentId)
                ? WrappedResult.Create(fileLink)
                : _FileUploadFailResult();
        }
        
        /// <summary>
        /// Computes the tracker to store after an upload response.
        /// </summary>
        private static DocumentTracker _GetDocumentTracker(Attachment attachment, PatientAdviceMessage msg, WrappedHttpResult<DocumentUploadResponse> response, string documentId, string fileLink)
        {
            var documentTracker = msg.DocumentTracker;
            // A document is loaded only when the upload succeeded, the id and link are set and the
            // tracker holds no documents yet, which caps this path at one document per message. In
            // every other case the tracker goes back to idle.
            return response.Success && documentId != null && fileLink != null && documentTracker.Documents.Length < 1 
                ? documentTracker.WithLoadedDocuments(ImmutableArray.Create(new Document(
                    serverId: documentId, 
                    url: fileLink,
                    attachment: attachment)))
                : documentTracker.BackToIdle();
        }

        #endregion

        /// <summary>
        /// Shared failure result whose two texts are a message and a follow-up instruction.
        /// </summary>
        private static WrappedResult<string> _FileUploadFailResult() =>
            WrappedResult.Fail<string>("Unfortunately the file could not be attached.", "Please click okay and try again.");

        /// <summary>
        /// Finds the first message with msgId and returns the caller's predicate for it. A missing
        /// id is logged and answers false, so no update runs.
        /// </summary>
        private bool _ShouldUpdateMessageInMessages(PatientAdviceMessages pap,
            string msgId,
            Func<PatientAdviceMessages.ScheduledMessage, bool> fnShouldUpdateMessageInMessages)
        {
            var msg = pap.ScheduledMessages.FirstOrDefault(x => x.Id == msgId);
            if (msg != null)
            {
                return fnShouldUpdateMessageInMessages(msg);
            }
            Log.Warning("Trying to update ScheduledMessage for Template {MessageId} in Pathway {PathwayId} which doesn't exist", msgId, pap.SelectedMessageTemplate?.Id);
            return false;
        }
        
        /// <summary>
        /// Applies the updater to the first message with msgId and rebuilds the messages around the
        /// replaced entry. A missing id is logged and returns pap unchanged.
        /// </summary>
        private PatientAdviceMessages _UpdateMessageInMessages(PatientAdviceMessages pap,
            string msgId,
            Func<PatientAdviceMessages.ScheduledMessage, PatientAdviceMessages.ScheduledMessage> fnUpdateMessageInMessages)
        {
            var msg = pap.ScheduledMessages.FirstOrDefault(x => x.Id == msgId);
            if (msg != null)
            {
                var updatedMsg = fnUpdateMessageInMessages(msg);
                // ImmutableArray.Replace swaps the first element equal to msg, which keeps the
                // message in its position in the list.
                return _CreateMessagesFromUpdate(pap, pap.ScheduledMessages.Replace(msg, updatedMsg));
            }
            
            Log.Warning("Trying to update ScheduledMessage for Template {MessageId} in Pathway {PathwayId} which doesn't exist", msgId, pap.SelectedMessageTemplate?.Id);
            return pap;
        }
    }
}
