/*
 * Turns a hub connection state into an immutable set of display values for a status indicator:
 * text, brush, whether it is shown and whether its spinner runs. Because the constructor is
 * private, instances come only from the two static factories.
 */
using System;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class TextBrush
    {
        public string Text { get; }

        public Brush Brush { get; }

        public bool IsVisible { get; }

        public bool IsSpinnerActive { get; }

        public static TextBrush CreateEmpty()
        {
            // The empty instance has null text, a transparent brush, and is hidden with no
            // spinner.
            return new TextBrush(null, Brushes.Transparent, false, false);
        }

        /// <summary>
        /// Open is the only mapped state that hides the indicator. Starting and Closed both show
        /// the spinner. Uninitialised shows orange "Unknown" without a spinner. Any other enum
        /// value throws.
        /// </summary>
        public static TextBrush Create(HubConnectionState status)
        {
            switch (status)
            {
                case HubConnectionState.Uninitialised:
                    return new TextBrush("Unknown", BrushesHelper.Orange.Intensity100, true, false);
                case HubConnectionState.Starting:
                    return new TextBrush("Starting", BrushesHelper.Orange.Intensity100, true, true);
                case HubConnectionState.Closed:
                    return new TextBrush("Connection Closed", BrushesHelper.Red.Intensity100, true, true);
                case HubConnectionState.Open:
                    return new TextBrush("Connected", BrushesHelper.AccentColourBrush, false, false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        private TextBrush(string text, Brush brush, bool isVisible, bool isSpinnerActive)
        {
            Text = text;
            Brush = brush;
            IsVisible = isVisible;
            IsSpinnerActive = isSpinnerActive;
        }
    }
}
