/*
 * Declares the patient messaging contract, where most operations are keyed by a SessionKey.
 * Callers observe the state through GetObservableMessagePatientState and change it with small
 * Update, Add, Remove and Apply calls. They then send with SendMessages, SendFloreyMessage,
 * SendVideoConsultMessage or SendSelfBookMessage. Single messages addressed by messageId, Florey
 * questionnaires, video consults and self-booking each have their own update methods and their own
 * ContainProfaneLanguage check. Template lists, patient information links, feature availability
 * and limits come as observable streams.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Shared.Attachments;
using valviRel.Shared.Constants;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.MessengerService;
using Valvirel.PatientMessaging.PublicDto;
using SessionKey = valviRel.Domain.SessionKey;
using MessageTemplate = valviRel.ServiceLayer.Entities.MessageTemplate;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IMessagePatientService
    {
        IObservable<ImmutableHashSet<FeatureName>> GetObservableNotifyFeaturesAvailable();
        IObservable<FeatureLimit> GetObservableFeatureLimits();
        /// <summary>
        /// This method returns a bool, as do UpdateMobileNumber and UpdateEmailAddress, while the
        /// other update methods return void.
        /// </summary>
        bool UpdatePatientAdviceDetails(SessionKey sessionKey, string name, string mobileNumber, string emailAddress);
        bool UpdateMobileNumber(SessionKey sessionKey, string mobileNumber);
        bool UpdateEmailAddress(SessionKey sessionKey, string emailAddress);
        void UpdateMessageDeliveryType(SessionKey sessionKey, PatientAdviceMessageDelivery messageDelivery);
        IObservable<ImmutableArray<PatientInformationLink>> GetObservableAllPatientInformationLinks();
        ImmutableArray<PatientInformationLink> GetResultsForSearch(string search);
        IObservable<MessagePatientState> GetObservableMessagePatientState(SessionKey sessionKey);
        IObservable<ImmutableArray<MessageTemplate>> GetObservableMessagePatientTemplates();
        void ApplyPatientMessageTemplate(
            SessionKey sessionKey,
            MessageTemplate messageTemplate,
            OutOfHoursDelayResult outOfHoursDelayResult);
        /// <summary>
        /// messageBody and messageSignoff are nullable here, whereas the Florey, video consult and
        /// self-book body and sign-off setters take non-nullable strings.
        /// </summary>
        void UpdateSingleMessageBody(SessionKey sessionKey, string messageId, string? messageBody);
        void UpdateSingleMessageSignoff(SessionKey sessionKey, string messageId, string? messageSignoff);
        void UpdateSingleMessageAllowPatientResponse(SessionKey sessionKey, string messageId, bool shouldAllowPatientResponse);
        /// <summary>
        /// This is the only asynchronous per-message update, and it returns a
        /// WrappedResult&lt;string&gt;. MarkDocumentUploadInProgress and MarkDocumentUploadFinished
        /// take the same session and messageId.
        /// </summary>
        Task<WrappedResult<string>> UpdateSingleMessageUploadDocumentAsync(SessionKey sessionKey, string messageId, Attachment attachment);
        void UpdateSingleMessageRemoveAttachment(SessionKey sessionKey, string messageId, Attachment attachment);
        void UpdateMessagesAssignee(SessionKey sessionKey, Assignee assignee);
        void UpdatedSingleMessageNhsChoicesLink(
            SessionKey sessionKey,
            string messageId,
            PatientInformationLink selected);
        bool DoMessagesContainProfaneLanguage(SessionKey sessionKey);
        /// <summary>
        /// Scheduling takes an optional DateTime plus a SelectedSchedule. UpdateFloreySendDate and
        /// UpdateSelfBookSchedule use the same shape.
        /// </summary>
        void UpdateSingleMessageSendDate(SessionKey sessionKey, string messageId, DateTime? sendDate, SelectedSchedule selectedSchedule);
        void AddMessage(SessionKey sessionKey);
        void RemoveMessage(SessionKey sessionKey, string messageId);
        void UpdateActiveWorkFlow(SessionKey sessionKey, ActiveWorkflow type);
        void UpdateIsSendInProgress(SessionKey sessionKey, bool IsSendInProgres);
        /// <summary>
        /// SendMessages requires a non-nullable PatientThreadTicket, the Florey and self-book sends
        /// accept null, and SendVideoConsultMessage takes neither a ticket nor an AppOrigin.
        /// </summary>
        Task<Result> SendMessages(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket patientThreadTicket);
        Task<SmsSuccessPredictionResponse> GetSmsSuccessPrediction(SessionKey sessionKey, string mobileNumber);
        void UpdateFloreySendDate(SessionKey sessionKey, DateTime? sendDate, SelectedSchedule selectedSchedule);
        IObservable<ImmutableArray<FloreyTemplate>> GetObservableFloreyTemplates();
        void SelectFloreyTemplate(SessionKey sessionKey, FloreyTemplate floreyTemplate);
        void UpdateFloreyTextMessageBody(SessionKey sessionKey, string messageBody);
        void UpdateFloreyTextMessageSignoff(SessionKey sessionKey, string messageSignoff);
        bool DoesFloreyMessageContainProfaneLanguage(SessionKey sessionKey);
        void AddFloreyScheduleDate(SessionKey sessionKey);
        void UpdateFloreyAssignee(SessionKey sessionKey, Assignee assignee);
        /// <summary>
        /// This method sets the full list of dates from an ImmutableArray, whereas
        /// AddFloreyScheduleDate takes no date argument.
        /// </summary>
        void SetFloreyScheduleDates(SessionKey sessionKey, ImmutableArray<DateTime> scheduleDates);
        Task<Result> SendFloreyMessage(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket? patientThreadTicket);

        /// <summary>
        /// The nullable string inside the Task means callers must handle a null URL.
        /// </summary>
        Task<string?> TryGetFloreyPreviewUrl(SessionKey sessionKey, MessageTemplate template);

        void UpdateVideoConsultTextMessageBody(SessionKey sessionKey, string messageBody);
        void UpdateVideoConsultTextMessageSignoff(SessionKey sessionKey, string messageSignoff);
        bool DoesVideoConsultMessageContainProfaneLanguage(SessionKey sessionKey);
        void UpdateVideoConsultClinicianMobileNumber(SessionKey sessionKey, string clinicianMobileNumber);
        void UpdateVideoConsultIsDesktopConsultation(SessionKey sessionKey, bool isDesktopConsultation);
        Task<Result> SendVideoConsultMessage(SessionKey sessionKey, TicketIdentity ticketIdentity);
        void UpdateSelfBookTextMessageBody(SessionKey sessionKey, string messageBody);
        void UpdateSelfBookTextMessageSignOff(SessionKey sessionKey, string messageSignOff);
        void UpdateSelfBookSchedule(SessionKey sessionKey, DateTime? sendTime, SelectedSchedule selectedSchedule);
        /// <summary>
        /// clinicianGroupIds and clinicianNames are both nullable, and clinicianNames is nested as
        /// an array of string arrays. Link expiry is a whole number of days, while
        /// availabilityPeriod is a TimeSpan.
        /// </summary>
        void ActivateSelfBook(
            SessionKey sessionKey,
            int linkExpiryInDays,
            bool isTelephone,
            string slotType,
            bool? isSpecificClinicianPatientExperienceEnabled,
            ImmutableArray<int>? clinicianGroupIds,
            ImmutableArray<ImmutableArray<string>>? clinicianNames,
            string targetOdsCode,
            string targetOdsName,
            TimeSpan availabilityPeriod);
        void UpdateSinglePatientMessageFromSelfBook(SessionKey sessionKey);
        bool DoesSelfBookMessageContainProfaneLanguage(SessionKey sessionKey);
        Task<Result> SendSelfBookMessage(SessionKey sessionKey, TicketIdentity ticketIdentity, AnalyticPropertyValue.AppOrigin appOrigin, PatientThreadTicket? patientThreadTicket);

        /// <summary>
        /// Returns an immutable array of TemplatePreview for one template in the given session.
        /// </summary>
        ImmutableArray<TemplatePreview> RenderTemplatePreview(SessionKey sessionKey, MessageTemplate messageTemplate);

        SummaryData GetSummaryText(SessionKey sessionKey);
        (bool, PrincipalSystemType) GetPrincipalSystemInstanceChangeInfo(SessionKey sessionKey);
        bool HasMessageBeenEdited(SessionKey sessionKey);
        void UpdateSaveToRecordOnSend(SessionKey sessionKey, bool saveToRecordOnSend);
        void MarkDocumentUploadInProgress (SessionKey sessionKey , string messageId );
        void MarkDocumentUploadFinished(SessionKey sessionKey, string messageId);
        /// <summary>
        /// These session-free badge methods mirror the same-named flags declared on
        /// ILocalPersistence.
        /// </summary>
        bool GetHasDismissedBadgeOnPatientContactDropdown();
        void DismissBadgeOnPatientContactDropdown();
        bool GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint();
        void DismissBadgeOnPatientContactSolvelinEntryPoint();
    }
}
