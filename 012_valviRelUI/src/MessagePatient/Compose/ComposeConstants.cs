/*
 * Supplies the compose screen's icons. Each method asks SvgIconsHelper for a named SVG icon drawn
 * with the given brush, so every caller can tint the same icon differently.
 */
using System.Windows.Media;

namespace valviRel.UI.MessagePatient.Compose
{
    public static class ComposeConstants
    {
        public static class Icons
        {
            public static DrawingImage Template(SolidColorBrush brush) =>
                SvgIconsHelper.GetIcon("Line.Message", brush);

            public static DrawingImage Florey(SolidColorBrush brush) =>
                SvgIconsHelper.GetIcon("Line.Survey", brush);

            /// <summary>
            /// Pathway uses the plural messages icon, unlike Template's single message icon.
            /// </summary>
            public static DrawingImage Pathway(SolidColorBrush brush) =>
                SvgIconsHelper.GetIcon("Line.Messages", brush);

            public static DrawingImage Locked(SolidColorBrush brush) => SvgIconsHelper.GetIcon("Fill.Lock.Locked", brush);
        }
    }
}
