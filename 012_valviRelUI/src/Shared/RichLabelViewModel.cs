/*
 * An immutable label model holding visibility, text, tooltip, two brushes and an icon image drawn
 * in the foreground brush.
 */
using System.Windows.Media;

namespace valviRel.UI.Shared
{
    public class RichLabelViewModel : IRichLabelViewModel
    {
        /// <summary>
        /// Only visibility and tooltip vary here: the icon key, the "Limited" text and the yellow
        /// brush pair are fixed.
        /// </summary>
        public static RichLabelViewModel CreateLimitWarningLabel(bool isVisible, string tooltipText) => 
            new RichLabelViewModel(isVisible, "Fill.Lock.Locked", "Limited", tooltipText, BrushesHelper.Yellow130, BrushesHelper.Yellow10);

        public RichLabelViewModel(bool isVisible, string icon, string labelText, string toolTipText, SolidColorBrush foregroundBrush, SolidColorBrush backgroundBrush)
        {
            IsVisible = isVisible;
            LabelText = labelText;
            ToolTipText = toolTipText;
            ForegroundBrush = foregroundBrush;
            BackgroundBrush = backgroundBrush;
            // The image is built once from the icon key and the foreground brush, and every
            // property is get-only, so the icon colour stays tied to the brush given here.
            Image = SvgIconsHelper.GetIcon(icon, foregroundBrush);
        }

        public bool IsVisible { get; }
        public string LabelText { get; }
        public Brush ForegroundBrush { get; }
        public Brush BackgroundBrush { get; }
        public DrawingImage Image { get; }
        public string ToolTipText { get; }
    }
}
