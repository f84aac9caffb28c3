/*
 * Supplies a visible rich label with fixed text and tooltip; foreground, background and icon all
 * use the same Yellow130 brush, and each value is set once at construction.
 */
using valviRel.UI.Shared;
using System.Windows.Media;
using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class RichLabelMockViewModel : IRichLabelViewModel
    {
        public bool IsVisible { get; } = true;

        public string LabelText { get; } = "Label";

        public Brush ForegroundBrush { get; } = BrushesHelper.Yellow130;

        public Brush BackgroundBrush { get; } = BrushesHelper.Yellow130;

        public DrawingImage Image { get; } = SvgIconsHelper.GetIcon("Fill.Assign", BrushesHelper.Yellow130);

        public string ToolTipText { get; } = "Some helpful information";
    }    
}
