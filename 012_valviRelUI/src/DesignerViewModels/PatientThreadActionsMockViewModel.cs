/*
 * Supplies design-time data for the patient thread actions pane from a single fixed state.
 * _ToggleViewState always returns ReplyToPatient, and that one value sets both the four "clicked"
 * flags and the colours of the interaction buttons. The constructor builds three buttons, and each
 * one is either active, with a tinted background and border, or neutral, with white and silver. If
 * the return value of _ToggleViewState changes, every flag and colour changes with it.
 */
using valviRel.UI.MessagePatient;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientThreadActionsMockViewModel : ViewModelBase, IPatientThreadActionsViewModel
    {
        /// <summary>
        /// Its perform action is an already completed task, so the spinner has nothing to wait for.
        /// </summary>
        public ButtonSpinnerViewModel AssignConversation { get; } = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
            () => Task.CompletedTask,
            true, "Assign", "", false);

        public string ConversationPaneAssignText { get; set; } = "Could you review this med request? Thanks!";

        public ISelectAssigneeViewModel AssignedToConversationPane { get; } = new SelectAssigneeMockViewModel();

        public IMessagePatientViewModel MessagePatientViewModel { get; } = new MessagePatientMockViewModel();
        public bool HasMessagePatientViewModelLoaded { get; } = true;
        public ButtonSpinnerViewModel SendInternalNote { get; }
        public TaggingViewModel CurrentText { get; }
        public TaggingViewModel CurrentTextForInternalNotes { get; }
        public ImmutableArray<ButtonWithHighlightViewModel> InteractionsPaneButtons { get; }
        /// <summary>
        /// With ReplyToPatient returned, only this flag is true and the other three are false.
        /// </summary>
        public bool IsReplyToPatientButtonClicked { get; } =
            _ToggleViewState() == ViewModelState.ReplyToPatient;
        public bool IsAddNoteButtonClicked { get; } = _ToggleViewState() == ViewModelState.AddNote;
        public bool IsAssignButtonClicked { get; } = _ToggleViewState() == ViewModelState.Assign;
        public bool IsSendBookingButtonClicked { get; } = _ToggleViewState() == ViewModelState.BookingLink;
        public Thickness ConversationPaneButtonsMargin { get; } = new Thickness(0);

        /// <summary>
        /// This is the only place that picks the state the mock shows.
        /// </summary>
        private static ViewModelState _ToggleViewState() =>
            ViewModelState.ReplyToPatient;

        public PatientThreadActionsMockViewModel()
        {
            CurrentText = new TaggingMockViewModel();
            CurrentTextForInternalNotes =  new TaggingMockViewModel();
            // There are buttons for Reply, Add note and Assign but none for BookingLink, so that
            // state would leave all three neutral.
            InteractionsPaneButtons = ImmutableArray.Create(
                _CreateInteractionsPaneButton("Reply to patient",
                    _ToggleViewState() == ViewModelState.ReplyToPatient ? BrushesHelper.Blue.Intensity5 : BrushesHelper.GreyScale.White,
                    _ToggleViewState() == ViewModelState.ReplyToPatient ? BrushesHelper.Blue.Intensity50 : BrushesHelper.GreyScale.Silver,
                    "Line.Reply"),
                _CreateInteractionsPaneButton("Add note",
                    _ToggleViewState() == ViewModelState.AddNote ? BrushesHelper.Orange.Intensity5 : BrushesHelper.GreyScale.White,
                    _ToggleViewState() == ViewModelState.AddNote ? BrushesHelper.Orange.Intensity50 : BrushesHelper.GreyScale.Silver,
                    "Line.Plus"),
                _CreateInteractionsPaneButton("Assign",
                    _ToggleViewState() == ViewModelState.Assign ? BrushesHelper.Orange.Intensity5 : BrushesHelper.GreyScale.White,
                    _ToggleViewState() == ViewModelState.Assign ? BrushesHelper.Orange.Intensity50 : BrushesHelper.GreyScale.Silver,
                    "Fill.Assign"));
        }

        /// <summary>
        /// No caller passes isNewBadgeVisible, so the badge stays hidden; the foreground and
        /// highlighted background are the same for every state.
        /// </summary>
        private static ButtonWithHighlightViewModel _CreateInteractionsPaneButton(string text, Brush background, Brush border, string icon, bool isNewBadgeVisible = false) =>
            new ButtonWithHighlightViewModel(null, true, text, null, "")
            {
                Foreground = BrushesHelper.GreyScale.Metal,
                Background = background,
                HighlightedBackground = BrushesHelper.GreyScale.White,
                Border = border,
                ImageSource = _GetImage(icon),
                IsNewBadgeVisible = isNewBadgeVisible
            };


        /// <summary>
        /// Icons are tinted with the Night brush whatever the state, so only the background and
        /// border show which button is active.
        /// </summary>
        private static ImageSource _GetImage(string icon) =>
            SvgIconsHelper.GetIcon(icon, BrushesHelper.GreyScale.Night);

        private enum ViewModelState
        {
            ReplyToPatient,
            AddNote,
            Assign,
            BookingLink
        }
    }
}
