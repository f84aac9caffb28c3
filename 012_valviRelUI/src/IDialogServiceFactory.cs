/*
 * Builds a dialog service bound to one MahApps window and to the settings service.
 */
using valviRel.ServiceLayer.Interfaces;
using MahApps.Metro.Controls;

namespace valviRel.UI
{
    public interface IDialogServiceFactory
    {
        IDialogService Create(MetroWindow window, ISettingsService _settingsService);
    }
}
