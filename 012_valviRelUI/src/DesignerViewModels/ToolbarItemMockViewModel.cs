/*
 * Provides constant values that render one toolbar item with every element visible at once: a
 * title, helper text, an accent border, a badge showing 2 in the red brush, a label and an active
 * spinner. Command and LinkText are given no values and stay null.
 */
using System.Windows.Input;
using System.Windows.Media;
using valviRel.UI.Toolbar;

namespace valviRel.UI.DesignerViewModels
{
    public class ToolbarItemMockViewModel : IToolbarItemViewModel
    {
        public ICommand Command { get; }
        public string Title { get; } = "ALTATECWeb is not running";
        public string ToolTip { get; } = "Tooltip";
        public string HelperText { get; } = "Please open ALTATECWeb";
        public string LinkText { get; }
        public Brush BorderBrush { get; } = BrushesHelper.AccentColourBrush;
        public bool IsEnabled { get; } = true;
        public string BadgeDisplay { get; } = "2";
        public Brush BadgeDisplayBrush { get; } = BrushesHelper.Red.Intensity100;
        public string LabelText { get; } = "NEW";
        public bool IsSpinnerActive { get; } = true;
    }
}
