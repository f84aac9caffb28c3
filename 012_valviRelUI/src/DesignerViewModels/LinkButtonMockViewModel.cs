/*
 * Supplies a design-time link button with fixed text and a left-arrow icon drawn in its own
 * foreground brush.
 */
using valviRel.UI.Shared.Components.Buttons;
using Valvirel.Library.Extensions;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    internal class LinkButtonMockViewModel : ILinkButtonViewModelForDesigner
    {
        /// <summary>
        /// Throws, so a click in a running preview raises NotImplementedException.
        /// </summary>
        public void OnClick()
        {
            throw new System.NotImplementedException();
        }

        public LinkButtonViewModel.IconType Icon { get; }
        public string Text => "Example";

        /// <summary>
        /// As an expression body, this rebuilds the icon from SvgIconsHelper on every read. Icon
        /// itself stays at its default enum value.
        /// </summary>
        public ImageSource IconSource => SvgIconsHelper.GetIcon("Line.Arrow.Left", ForegroundColor);

        public SolidColorBrush ForegroundColor { get; } = BrushesHelper.Blue.Intensity100;
    }
}
