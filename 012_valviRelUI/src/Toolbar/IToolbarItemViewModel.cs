/*
 * Contract for the bindable state of one toolbar item. It covers title, tooltip, helper, link and
 * label text, the command and enabled flag, border brush, badge text and brush, and spinner flag.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.Toolbar
{
    public interface IToolbarItemViewModel
    {
        string Title { get; }
        string ToolTip { get; }
        string HelperText { get; }
        ICommand Command { get; }
        Brush BorderBrush { get; }
        string LinkText { get; }
        bool IsEnabled { get; }
        string BadgeDisplay { get; }
        Brush BadgeDisplayBrush { get; }
        string LabelText { get; }
        bool IsSpinnerActive { get; }
    }
}
