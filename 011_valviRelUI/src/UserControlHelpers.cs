/*
 * Clears a control's DataContext each time it unloads, so it stays null if the control is loaded
 * again.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI
{
    public static class UserControlHelpers
    {
        public static void RemoveDataContextOnUnload(this UserControl userControl)
        {
            userControl.Unloaded += (sender, args) => userControl.DataContext = null;
        }
    }
}
