/*
 * A view model for a screen that lists reception-stream reasons as cards. From that list the user
 * can search, open a card, create, edit, delete and export cards, and browse a card's commit
 * history. Each emission of the service's reasons stream is turned into an id-keyed map and a
 * filtered list on the thread pool. The map and list are then applied on the dispatcher, and the
 * open card is rebuilt from the new data. Any change of the open card goes through a move-away
 * check, which can prompt the user to save or discard local edits. Changes to the open card also
 * update the Edit and Delete buttons and swap the card-history subscription. Disposing the view
 * model ends all subscriptions and the focus subject.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class ReceptionStreamManagementViewModel : ViewModelBase, IReceptionStreamManagmentViewModel, IDisposable
    {
        /// <summary>
        /// Icon paths for the two states of the create toggle and of the history button; each
        /// button switches between its pair of paths.
        /// </summary>
        private const string _toggleOpenCreate = "../Resources/icons8-add-new-50.png";
        private const string _toggleCloseCreate = "../Resources/icons8-close-window-50.png";
        private const string _historyShowSection = "../Resources/icons8-time-machine-50.png";
        private const string _historyHideSection = "../Resources/icons8-next-page-50.png";

        private readonly ISystemCalls _systemCalls;
        private readonly IReceptionStreamService _receptionStreamService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Callbacks supplied by the owner: open a reason, show a historic version of one, confirm
        /// a delete by title, close open reason windows, and ask how to handle unsaved edits when
        /// leaving a card.
        /// </summary>
        private readonly Action<IReasonForCalling> _onSelectReason;
        private readonly Action<ReasonForCalling> _onShowHistoricVersion;
        private readonly Func<string, Task<bool>> _fnCanDeleteItem;
        private readonly Action _fnCloseOpenReasonWindows;
        /// <summary>
        /// Combined teardown of every subscription made in the constructor, run once by Dispose.
        /// </summary>
        private readonly IDisposable _dispose;
        private bool _userCanEdit;
        private string _search;
        private ImmutableArray<ReceptionStreamListItem> _items;
        private ReceptionStreamListItem _selectedItem;
        /// <summary>
        /// Maps each reason id to its full reason and its list row. The map is replaced as a whole
        /// on every reasons emission, and selection, delete and history lookups all read whichever
        /// map is current at that moment.
        /// </summary>
        private ImmutableDictionary<string, Tuple<ReasonForCalling, ReceptionStreamListItem>> _mapReasons;
        private string _createReasonTitle;
        /// <summary>
        /// Carries the list items the view should bring into focus; subscribers reach it through
        /// GetObservableFocus.
        /// </summary>
        private readonly DisposeSafeSubject<ReceptionStreamListItem> _subjectFocus;
        private readonly Func<string, Task<MoveAwayResult>> _fnConfirmMoveAway;
        /// <summary>
        /// Backing field of ReceptionReasonItem; it is written only through
        /// _SetReceptionReasonItem, which raises the property change.
        /// </summary>
        private ReceptionStreamItemBaseViewModel _reasonItem;
        private CardHistoryViewModel _cardHistory;
        private string _selectedCardTitle;

        public ReceptionStreamManagementViewModel(IDesktopSchedulerProvider schedulerProvider, ISystemCalls systemCalls,
            IReceptionStreamService receptionStreamService, ISettingsService settingsService,
            Action<IReasonForCalling> onSelectReason,
            Action<ReasonForCalling> onShowHistoricVersion,
            Func<string, Task<bool>> fnCanDeleteItem,
            Action fnCloseOpenReasonWindows,
            Func<string, Task<MoveAwayResult>> fnConfirmMoveAway,
            bool hasCardSelected)
        {
            _systemCalls = systemCalls;
            _receptionStreamService = receptionStreamService;
            _settingsService = settingsService;
            _onSelectReason = onSelectReason;
            _onShowHistoricVersion = onShowHistoricVersion;
            _fnCanDeleteItem = fnCanDeleteItem;
            _fnCloseOpenReasonWindows = fnCloseOpenReasonWindows;
            _fnConfirmMoveAway = fnConfirmMoveAway;
            _subjectFocus = new DisposeSafeSubject<ReceptionStreamListItem>();
            // Grid star sizes: when a card is already selected at construction, the card list and
            // its splitter start at zero width, so the card area's "80*" takes the whole row.
            CardListWidth = hasCardSelected ? "0" : "20*";
            CardListSplitterWidth = hasCardSelected ? "0" : "5";
            ExportCommand = new AsyncRelayCommand(receptionStreamService.ExportCardsToTextFile);
            ToggleCreateSection = new ButtonImageViewModel(new RelayCommand(_OpenCreateSectionIfCurrentlyClosed), false, "", _toggleOpenCreate, "", false);
            CreateButton = new ButtonViewModel(new AsyncRelayCommand(async () =>
            {
                // The start of a create is tracked before the create runs, with the title as
                // typed.
                DesktopAnalytics.Tracker.Content().TrackStartedCreateCard(CreateReasonTitle, "Create from management view");
                await _CreateReason();
            }), "Create", "", false);
            EditButton = new ButtonViewModel(new AsyncRelayCommand(async () =>
            {
                // Reopens the current list selection as an editor. A null result means the user
                // cancelled leaving the current card or the item is no longer in the map, and in
                // that case nothing is tracked.
                var edited = await _PostSelectListItem(_selectedItem, true);
                if (edited != null)
                    DesktopAnalytics.Tracker.Content().TrackStartedEditCard(edited.Reason, "Edit from management view");
            }), false, "", "", true, false);
            DeleteButton = new ButtonViewModel(new AsyncRelayCommand(async () =>
            {
                // The reason to delete is found by the id of the card being shown, not by the list
                // selection, so a card opened by another route can still be deleted.
                var reason = ReceptionReasonItem == null ? null : _mapReasons.TryGet(ReceptionReasonItem?.Id)?.Item1;
                if (reason == null)
                    return;
                DesktopAnalytics.Tracker.Content().TrackStartedDeleteCard(reason.Reason);
                await _DeleteReasonAndCommit(reason, reason.Reason);
            }), false, "", "", true, false);
            HistoryButton = _CreateHistoryButton();
            CardListButton = _CreateCardListButton(hasCardSelected);
            // The card-list arrow points at 0 degrees while the list is collapsed and at 180 while
            // it is shown; the card-list button keeps these values in step.
            CardListImageDirection = hasCardSelected ? 0 : 180;

            var dispatcher = schedulerProvider.Dispatcher;
            // The ContentEditor feature flag decides edit rights. Results are observed on the
            // dispatcher because they set bound button properties.
            var subEdit = settingsService.GetObservableAppSettings()
                .Select(x => x.IsFeatureEnabled(FeatureName.ContentEditor))
                .ObserveOn(dispatcher)
                .Subscribe(canEdit =>
                {
                    UserCanEdit = canEdit;
                    ToggleCreateSection.Visible = canEdit;
                    ToggleCreateSection.Enabled = canEdit;
                });

            // Building the map and running the current search happen on the thread pool, so they
            // stay off the UI thread. Search is read at that moment, so the list reflects the
            // search text as it stood when the set arrived.
            var subReasons = receptionStreamService.GetObservableAllReasonsForCalling()
                .ObserveOn(schedulerProvider.ThreadPool)
                .Select(set =>
                {
                    var map = set.Reasons.ToImmutableDictionaryOnKey(r => r.Id,
                        x => Tuple.Create(x, _ToNamedItem(x)));
                    return new
                    {
                        map,
                        refreshEager = set.FromEagerChange,
                        searchResults = _PerformCurrentSearch(map.Values, Search)
                    };
                })
                .SubscribeAsync(dispatcher, async data =>
                {
                    _mapReasons = data.map;
                    Items = data.searchResults;
                    // After the list is updated, the open card is rebuilt from the new data. If
                    // its id is gone from the map, the card is left as it is.
                    var receptionItem = ReceptionReasonItem;
                    var reasonModel = receptionItem == null ? null : data.map.TryGet(receptionItem.Id);
                    if (reasonModel == null)
                        return;

                    // An open editor is rebuilt only when the change is marked FromEagerChange,
                    // because rebuilding replaces the editor view model that holds the current
                    // editing state.
                    var isEditMode = receptionItem.Mode == ReasonItemModelMode.Edit;
                    if (isEditMode && !data.refreshEager)
                        return;
                    var info = reasonModel.Item1;
                    var reason = _CreateReceptionReasonItem(info, isEditMode);
                    // The id matches the current card, so the move-away check passes at once and
                    // no prompt is shown.
                    await _SetReceptionReasonItem(reason);
                });

            // Holds the history subscription for the card currently shown; each card change
            // disposes it before subscribing for the new card, so only one card feeds CardHistory.
            IDisposable subHistory = null;
            var subChanges = this.ToObservableChanges(nameof(ReceptionReasonItem), x => x.ReceptionReasonItem, true)
                .Select(reason => new
                {
                    Id = reason?.Id,
                    Title = reason?.GetTitle()
                })
                .DistinctUntilChangedReference()
                .Subscribe(data =>
                {
                    // Edit is shown only to users who can edit, when a card is open and not
                    // already in edit mode; Delete needs only edit rights and an open card.
                    var anyModel = ReceptionReasonItem != null;
                    EditButton.Visible = UserCanEdit && anyModel && ReceptionReasonItem.Mode != ReasonItemModelMode.Edit; 
                    DeleteButton.Visible = UserCanEdit && anyModel;
                    subHistory?.Dispose();
                    subHistory = _OnNextReceptionReasonModel(dispatcher, data.Id, data.Title);
                });

            // The history subscription is held in a local that the change handler reassigns, so
            // the teardown reads it at dispose time to reach the latest one.
            _dispose = Disposable.Create(() =>
            {
                subEdit.Dispose();
                subReasons.Dispose();
                subChanges.Dispose();
                subHistory?.Dispose();
                _subjectFocus.Dispose();
            });
        }

        /// <summary>
        /// Focus requests pushed by SelectItemAndFocus arrive through this stream.
        /// </summary>
        public IObservable<ReceptionStreamListItem> GetObservableFocus() => _subjectFocus.SafeObservable();

        /// <summary>
        /// Star or pixel sizes for the grid columns. These are plain auto-properties, so code that
        /// changes them must call _UpdateWidthProperties to notify the view.
        /// </summary>
        public string CardListWidth { get; set;  }
        public string CardListSplitterWidth { get; set; }
        public string SelectCardWidth { get; set; } = "80*";
        public string CardHistorySplitterWidth { get; set; } = "0";
        public string CardHistoryWidth { get; set; } = "0*";

        public bool UserCanEdit
        {
            get => _userCanEdit;
            private set => SetProperty(ref _userCanEdit, value);
        }

        public ICommand ExportCommand { get; }

        public ButtonImageViewModel ToggleCreateSection { get; }

        /// <summary>
        /// Create is enabled only for text that is not null, empty or whitespace; for example "  "
        /// leaves it disabled.
        /// </summary>
        public string CreateReasonTitle
        {
            get => _createReasonTitle;
            set => SetPropertyWithAction(ref _createReasonTitle, value, txt =>
            {
                CreateButton.Enabled = !txt.IsNullEmptyOrWhiteSpace();
            });
        }

        public ButtonViewModel CreateButton { get; } 
      
        public FocusManager CreateSectionFocusManager { get; } = new FocusManager();
        
        public ButtonViewModel EditButton { get; }
        public ButtonViewModel DeleteButton { get; }
        public ButtonImageViewModel HistoryButton { get; }
        public ButtonViewModel CardListButton { get; }

        public int CardListImageDirection { get; private set; }

        public string SelectedCardTitle
        {
            get => _selectedCardTitle;
            private set => SetProperty(ref _selectedCardTitle, value);
        }

        /// <summary>
        /// Every change to the search text re-filters the latest map at once, on the calling
        /// thread.
        /// </summary>
        public string Search
        {
            get => _search;
            set => SetPropertyWithAction(ref _search, value, _ =>
            {
                Items = _PerformCurrentSearch(_mapReasons.Values, Search);
            });
        }

        /// <summary>
        /// An empty result clears the selection. Through the SelectedItem setter this also closes
        /// the open card, after the move-away check.
        /// </summary>
        public ImmutableArray<ReceptionStreamListItem> Items
        {
            get => _items;
            private set => SetPropertyWithAction(ref _items, value, lst =>
            {
                if (lst.IsEmpty)
                    SelectedItem = null;
            });
        }

        /// <summary>
        /// Each change of selection loads the matching card in view mode through
        /// _PostSelectListItem.
        /// </summary>
        public ReceptionStreamListItem SelectedItem
        {
            get => _selectedItem;
            set => SetPropertyWithActionTask(ref _selectedItem, value, x => _PostSelectListItem(x));
        }

        /// <summary>
        /// Writes the backing field directly so the setter does not load the card in view mode. It
        /// raises the change by hand, asks the view to focus the item, and then loads the item with
        /// the requested mode.
        /// </summary>
        public async Task SelectItemAndFocus(ReceptionStreamListItem found, bool createAsEdit)
        {
            _selectedItem = found;
            OnPropertyChangedExplicit(nameof(SelectedItem));
            _subjectFocus.SafeOnNext(found);

            await _PostSelectListItem(_selectedItem, createAsEdit);
        }

        public ReceptionStreamItemBaseViewModel ReceptionReasonItem => _reasonItem;

        public CardHistoryViewModel CardHistory
        {
            get => _cardHistory;
            private set => SetProperty(ref _cardHistory, value);
        }

        /// <summary>
        /// Going through the property keeps the Create button's enabled state in line with the
        /// title before the create runs.
        /// </summary>
        public async Task CreateReason(string title)
        {
            CreateReasonTitle = title;
            await _CreateReason();
        }

        public void SetCreateSectionVisibility(bool isVisible)
        {
            _SetCreateSectionVisibility(isVisible);
        }

        public void Dispose()
        {
            _dispose.Dispose();
        }

        /// <summary>
        /// The Create button's visibility stands for whether the create section is open, so this
        /// call only ever opens the section.
        /// </summary>
        private void _OpenCreateSectionIfCurrentlyClosed()
        {
            if (!CreateButton.Visible)
                _SetCreateSectionVisibility(true);
        }

        /// <summary>
        /// Opening the section switches the toggle to its close icon and moves focus into the
        /// section; closing it restores the open icon.
        /// </summary>
        private void _SetCreateSectionVisibility(bool isVis)
        {
            CreateButton.Visible = isVis;
            ToggleCreateSection.ImageSource = isVis ? _toggleCloseCreate : _toggleOpenCreate;
            if (isVis)
                CreateSectionFocusManager.IsFocused = true;
        }

        /// <summary>
        /// The collapsed state lives in a captured local, and the button refers to itself through a
        /// captured variable that is assigned before any click can run. Each click splits the
        /// combined card and history width 5:8 and 3:8. For example, "80*" and "0*" give a total of
        /// 80, so expanding yields "50*" and "30*" and collapsing returns "80*" and "0*". An
        /// unparseable width counts as 0.
        /// </summary>
        private ButtonImageViewModel _CreateHistoryButton()
        {
            ButtonImageViewModel historyButton = null;
            string historyTitle = "Card History";
            string historyToolTip = "Show history";
            string backTooltip = "Collapse history";
            var isCollapsed = true;
            
            historyButton = new ButtonImageViewModel(new RelayCommand(() =>
            {
                isCollapsed = !isCollapsed;
                historyButton.Text = isCollapsed ? "" : historyTitle;
                historyButton.ImageSource = isCollapsed ? _historyShowSection : _historyHideSection;
                historyButton.Tooltip = isCollapsed ? historyToolTip : backTooltip;

                double total = (SelectCardWidth.Replace("*", "").TryParseDouble() ?? 0) + (CardHistoryWidth.Replace("*", "").TryParseDouble() ?? 0);
                SelectCardWidth = isCollapsed ? $"{total}*" : $"{total * 5.0 / 8.0}*";
                CardHistoryWidth = isCollapsed ? "0*" : $"{total * 3.0 / 8.0}*";
                CardHistorySplitterWidth = isCollapsed ? "0" : "5";

                _UpdateWidthProperties();
            }), true, "", _historyShowSection, historyToolTip, false);
            
            return historyButton;
        }
        
        /// <summary>
        /// Works like the history button, but splits the card-list and card widths, and the
        /// captured parameter holds the state. For example, starting collapsed with "0" and "80*",
        /// expanding gives "30*" for the list and "50*" for the card. The history column is never
        /// touched here, and vice versa.
        /// </summary>
        private ButtonViewModel _CreateCardListButton(bool isCollapsed)
        {
            ButtonViewModel cardListButton = null;
            string cardListTooltip = "Show card list";
            string backTooltip = "Collapse card list";

            cardListButton = new ButtonViewModel(new RelayCommand(() =>
            {
                isCollapsed = !isCollapsed;
                cardListButton.Tooltip = isCollapsed ? cardListTooltip : backTooltip;

                double total = (CardListWidth.Replace("*", "").TryParseDouble() ?? 0) + (SelectCardWidth.Replace("*", "").TryParseDouble() ?? 0);
                SelectCardWidth = isCollapsed ? $"{total}*" : $"{total * 5.0 / 8.0}*";
                CardListWidth = isCollapsed ? "0*" : $"{total * 3.0 / 8.0}*";
                CardListSplitterWidth = isCollapsed ? "0" : "5";
                CardListImageDirection = isCollapsed ? 0 : 180;
                OnPropertyChangedExplicit(nameof(CardListImageDirection));

                _UpdateWidthProperties();
            }), true, "", cardListTooltip, false, false);
            
            return cardListButton;
        }

        /// <summary>
        /// Notifies the view of every width and splitter property, because their setters raise no
        /// change themselves.
        /// </summary>
        private void _UpdateWidthProperties()
        {
            OnPropertyChangedExplicit(nameof(SelectCardWidth));
            OnPropertyChangedExplicit(nameof(CardHistoryWidth));
            OnPropertyChangedExplicit(nameof(CardHistorySplitterWidth));
            OnPropertyChangedExplicit(nameof(CardListSplitterWidth));
            OnPropertyChangedExplicit(nameof(CardListWidth));
        }

        /// <summary>
        /// Returns false, leaving the current card in place, when the user cancels leaving it.
        /// Passing false for userCheckMoveAway skips the prompt entirely.
        /// </summary>
        private async Task<bool> _SetReceptionReasonItem(ReceptionStreamItemBaseViewModel update, bool userCheckMoveAway = true)
        {
            // this has to be the first thing we do so we can switch to any other item
            if (userCheckMoveAway && !await _OnMovingAwayFromReceptionItem(update))
                return false;

            SetPropertyExplicit(ref _reasonItem, update, nameof(ReceptionReasonItem));

            return true;
        }

        /// <summary>
        /// Leaving is allowed at once when no card is open or when the same id is being reloaded.
        /// Without local edits, the service is still told to discard changes for the old id before
        /// leaving. With edits, the owner's prompt decides: Cancel stays, Save commits, Discard
        /// drops the edits, and any other result throws.
        /// </summary>
        private async Task<bool> _OnMovingAwayFromReceptionItem(ReceptionStreamItemBaseViewModel update)
        {
            var current = _reasonItem;
            if (current == null || current.Id == update?.Id)
                return true;

            var id = current.Id;
            if (!_receptionStreamService.UserHasLocalEditsForReason(id))
            {
                _receptionStreamService.DiscardLocalChangesForReason(id);
                return true;
            }

            var title = current.GetTitle();
            var result = await _fnConfirmMoveAway(title);
            switch (result)
            {
                case MoveAwayResult.Cancel:
                    return false;
                case MoveAwayResult.SaveChanges:
                    await _SaveChangesAndCommit(id, title);
                    break;
                case MoveAwayResult.DiscardChanges:
                    _receptionStreamService.DiscardLocalChangesForReason(id);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        /// <summary>
        /// The old history is cleared first so it never shows beside a new card. A null id hides
        /// the history button and returns an empty disposable. Clicking a commit looks the reason
        /// up in the map as it stands at click time. While an editor is open, each history update
        /// enables Save only when local changes exist.
        /// </summary>
        private IDisposable _OnNextReceptionReasonModel(IScheduler dispatcher, string selectedId, string selectedTitle)
        {
            CardHistory = null;

            if (selectedId == null)
            {
                SelectedCardTitle = null;
                HistoryButton.Visible = false;
                return Disposable.Empty;
            }

            SelectedCardTitle = selectedTitle;
            HistoryButton.Visible = true;
            return _receptionStreamService.GetObservableCardHistory(selectedId)
                .ObserveOn(dispatcher)
                .Subscribe(history =>
                {
                    CardHistory = new CardHistoryViewModel(history, commitId =>
                    {
                        var rfc = _mapReasons.TryGet(selectedId)?.Item1;
                        if (rfc == null)
                            return;

                        var historicReason = _receptionStreamService.GetReasonForCallingAtCommit(rfc, commitId);
                        if (historicReason == null)
                            return;

                        _onShowHistoricVersion(historicReason);
                    });
                    if (ReceptionReasonItem is ReceptionStreamItemEditViewModel editItem)
                        editItem.SaveCancel.SaveButton.Enabled = history.AnyLocalChanges;
                });
        }

        /// <summary>
        /// The open card is cleared first, so the move-away prompt runs before anything new is
        /// shown. If the user cancels, nothing changes and null is returned. A null selection or a
        /// key missing from the map leaves no card open and returns null. The second set passes its
        /// check at once because the current card is now null.
        /// </summary>
        private async Task<ReasonForCalling> _PostSelectListItem(ReceptionStreamListItem selected, bool createAsEdit = false)
        {
            if (!await _SetReceptionReasonItem(null))
                return null;

            var reason = selected == null ? null : _mapReasons.TryGet(selected.Key)?.Item1;
            if (reason == null)
                return null;

            ReceptionStreamItemBaseViewModel reasonItemModel = _CreateReceptionReasonItem(reason, createAsEdit);
            await _SetReceptionReasonItem(reasonItemModel);

            return reason;
        }

        /// <summary>
        /// A null result from BuildReasonItem gives an empty section list. The editor is built only
        /// when createAsEdit asks for it. Its cancel discards local changes and reopens the card in
        /// view mode. Its save commits and reopens in view mode only on success.
        /// </summary>
        private ReceptionStreamItemBaseViewModel _CreateReceptionReasonItem(IReasonForCalling reason, bool createAsEdit)
        {
            var info = _receptionStreamService.BuildReasonItem(reason);
            var topLevelInfos = info?.Sections.ToImmutableArray(ReasonInfoSummaryViewModel.Create)
                                ?? ImmutableArray<ReasonInfoSummaryViewModel>.Empty;

            // editor can be expensive to create, lazy it
            var editorLazy = LazyHelper.Create(() => new ReceptionStreamItemEditViewModel(reason, topLevelInfos, 
                _settingsService, _receptionStreamService, 
                async () =>
                {
                    _DiscardChangesFor(reason);
                    await _PostSelectListItem(_ToNamedItem(reason));
                }, () => _onSelectReason(reason), async (title) =>
                {
                    var result = await _SaveChangesAndCommit(reason.Id, title);
                    if (result.Success) 
                        await _PostSelectListItem(_ToNamedItem(reason));
                    return result;
                }));
            
            if (createAsEdit)
                return editorLazy.Value;
            return new ReceptionStreamItemViewModel(UserCanEdit, reason, topLevelInfos, () => _onSelectReason(reason));
        }

        private void _DiscardChangesFor(IReasonForCalling reason)
        {
            _receptionStreamService.DiscardLocalChangesForReason(reason.Id);
        }

        /// <summary>
        /// When the user declines the confirmation, the method returns a success result with
        /// nothing deleted. On confirm, the open card is cleared without the move-away prompt, and
        /// the delete is committed.
        /// </summary>
        private async Task<Result> _DeleteReasonAndCommit(IReasonForCalling reason, string title)
        {
            if (!await _fnCanDeleteItem(title))
                return Result.Succeed();

            await _SetReceptionReasonItem(null, false);
            return await _PerformOnServiceAndCommit(reason.Id, x => x.DeleteReason(reason),  $"Deleted: '{title}'");
        }

        /// <summary>
        /// Edits are already held locally by the service, so saving runs an empty action and only
        /// commits.
        /// </summary>
        private async Task<Result> _SaveChangesAndCommit(string reasonId, string title)
        {
            return await _PerformOnServiceAndCommit(reasonId, Actions.Empty<IReceptionStreamContentService>, $"Edited: '{title}'");
        }

        /// <summary>
        /// Order is fixed: apply the change, close open reason windows, then commit under the given
        /// title.
        /// </summary>
        private async Task<Result> _PerformOnServiceAndCommit(string reasonId, Action<IReceptionStreamContentService> perform, string commitTitle)
        {
            perform(_receptionStreamService);
            _fnCloseOpenReasonWindows();
            return await _receptionStreamService.CommitChangesForReason(reasonId, commitTitle);
        }

        /// <summary>
        /// Visible reasons are drawn in the Night grey and hidden ones in the Metal grey.
        /// </summary>
        private static ReceptionStreamListItem _ToNamedItem(IReasonForCalling rfc)
        {
            return new ReceptionStreamListItem(rfc.Id, rfc.Reason, rfc.IsVisible
                ? BrushesHelper.GreyScale.Night 
                : BrushesHelper.GreyScale.Metal);
        }

        /// <summary>
        /// Filters by reason text, lists visible reasons before hidden ones, then sorts by name.
        /// For example, visible "B" with hidden "A" gives B then A.
        /// </summary>
        private static ImmutableArray<ReceptionStreamListItem> _PerformCurrentSearch(IEnumerable<Tuple<ReasonForCalling, ReceptionStreamListItem>> pairs, string search)
        {
            return pairs.ToImmutableArray()
                .FilterWithSearch(x => x.Item1.Reason, search)
                .OrderByDescending(x => x.Item1.IsVisible)
                .ThenBySafe(x => x.Item1.Reason)
                .ToImmutableArray(x => x.Item2);
        }
        
        private async Task _CreateReason()
        {
            if (CreateButton.Visible)
                _OpenCreateSectionIfCurrentlyClosed();

            // Clears the open card through the usual move-away check before the new reason is
            // created.
            await _PostSelectListItem(null);

            var title = CreateReasonTitle;
            // On a failed create the title stays in the box so the user can retry.
            if (!_receptionStreamService.CreateReason(title).Success)
                return;

            // The new reason reaches Items only after the reasons stream emits again, so the
            // lookup by name is retried on a loop with the given time span and count until it
            // returns true. The first row whose name equals the title is opened in edit mode and
            // focused.
            CreateReasonTitle = "";
            await _systemCalls.TryPerformOnLoopFor(
                async () =>
                {
                    var newItem = Items.FirstOrDefault(x => x.Name == title);
                    if (newItem == null)
                        return false;

                    await SelectItemAndFocus(newItem, true);
                    return true;
                },
                TimeSpan.FromSeconds(3), 10);
        }
    }
}
