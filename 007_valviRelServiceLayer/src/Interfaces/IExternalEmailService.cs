/*
 * Declares the external email and clinician messaging contract. It covers an email session handle;
 * observable streams for patient state, notification counts, contacts, directories, assignees and
 * auto-replies; writing sent messages and conversations to the patient record; assigning
 * conversations and matching or unmatching patients; and contact management. Several values appear
 * both as an IObservable and as a synchronous getter, so callers can subscribe or read once. UI
 * flags such as opened Solvelin or opened directory come as Get and Set pairs. Longer calls return
 * a Task of Result, WrappedResult or ConflictResult.
 */
using valviRel.Shared.Attachments;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.DTO.ClinicianMessaging;
using MedicalCode = valviRel.Shared.MedicalRecord.MedicalCode;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IExternalEmailService
    {
        /// <summary>
        /// The caller owns the returned IDisposable and disposes it to end the session; a using
        /// block ties the session to a scope.
        /// </summary>
        IDisposable BeginEmailSession();

        IObservable<(bool, PatientThreadPatient)> GetObservablePatientState();
        IObservable<int> GetObservableClinicianMessagingNotificationCount();
        IObservable<UserGroupSummary> GetObservableClinicianMessagingToAssignUserGroup();
        UserGroupSummary GetClinicianMessagingToAssignUserGroup();
        IObservable<ImmutableArray<EmailContact>> GetObservableAllExternalContacts();
        /// <summary>
        /// Each emission pairs the subscribed directories with a separate string element named
        /// full.
        /// </summary>
        IObservable<(ImmutableArray<Shared.DTO.ExternalEmail.Directory> subscribed, string full)> GetObservableSubscribedDirectories();
        IObservable<ImmutableArray<UserAssignee>> GetObservableUserAssignees();
        IObservable<ImmutableDictionary<string, EmailAutoReply>> GetObservableAutoReplies();

        string GetDefaultEmailHeader(PatientInfo patientInfo);
        string GetDefaultEmailSignature();
        string GetCurrentUserOrganisationName();

        void TriggerUpdateContactList();
        void TriggerSubscribedDirectoriesUpdate();
      
        /// <summary>
        /// attachmentNames and additionalSnomedCodes are ImmutableArray values. Pass
        /// ImmutableArray&lt;T&gt;.Empty when none apply, because a default ImmutableArray throws
        /// when it is enumerated.
        /// </summary>
        Task<Result> WriteOutgoingMessageToRecord(
            ExternalEmailSentResponse sentMessageResponse,
            PatientIdentity patientIdentity,
            string emailAddress,
            string emailBody,
            ImmutableArray<string> attachmentNames,
            ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes);

        Task<Result> WriteConversationToRecord(PatientEmailConversation emailConversation, bool includeAttachments);
        /// <summary>
        /// Unlike WriteConversationToRecord, this variant also takes the sent reply response,
        /// address and body along with the conversation.
        /// </summary>
        Task<Result> WriteConversationWithReplyToRecord(
            ExternalEmailSentResponse sentMessageResponse,
            PatientEmailConversation emailConversation,
            string emailAddress,
            string emailBody,
            ImmutableArray<string> attachmentNames,
            bool includeAttachments,
            ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes);
        Task<Result> AssignConversationToUserAsync(PatientEmailConversation conversation, AssigneeBase assignee, string notes);
        Task<Result> MatchPatientToConversationAsync(PatientThreadPatient patient, PatientEmailConversation conversation);
        Task<Result> UnmatchPatientFromConversationAsync(PatientEmailConversation conversation);

        bool UserHasSentMessageBefore();
        bool GetUserHasClosedUnassignedBanner();
        void SetUserHasClosedUnassignedBanner();
        Task<WrappedResult<ExternalEmailUploadAttachmentResponse>> UploadAttachment(Attachment attachment, System.Threading.CancellationToken cancellationToken);
        IObservable<ImmutableArray<EmailContactService>> GetObservableAllServices();
        IObservable<ImmutableArray<EmailContactInstitution>> GetObservableAllInstitutions();
        Task UpdateGlobalContact(EmailContact contact);
        Task UpdateOrganisationContactData(EmailContact contact);
        Task<Result> HideContact(EmailContact contact);
        Task<WrappedResult<EmailContact>> GetContactByEmailAddress(string emailAddress);
        Task<WrappedResult<ContactSearchResults>> SearchContacts(string searchTerm, bool isContactBrowserOrigin, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// limit defaults to null and the token to default, so a call that passes only sortBy is
        /// valid.
        /// </summary>
        Task<WrappedResult<ContactSearchResults>> GetContacts(ContactSortDirection sortBy, int? limit = null, System.Threading.CancellationToken cancellationToken = default);
        Task<WrappedResult<EmailContactNdrDetails>> GetNdrDetails(string emailAddress);
        /// <summary>
        /// AddContact is the only contact call here that returns ConflictResult instead of
        /// WrappedResult.
        /// </summary>
        Task<ConflictResult<EmailContact>> AddContact(EmailContact contact);
        Task<WrappedResult<EmailContact>> UpdateContact(EmailContact contact);

        Task<WrappedResult<EmailContactMetadata>> GetContactMetadata(EmailContact contact);
        Task<WrappedResult<EmailContactDirectoryMetadata>> GetContactDirectoryMetadata(EmailContact contact);
        IObservable<bool> GetObservableClinicianMessagingSummaryIsLoaded();
        IObservable<(string FolderName, int NotificationCount)> GetObservableClinicianMessagingFolderNotifications();
        IObservable<Entities.ClinicianMessaging.PatientContactDetails> GetObservablePatientContactDetails();
        OrganisationIdentity GetOrganisationIdentity();
        IObservable<bool> GetObservableHasOpenedSolvelin();
        bool GetHasOpenedSolvelin();
        void SetHasOpenedSolvelin();
        IObservable<bool> GetObservableHasOpenedDirectory();
        bool GetHasOpenedDirectory();
        void SetHasOpenedDirectory();
        bool GetHasDismissedOrExpiredDirectoryWelcome();
        void SetHasDismissedDirectoryWelcome();
        /// <summary>
        /// Returns the messaging service from the ClinicianMessaging namespace, giving callers
        /// direct access beyond this interface.
        /// </summary>
        ClinicianMessaging.IClinicianMessagingService GetClinicianMessagingService();
        /// <summary>
        /// MedicalCode resolves through the file alias to the Shared.MedicalRecord type.
        /// </summary>
        MedicalCode GetMedicalCode(MedicalCodeIdentity medicalCodeIdentity);
    }
}
