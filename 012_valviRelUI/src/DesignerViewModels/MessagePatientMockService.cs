/*
 * Stands in for the patient messaging service with canned answers that have no side effects.
 * Update and state-changing methods ignore their arguments and do nothing, and observable getters
 * complete at once without emitting. Lookups return empty collections, send methods report success
 * immediately, and profanity checks return false. Nothing is stored, so no call order matters and
 * a later read never reflects an earlier write.
 */
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Attachments;
using valviRel.Shared.Constants;
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Result = Valvirel.Library.Extensions.Result;
using SessionKey = valviRel.Domain.SessionKey;
using MessageTemplate = valviRel.ServiceLayer.Entities.MessageTemplate;

namespace valviRel.UI.DesignerViewModels
{
    public class MessagePatientMockService : IMessagePatientService
    {
        /// <summary>
        /// Returns false for every input and changes nothing, and the two single-field updates
        /// below do the same.
        /// </summary>
        public bool UpdatePatientAdviceDetails(SessionKey sessionKey, string name, string mobileNumber, string emailAddress) => false;

        public bool UpdateMobileNumber(SessionKey sessionKey, string mobileNumber) => false;

        public bool UpdateEmailAddress(SessionKey sessionKey, string emailAddress) => false;

        /// <summary>
        /// Observable.Empty completes as soon as it is subscribed to and never emits, so
        /// subscribers only see OnCompleted and never receive a list.
        /// </summary>
        public IObservable<ImmutableArray<PatientInformationLink>> GetObservableAllPatientInformationLinks()
            => Observable.Empty<ImmutableArray<PatientInformationLink>>();

        public IObservable<FeatureLimit> GetObservableFeatureLimits() => Observable.Empty<FeatureLimit>();

        /// <summary>
        /// Any search text, including null or empty, gives an empty result.
        /// </summary>
        public ImmutableArray<PatientInformationLink> GetResultsForSearch(string search) => ImmutableArray<PatientInformationLink>.Empty;

        public IObservable<MessagePatientState> GetObservableMessagePatientState(SessionKey sessionKey)
            => Observable.Empty<MessagePatientState>();

        public void UpdateQuickReplyFloreyDelay(
            SessionKey sessionKey,
            bool delayMessage,
            DateTime delayTime)
        {
            
        }

        /// <summary>
        /// Reports a likely failure for every mobile number, including an empty one. The task is
        /// already complete, so awaiting it continues straight away.
        /// </summary>
        public Task<SmsSuccessPredictionResponse> GetSmsSuccessPrediction(SessionKey sessionKey, string mobileNumber)
        {
            return Task.FromResult(new SmsSuccessPredictionResponse
            {
                IsMessageLikelyToFail = true,
            });
        }

        /// <summary>
        /// Send dates and schedules are discarded, so there is nothing for a later read to return.
        /// </summary>
        public void UpdateFloreySendDate(SessionKey sessionKey, DateTime? sendDate, SelectedSchedule selectedSchedule) { }

        public IObservable<ImmutableHashSet<FeatureName>> GetObservableNotifyFeaturesAvailable()
            => Observable.Empty<ImmutableHashSet<FeatureName>>();

        public IObservable<ImmutableArray<MessageTemplate>> GetObservableMessagePatientTemplates()
            => Observable.Empty<ImmutableArray<MessageTemplate>>();

        public void ApplyPatientMessageTemplate(
            SessionKey sessionKey,
            MessageTemplate pathwayTemplate,
            OutOfHoursDelayResult outOfHoursDelayResult)
        {
            
        }

        public void UpdateSingleMessageBody(SessionKey sessionKey, string messageId, string messageBody)
        {
            
        }

        public void UpdateSingleMessageSignoff(SessionKey sessionKey, string messageId, string messageSignoff)
        {
            
        }

        public void UpdateSingleMessageAllowPatientResponse(
            SessionKey sessionKey,
            string messageId,
            bool shouldAllowPatientResponse)
        {
            
        }

        /// <summary>
        /// Returns the same fixed string for any attachment without uploading it. Because nothing
        /// is recorded, GetSingleMessageAttachments still returns an empty set afterwards.
        /// </summary>
        public Task<WrappedResult<string>> UpdateSingleMessageUploadDocumentAsync(
            SessionKey sessionKey,
            string messageId,
            Attachment attachment)
        {
            return Task.FromResult(WrappedResult.Create("Some link"));
        }

        public void UpdateSingleMessageRemoveAttachment(SessionKey sessionKey, string messageId, Attachment attachment)
        {
            
        }

        /// <summary>
        /// Empty for every message id, whatever has been uploaded or removed.
        /// </summary>
        public MessageAttachments GetSingleMessageAttachments(SessionKey sessionKey, string messageId)
        {
            return MessageAttachments.Empty;
        }

        public void UpdateMessagesAssignee(SessionKey sessionKey, Assignee assignee)
        {
            
        }

        public void UpdateFloreyAssignee(SessionKey sessionKey, Assignee assignee)
        {
            
        }

        public void UpdatedSingleMessageNhsChoicesLink(SessionKey sessionKey, string messageId, PatientInformationLink selected)
        {
            
        }

        /// <summary>
        /// Each profanity check in this class returns false, whatever the message holds.
        /// </summary>
        public bool DoMessagesContainProfaneLanguage(SessionKey sessionKey) => false;

        public void UpdateSingleMessageSendDate(
            SessionKey sessionKey,
            string messageId,
            DateTime? sendDate,
            SelectedSchedule selectedSchedule)
        {
            
        }

        /// <summary>
        /// Adding and removing messages have no effect, because there is no message list here to
        /// change.
        /// </summary>
        public void AddMessage(SessionKey sessionKey)
        {
            
        }

        public void RemoveMessage(SessionKey sessionKey, string messageId)
        {
            
        }

        public void UpdateActiveWorkFlow(SessionKey sessionKey, ActiveWorkflow type)
        {
            
        }

        /// <summary>
        /// Succeeds without sending anything or reading its arguments. The Florey, video consult
        /// and self-book send methods below behave the same way.
        /// </summary>
        public Task<Result> SendMessages(
            SessionKey sessionKey,
            TicketIdentity ticketIdentity,
            Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket patientThreadTicket)
        {
            return Task.FromResult(Result.Succeed());
        }

        public IObservable<ImmutableArray<FloreyTemplate>> GetObservableFloreyTemplates()
            => Observable.Empty<ImmutableArray<FloreyTemplate>>();

        public void SelectFloreyTemplate(SessionKey sessionKey, FloreyTemplate floreyTemplate)
        {
            
        }

        public void UpdateFloreyTextMessageBody(SessionKey sessionKey, string text)
        {
            
        }

        public void UpdateFloreyTextMessageSignoff(SessionKey sessionKey, string messageSignoff)
        {
            
        }

        public bool DoesFloreyMessageContainProfaneLanguage(SessionKey sessionKey) => false;

        public void AddFloreyScheduleDate(SessionKey sessionKey)
        {
            
        }

        public void SetFloreyScheduleDates(SessionKey sessionKey, ImmutableArray<DateTime> scheduleDates)
        {
            
        }

        public Task<Result> SendFloreyMessage(
            SessionKey sessionKey,
            TicketIdentity ticketIdentity,
            Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket patientThreadTicket)
        {
            return Task.FromResult(Result.Succeed());
        }

        /// <summary>
        /// Returns null itself rather than a Task, so a caller that awaits the result must check
        /// for null first.
        /// </summary>
        public Task<string> TryGetFloreyPreviewUrl(SessionKey sessionKey, MessageTemplate template) => null;

        public void UpdateVideoConsultTextMessageBody(SessionKey sessionKey, string messageBody)
        {
            
        }

        public void UpdateVideoConsultTextMessageSignoff(SessionKey sessionKey, string messageBody)
        {
            
        }

        public bool DoesVideoConsultMessageContainProfaneLanguage(SessionKey sessionKey) => false;

        public void UpdateVideoConsultClinicianMobileNumber(SessionKey sessionKey, string clinicianMobileNumber)
        {
            
        }

        public void UpdateVideoConsultIsDesktopConsultation(SessionKey sessionKey, bool isDesktopConsultation)
        {
            
        }

        public void UpdateMessageDeliveryType(SessionKey sessionKey, PatientAdviceMessageDelivery messageDelivery)
        {
            
        }

        public Task<Result> SendVideoConsultMessage(SessionKey sessionKey, TicketIdentity ticketIdentity)
        {
            return Task.FromResult(Result.Succeed());
        }

        public void UpdateSelfBookTextMessageBody(SessionKey sessionKey, string messageBody)
        {

        }

        public void UpdateSelfBookTextMessageSignOff(SessionKey sessionKey, string messageSignOff)
        {

        }

        /// <summary>
        /// Accepts every self-book option, including null clinician lists and a zero availability
        /// period, and discards them all.
        /// </summary>
        public void ActivateSelfBook(
            SessionKey sessionKey,
            int linkExpiryInDays, 
            bool isTelephone,
            string slotType,
            bool? isSpecificClinicianEnabled,
            ImmutableArray<int>? clinicianGroupIds,
            ImmutableArray<ImmutableArray<string>>? clinicianNames,
            string targetOdsCode, 
            string targetOdsName, 
            TimeSpan availabilityPeriod)
        {
            
        }

        public void UpdateSinglePatientMessageFromSelfBook(SessionKey sessionKey)
        {

        }

        public bool DoesSelfBookMessageContainProfaneLanguage(SessionKey sessionKey) => false;

        public Task<Result> SendSelfBookMessage(
            SessionKey sessionKey,
            TicketIdentity ticketIdentity,
            Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket patientThreadTicket)
        {
            return Task.FromResult(Result.Succeed());
        }

        /// <summary>
        /// Returns no preview items for any template.
        /// </summary>
        public ImmutableArray<TemplatePreview> RenderTemplatePreview(SessionKey sessionKey, MessageTemplate messageTemplate) =>
            ImmutableArray<TemplatePreview>.Empty;

        /// <summary>
        /// Fixed summary text with an empty second value, the same for every session.
        /// </summary>
        public SummaryData GetSummaryText(SessionKey sessionKey)
        {
            return new SummaryData("Message sent", "");
        }

        /// <summary>
        /// Returns false paired with Altatec for every session.
        /// </summary>
        public (bool, PrincipalSystemType) GetPrincipalSystemInstanceChangeInfo(SessionKey sessionKey) => (false, PrincipalSystemType.Altatec);
        /// <summary>
        /// Returns true for every session, so code that checks for edits always takes the edited
        /// case.
        /// </summary>
        public bool HasMessageBeenEdited(SessionKey sessionKey) => true;
        public void UpdateIsSendInProgress(SessionKey sessionKey, bool IsSendInProgres)
        {
            
        }

        public void UpdateSaveToRecordOnSend(SessionKey sessionKey, bool saveToRecordOnSend)
        {
            
        }

        public void MarkDocumentUploadInProgress(SessionKey sessionKey, string messageId)
        {
            
        }

        public void MarkDocumentUploadFinished(SessionKey sessionKey, string messageId)
        {
            
        }

        /// <summary>
        /// Both badge queries return true and the matching dismiss methods do nothing, so the
        /// answers never change.
        /// </summary>
        public bool GetHasDismissedBadgeOnPatientContactDropdown() => true;

        public void DismissBadgeOnPatientContactDropdown()
        {
            
        }

        public bool GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint() => true;

        public void DismissBadgeOnPatientContactSolvelinEntryPoint()
        {
            
        }

        /// <summary>
        /// Ignored like the other schedule updates, so no send time is kept.
        /// </summary>
        public void UpdateSelfBookSchedule(
            SessionKey sessionKey,
            DateTime? sendTime,
            SelectedSchedule selectedSchedule)
        {
            
        }
    }
}
