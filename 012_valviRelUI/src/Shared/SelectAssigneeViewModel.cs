/*
 * A view model for picking an assignee. It shows the current selection as text, an icon or a dot,
 * and border brushes, and on click swaps to an autocomplete search box that filters the full item
 * list. The selection and item-list observables are combined and handled on the dispatcher, so the
 * display follows whichever of them changed last. Choosing an item only calls the supplied apply
 * callback, and the shown selection changes only when the selected-item observable emits. The
 * autocomplete and every subscription belong to one CompositeDisposable, which Dispose releases.
 */
#nullable disable
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    public class SelectAssigneeViewModel : ViewModelBase, ISelectAssigneeViewModel, IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        private string _selectedItemDescription;
        private TagItem _selectedAssignee;
        private Brush _selectedItemBorderBrush;
        private Brush _selectedItemDotBrush;
        private string _selectedItemIcon;
        private bool _selectedItemIconVisible;

        /// <summary>
        /// Starts empty, so a search run before the first combined emission matches nothing. It
        /// also serves as the previous list for spotting list changes.
        /// </summary>
        private ImmutableArray<TagItem> _allItems = ImmutableArray<TagItem>.Empty;

        public SelectAssigneeViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<ImmutableArray<TagItem>> obsAllItems,
            Action<TagItem> fnApplyItem,
            IObservable<TagItem> obsSelectedItem,
            string watermarkText,
            Brush backgroundBrush = null,
            Brush borderBrush = null
        )
        {
            // The filter reads _allItems at call time, so each search sees the latest list rather
            // than the list from construction.
            var autoComplete = new AutoCompleteTextBoxViewModel<TagItem>(
                schedulerProvider,
                search => _FilterWithEmptyState(search),
                tagItem =>
                {
                    fnApplyItem(tagItem);
                    IsSearchBoxVisible = false;
                },
                () => false,
                () =>
                {
                    // With exactly one candidate, that candidate is applied and the search box
                    // closes. With none, the box just closes and the old selection stays. With two
                    // or more, nothing happens and the popup stays open for the user to choose.
                    var possibleItems = SearchBox.PossibleItems;
                    if (possibleItems.Count() == 1)
                    {
                        fnApplyItem(possibleItems.Single());
                        _ShowCurrentlySelectedAssignee();
                    }

                    if (!possibleItems.Any())
                    {
                        _ShowCurrentlySelectedAssignee();
                    }
                },
                watermarkText: watermarkText
            );

            _disposable.Add(autoComplete);
            // The grouped and sorted collection view is rebuilt over PossibleItems each time the
            // autocomplete reports new results.
            autoComplete.ItemsUpdated.Subscribe(_ => _UpdateCollectionView(SearchBox.PossibleItems)).DisposeWith(_disposable);

            SearchBox = autoComplete;
            BackgroundBrush = backgroundBrush ?? BrushesHelper.GreyScale.White;
            BorderBrush = borderBrush ?? BrushesHelper.GreyScale.Metal;

            // CombineLatest waits until both observables have emitted once. After that, a new
            // value from either one re-emits with the latest value of the other.
            obsSelectedItem.CombineLatest(obsAllItems, (selectedItem, allItems) => new { selectedItem, allItems })
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(data =>
                {
                    var selectedItem = data.selectedItem;
                    SelectedAssignee = selectedItem;
                    // A null selection shows a prompt and transparent brushes in place of item
                    // details.
                    SelectedItemDescription = selectedItem != null ? selectedItem.GetDisplayText() : "Click to search assignees";
                    SelectedItemIcon = selectedItem?.Icon;
                    SelectedItemComposeIcon = selectedItem?.ComposeIcon;
                    SelectedItemIconVisible = selectedItem?.IconVisible ?? false;

                    SelectedItemBorderBrush = selectedItem?.BorderBrush ?? Brushes.Transparent;
                    SelectedItemDotBrush = selectedItem?.DotBrush ?? Brushes.Transparent;

                    var allItems = data.allItems;

                    // The new list is compared with the previous one by Id only. For example, the
                    // same Ids with changed display text counts as familiar, so no new search
                    // runs.
                    var familiar = allItems.SequenceEqualsByFunction(_allItems, (a, b) => a.Id.EqualsSafe(b.Id));
                    _allItems = allItems;

                    // An open search is re-run only when the list really changed, so the results
                    // do not keep stale items.
                    if (!familiar && autoComplete.Text != null)
                    {
                        autoComplete.RefreshSearch();
                    }
                }).DisposeWith(_disposable);
        }

        private ImmutableArray<TagItem> _FilterWithEmptyState(string search)
        {
            return SimpleTextSearchHelper.FilterWithSearches(_allItems, x => x.GetSearchTerms(), search);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public TagItem SelectedAssignee
        {
            get => _selectedAssignee;
            private set => SetProperty(ref _selectedAssignee, value);
        }

        public string SelectedItemDescription
        {
            get => _selectedItemDescription;
            private set => SetProperty(ref _selectedItemDescription, value);
        }

        public Brush SelectedItemBorderBrush
        {
            get => _selectedItemBorderBrush;
            private set => SetProperty(ref _selectedItemBorderBrush, value);
        }

        public Brush SelectedItemDotBrush
        {
            get => _selectedItemDotBrush;
            private set => SetProperty(ref _selectedItemDotBrush, value);
        }

        public IconKind? SelectedItemComposeIcon
        {
            get => _selectedItemComposeIcon;
            private set => SetProperty(ref _selectedItemComposeIcon, value);
        }

        public string SelectedItemIcon
        {
            get => _selectedItemIcon;
            private set => SetProperty(ref _selectedItemIcon, value);
        }

        public bool SelectedItemIconVisible
        {
            get => _selectedItemIconVisible;
            // SelectedItemEllipseVisible has no backing field of its own, so its change
            // notification is raised here, alongside the flag it inverts.
            private set => SetPropertyWithAction(ref _selectedItemIconVisible, value, _ => OnPropertyChangedExplicit(nameof(SelectedItemEllipseVisible)));
        }

        public bool SelectedItemEllipseVisible => !SelectedItemIconVisible;

        public IAutoCompleteTextBoxViewModel<TagItem> SearchBox { get; }
        public Brush BackgroundBrush { get; }
        public Brush BorderBrush { get; }
        public ICollectionView CollectionView { get; private set; }

        private bool _isSearchBoxVisible;

        public bool IsSearchBoxVisible
        {
            get => _isSearchBoxVisible;
            set => SetProperty(ref _isSearchBoxVisible, value);
        }

        private IconKind? _selectedItemComposeIcon;

        /// <summary>
        /// Clearing the text starts a fresh search, and focusing the box lets the user type
        /// straight away.
        /// </summary>
        public void OnSelectedItemClicked()
        {
            IsSearchBoxVisible = true;
            SearchBox.Text = string.Empty;
            SearchBox.FocusManager.IsFocused = true;
        }

        /// <summary>
        /// Closes the popup, drops focus and hides the search box, returning the control to the
        /// selection display.
        /// </summary>
        private void _ShowCurrentlySelectedAssignee()
        {
            SearchBox.IsPopupOpen = false;
            SearchBox.FocusManager.IsFocused = false;
            IsSearchBoxVisible = false;
        }

        private void _UpdateCollectionView(System.Collections.Generic.ICollection<TagItem> dataSource)
        {
            // The view is grouped by Description and sorted ascending by UserStatusType. Because
            // CollectionView is replaced rather than set through SetProperty, the change is
            // announced explicitly.
            CollectionView = CollectionViewSource.GetDefaultView(dataSource);
            CollectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(TagItem.Description)));
            CollectionView.SortDescriptions.Add(new SortDescription(nameof(TagItem.UserStatusType), ListSortDirection.Ascending));

            OnPropertyChangedExplicit(nameof(CollectionView));
        }
    }
}
