/*
 * Searchable menu: the selected item title, an autocomplete search box, a new-badge flag and a
 * handler for clicks on the selected item.
 */
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public interface ISearchableMenuViewModel
    {
        string SelectedItemTitle { get; }

        AutoCompleteTextBoxViewModel<SearchableMenuItemViewModel> SearchBox { get; }

        bool DisplayNewBadgeForItem { get; }

        void OnSelectedItemClicked();
    }
}
