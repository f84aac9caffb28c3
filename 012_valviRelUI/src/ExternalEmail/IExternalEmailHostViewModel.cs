using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.ExternalEmail.ConversationList;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using valviRel.UI.Shared.PatientMatching;
using ReactiveUI;

namespace valviRel.UI.ExternalEmail;

/// <summary>
/// Contract for the whole clinician email screen: folders on the left, the selected topic or
/// compose pane on the right.
/// </summary>
public interface IExternalEmailHostViewModel
{
    // Left-handside pane
    ImmutableArray<EmailFolderViewModel> LeftPaneFolders { get; }

    ButtonViewModel ComposeButton { get; }

    /// <summary>
    /// Kept apart from ComposeButton so the view can disable it without rebuilding the button.
    /// </summary>
    bool IsComposeButtonEnabled { get; }

    IButtonBarViewModel SubfolderBar { get; }

    PatientDetailsViewModel PatientDetails { get; }

    // Main content/right-hand side pane
    ExternalEmailTopicViewModel SelectedTopic { get; }

    ExternalEmailComposeViewModel ComposeViewModel { get; }

    ExternalEmailSentConfirmationViewModel SentConfirmation { get; }

    AssignedConfirmationViewModel AssignedConfirmation { get; }

    UseCasesViewModel UseCasesViewModel { get; }

    // Rules off the entire UI screen. If this is false, everything is greyed out/screen is non-functional
    bool IsEnabled { get; }

    bool IsLoading { get; }

    string EmptyRightPaneText { get; }

    string ClinicalSystem { get; }

    /// <summary>
    /// Chooses which right-hand content is shown; its values are defined on the concrete host view
    /// model.
    /// </summary>
    ExternalEmailHostViewModel.RhsDisplay CurrentRhsDisplay { get; }

    /// <summary>
    /// Settable so the host can swap in a new matching view model.
    /// </summary>
    PatientMatchingViewModel PatientMatching { get; set; }

    // Pass-through to ConversationList - 'Inbox' title is a bit hacky - request some more generality from ConversationList!
    EmailFolderViewModel SelectedInbox { get; set; }

    // Pass-through - show in title bar of ExternalEmailDialog
    string Subject { get; }

    // Determines if we pass the patient id to ConversationList. Goes in AND with filtered search term
    bool IsFilteredToCurrentPatient { get; set; }

    /// <summary>
    /// Patient from the clinical system, used when filtering to the current patient.
    /// </summary>
    PatientThreadPatient SystemPatient { get; set; }

    // Misc
    bool ExcludeRead { get; set; }

    ConversationListViewModel ConversationList { get; }

    /* Wrap here because it's the only VM with a handle to the active workflow.
     * Little more indirectness than I'd want, but requires the more work to push sideways
     */
    System.Uri SolveLinUnassignedArticleUri { get; }

    /// <summary>
    /// True while GetConversationCommand is running.
    /// </summary>
    bool LoadingConversation { get; set; }

    /// <summary>
    /// Set when fetching a conversation fails, so the view can show an error instead of the thread.
    /// </summary>
    bool LoadConversationFailed { get; set; }

    /// <summary>
    /// Takes a conversation id and gives back the conversation result.
    /// </summary>
    ReactiveCommand<string, GetConversationResult> GetConversationCommand { get; }

    /// <summary>
    /// The read-only flags and ReadOnlyBannerHeight together control the banner layout.
    /// </summary>
    bool ShowReadOnlyBanner { get; }
    bool ShowReadOnlyText { get; }
    bool ShowReadAndReplyOnlyText { get; }
    /// <summary>
    /// Height in device-independent pixels, so the view can reserve space for the banner.
    /// </summary>
    int ReadOnlyBannerHeight { get; }

    bool IsComposeButtonHidden { get; }
}
