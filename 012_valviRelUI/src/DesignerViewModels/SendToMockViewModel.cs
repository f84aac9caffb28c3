/*
 * Implements the designer send-to interface with fixed values: validation always passes, scanning
 * callbacks do nothing, and every list is empty or missing. Because the scan start and finish
 * methods are empty, the in-progress flag stays false and no found addresses are kept.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.Shared.Services.Email;
using valviRel.UI.Commands;
using valviRel.UI.ExternalEmail;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer.Entities;


namespace valviRel.UI.DesignerViewModels
{
    public class SendToMockViewModel : ISendToViewModelForDesigner
    {
        /// <summary>
        /// Returns true without checking EmailAddress, and sets no validation message.
        /// </summary>
        public bool ValidateToFieldAndDisplayValidationMessage()
        {
            return true;
        }

        public bool ScannedEmailAddressClicked => false;

        public IEmailAddressBoxWithDirectoryPopOverViewModel EmailAddressBoxWithDirectory { get; }

        public string? ScannedAddressesMessage => null;
        public System.Windows.Media.SolidColorBrush ScannedAddressesMessageBackgroundBrush => BrushesHelper.GreyScale.White;
        public System.Windows.Media.ImageSource ScannedAddressesIcon => SvgIconsHelper.Empty;

        public void EmailAddressScanningStarted()
        {
        }

        public void EmailAddressScanningFinished(ImmutableHashSet<string> foundAddresses)
        {
        }

        public string? EmailAddress { get; set; }
        /// <summary>
        /// Explicit implementation of the base interface, so it is reachable only through an
        /// ISendToViewModel reference; never assigned, it reads null.
        /// </summary>
        int? ISendToViewModel.FilteredContactsCountWhenContactSelected { get; }
        public bool IsInitialEmail => true;
        public bool MarkedUrgent { get; set; }
        /// <summary>
        /// ContactClickedCommand, SelectedContactCard, InfoIcon, SelectedContact and
        /// EmailAddressBoxWithDirectory are never assigned and read as null.
        /// </summary>
        public RelayCommand<EmailContact> ContactClickedCommand { get; }
        public SelectedContactViewModel SelectedContactCard { get; }
        public string? LinkText => null;
        public string? LinkUrl => null;
        public string? ValidationMessage => null;
        public System.Windows.Media.ImageSource ValidationIcon => SvgIconsHelper.Empty;
        public System.Windows.Media.SolidColorBrush ValidationMessageBrush => BrushesHelper.GreyScale.White;

        public System.Windows.Media.ImageSource InfoIcon { get; }
        public bool IsScannedEmailAddressesListVisible => false;

        /// <summary>
        /// Builds a new view model around an empty list on every read.
        /// </summary>
        public ScannedEmailAddressesViewModel ScannedEmailAddressesViewModel =>
            new ScannedEmailAddressesViewModel(ImmutableArray<ScannedEmailAddress>.Empty);

        /// <summary>
        /// No command, so a bound skip button has nothing to run.
        /// </summary>
        public ICommand SkipAttachmentScanCommand => null;
        public int AllContactsCount => 0;

        public bool EmailAddressScanningInProgress => false;
        public bool PickedContactFromDirectory => false;

        public bool IsEnabled { get; set; }

        public bool ShowScannedAddressesErrorState => false;

        public string? NdrReceivedWarning => null;
        public EmailContact SelectedContact { get; }
    }
}
