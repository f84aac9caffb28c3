/*
 * Backs a browser update notification: its restart command calls the given restart action and then
 * the close action, in that order.
 */
using System;
using System.Windows.Input;

namespace valviRel.UI.BrowserUpdateNotification
{
    public class BrowserUpdateNotificationViewModel : ViewModelBase
    {
        public ICommand RestartCommand { get; }
        public BrowserUpdateNotificationViewModel(
            Action fnRestart,
            Action fnClose
            )
        {
            RestartCommand = new RelayCommand(() =>
            {
                fnRestart();
                fnClose();
            });
        }
    }
}
