/*
 * View model for the notice about an inactive user in an organisation; its command opens the
 * related help page.
 */
using System.Windows.Input;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.ChainWarnings
{
    public class InactiveUserInOrganisationViewModel : ViewModelBase
    {
        public InactiveUserInOrganisationViewModel(IUriOpenerService uriOpenerService,
            string userAccountName, string organisationName)
        {
            UserName = userAccountName;
            OrganisationName = organisationName;
            // The service is used only when the command runs, not at construction.
            HelpCentreCommand = new RelayCommand(() => uriOpenerService.OpenArchivingOldUserAccountsPage());
        }

        public string UserName { get; }
        public string OrganisationName { get; }
        public ICommand HelpCentreCommand { get; }
    }
}
