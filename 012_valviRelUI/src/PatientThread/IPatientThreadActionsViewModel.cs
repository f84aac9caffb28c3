/*
 * Declares the action area of a patient thread: spinner buttons for assigning and sending an
 * internal note, the note's tagging text, the message-patient view model, flags for the reply,
 * note and assign buttons, and the interaction pane buttons.
 */
using valviRel.Shared;
using valviRel.UI.Shared;
using System.Collections.Immutable;
using System.Windows;

namespace valviRel.UI.PatientThread
{
    public interface IPatientThreadActionsViewModel
    {
        ButtonSpinnerViewModel AssignConversation { get; }

        /// <summary>
        /// ConversationPaneAssignText is the only member with a setter.
        /// </summary>
        string ConversationPaneAssignText { get; set; }
        ButtonSpinnerViewModel SendInternalNote { get; }

        TaggingViewModel CurrentTextForInternalNotes { get; }

        MessagePatient.IMessagePatientViewModel MessagePatientViewModel { get; }

        bool HasMessagePatientViewModelLoaded { get; }

        bool IsReplyToPatientButtonClicked { get; }
        bool IsAddNoteButtonClicked { get; }
        bool IsAssignButtonClicked { get; }
        ImmutableArray<ButtonWithHighlightViewModel> InteractionsPaneButtons { get; }

        Thickness ConversationPaneButtonsMargin { get; }
	}
}
