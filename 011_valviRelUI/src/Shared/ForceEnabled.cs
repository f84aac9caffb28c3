using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// Support class to manage UI enabled state
    /// By default <see cref="UIElement.IsEnabledProperty"/> is always true for <see cref="Control"/> derived objects
    /// Derive <see cref="Control"/> Types from this class to force <see cref="UIElement.IsEnabledProperty"/>-supported bindings not to disable themselves
    /// </summary>
    public class ForceEnabled : ContentControl
    {
        /// <summary>
        /// The override replaces UIElement's coerce callback, which returns the value unchanged. A
        /// disabled parent or a command that cannot execute no longer disables this control. A
        /// false set on the control itself still applies.
        /// </summary>
        static ForceEnabled()
        {
            // Override the metadata for the IsEnabled property.
            IsEnabledProperty.OverrideMetadata(typeof(ForceEnabled),
                new UIPropertyMetadata(
                    true,
                    new PropertyChangedCallback(
                        (_, __) =>
                        {
                            // Do nothing.
                        }),
                    new CoerceValueCallback(
                        (_, x) => x)));
        }
    }
}
