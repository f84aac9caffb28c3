/*
 * Declares a multi-select drop-down button and its menu item contract, where each item reports
 * whether it is a button or a checkbox.
 */
using System.Collections.Immutable;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public interface IDropDownButtonMultiSelectViewModel
    {
        bool IsEnabled { get; }
        string Title { get; }
        /// <summary>
        /// MenuItems is typed to the checkbox item class, while AllMenuItems uses the
        /// IDropDownMultiSelectMenuItem interface.
        /// </summary>
        ImmutableArray<CheckboxDropDownMultiSelectMenuItem> MenuItems { get; }
        ImmutableArray<IDropDownMultiSelectMenuItem> AllMenuItems { get; }
        string ButtonImageUrl { get; }
        bool IsButtonImageVisible { get; }
        void SetIsEnabled(bool isEnabled);
        /// <summary>
        /// Returns bool?, so null is a third result beside checked and unchecked.
        /// </summary>
        bool? GetMenuItemCheckedByText(string text);
    }

    public interface IDropDownMultiSelectMenuItem
    {
        string Text { get; }
        bool IsButton { get; }
        bool IsCheckbox { get; }
        bool IsChecked { get; set; }
        ICommand Command { get; }
    }
}
