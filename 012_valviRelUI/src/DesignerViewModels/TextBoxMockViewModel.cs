/*
 * Implements ITextBoxViewModelForDesigner as a focused single-line text box with sample text and a
 * watermark. It has a one-unit silver border, five units of padding and a white background, and
 * starts out of the error state.
 */
using valviRel.UI.Shared.Components.Forms;
using SvgIconsHelper = valviRel.UI.SvgIconsHelper;
using BrushesHelper = valviRel.UI.BrushesHelper;

namespace valviRel.UI.DesignerViewModels
{
    public class TextBoxMockViewModel : ITextBoxViewModelForDesigner
    {
        public bool IsMultiLine => false;
        public bool InErrorState { get; set; }

        public bool IconHasMouseOver => false;

        /// <summary>
        /// Icon and LeftIcon request the same cross icon in zinc grey. Both are expression-bodied,
        /// so SvgIconsHelper is called on every read.
        /// </summary>
        public System.Windows.Media.ImageSource Icon =>
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Zinc);

        public string Text { get; set; } = "Here is some text";
        public bool HasFocus { get; set; } = true;
        public string Watermark { get; } = "Here is a watermark";
        public System.Windows.Media.SolidColorBrush BorderBrush { get; } = BrushesHelper.GreyScale.Silver;
        public System.Windows.Media.SolidColorBrush BackgroundBrush { get; } = BrushesHelper.GreyScale.White;
        public int BorderThickness { get; } = 1;
        public int BorderPadding { get; } = 5;

        public System.Windows.Media.ImageSource LeftIcon =>
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Zinc);
        public bool HasLeftIcon => true;
    }
}
