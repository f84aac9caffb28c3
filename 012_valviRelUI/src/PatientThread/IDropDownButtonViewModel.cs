/*
 * Declares a button with colours, text, a command, an enabled flag, a spinner flag and a drop-down
 * list.
 */
using valviRel.UI.Shared;
using System.Collections.Immutable;

namespace valviRel.UI.PatientThread
{
    public interface IDropDownButtonViewModel
    {
        System.Windows.Media.Brush Foreground { get; }
        System.Windows.Media.Brush Background { get; }
        string Content { get; }
        System.Windows.Input.ICommand Command { get; }
        bool IsEnabled { get; }
        bool IsSpinnerActive { get; }
        string DisplayMemberPath { get; }
        bool AnyDropOptions { get; }
        /// <summary>
        /// An ImmutableArray left at its default value throws when enumerated, unlike
        /// ImmutableArray.Empty.
        /// </summary>
        ImmutableArray<DropDownButtonItem> DropDownSource { get; }
    }
}
