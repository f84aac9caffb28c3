/*
 * Declares the patient thread service for tickets and notes. It reads the current user, patient,
 * approval status and labels. It exposes observables for context, hub status, unread summary,
 * notifications, users, groups, tickets, typing and active threads, and offers async actions that
 * change a ticket or write a note. Note drafts are loaded and saved by identity, and SMS sending
 * is reported through begin, failure and completion callbacks keyed by PatientKey.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Valvirel.Ticket.PublicDto;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IPatientThreadService
    {
        void Initialise();
        IDisposable BeginSession();
        bool AddingNotesWithTagsIsEnabled();
        bool CreatingTicketsFromNotesIsEnabled();
        PatientThreadUser GetCurrentUser();
        Task<PatientIdentity> GetCurrentSystemPatient(bool canUseCachedValue);
        Task<PatientThreadCurrentSelection> GetCurrentPatientSelection(bool canUseCachedValue);

        OrganisationUserApprovalStatus? GetCurrentOrganisationUserApprovalStatus();

        IObservable<PatientThreadContext> GetObservableContext();
        IObservable<PatientThreadHubConnectionStatus> GetObservablePatientThreadHubConnectionStatus();
        IObservable<PatientThreadUnreadSummary> GetObservablePatientThreadSummary();
        /// <summary>
        /// Returns a bool rather than throwing, so the caller learns whether the summary loaded
        /// within the timeout.
        /// </summary>
        Task<bool> TryWaitForSummaryLoadAsync(TimeSpan timeout);
        IObservable<PatientThreadNotification> GetObservableNotifications();
        IObservable<ImmutableArray<PatientThreadUserStatus>> GetObservableAllUsers();
        IObservable<ImmutableArray<PatientThreadUserGroup>> GetObservableAllUserGroups();
        IObservable<PatientThreadPatientTicket> GetObservableTicket(PatientTicketIdentity identity);
        /// <summary>
        /// callingContext is a plain string passed with the identity on each forced refresh.
        /// </summary>
        Task ForceRefreshThread(PatientTicketIdentity identity, string callingContext);
        IObservable<PatientKey> GetObservablePatientMatched(PatientTicketIdentity identity);
        IObservable<PatientThreadUser> GetObservableTyping(PatientTicketIdentity identity);
        IObservable<ActiveThread> GetObservableActiveThreads(TicketIdentity identity);
        Task<PatientThreadPatient> GetCreatePatientThreadPatient(PatientIdentity patientIdentity);
        Task<PatientThreadPatient> GetCreatePatientThreadPatientFromSearch(PatientIdentity patientIdentity);
        /// <summary>
        /// Drafts round-trip as ImmutableArray&lt;NoteSegment&gt;, and SaveDraft reports its
        /// outcome as a bool.
        /// </summary>
        ImmutableArray<NoteSegment> LoadDraft(PatientTicketIdentity identity);
        bool SaveDraft(PatientTicketIdentity identity, ImmutableArray<NoteSegment> segments);
        Task<TicketIdentity> AddNote(PatientTicketIdentity identity, ImmutableArray<NoteSegment> segments);

        void SendTyping(PatientTicketIdentity identity);
        void SendThreadActive(PatientTicketIdentity identity);

        Task<PatientThreadServiceResult> MarkAsRead(PatientTicketIdentity identity);

        Task<PatientThreadServiceResult> ChangeTicketAssignee(PatientTicketIdentity identity, TicketAssignee assignee);
        /// <summary>
        /// The caller supplies fnTrackButtonClick, which receives a PatientThreadTicket; the
        /// implementation decides when to invoke it.
        /// </summary>
        Task<PatientThreadServiceResult> ChangeTicketDoneState(PatientTicketIdentity identity, Action<PatientThreadTicket> fnTrackButtonClick);
        Task<PatientThreadServiceResult> ChangeTicketUrgentState(PatientTicketIdentity identity);
        Task<PatientThreadServiceResult> MatchPatient(PatientTicketIdentity identity, PatientIdentity patient);
        Task<PatientThreadServiceResult> UnmatchPatientFromTicket(PatientTicketIdentity identity);
        /// <summary>
        /// WriteNoteToRecord and SoftDeleteAttachment report their outcome as a bool, unlike the
        /// ticket changes above, which return PatientThreadServiceResult.
        /// </summary>
        Task<bool> WriteNoteToRecord(PatientTicketIdentity identity, string uniqueId, bool createAttachments);
        Task<bool> SoftDeleteAttachment(PatientTicketIdentity identity, PatientThreadItem item, string attachmentId, string reason);
        Task<PatientThreadServiceResult> AddTicketLabel(PatientTicketIdentity identity, string labelCode, string otherDescription);
        string GetEmrRole();
        
        ImmutableArray<Label> GetCurrentOrganisationLabels();

        bool IsOutcomeRecordingEnabled();

        /// <summary>
        /// BeginSmsForPatient yields a PatientSessionKey for a PatientKey, and FinishSmsForPatient
        /// takes keepDrafts to choose whether drafts stay.
        /// </summary>
        Task<PatientSessionKey> BeginSmsForPatient(PatientKey patientKey);
        bool HasDraftSms(PatientIdentity patientIdentity);
        void FinishSmsForPatient(PatientKey patientKey, bool keepDrafts);

        void OnBeginSendSms(PatientKey patientKey);

        void OnFailedSendSms(PatientKey patientKey);

        /// <summary>
        /// performWriteToRecord defaults to true, and the call maps a PatientKey and TicketIdentity
        /// to a PatientTicketIdentity.
        /// </summary>
        PatientTicketIdentity OnCompleteSendSms(PatientKey patientKey, TicketIdentity ticketIdentity, bool performWriteToRecord = true);

        /// <summary>
        /// Behaviour change state is observed per patient, while the template getter takes no
        /// patient argument.
        /// </summary>
        IObservable<BehaviourChangeState> GetObservableBehaviourChangeState(PatientKey patientKey);
        MessageTemplate GetBehaviourChangeMessageTemplate();
    }
}
