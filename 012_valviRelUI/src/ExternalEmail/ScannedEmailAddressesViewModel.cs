/*
 * Holds an immutable list of email address entries, each pairing an address string with the
 * command bound to its selection. Both types are plain holders whose setters raise no change
 * notification of their own.
 */
using System.Collections.Immutable;
using System.Windows.Input;

namespace valviRel.UI.ExternalEmail
{
    public class ScannedEmailAddressesViewModel : ViewModelBase, IScannedEmailAddressesViewModel
    {
        public ScannedEmailAddressesViewModel(ImmutableArray<ScannedEmailAddress> scannedEmailAddresses)
        {
            ScannedEmailAddresses = scannedEmailAddresses;
        }

        public ImmutableArray<ScannedEmailAddress> ScannedEmailAddresses { get; set; }
    }

    public class ScannedEmailAddress
    {
        public ScannedEmailAddress(string emailAddress, ICommand onSelectAction)
        {
            EmailAddress = emailAddress;
            OnSelectAction = onSelectAction;
        }

        public string EmailAddress { get; set; }
        public ICommand OnSelectAction { get; set; }
    }
}
