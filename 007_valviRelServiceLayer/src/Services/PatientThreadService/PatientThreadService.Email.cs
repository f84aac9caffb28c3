using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services.WriteToRecord;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO.ClinicianMessaging;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.MedicalRecord;
using Directory = valviRel.Shared.DTO.ExternalEmail.Directory;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    /// <summary>
    /// The email side of the service: the current org's email model, its contacts, directories
    /// and notification counts, and the default text of a new email.
    /// </summary>
    public partial class PatientThreadService
    {
        private static readonly AnalyticsEmailTracker _externalEmailTracker = DesktopAnalytics.Tracker.Email();
        private static readonly AnalyticsEmailTracker _contactBrowserTracker = DesktopAnalytics.Tracker.ContactBrowser();

        /// <summary>
        /// Writes the conversation's emails not yet in the record (with their attachments when
        /// asked), and the reply when there is one, to the patient's record; then marks each of
        /// them written on the server. An unmatched patient, or an attachment that cannot be
        /// fetched, writes nothing.
        /// </summary>
        private async Task<Result> _WriteConversationToRecord(ExternalEmailSentResponse sentMessageResponse, PatientEmailConversation emailConversation,
            string emailAddress, string emailBody, ImmutableArray<string> attachmentNames, bool includeAttachments,
            ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes)
        {
            var patientIdentity = emailConversation.Patient?.PatientIdentity;
            if (patientIdentity.IsUnmatched())
            {
                return Result.Fail("Cannot write a conversation to record for an unmatched patient");
            }

            var unwritten = emailConversation.Emails.Where(x => x.HasWrittenToRecord != true).ToImmutableArray();
            var items = await _GenerateConsultationItemsForUnwrittenMessages(unwritten, emailAddress, emailBody, attachmentNames, additionalSnomedCodes);
            if (includeAttachments)
            {
                var attachments = await _GenerateConsultationItemsForAttachments(unwritten.SelectMany(x => x.Attachments));
                if (attachments == null) return Result.Fail("Could not fetch the conversation's attachments");
                items = items.AddRange(attachments.Value);
            }

            var result = await _systemCalls.TaskRun(() => _writeToRecordOrchestrator.WriteToRecord(patientIdentity, items, nameof(_WriteConversationToRecord)));
            var (attachmentCount, totalAttachmentSize, failedAttachmentCount) = PatientThreadWriteToRecordOrchestrator.GetAttachmentDetails(items);
            _patientThreadTracker.TrackWriteToRecord(result.Success, emailConversation.Id, "ClinicianMessage", attachmentCount,
                totalAttachmentSize, failedAttachmentCount, sentMessageResponse != null, emailConversation.EmailConversationId);
            if (!result.Success) return Result.Fail("Failed to write the conversation to record");

            var emailModel = _dataModel.GetEmailModelForCurrentOrg(nameof(_WriteConversationToRecord));
            if (emailModel != null)
            {
                foreach (var email in unwritten)
                {
                    await emailModel.UpdateWrittenToRecord(emailConversation.CaseReference, patientIdentity, (email.ServerId, email.EmailMessageType));
                }
                if (sentMessageResponse != null)
                {
                    await emailModel.UpdateWrittenToRecord(sentMessageResponse.CaseReference, patientIdentity, (sentMessageResponse.Id, EmailMessageType.Outgoing));
                }
            }
            return Result.Succeed();
        }
        /// <summary>
        /// Starting an email session fetches the contacts, subscribed directories and the email
        /// summary; there is nothing to end.
        /// </summary>
        public IDisposable BeginEmailSession()
        {
            TriggerUpdateContactList();
            TriggerSubscribedDirectoriesUpdate();
            _dataModel.GetEmailModelForCurrentOrg(nameof(BeginEmailSession))?.LoadSummary();
            return Disposable.Empty;
        }

        public void TriggerUpdateContactList() => _triggers.EmailContactFetch.SafeOnNext(Unit.Instance);

        public void TriggerSubscribedDirectoriesUpdate() => _triggers.EmailDirectoriesFetch.SafeOnNext(Unit.Instance);

        public IObservable<(bool, PatientThreadPatient)> GetObservablePatientState()
            => _dataModel.GetModelForCurrentOrg(false, nameof(GetObservablePatientState)) is { } model
                ? _GetObservableCurrentPatientAndCreatePatientThreadIfMissing(model)
                : Observable.Empty<(bool, PatientThreadPatient)>();

        public IObservable<ImmutableArray<EmailContact>> GetObservableAllExternalContacts()
            => _FromEmailModel(x => x.GetObservableContacts(), nameof(GetObservableAllExternalContacts));

        public IObservable<(ImmutableArray<Directory> subscribed, string full)> GetObservableSubscribedDirectories()
            => _FromEmailModel(x => x.GetObservableSubscribedDirectories(), nameof(GetObservableSubscribedDirectories));

        public IObservable<bool> GetObservableClinicianMessagingSummaryIsLoaded()
            => _FromEmailModel(x => x.GetObservableSummary().Select(s => s != null), nameof(GetObservableClinicianMessagingSummaryIsLoaded));

        /// <summary>
        /// The unread incoming messages and events across the org's email conversations.
        /// </summary>
        public IObservable<int> GetObservableClinicianMessagingNotificationCount()
            => _FromEmailModel(x => x.GetObservableSummary().WhereNotNull().Select(s => _UnreadCount(s.NotificationState)), nameof(GetObservableClinicianMessagingNotificationCount));

        /// <summary>
        /// One count for each email folder: all conversations, unassigned ones and the user's own.
        /// </summary>
        public IObservable<(string FolderName, int NotificationCount)> GetObservableClinicianMessagingFolderNotifications()
            => _FromEmailModel(x => x.GetObservableSummary().WhereNotNull().SelectMany(s => new[]
            {
                (FolderViewIds.All, _UnreadCount(s.NotificationState)),
                (FolderViewIds.Unassigned, _UnreadCount(s.UnassignedNotificationState)),
                (FolderViewIds.AssignedToYou, _UnreadCount(s.AssignedToUserNotificationState)),
            }), nameof(GetObservableClinicianMessagingFolderNotifications));

        public IObservable<UserGroupSummary> GetObservableClinicianMessagingToAssignUserGroup()
            => _FromEmailModel(x => x.GetObservableSummary().WhereNotNull().Select(_ => x.GetToAssignUserGroup()), nameof(GetObservableClinicianMessagingToAssignUserGroup));

        public UserGroupSummary GetClinicianMessagingToAssignUserGroup()
            => _dataModel.GetEmailModelForCurrentOrg(nameof(GetClinicianMessagingToAssignUserGroup))?.GetToAssignUserGroup();

        /// <summary>
        /// The org's users, as the people an email conversation can be assigned to.
        /// </summary>
        public IObservable<ImmutableArray<UserAssignee>> GetObservableUserAssignees()
            => GetObservableAllUsers().Select(users => users.ToImmutableArray(x => new UserAssignee(x.User)));

        /// <summary>
        /// No reply of the server carries auto replies, so none are known.
        /// </summary>
        public IObservable<ImmutableDictionary<string, EmailAutoReply>> GetObservableAutoReplies()
            => Observable.Return(ImmutableDictionary<string, EmailAutoReply>.Empty);

        /// <summary>
        /// The phone number and address of the patient open in the clinical system.
        /// </summary>
        public IObservable<PatientContactDetails> GetObservablePatientContactDetails()
            => _clinicalSystemProvider.GetObservablePatientDemographics(true)
                .Select(x => x?.Result?.Contact is { } contact
                    ? new PatientContactDetails(new[] { contact.MobileTelephone, contact.HomeTelephone, contact.WorkTelephone }.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p)), contact.Address)
                    : null);

        public OrganisationIdentity GetOrganisationIdentity() => _identityProvider.GetOrganisation();

        public string GetCurrentUserOrganisationName() => _identityProvider.GetOrganisation().Name;

        /// <summary>
        /// Names the patient the email is about: name, date of birth and NHS number.
        /// </summary>
        public string GetDefaultEmailHeader(PatientInfo patientInfo)
        {
            if (patientInfo == null) return string.Empty;
            var nhsNumber = patientInfo.PatientIdentity?.GetNhsNumber();
            return $"Patient: {patientInfo.FullName}\nDate of birth: {patientInfo.DateOfBirthData?.DateDisplay}"
                   + (string.IsNullOrEmpty(nhsNumber) ? string.Empty : $"\nNHS number: {nhsNumber}");
        }

        /// <summary>
        /// The signed-in user's name and organisation.
        /// </summary>
        public string GetDefaultEmailSignature()
            => $"Kind regards,\n{_identityProvider.GetUser().FullName}\n{_identityProvider.GetOrganisation().Name}";

        private static int _UnreadCount(NotificationState state)
            => state == null ? 0 : state.UnreadMessageIds.Length + state.UnreadEventIds.Length;

        private IObservable<T> _FromEmailModel<T>(Func<ClinicianMessaging.ClinicianMessagingService, IObservable<T>> fnGet, string caller)
            => _dataModel.GetEmailModelForCurrentOrg(caller) is { } model ? fnGet(model) : Observable.Empty<T>();
    }
}
