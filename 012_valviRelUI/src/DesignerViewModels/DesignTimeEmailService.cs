/*
 * Implements IExternalEmailService for design-time view models; TemplateSelectionMockViewModel
 * receives a new instance in its constructor. Only GetObservableAllServices and
 * GetObservableAllInstitutions return data, each a one-element list. Every other member throws
 * NotImplementedException as soon as it is called. A view model built on this service therefore
 * stays usable in the designer only while it calls just those two lookups. The class holds no
 * fields, so separate instances behave the same and share no state.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.DTO.ClinicianMessaging;
using MedicalCode = valviRel.Shared.MedicalRecord.MedicalCode;

namespace valviRel.UI.DesignerViewModels
{
    internal class DesignTimeEmailService : IExternalEmailService
    {
        /// <summary>
        /// Throws before any IDisposable exists. A caller that wraps this call in a using statement
        /// fails at the using line and never enters the block.
        /// </summary>
        public IDisposable BeginEmailSession()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The exception comes from the call itself, not from a subscription. No observable is
        /// created, so a Subscribe chain built on this method fails where the method is invoked.
        /// </summary>
        public IObservable<(bool, PatientThreadPatient)> GetObservablePatientState()
        {
            throw new NotImplementedException();
        }

        public IObservable<int> GetObservableClinicianMessagingNotificationCount()
        {
            throw new NotImplementedException();
        }

        public IObservable<UserGroupSummary> GetObservableClinicianMessagingToAssignUserGroup()
        {
            throw new NotImplementedException();
        }

        public IObservable<ImmutableArray<EmailContact>> GetObservableAllExternalContacts()
        {
            throw new NotImplementedException();
        }

        public IObservable<(ImmutableArray<Directory> subscribed, string full)> GetObservableSubscribedDirectories()
        {
            throw new NotImplementedException();
        }

        public IObservable<ImmutableArray<UserAssignee>> GetObservableUserAssignees()
        {
            throw new NotImplementedException();
        }

        public IObservable<ImmutableDictionary<string, EmailAutoReply>> GetObservableAutoReplies()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws whatever PatientInfo is passed, null included; the argument is never read.
        /// </summary>
        public string GetDefaultEmailHeader(PatientInfo patientInfo)
        {
            throw new NotImplementedException();
        }

        public string GetDefaultEmailSignature()
        {
            throw new NotImplementedException();
        }

        public string GetCurrentUserOrganisationName()
        {
            throw new NotImplementedException();
        }

        public void TriggerUpdateContactList()
        {
            throw new NotImplementedException();
        }

        public void TriggerSubscribedDirectoriesUpdate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This method is not async, so the NotImplementedException reaches the caller
        /// synchronously instead of being stored in a returned Task. An await on the result never
        /// runs because no Task is produced.
        /// </summary>
        public Task<Result> WriteOutgoingMessageToRecord(ExternalEmailSentResponse sentMessageResponse, PatientIdentity patientIdentity, string emailAddress, string emailBody, ImmutableArray<string> attachmentNames, ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes)
        {
            throw new NotImplementedException();
        }

        public Task<Result> ArchiveEmailConversationAsync(PatientEmailConversation conversation)
        {
            throw new NotImplementedException();
        }

        public Task<Result> UnarchiveEmailConversationAsync(PatientEmailConversation conversation)
        {
            throw new NotImplementedException();
        }

        public Task<Result> AssignConversationToUserAsync(PatientEmailConversation conversation, AssigneeBase assignee, string notes)
        {
            throw new NotImplementedException();
        }

        public Task<Result> MatchPatientToConversationAsync(PatientThreadPatient patient, PatientEmailConversation conversation)
        {
            throw new NotImplementedException();
        }

        public Task<Result> UnmatchPatientFromConversationAsync(PatientEmailConversation conversation)
        {
            throw new NotImplementedException();
        }

        public Task<Result> WriteConversationToRecord(PatientEmailConversation emailConversation, bool includeAttachments)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws synchronously, the same way WriteOutgoingMessageToRecord does. None of the seven
        /// parameters is inspected, so default ImmutableArray values or a null conversation do not
        /// change the outcome.
        /// </summary>
        public Task<Result> WriteConversationWithReplyToRecord(ExternalEmailSentResponse sentMessageResponse,
            PatientEmailConversation emailConversation, string emailAddress, string emailBody, ImmutableArray<string> attachmentNames,
            bool includeIncomingAttachments,
            ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes)
        {
            throw new NotImplementedException();
        }

        public bool UserHasSentMessageBefore()
        {
            throw new NotImplementedException();
        }

        public bool GetUserHasClosedUnassignedBanner()
        {
            throw new NotImplementedException();
        }

        public void SetUserHasClosedUnassignedBanner()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The CancellationToken is never observed. The call throws before any cancellation check,
        /// so a token cancelled beforehand gives the same exception.
        /// </summary>
        public Task<WrappedResult<ExternalEmailUploadAttachmentResponse>> UploadAttachment(Attachment attachment, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Observable.Return emits this single service and then completes. With no scheduler
        /// passed, Rx delivers it on the subscribing thread during Subscribe. Each call builds a
        /// new array holding an EmailContactService with id 1. EmailContactMock uses the same id
        /// and name, so a designer that pairs the two sees a matching service.
        /// </summary>
        public IObservable<ImmutableArray<EmailContactService>> GetObservableAllServices()
        {
            return Observable.Return(ImmutableArray.Create(new EmailContactService(1, "Haematology")));
        }

        /// <summary>
        /// Follows the same pattern as GetObservableAllServices: one institution with id 1, the
        /// same id and name EmailContactMock uses, emitted once before completion. Every subscriber
        /// to one returned observable receives the same array instance.
        /// </summary>
        public IObservable<ImmutableArray<EmailContactInstitution>> GetObservableAllInstitutions()
        {
            return Observable.Return(ImmutableArray.Create(new EmailContactInstitution(1, "St Jude's Hospital, Manchester")));
        }

        public Task UpdateOrganisationContactData(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public Task UpdateGlobalContact(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public Task<Result> HideContact(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public Task<WrappedResult<EmailContact>> GetContactByEmailAddress(string emailAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// As a default, new CancellationToken() equals CancellationToken.None, a token that can
        /// never be cancelled. Limit defaults to null. Neither value is read before the throw.
        /// </summary>
        public Task<WrappedResult<ContactSearchResults>> GetContacts(ContactSortDirection sortBy, int? limit = null, CancellationToken cancellationToken = new CancellationToken())
        {
            throw new NotImplementedException();
        }

        public Task<WrappedResult<ContactSearchResults>> SearchContacts(string searchTerm, bool isContactBrowserOrigin, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task<WrappedResult<EmailContactNdrDetails>> GetNdrDetails(string emailAddress)
        {
            throw new NotImplementedException();
        }

        public Task<ConflictResult<EmailContact>> AddContact(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public Task<WrappedResult<EmailContact>> UpdateContact(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public Task<WrappedResult<EmailContactMetadata>> GetContactMetadata(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public Task<WrappedResult<EmailContactDirectoryMetadata>> GetContactDirectoryMetadata(EmailContact contact)
        {
            throw new NotImplementedException();
        }

        public IObservable<bool> GetObservableClinicianMessagingSummaryIsLoaded()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tuple names FolderName and NotificationCount exist only in the signature; no pair is
        /// ever emitted, because the call throws.
        /// </summary>
        public IObservable<(string FolderName, int NotificationCount)> GetObservableClinicianMessagingFolderNotifications()
        {
            throw new NotImplementedException();
        }

        public IObservable<PatientContactDetails> GetObservablePatientContactDetails()
        {
            throw new NotImplementedException();
        }

        public OrganisationIdentity GetOrganisationIdentity()
        {
            throw new NotImplementedException();
        }

        public UserGroupSummary GetClinicianMessagingToAssignUserGroup()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All five Solvelin flag members, from here through SetHasDismissedSolvelinWelcome, throw.
        /// Neither the getters nor the setters keep any flag state in this class.
        /// </summary>
        public IObservable<bool> GetObservableHasOpenedSolvelin()
        {
            throw new NotImplementedException();
        }

        public bool GetHasOpenedSolvelin()
        {
            throw new NotImplementedException();
        }

        public void SetHasOpenedSolvelin()
        {
            throw new NotImplementedException();
        }

        public bool GetHasDismissedOrExpiredSolvelinWelcome()
        {
            throw new NotImplementedException();
        }

        public void SetHasDismissedSolvelinWelcome()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All five directory flag members, from here through SetHasDismissedDirectoryWelcome,
        /// throw as well. A set followed by a get therefore never round-trips a value.
        /// </summary>
        public IObservable<bool> GetObservableHasOpenedDirectory()
        {
            throw new NotImplementedException();
        }

        public bool GetHasOpenedDirectory()
        {
            throw new NotImplementedException();
        }

        public void SetHasOpenedDirectory()
        {
            throw new NotImplementedException();
        }

        public bool GetHasDismissedOrExpiredDirectoryWelcome()
        {
            throw new NotImplementedException();
        }

        public void SetHasDismissedDirectoryWelcome()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws instead of handing out an IClinicianMessagingService. Code that reaches clinician
        /// messaging through this service cannot obtain one at design time.
        /// </summary>
        public IClinicianMessagingService GetClinicianMessagingService()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The return type resolves through the using alias to
        /// valviRel.Shared.MedicalRecord.MedicalCode. The call throws for every identity.
        /// </summary>
        public MedicalCode GetMedicalCode(MedicalCodeIdentity medicalCodeIdentity)
        {
            throw new NotImplementedException();
        }
    }
}
