/*
 * Implements ISplitButtonViewModel as an enabled, closed split button whose selected item is a
 * scheduling entry with a completed-task action and whose dropdown heading is set.
 * HasMultipleItems is true while MenuItems has no initializer. Command and ToggleDropdownCommand
 * are null, and every update or add method does nothing.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class SplitButtonMockViewModel : ISplitButtonViewModel
    {
        public ICommand Command { get; }
        public bool IsEnabled { get; set; } = true;
        public bool IsDropdownOpen { get; set; }
        public ISplitButtonMenuItemViewModel SelectedItem { get; } = new SplitButtonMenuItemViewModel("Send tomorrow at 8am", () => Task.CompletedTask);
        public bool HasMultipleItems { get; } = true;
        public ImmutableArray<DropDownMenuItem> MenuItems { get; }
        public string DropdownHeading { get; set; } = "Schedule message";

        public ICommand ToggleDropdownCommand { get; }
        public void UpdateSelectedItemNoActions(System.Guid id)
        {
        }

        public void UpdateSelectedItem(System.Guid id)
        {
        }

        public void AddMenuItem(ISplitButtonMenuItemViewModel menuItem)
        {
        }
    }
}
