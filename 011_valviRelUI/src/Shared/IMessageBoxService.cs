/*
 * Puts message box display behind an interface that returns the user's MessageBoxResult.
 */
using System.Windows;

namespace valviRel.UI.Shared
{
    public interface IMessageBoxService
    {
        MessageBoxResult Show(
	        string text,
            string caption,
            MessageBoxButton button,
            MessageBoxImage icon);
    }
}
