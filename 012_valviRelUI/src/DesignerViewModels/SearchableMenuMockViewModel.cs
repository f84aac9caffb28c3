/*
 * Shows a searchable menu at design time with a search box, a one-unit border and a "No template"
 * title, while ShowSelectedMessageTemplate keeps its default false. The search box is a real
 * auto-complete view model built with the design-time scheduler, mostly null arguments, no-op
 * callbacks and no items. The click handlers do nothing.
 */
using valviRel.UI.Behaviours;
using valviRel.UI.MessagePatient;
using valviRel.UI.Shared;
using System.Collections.Immutable;
using System.Windows;

namespace valviRel.UI.DesignerViewModels
{
    public class SearchableMenuMockViewModel : ISearchableMenuViewModel
    {
        public bool ShowSelectedMessageTemplate { get; }
        public string SelectedItemTitle { get; } = "No template";
        public bool ShowSearchBox { get; } = true;
        public Thickness BorderThickness { get; } = new Thickness(1);
        /// <summary>
        /// Each menu instance gets its own search box, and its item array starts empty.
        /// </summary>
        public AutoCompleteTextBoxViewModel<SearchableMenuItemViewModel> SearchBox { get; } = 
            new AutoCompleteTextBoxViewModel<SearchableMenuItemViewModel>(
            DesignTimeScheduler.Instance,
            null, null, () => true, null, null, null, null,
            null, null, () => { }, (key, modifierKeys) => { }, (text) => { }, null, null,
            false, () => false, false, 0, true, false, TimeSpan.Zero,
            ImmutableArray<SearchableMenuItemViewModel>.Empty, double.PositiveInfinity, false);
        public bool DisplayNewBadgeForItem { get; set; } = true;


        public void OnSelectedItemClicked()
        {
        }

        public void OnClickedAway()
        {
        }
    }
}
