using System;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.ViewModels;
using valviRel.UI.Shared;

namespace valviRel.UI.UiBrowser
{
    /// <summary>
    /// Test window with a button per warning window it can show.
    /// </summary>
    public class UiBrowserViewModel : ViewModelBase
    {
        public UiBrowserViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            Action showUnsupportChainInvalidWindow,
            Action showUserInactiveInOrganisation,
            Action showOrgInState)
        {
            ShowUnsupportedChainVersion = new ButtonViewModel(new RelayCommand(showUnsupportChainInvalidWindow), true, "Unsupported version");
            ShowUserInactiveInOrganisation = new ButtonViewModel(new RelayCommand(showUserInactiveInOrganisation), true, "User inactive in organisation");
            ShowOrganisationConnected = new ButtonViewModel(new RelayCommand(showOrgInState), true, "Organisation connected");
        }

        public ButtonViewModel ShowUnsupportedChainVersion { get; }
        public ButtonViewModel ShowUserInactiveInOrganisation { get; }
        public ButtonViewModel ShowOrganisationConnected { get; }
    }
}
