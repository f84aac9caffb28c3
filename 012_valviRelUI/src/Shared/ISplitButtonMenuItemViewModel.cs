/*
 * Declares one split button entry. It has a Guid Id, execute and select commands and an executing
 * flag, and settable texts for the entry, its tooltips and the primary button.
 */
using PropertyChanged;
using System;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public interface ISplitButtonMenuItemViewModel
    {
        Guid Id { get; }
        bool IsExecuting { get; }
        ICommand OnExecuteAction { get; }
        ICommand OnSelectAction { get; set; }
        string Text { get; set; }
        string ToggleDropdownButtonTooltipText { get; set; }
        string TooltipText { get; set; }
        string PrimaryButtonDisplayText { get; set; }
    }
}
