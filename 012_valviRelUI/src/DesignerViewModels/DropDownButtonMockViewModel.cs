/*
 * Implements IDropDownButtonViewModel with constant values: an enabled white-on-blue Send button
 * with its spinner active, a null command, and an empty drop-down source. AnyDropOptions is set to
 * true on its own, separately from DropDownSource, which is empty.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using System.Windows.Media;
using BrushesHelper = valviRel.UI.BrushesHelper;
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
    public class DropDownButtonMockViewModel : IDropDownButtonViewModel
    {
        public Brush Foreground { get; } = BrushesHelper.GreyScale.White;
        public Brush Background { get; } = BrushesHelper.PrimaryBlue;
        public string Content { get; } = "Send";
        public ICommand Command { get; } = null;
        public bool IsEnabled { get; } = true;
        public bool IsSpinnerActive { get; } = true;
        public string DisplayMemberPath { get; } = "Title";
        public ImmutableArray<DropDownButtonItem> DropDownSource { get; } = ImmutableArray<DropDownButtonItem>.Empty;
        public bool AnyDropOptions { get; } = true;
    }
}
