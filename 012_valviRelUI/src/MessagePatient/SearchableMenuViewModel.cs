/*
 * Base for a drop-down menu whose popup filters a list of items as the user types. Subclasses turn
 * the item list and search text into menu rows, headers included, via _FilterItemsToDisplay, and
 * name the selection via GetTitle. The selected item and the full list arrive as two streams. Once
 * both have emitted, each update sets the title, the new badge and the list, then reruns any
 * active search. Choosing a row runs its command, and subscriptions registered with
 * _RegisterSubscription are disposed together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public abstract class SearchableMenuViewModel<T> : ViewModelBase, ISearchableMenuViewModel, IDisposable
        where T : class
    {
        private string _selectedItemTitle;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _displayNewBadgeForItem;

        /// <summary>
        /// Latest full list. It stays empty until both streams have emitted, so searches before
        /// then filter an empty list.
        /// </summary>
        private ImmutableArray<T> _allItems = ImmutableArray<T>.Empty;

        protected SearchableMenuViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<ImmutableArray<T>> obsAllItems,
            Action<T> fnApplyItem,
            IObservable<T> obsSelectedItem,
            Func<System.Threading.Tasks.Task> performFooter,
            string defaultNoState,
            string footerText,
            Thickness? borderThickness = null,
            double popupMinWidth = 0,
            bool eligibleForNewBadge = false,
            bool closePopupOnEnter = true, 
            bool showPopupWhenNoResults = false)
        {
            SearchBox = new AutoCompleteTextBoxViewModel<SearchableMenuItemViewModel>(
                schedulerProvider: schedulerProvider,
                fnGetFilteredItems: (search) => _FilterItemsToDisplay(_allItems, search, fnApplyItem),
                fnSelectItem: model =>
                {
                    if (model.Command == null)
                    {
                        Serilog.Log.Error("Command should not be null (i.e. clicking on headers should not select those menu items). Description: {description}, Type: {type}", model.Description, GetType());
                        return;
                    }
                    model.Command.Execute(null);
                },
                fnHasSelectedItem: () => false,
                fnAddItem: Actions.Empty,
                fnEditItem: Actions.Empty,
                fnDeleteCode: Actions.Empty,
                fnMoveUp: Actions.Empty,
                fnMoveDown: Actions.Empty,
                fnSetSpinnerVisibility: Actions.Empty<bool>,
                onSearchBoxMouseDown: Actions.Empty,
                onSearchBoxKeyDown: Actions.Empty<Key, ModifierKeys>,
                onItemMouseDown: Actions.Empty<string>, freeText: null,
                watermark: defaultNoState,
                isFocused: false,
                fnDeleteItem: () => true,
                shouldShowClear: false,
                minimumSearchLength: 0,
                enableResizePopupWidth: false,
                closePopupOnEnter: closePopupOnEnter,
                debounceSpan: TimeSpan.FromMilliseconds(25),
                fixedItems: performFooter != null ?
                    ImmutableArray.Create(SearchableMenuItemViewModel.CreateFooter(footerText, performFooter)) :
                    ImmutableArray<SearchableMenuItemViewModel>.Empty,
                popupMaxHeight: 600,
                clearTextOnPopupClose: true,
                showPopupWhenNoResults: showPopupWhenNoResults, 
                popupMinWidth: popupMinWidth);

            BorderThickness = borderThickness ?? new Thickness(1);
            DisplayNewBadgeForItem = false;

            // CombineLatest emits only after both streams have produced a value, then again on
            // every later value from either. A null selection shows defaultNoState and, when
            // eligible, the new badge.
            var sub = obsSelectedItem.CombineLatest(obsAllItems, (selectedItem, allItems) => new { selectedItem, allItems })
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(data =>
                {
                    var selectedItem = data.selectedItem;
                    SelectedItem = selectedItem;
                    SelectedItemTitle = selectedItem != null ? GetTitle(selectedItem) : defaultNoState;
                    DisplayNewBadgeForItem = selectedItem == null && eligibleForNewBadge;

                    _allItems = data.allItems;
                    _OnDataChangeRefreshAutoCompleteSearch();
                });

            _RegisterSubscription(sub);
        }

        /// <summary>
        /// A null Text skips the refresh, so list changes don't rerun a search that has no text
        /// set.
        /// </summary>
        protected void _OnDataChangeRefreshAutoCompleteSearch()
        {
            if (SearchBox.Text == null)
            {
                return;
            }

            SearchBox.RefreshSearch();
        }

        protected void _RegisterSubscription(IDisposable sub)
        {
            _disposables.Add(sub);
        }

        protected abstract ImmutableArray<SearchableMenuItemViewModel> _FilterItemsToDisplay(ImmutableArray<T> allItems, string search, Action<T> fnSelectTemplate);

        protected abstract string GetTitle(T data);

        public T SelectedItem { get; private set; }
        public string SelectedItemTitle
        {
            get => _selectedItemTitle;
            private set => SetProperty(ref _selectedItemTitle, value);
        }

        public AutoCompleteTextBoxViewModel<SearchableMenuItemViewModel> SearchBox { get; }

        /// <summary>
        /// Clearing the text and refreshing runs the filter with an empty search, which the minimum
        /// search length of 0 allows, before focusing the box.
        /// </summary>
        public void OnSelectedItemClicked()
        {
            SearchBox.Text = string.Empty;
            SearchBox.RefreshSearch();
            SearchBox.FocusManager.IsFocused = true;
        }

        /// <summary>
        /// Null entries are skipped, and clearing the list makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            _disposables.ForEach(x => x?.Dispose());
            _disposables.Clear();
        }

        public Thickness BorderThickness { get; }

        public ImageSource Icon => SvgIconsHelper.GetIcon("Line.Chevron.Down", BrushesHelper.GreyScale.Stone);

        public bool DisplayNewBadgeForItem
        {
            get => _displayNewBadgeForItem;
            set => SetProperty(ref _displayNewBadgeForItem, value);
        }

        /// <summary>
        /// Blank or whitespace folder names give no header row, so callers can concatenate the
        /// result without checking.
        /// </summary>
        protected static ImmutableArray<SearchableMenuItemViewModel> _GenerateHeading(string folder, bool displayAsNew = false) =>
            !folder.IsNullEmptyOrWhiteSpace() ? _CreateHeader(folder, displayAsNew) : ImmutableArray<SearchableMenuItemViewModel>.Empty;

        protected static ImmutableArray<SearchableMenuItemViewModel> _GenerateSubHeading(string folder) =>
            !folder.IsNullEmptyOrWhiteSpace() ? _CreateSubHeader(folder) : ImmutableArray<SearchableMenuItemViewModel>.Empty;

        protected static ImmutableArray<SearchableMenuItemViewModel> _CreateHeader(string folder, bool displayAsNew) =>
            ImmutableArray.Create(SearchableMenuItemViewModel.CreateHeader(folder, displayAsNew));

        protected static ImmutableArray<SearchableMenuItemViewModel> _CreateSubHeader(string folder) =>
            ImmutableArray.Create(SearchableMenuItemViewModel.CreateSubHeader(folder));
    }
}
