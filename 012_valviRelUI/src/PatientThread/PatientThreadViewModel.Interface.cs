/*
 * Declares the contract of a single patient thread view: patient identity and details, match
 * state, ticket actions such as done, urgent and assignment, the team and patient messaging panes,
 * internal notes, SMS limit warnings and a template browser. Three delegates accompany it: a
 * factory that builds a MessagePatientViewModel for a patient session and ticket, a callback run
 * after thread updates, and an asynchronous confirmation for deleting attachments. The interface
 * inherits the item and outcome-label members of IPatientThreadItemsViewModel and is IDisposable.
 */
using valviRel.Desktop.Shared.Methods;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared;
using valviRel.Shared.Patient;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using Valvirel.Desktop.Shared.Services.Remote;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// Besides the key and ticket, the factory receives a builder for SelectAssigneeViewModel. The
    /// builder takes an observable of Assignee, a callback for the chosen Assignee, a
    /// PatientThreadViewModel.AssigneeType and a string. The factory also receives callbacks for
    /// SMS tracking and for opening and closing the template browser.
    /// </summary>
    public delegate MessagePatientViewModel MessagePatientViewModelFactory(
        PatientSessionKey key,
        PatientThreadTicket ticket,
        Func<
            IObservable<Assignee>,
            Action<Assignee>,
            PatientThreadViewModel.AssigneeType,
            string,
            SelectAssigneeViewModel
        > createSelectAssigneeViewModel,
        Action trackSmsSent,
        Action<IMessageTemplateSelectorComposeViewModel> fnOpenTemplateBrowser,
        Action fnCloseTemplateBrowser
    );

    /// <summary>
    /// Takes a flag for a refresh after the current user's own send, and the unread items as an
    /// immutable array.
    /// </summary>
    public delegate void PostUpdateAction(bool isCurrentUserJustSentMessageRefresh, ImmutableArray<ThreadItemViewModel> unreadItems);

    /// <summary>
    /// An asynchronous yes/no prompt. The argument says whether the attachment was written to the
    /// record, and the Task&lt;bool&gt; result is the answer.
    /// </summary>
    public delegate Task<bool> RequestDeleteAttachmentConfirmation(bool hasWrittenToRecord);

    public interface IPatientThreadViewModel : IPatientThreadItemsViewModel, IDisposable
    {
        PatientTicketIdentity Identity { get; }
        PatientIdentity PatientIdentity { get; }

        PatientDetailsViewModel PatientDetails { get; }

        bool HasUnconfirmedMatch { get; }

        PatientDetailsViewModel UnconfirmedMatchPatientDetails { get; }

        bool IsUnmatched { get; }

        bool IsUnmatchedAndNoMatchCandidateSelected { get; }

        bool MobileNumberIsNotVerified { get; }

        ICommand PatientIdentityVerificationHelpCommand { get; }

        bool IsBehaviourChangePillVisible { get; }

        string BehaviourChangePillDisplay { get; }

        ICommand ClickBehaviourChangePill { get; }

        bool IsUserUnapproved { get; }

        ICommand UnapprovedHelpCommand { get; }
        string ThreadSelectDisplay { get; }

        ButtonSpinnerViewModel OpenInPrincipalSystem { get; }

        ButtonSpinnerViewModel UnmatchPatientFromTicketButton { get; }

        ICommand MatchPatientCommand { get; }

        string PatientThreadDetailHeader { get; }

        bool ShowGetMoreNotes { get; }

        ICommand GetMoreNotes { get; }

        bool ShowNoNotesWatermark { get; }

        bool AreItemsLoading { get; }

        /// <summary>
        /// CurrentTextForInternalNotes, SendInternalNote, MessagePatientViewModel,
        /// IsReplyToPatientButtonClicked and InteractionsPaneButtons match
        /// IPatientThreadActionsViewModel by name and type, though this interface does not extend
        /// it.
        /// </summary>
        TaggingViewModel CurrentTextForInternalNotes { get; }

        ButtonSpinnerViewModel SendInternalNote { get; }

        ButtonSpinnerViewModel ChangeDone { get; }
        ButtonSpinnerViewModel ConfirmMatchPatient { get; }

        bool IsDone { get; }
        bool IsUrgent { get; }

        ButtonSpinnerViewModel MarkUrgentButton { get; }

        string ConversationTypingText { get; }

        bool EnableTicketActionsInCurrentView { get; }

        bool CanUseTeamMessaging { get; }
        bool AddNoteToggledOpen { get; }

        bool TicketExists { get; }
        bool CanChangeAssignment { get; }

        MessagePatient.IMessagePatientViewModel MessagePatientViewModel { get; }

        ICommand OpenTicketHistory { get; }
        string TeamMessagesHeight { get; }
        string PatientMessagesHeight { get; }
        bool ShowMessagePatientViewModel { get; }
        Thickness PatientDemographicsBorderThickness { get; }
        bool ShowHeaderButtons { get; }
        bool ShowTicketHistoryItems { get; }
        bool ShowViewSwitcherPatientMessagingOpen { get; }

        /// <summary>
        /// Only OpenPatientMessaging returns a Task that can be awaited; OpenTeamMessaging and
        /// CloseMessagePatient are synchronous.
        /// </summary>
        Task OpenPatientMessaging();
        void OpenTeamMessaging();
        void CloseMessagePatient(SummaryData summaryData, bool isLoading);

        ImmutableArray<ButtonWithHighlightViewModel> InteractionsPaneButtons { get; }

        bool ShowPharmacyTrialButton { get; }

        bool IsReplyToPatientButtonClicked { get; }
        DrawingImage SmsLimitsWarningPadlock { get; }
        ICommand OpenLimitsWarningSupportInBrowser { get; }
        string SmsLimitsWarningHeaderText { get; }
        /// <summary>
        /// The factory's fnOpenTemplateBrowser callback takes this same
        /// IMessageTemplateSelectorComposeViewModel type.
        /// </summary>
        IMessageTemplateSelectorComposeViewModel TemplateBrowser { get; }
        bool IsTemplateBrowserOpen { get; }
    }
}
