/*
 * Builds a searchable menu of slot-type names with fixed prompt text and flags and no suggest
 * action. Each search yields one flat row per matching name, without headings.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public class SelfBookSlotTypeSelectorViewModel : SearchableMenuViewModel<string>
    {
        public SelfBookSlotTypeSelectorViewModel(IDesktopSchedulerProvider schedulerProvider, IObservable<ImmutableArray<string>> obsAllItems,
            Action<string> fnSelectItem, IObservable<string> obsSelectedItem)
            : base(schedulerProvider, obsAllItems,
                fnSelectItem, obsSelectedItem,
                null, "Search for a slot type", null, null, 0d, false, false, true) { }

        protected override string GetTitle(string data) => data;

        /// <summary>
        /// Each name is matched only against itself. A row's click calls fnSelectItem directly with
        /// that name.
        /// </summary>
        protected override ImmutableArray<SearchableMenuItemViewModel> _FilterItemsToDisplay(ImmutableArray<string> allItems, string search, Action<string> fnSelectItem)
            => allItems.FilterWithSearches(x => ImmutableArray.Create(x), search)
                .ToImmutableArray(x => SearchableMenuItemViewModel.CreateNoMessageTemplate(x, () => fnSelectItem(x)));
    }
}
