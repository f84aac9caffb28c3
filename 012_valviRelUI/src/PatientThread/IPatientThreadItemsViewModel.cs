/*
 * Declares the item list of a patient thread, its behaviour-change pill and thread item, and the
 * conversation outcome labels with their saving state and learn-more link. IPatientThreadViewModel
 * extends this interface, so every thread view model exposes these members too.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.Shared;
using valviRel.UI.Shared;
using System;
using System.Collections.Immutable;
using System.Windows.Media;
using System.Windows.Threading;

namespace valviRel.UI.PatientThread
{
    public interface IPatientThreadItemsViewModel
    {
        ImmutableArray<ThreadItemViewModel> Items { get; }
        ImageSource BehaviourChangePillIcon { get; }
        bool IsBehaviourChangeThreadItemVisible { get; }
        System.Windows.Input.ICommand ClickBehaviourChangeOpenCompose { get; }
        System.Windows.Input.ICommand ClickBehaviourChangeComposeDismissThreadItem { get; }
        ImmutableArray<PatientThreadLabelViewModel> ConversationOutcomeLabels { get; }
        /// <summary>
        /// TicketLabelButton holds only commands, as an immutable array of ICommand.
        /// </summary>
        ImmutableArray<System.Windows.Input.ICommand> TicketLabelButton { get; }
        bool IsSavingConversationLabel { get; }
        bool ShowSelectOutcomeTemplate { get; }
        Uri ConversationLabelLearnMoreUri { get; }
    }
}
