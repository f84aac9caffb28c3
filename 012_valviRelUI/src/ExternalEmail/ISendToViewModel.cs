using System.Collections.Immutable;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.ExternalEmail;

/// <summary>
/// Contract for the To field: address entry, validation, directory pick and scanned addresses.
/// </summary>
public interface ISendToViewModel
{
    /// <summary>
    /// Total contact count, used with FilteredContactsCountWhenContactSelected.
    /// </summary>
    int AllContactsCount { get; }

    string LinkText { get; }

    string LinkUrl { get; }

    string EmailAddress { get; set; }

    /// <summary>
    /// Null when no contact has been picked from the directory.
    /// </summary>
    int? FilteredContactsCountWhenContactSelected { get; }

    /// <summary>
    /// Stops error rendering e.g. first render.
    /// </summary>
    /// <remarks>
    /// Possibly similar to 'HasValidationRun' or 'ValidationDelayed', used in ControlValidationHelper
    /// </remarks>
    bool IsInitialEmail { get; }

    /// <summary>
    /// True when the address came from the directory, not typed in.
    /// </summary>
    bool PickedContactFromDirectory { get; }

    /* ValidationMessage & icon are messages to the user re: validation; done here in ExternalEmailSendToViewModel
     * to encapsulate the functionality in the control
     */
    string ValidationMessage { get; }

    /// <summary>
    /// Brush and icon show the validation message's severity.
    /// </summary>
    SolidColorBrush ValidationMessageBrush { get; }

    ImageSource ValidationIcon { get; }

    /* Scanned addresses handling */
    bool EmailAddressScanningInProgress { get; }

    bool IsScannedEmailAddressesListVisible { get; }

    ScannedEmailAddressesViewModel ScannedEmailAddressesViewModel { get; }

    bool ScannedEmailAddressClicked { get; }

    /// <summary>
    /// Must be called before EmailAddressScanningFinished so the in-progress flag is set first.
    /// </summary>
    void EmailAddressScanningStarted();

    /// <summary>
    /// Takes distinct addresses, so a duplicate found in several attachments appears once.
    /// </summary>
    void EmailAddressScanningFinished(ImmutableHashSet<string> foundAddresses);

    /// <summary>
    /// Returns whether the To field is valid and updates the message shown to the user.
    /// </summary>
    bool ValidateToFieldAndDisplayValidationMessage();

    // Hacky for 'mark urgent'
    bool MarkedUrgent { get; set; }

    // For when the "contacts" tracking is brought in
    RelayCommand<EmailContact> ContactClickedCommand { get; }

    /// <summary>
    /// Card for the picked contact.
    /// </summary>
    SelectedContactViewModel SelectedContactCard { get; }

    IEmailAddressBoxWithDirectoryPopOverViewModel EmailAddressBoxWithDirectory { get; }

    string ScannedAddressesMessage { get; }

    SolidColorBrush ScannedAddressesMessageBackgroundBrush { get; }

    ImageSource ScannedAddressesIcon { get; }

    /// <summary>
    /// Null when no contact has been picked.
    /// </summary>
    EmailContact SelectedContact { get; }

    // Underlying ExternalEmailComposeViewModel calls this to disable controls.
    bool IsEnabled { get; set; }

    // Error state for the characters found in attachments
    bool ShowScannedAddressesErrorState { get; }

    /// <summary>
    /// Warning text shown when a delivery failure report has been received.
    /// </summary>
    string NdrReceivedWarning { get; }
}

// To give us an access point for parameterless icons without needing to inject into all parents
internal interface ISendToViewModelForDesigner : ISendToViewModel
{
    /// <summary>
    /// Used by the designer only.
    /// </summary>
    ImageSource InfoIcon { get; }

    /// <summary>
    /// Lets the user send without waiting for the attachment scan.
    /// </summary>
    ICommand SkipAttachmentScanCommand { get; }
}
