/*
 * Shared layout values and UI text read by the views: font sizes, input border and padding
 * thicknesses, corner radius and a button caption.
 */
using System.Windows;

namespace valviRel.UI
{
    public static class Constants
    {
        public static readonly double DefaultFontSize = 14;
        /// <summary>
        /// Evaluates to 14 * 3 / 2 = 21, which depends on DefaultFontSize being declared above it.
        /// </summary>
        public static readonly double HeadingFontSize = DefaultFontSize * 3 / 2;
        public static readonly double ValidationErrorFontSize = 13;

        /// <summary>
        /// Thickness takes left, top, right, bottom, so the top border is 3 and the other sides are
        /// 1.
        /// </summary>
        public static readonly Thickness InputDefaultBorderThickness = new Thickness(1, 3, 1, 1);
        public static readonly Thickness InputDefaultPadding = new Thickness(8);
        public static readonly CornerRadius DefaultControlCornerRadius = new CornerRadius(4);

        public static readonly string CreatePatientTriageRequestText = "Create Patient Triage Request";
    }
}
