/*
 * Drives a dialog for picking one patient information link and attaching it to a message. The full
 * link list streams from the message patient service and is rebuilt into item models on each
 * emission, and searches rank those models by the service's search results. A second stream
 * carries the current link and keeps the selection in step. Clearing the search text clears the
 * selection. Every selection change goes through UpdateSelectedConditionLink.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Dialogs;
using Serilog;

namespace valviRel.UI.MessagePatient
{
    public class MessagePatientLinkSelectorViewModel : BaseDialogViewModel, IMessagePatientConditionSelectorViewModel, IDisposable
    {
        private readonly IMessagePatientService _messagePatientService;
        private readonly IDisposable _disposable;
        private MessageLinkComposeItemViewModel _selectedLink;
        private bool _showSelectedLink;
        private Action<string> _clickLink;

        /// <summary>
        /// Current link item models, replaced on each service emission and read both by search
        /// ranking and by matching of incoming links.
        /// </summary>
        private ImmutableArray<MessageLinkComposeItemViewModel> _allLinkModels = ImmutableArray<MessageLinkComposeItemViewModel>.Empty;

        public MessagePatientLinkSelectorViewModel(IDesktopSchedulerProvider schedulerProvider, 
                                                   IMessagePatientService messagePatientService,
                                                   IObservable<PatientInformationLink> obsDetails,
                                                   Action<PatientInformationLink> fnSelectNhsChoicesLink,
                                                   Action<Action<PatientInformationLink>, PatientInformationLink> fnAddAttachment,
                                                   ImmutableArray<MessageLinkComposeItemViewModel> allLinkModels,
                                                   Action<string> clickPreviewLink)
        {
            _messagePatientService = messagePatientService;
            _allLinkModels = allLinkModels;
            // Search goes through _GetLinks and edits through _OnEditItem. The lambdas clear and
            // test SelectedLink, and the starting link list is passed in twice before the service
            // stream first emits.
            var autoComplete = new LinkSelectorAutoCompleteTextBoxViewModel(
                schedulerProvider,
                _allLinkModels,
                _GetLinks,
                (MessageLinkComposeItemViewModel x) => SelectedLink = null,
                () => SelectedLink != null,
                Actions.Empty,
                _OnEditItem,
                Actions.Empty,
                Actions.Empty,
                Actions.Empty,
                Actions.Empty<bool>,
                Actions.Empty,
                Actions.Empty<Key, ModifierKeys>,
                Actions.Empty<string>,
                clickPreviewLink,
                "",
                "Type to search (e.g. knee pain)",
                true,
                () => true,
                false,
                1,
                true,
                false,
                TimeSpan.FromMilliseconds(350),
                _allLinkModels,
                200,
                false,
                false);

            AutoComplete = autoComplete;

            // Without a selection the command only logs and returns. Otherwise the entity goes
            // first to the selection callback, then to the attachment callback together with that
            // same callback.
            AttachLinkButton = new ButtonViewModel(new RelayCommand(() =>
            {
                if (SelectedLink == null)
                {
                    Log.Warning("NhsChoices link selector -> exited without selected link");
                    return;
                }

                fnSelectNhsChoicesLink(SelectedLink.Entity);
                fnAddAttachment(fnSelectNhsChoicesLink, SelectedLink.Entity);
            }), "Attach NHS.uk advice");

            CancelButton = new ButtonViewModel(new RelayCommand(() => { }), "Cancel");

            // Set before subscribing below, because _ToLinkModel reads _clickLink and the Select
            // step may run during Subscribe.
            _clickLink = clickPreviewLink;

            // Each emission builds fresh, unselected models before moving to the dispatcher. There
            // the list is swapped in and the current search reruns, so open results reflect it.
            var subLink = messagePatientService.GetObservableAllPatientInformationLinks()
                .Select(x => x.ToImmutableArray(_ToLinkModel))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(models =>
                {
                    _allLinkModels = models;
                    autoComplete.SetAllPossibleItems(models);
                    autoComplete.RefreshSearch();
                });

            var subDetails = obsDetails.Subscribe(_OnObservableMessagePatientChanged);

            // Dispose releases both subscriptions and the auto-complete model together.
            _disposable = subLink.Combine(subDetails, autoComplete);
        }

        public bool ShowSelectedLink
        {
            get => _showSelectedLink;
            set => SetProperty(ref _showSelectedLink, value);
        }

        public LinkSelectorAutoCompleteTextBoxViewModel AutoComplete { get; }

        public void OnLinkClicked()
        {
            _ClearSelectedLinkIfEmptyText();
        }

        /// <summary>
        /// Setting from the view passes true, so clearing the selection here reopens the popup,
        /// unlike internal updates.
        /// </summary>
        public MessageLinkComposeItemViewModel SelectedLink
        {
            get => _selectedLink;
            set
            {
                UpdateSelectedConditionLink(value, true);
            }
        }

        public ButtonViewModel AttachLinkButton { get; }
        public ButtonViewModel CancelButton { get; }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        /// <summary>
        /// Keeps only models whose name the service matched, in the service's order. Example:
        /// results [B, A] give indexes B 0 and A 1, so models [A, B, C] yield [B, A] and C is
        /// dropped. Matching is by name only, so results absent from _allLinkModels never appear.
        /// </summary>
        private IEnumerable<MessageLinkComposeItemViewModel> _GetLinks(string search)
        {
            var orderedMatches = _messagePatientService.GetResultsForSearch(search)
                .SelectWithIndexes()
                .ToImmutableDictionaryOnKey(a => a.Item.Name, x => x);

            return _allLinkModels
                .Select(x => (x, orderedMatches.TryGet(x.Entity.Name)))
                .Where(x => x.Item2 != null)
                .OrderBySafe(x => x.Item2.Index)
                .ToImmutableArray(x => x.Item1);
        }

        private void _OnEditItem()
        {
            if (AutoComplete.Text.IsNullEmptyOrWhiteSpace())
            {
                _ClearSelectedLinkIfEmptyText();
            }
        }

        /// <summary>
        /// Blank or whitespace text means no link, so the selection is cleared without forcing the
        /// popup open.
        /// </summary>
        private void _ClearSelectedLinkIfEmptyText()
        {
            if (AutoComplete.Text.IsNullEmptyOrWhiteSpace())
            {
                UpdateSelectedConditionLink(null, false);
            }
        }

        private MessageLinkComposeItemViewModel _ToLinkModel(PatientInformationLink dto)
        {
            return MessageLinkComposeItemViewModel.CreateLinkItem(dto.Name, dto.Url, _clickLink, isSelected: false);
        }

        /// <summary>
        /// Finds the model with the same name and URL; a null or unknown link yields null and
        /// clears the selection. A result with the same reference returns early and skips a
        /// redundant update.
        /// </summary>
        private void _OnObservableMessagePatientChanged(PatientInformationLink link)
        {
            var selected = link != null ? _allLinkModels.FirstOrDefault(x => x.Entity.Name == link.Name && x.Entity.Url == link.Url) : null;
            if (selected == SelectedLink)
                return;

            UpdateSelectedConditionLink(selected, false);
        }

        /// <summary>
        /// The callback shows the selected-link area whenever a link is set. Only if requested, it
        /// opens the popup when the selection is null and closes it otherwise.
        /// </summary>
        public void UpdateSelectedConditionLink(MessageLinkComposeItemViewModel updatedValue, bool showPopupIfNoneSelected)
        {
            SetPropertyWithAction(ref _selectedLink, updatedValue, selected =>
            {
                ShowSelectedLink = _selectedLink != null;

                var autoComplete = AutoComplete;
                if (showPopupIfNoneSelected)
                {
                    autoComplete.IsPopupOpen = selected == null;
                }
            }, nameof(SelectedLink));
        }
    }
}
