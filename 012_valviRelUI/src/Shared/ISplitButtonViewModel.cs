/*
 * Declares a split button holding menu items, a selected ISplitButtonMenuItemViewModel, and
 * commands for the main action and for toggling the dropdown.
 */
using PropertyChanged;
using System.Collections.Immutable;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public interface ISplitButtonViewModel
    {
        ICommand Command { get; }
        bool IsDropdownOpen { get; set; }
        bool IsEnabled { get; set; }
        ImmutableArray<DropDownMenuItem> MenuItems { get; }
        ISplitButtonMenuItemViewModel SelectedItem { get; }
        ICommand ToggleDropdownCommand { get; }
        bool HasMultipleItems { get; }
        string DropdownHeading { get; set; }

        void AddMenuItem(ISplitButtonMenuItemViewModel menuItem);
        /// <summary>
        /// Both update methods take a Guid, the type of ISplitButtonMenuItemViewModel.Id.
        /// </summary>
        void UpdateSelectedItemNoActions(System.Guid id);
        void UpdateSelectedItem(System.Guid id);
    }
}
