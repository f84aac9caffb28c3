/*
 * Declares a label with visibility, text, foreground and background brushes, an image and tooltip
 * text.
 */
using System.Windows.Media;

namespace valviRel.UI.Shared
{
    public interface IRichLabelViewModel
    {
        bool IsVisible { get; }
        string LabelText { get; }
        Brush ForegroundBrush { get; }
        Brush BackgroundBrush { get; }
        DrawingImage Image { get; }

        string ToolTipText { get; }
    }
}
