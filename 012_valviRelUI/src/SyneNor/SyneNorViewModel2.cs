/*
 * Runs a reason search on top of the base autocomplete class, which receives fnGetFilteredItems
 * and the key and mouse callbacks. After every items update the first result is preselected, the
 * dropdown count text is rebuilt and the view flips between the result list and a no-results page.
 * Enter turns the selected reason into a CardViewModel, or with no selection sends the typed text
 * to fnAddNewItem. Dispose must run to end the ItemsUpdated subscription.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;
using valviRel.UI.Toolbar;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace valviRel.UI.SyneNor
{
    /// <summary>
    /// Same behaviour as SyneNorViewModel, exposed through ISyneNorViewModel2.
    /// </summary>
    public class SyneNorViewModel2 : AutoCompleteTextBoxViewModel<ReasonListItem>, ISyneNorViewModel2<ReasonListItem>
    {
        private bool _displayItems;
        private ICardViewModel _cardViewModel;
        private string _dropdownResults;
        private readonly Func<ReasonForCalling, Task> _onSuggestEdit;
        private readonly IDisposable _disposable;

        /// <summary>
        /// Enter opens the selected reason's card; with nothing selected, as on the no-results
        /// page, AddItemCommand hands the typed text to fnAddNewItem.
        /// </summary>
        public SyneNorViewModel2(IDesktopSchedulerProvider schedulerProvider, Func<string, IEnumerable<ReasonListItem>> fnGetFilteredItems,
            Func<bool> fnHasSelectedItem, Action fnAddItem, Action<Key, ModifierKeys> onSearchBoxKeyDown, Action<string> onItemMouseDown,
            Func<ReasonForCalling, Task> onSuggestEdit, Action<string> fnAddNewItem)
            : base(schedulerProvider, fnGetFilteredItems, Actions.Empty<ReasonListItem>, fnHasSelectedItem, fnAddItem,
                Actions.Empty, Actions.Empty, Actions.Empty, Actions.Empty, Actions.Empty<bool>, Actions.Empty,
                onSearchBoxKeyDown, onItemMouseDown, null, "Ask me anything...", false, () => false,
                false, 0, true, false, TimeSpan.Zero, ImmutableArray<ReasonListItem>.Empty, 350, false, true, 650)
        {
            _onSuggestEdit = onSuggestEdit;
            // The lambda reads Text at execution time, so whatever is typed when the command fires
            // is what fnAddNewItem gets.
            AddItemCommand = new RelayCommand(() => fnAddNewItem(Text));
            // Recomputes both display properties on every update; e.g. two items give "2 results"
            // and the list, zero items give "0 results" and the no-results page.
            _disposable = ItemsUpdated.Subscribe(_ =>
            {
                DisplayItems = PossibleItems.Any();
                DropdownResults = $"{PossibleItems.Length} {_GetResultsText(PossibleItems.Length)}";
            });
        }

        public override void Dispose()
        {
            // Ends the items subscription first, then lets the base class dispose.
            _disposable.Dispose();
            base.Dispose();
        }

        public bool DisplayNoResultsPage => !DisplayItems;

        public string DropdownResults
        {
            get => _dropdownResults;
            private set { SetProperty(ref _dropdownResults, value); }
        }

        public bool DisplayItems
        {
            get => _displayItems;
            private set 
            { 
                // DisplayNoResultsPage is derived from DisplayItems, so its change notification is
                // raised from this setter.
                SetPropertyWithAction(ref _displayItems, value, _=> OnPropertyChanged(nameof(DisplayNoResultsPage)));
            }
        }

        public ICommand AddItemCommand { get; }

        public ICardViewModel CardViewModel
        {
            get => _cardViewModel;
            private set => SetProperty(ref _cardViewModel, value);
        }

        protected override void _OnEnter()
        {
            if (SelectedItem == null)
            {
                AddItemCommand.Execute(null);
                return;
            }
            
            // The cast throws InvalidCastException when the selected Item is not a
            // ReasonForCalling; every Enter builds a fresh card, replacing the previous one.
            CardViewModel = new CardViewModel((ReasonForCalling)SelectedItem.Item, _onSuggestEdit);
        }

        protected override void _AfterUpdateItems()
        {
            if (!PossibleItems.IsEmpty)
            {
                // Selecting the first result lets Enter open it directly; an empty result leaves
                // SelectedItem untouched here.
                SelectedItem = PossibleItems.First();
            }
        }

        /// <summary>
        /// Singular only for exactly one, so 0 and 2 both read "results".
        /// </summary>
        private static string _GetResultsText(int numberOfItems) =>
            numberOfItems == 1
                ? "result"
                : "results";

        private static readonly AnalyticsContentTracker _analyticsTracker = DesktopAnalytics.Tracker.Content();
    }
}
