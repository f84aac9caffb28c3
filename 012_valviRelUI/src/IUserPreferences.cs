/*
 * Reads the saved window position. UpdateAndSave records a new position together with the window
 * state.
 */
using System.Windows;

namespace valviRel.UI
{
    public interface IUserPreferences
    {
        double WindowTop { get; }
        double WindowLeft { get; }

        void UpdateAndSave(double windowTop, double windowLeft,
            WindowState windowState);
    }
}
