/*
 * Immutable view model for a thread header. It holds the current user's name, a flag for showing a
 * location update, and RelayCommands wrapping the two supplied actions. Empty is a shared instance
 * with a null user, no location update and commands that do nothing.
 */
using System;
using System.Windows.Input;
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    public class ThreadContextViewModel
    {
        public string CurrentUser { get; }
        public ICommand ClickUser { get; }

        public bool ShowLocationUpdate { get; }
        public ICommand ClickLocation { get; }

        public ThreadContextViewModel(
            string currentUser,
            Action clickUser,
            bool showLocationUpdate,
            Action clickLocation)
        {
            CurrentUser = currentUser;
            ClickUser = new RelayCommand(clickUser);
            ShowLocationUpdate = showLocationUpdate;
            ClickLocation = new RelayCommand(clickLocation);
        }

        public static ThreadContextViewModel Empty { get; } = new ThreadContextViewModel(null, Actions.Empty, false, Actions.Empty);
    }
}
