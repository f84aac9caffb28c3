/*
 * Declares a bar of buttons whose selection is exposed both as a settable index into Items and as
 * a command taking the chosen ButtonBarItem.
 */
using valviRel.UI.Shared;
using System.Collections.Immutable;
using System.Windows;

namespace valviRel.UI.PatientThread
{
    public interface IButtonBarViewModel
    {
        bool IsVisible { get; set; }
        ImmutableArray<ButtonBarItem> Items { get; }
        int SelectedIndex { get; set; }
        RelayCommand<ButtonBarItem> SelectionChanged { get; }
    }
}
