/*
 * Backs the recipient ("To") field of a send-to flow. Typed text lives in an email address box
 * view model, chosen by a feature flag and replaced whenever the contact is cleared. Each
 * validation runs the text through an ordered chain of checks and turns the outcome into a
 * ToFieldResponse, whose message, icon, brush and link are copied into bound properties. Results
 * of scanning documents for addresses can fill in the field or offer a list to choose from. The
 * last address checked feeds a non-delivery lookup that sets NdrReceivedWarning. Dispose releases
 * the current box and the subscriptions made in the constructor.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Email;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.ExternalEmail
{
    public class SendToViewModel : ViewModelBase, ISendToViewModelForDesigner, ISendToViewModel, IDisposable
    {
        /// <summary>
        /// Outcomes of _IsToFieldValid. ToFieldResponse must handle every value in both of its
        /// switches, or construction throws.
        /// </summary>
        private enum ToFieldStatus
        {
            NullEmptyWhiteSpace,
            GsiFamilyDomain,
            NhsUk,
            ValidAnyAccepted,
            InvalidAnyAccepted,
            ValidSecure,
            ValidNotSecure,
            Invalid,
            OnAmberList,
            BlockedEmail,
        }

        /// <summary>
        /// Read-only once built. The constructor fills the display fields in one pass and the
        /// validity fields in a second. A status that neither switch handles throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private class ToFieldResponse
        {
            public ToFieldResponse(ToFieldStatus status)
            {
                _SetCommonFields(status);

                _SetUniqueFields(status);
            }

            /// <summary>
            /// Sorts statuses into three display groups. Errors get the red error icon and zinc
            /// brush with InErrorState true. Warnings get the orange warning icon but are not
            /// errors. Accepted statuses get no icon and a white brush. InErrorState is separate
            /// from IsValid: InvalidAnyAccepted shows no error styling, yet IsValid is false, so
            /// the field fails without a visible error.
            /// </summary>
            private void _SetCommonFields(ToFieldStatus status)
            {
                Status = status;

                switch (status)
                {
                    case ToFieldStatus.NullEmptyWhiteSpace:
                    case ToFieldStatus.ValidNotSecure:
                    case ToFieldStatus.Invalid:
                    case ToFieldStatus.BlockedEmail:
                        InErrorState = true;

                        Icon = SvgIconsHelper.GetIcon("Fill.Error", BrushesHelper.Red.Intensity100);
                        MessageBrush = BrushesHelper.GreyScale.Zinc;

                        break;
                    case ToFieldStatus.GsiFamilyDomain:
                    case ToFieldStatus.NhsUk:
                    case ToFieldStatus.OnAmberList:
                        InErrorState = false;

                        Icon = SvgIconsHelper.GetIcon("Fill.Warning", BrushesHelper.Orange.Intensity100);
                        MessageBrush = BrushesHelper.GreyScale.Zinc;
                        break;
                    case ToFieldStatus.ValidAnyAccepted:
                    case ToFieldStatus.InvalidAnyAccepted:
                    case ToFieldStatus.ValidSecure:
                        InErrorState = false;

                        Icon = null;
                        MessageBrush = BrushesHelper.GreyScale.White;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(status), status, null);
                }
            }

            /// <summary>
            /// Sets IsValid plus any message and link. Warning statuses stay valid, so the address
            /// still passes while the message is shown. ValidAnyAccepted, InvalidAnyAccepted and
            /// ValidSecure leave message and link null, which clears them in _SetValidationFields.
            /// </summary>
            private void _SetUniqueFields(ToFieldStatus status)
            {
                switch (status)
                {
                    case ToFieldStatus.NullEmptyWhiteSpace:
                        IsValid = false;

                        ValidationMessage = "Enter an email address";

                        break;
                    case ToFieldStatus.ValidAnyAccepted:
                        IsValid = true;

                        break;
                    case ToFieldStatus.InvalidAnyAccepted:
                        IsValid = false;

                        break;
                    case ToFieldStatus.GsiFamilyDomain:
                        IsValid = true;

                        ValidationMessage = "This email address may no longer be in use.";
                        LinkText = "Learn more here.";
                        LinkUrl =
                            "https://www.gov.uk/government/publications/changing-government-email-migrating-from-gsi/changing-government-email-migrating-from-gsi";
                        break;
                    // NhsUk and OnAmberList share one message and link, so the UI shows nothing to
                    // tell these two outcomes apart.
                    case ToFieldStatus.NhsUk:
                    case ToFieldStatus.OnAmberList:
                        IsValid = true;

                        ValidationMessage = "This is not an NHS Secure Email Standard accredited address.";
                        LinkText = "Learn more.";
                        LinkUrl =
                            "https://support.example/en/articles/5543623-who-can-i-email";
                        break;
                    case ToFieldStatus.ValidSecure:
                        IsValid = true;

                        break;
                    case ToFieldStatus.ValidNotSecure:
                        IsValid = false;

                        ValidationMessage = "You can't email this address as it's not secure";

                        break;
                    case ToFieldStatus.Invalid:
                        IsValid = false;

                        ValidationMessage = "This doesn't look like a real email address, please check there are no typos.";
                        
                        break;
                    case ToFieldStatus.BlockedEmail:
                        IsValid = false;

                        ValidationMessage = "This email address cannot be sent to, as it is unsupported by our system.";
                        
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(status), status, null);
                }
            }

            public ToFieldStatus Status { get; private set; }
            public bool IsValid { get; private set; }
            public string ValidationMessage { get; private set; }
            public ImageSource Icon { get; private set; }
            public SolidColorBrush MessageBrush { get; private set; }
            public bool InErrorState { get; private set; }
            public string LinkText { get; private set; }
            public string LinkUrl { get; private set; }
        }

        /// <summary>
        /// Passed as the flow name when a shown validation message is tracked in
        /// _OnToFieldLostFocus.
        /// </summary>
        private const string _emailValidationFlow = "Send to";

        private readonly bool _canShowEmailInDocumentMessage;
        private readonly IContactSearchService _contactSearchService;
        
        private readonly Action _fnOpenDirectory;
        private readonly IExternalEmailService _externalEmailService;
        private readonly ISecureEmailAddressValidator _secureEmailAddressValidator;
        private readonly IClinicianMessagingDomainValidator _clinicianMessagingDomainValidator;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly ISettingsService _settingsService;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IDialogService _dialogService;
        private readonly IFuzzySearchService _fuzzySearchService;
        private readonly Action _onEditEmailAddress;
        private readonly Func<string> _getEmailBody;

        /// <summary>
        /// Built as the constructor's last step. Dispose uses a null-conditional call on it.
        /// </summary>
        private readonly IDisposable _disposable;

        private ImageSource _toValidationIcon;
        private string _toValidationMessage;
        private SolidColorBrush _toValidationMessageBrush;

        private string _scannedAddressesMessage;
        private SolidColorBrush _scannedAddressesMessageBackgroundBrush;
        private ImageSource _scannedAddressesIcon;

        private string _linkText;
        private string _linkUrl;

        private bool _emailAddressScanningInProgress;
        private ScannedEmailAddressesViewModel _scannedEmailAddressesViewModel;
        private bool _isScannedEmailAddressesListVisible;
        private bool _isEnabled;
        private bool _showScannedAddressesErrorState;
        private string _ndrReceivedWarning;

        /// <summary>
        /// Holds the address to check for non-delivery. A value of null clears NdrReceivedWarning
        /// in the subscription from _CreateNdrDetailsSubscription. It is updated on lost focus and
        /// when the box is cleared.
        /// </summary>
        private readonly LatestValueObservable<string> _latestNdrCheckAddress;

        private IEmailAddressBoxWithDirectoryPopOverViewModel _emailAddressBoxWithDirectory;

        private bool _markAsUrgent;
        private SelectedContactViewModel _selectedContactCard;

        /// <summary>
        /// Static, so every instance reports through the same analytics tracker.
        /// </summary>
        private static readonly Valvirel.Library.Extensions.Analytics.Trackers.AnalyticsEmailTracker _tracker = Valvirel.Library.Extensions.Analytics.AnalyticsTrackerExtensions.Email(ServiceLayer.Services.DesktopAnalytics.Tracker);

        /// <summary>
        /// The order of steps matters. The box is created first because SelectedContact prefers the
        /// contact the box already resolved. The contact card is built only when the given
        /// contact's address equals the given text. Validation and the contact-list refresh happen
        /// only for an initial email. The non-delivery check is seeded with the address only in
        /// that same case.
        /// </summary>
        public SendToViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            ISettingsService settingsService,
            IExternalEmailService externalEmailService,
            ISecureEmailAddressValidator secureEmailAddressValidator,
            IClinicianMessagingDomainValidator clinicianMessagingDomainValidator,
            IUriOpenerService uriOpenerService,
            IFuzzySearchService fuzzySearchService,
            EmailContact emailContact,
            string emailAddress,
            bool isInitialEmail,
            bool canShowEmailInDocumentMessage,
            Action onEditEmailAddress,
            Func<string> getEmailBody,
            IDialogService dialogService,
            IContactSearchService contactSearchService,
            Action fnOpenDirectory)
        {
            _externalEmailService = externalEmailService;
            _secureEmailAddressValidator = secureEmailAddressValidator;
            _clinicianMessagingDomainValidator = clinicianMessagingDomainValidator;
            _uriOpenerService = uriOpenerService;
            _settingsService = settingsService;
            _schedulerProvider = schedulerProvider;
            _dialogService = dialogService;
            _fuzzySearchService = fuzzySearchService;
            _onEditEmailAddress = onEditEmailAddress;
            _getEmailBody = getEmailBody;
            _canShowEmailInDocumentMessage = canShowEmailInDocumentMessage;
            _contactSearchService = contactSearchService;
            _fnOpenDirectory = fnOpenDirectory;

            _markAsUrgent = false;
            _isEnabled = true;

            // The box receives callbacks bound to this instance, such as _OnContactSelected and
            // _OnToFieldLostFocus. Those callbacks may use fields, so every dependency is assigned
            // above this line.
            var emailAddressBoxWithDirectory = _CreateEmailAddressBoxWithDirectory(emailAddress);

            EmailAddressBoxWithDirectory = emailAddressBoxWithDirectory;

            SelectedContact = EmailAddressBoxWithDirectory.SelectedContact ?? emailContact;

            // This is an exact string comparison. If the given address differs from the contact's,
            // even in letter case, no card is shown.
            if (emailContact != null && emailContact.EmailAddress == emailAddress)
            {
                SelectedContactCard = new SelectedContactViewModel(_schedulerProvider, _externalEmailService, _dialogService, _settingsService, emailContact, _ClearContact, _OnContactSelected, _IsUrlValidSecure);
            }
            else
            {
                SelectedContactCard = null;
            }

            IsInitialEmail = isInitialEmail;

            // Skipping only clears the in-progress flag. EmailAddressScanningFinished then ignores
            // results that arrive later.
            SkipAttachmentScanCommand = new RelayCommand(() => { EmailAddressScanningInProgress = false; });

            if (isInitialEmail)
            {
                _externalEmailService.TriggerUpdateContactList();

                // Validation reads EmailAddress from the box, so it can only run once the box is
                // set. A null address skips it, which leaves no "Enter an email address" message
                // on open.
                if (emailAddress != null)
                {
                    ValidateToFieldAndDisplayValidationMessage();
                }
            }

            // For a non-initial email the seed is null, so the first value the subscription
            // receives clears any warning.
            _latestNdrCheckAddress = LatestValueObservable.Create<string>(isInitialEmail ? emailAddress : null);

            var ndrDetailsSubscription = _CreateNdrDetailsSubscription(schedulerProvider);

            // Updates are moved to the dispatcher so that _OnContactsUpdated can set bound
            // properties.
            var subContactChanges = externalEmailService
                .GetObservableAllExternalContacts()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_OnContactsUpdated);

            // The current box is the one disposed, even if _ClearContact has since swapped in
            // a new box.
            _disposable = Disposable.Create(() =>
            {
                EmailAddressBoxWithDirectory.Dispose();
                ndrDetailsSubscription.Dispose();
                _latestNdrCheckAddress.Dispose();
                subContactChanges.Dispose();
            });
        }

        public int AllContactsCount
        {
            get => EmailAddressBoxWithDirectory.TotalContactsCount;
        }

        public void Dispose() => _disposable?.Dispose();

        /// <summary>
        /// Null unless the current address came from a directory pick. In that case it is the box's
        /// filtered count.
        /// </summary>
        public int? FilteredContactsCountWhenContactSelected
        {
            get => PickedContactFromDirectory
                ? EmailAddressBoxWithDirectory?.FilteredContactsCountWhenContactSelected
                : null;
        }

        /// <summary>
        /// A new icon is fetched from SvgIconsHelper on every read.
        /// </summary>
        public ImageSource InfoIcon => SvgIconsHelper.GetIcon("Fill.Info", BrushesHelper.Blue.Intensity100);

        public bool PickedContactFromDirectory => EmailAddressBoxWithDirectory.PickedContactFromDirectory;

        public IEmailAddressBoxWithDirectoryPopOverViewModel EmailAddressBoxWithDirectory
        {
            get => _emailAddressBoxWithDirectory;
            private set => SetProperty(ref _emailAddressBoxWithDirectory, value);
        }

        public string ScannedAddressesMessage
        {
            get => _scannedAddressesMessage;
            private set => SetProperty(ref _scannedAddressesMessage, value);
        }

        public SolidColorBrush ScannedAddressesMessageBackgroundBrush
        {
            get => _scannedAddressesMessageBackgroundBrush;
            private set => SetProperty(ref _scannedAddressesMessageBackgroundBrush, value);
        }

        public ImageSource ScannedAddressesIcon
        {
            get => _scannedAddressesIcon;
            private set => SetProperty(ref _scannedAddressesIcon, value);
        }

        public EmailContact SelectedContact { get; private set; }

        public bool IsInitialEmail { get; }

        public bool MarkedUrgent
        {
            get => _markAsUrgent;
            set { SetProperty(ref _markAsUrgent, value); }
        }

        public RelayCommand<EmailContact> ContactClickedCommand => EmailAddressBoxWithDirectory.ContactClickedCommand;

        public SelectedContactViewModel SelectedContactCard
        {
            get => _selectedContactCard;
            private set => SetProperty(ref _selectedContactCard, value);
        }

        public ICommand SkipAttachmentScanCommand { get; }

        public bool IsScannedEmailAddressesListVisible
        {
            get => _isScannedEmailAddressesListVisible;
            private set => SetProperty(ref _isScannedEmailAddressesListVisible, value);
        }

        public bool EmailAddressScanningInProgress
        {
            get => _emailAddressScanningInProgress;
            private set => SetProperty(ref _emailAddressScanningInProgress, value);
        }

        public ScannedEmailAddressesViewModel ScannedEmailAddressesViewModel
        {
            get => _scannedEmailAddressesViewModel;
            private set => SetProperty(ref _scannedEmailAddressesViewModel, value);
        }

        public string LinkText
        {
            get => _linkText;
            private set => SetProperty(ref _linkText, value);
        }

        public string LinkUrl
        {
            get => _linkUrl;
            private set => SetProperty(ref _linkUrl, value);
        }

        /// <summary>
        /// Reads and writes go to the current box's Text. After _ClearContact swaps the box, they
        /// reach the new one. Every set revalidates, so assigning an address in code also refreshes
        /// the validation message, icon, link and error state.
        /// </summary>
        public string EmailAddress
        {
            get => EmailAddressBoxWithDirectory.Text;
            set
            {
                EmailAddressBoxWithDirectory.Text = value;
                ValidateToFieldAndDisplayValidationMessage();
            }
        }

        public ImageSource ValidationIcon
        {
            get => _toValidationIcon;
            private set => SetProperty(ref _toValidationIcon, value);
        }

        public string ValidationMessage
        {
            get => _toValidationMessage;
            private set => SetProperty(ref _toValidationMessage, value);
        }

        public SolidColorBrush ValidationMessageBrush
        {
            get => _toValidationMessageBrush;
            private set => SetProperty(ref _toValidationMessageBrush, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public bool ShowScannedAddressesErrorState
        {
            get => _showScannedAddressesErrorState;
            private set => SetProperty(ref _showScannedAddressesErrorState, value);
        }
        
        public string NdrReceivedWarning
        {
            get => _ndrReceivedWarning;
            private set => SetProperty(ref _ndrReceivedWarning, value);
        }


        public void EmailAddressScanningStarted()
        {
            EmailAddressScanningInProgress = true;
        }

        /// <summary>
        /// If the flag is already false, Skip was used and the results are dropped. An empty set
        /// shows a warning and returns before ScannedEmailAddressesViewModel is replaced, so any
        /// earlier list stays. The count sets the plural: 1 gives "1 email address found in
        /// documents" and 3 gives "3 email addresses found in documents".
        /// </summary>
        public void EmailAddressScanningFinished(ImmutableHashSet<string> foundAddresses)
        {
            if (EmailAddressScanningInProgress == false)
            {
                // Skip clicked 
                return;
            }

            EmailAddressScanningInProgress = false;

            if (foundAddresses.Count == 0)
            {
                ScannedAddressesMessage = "No email addresses found in documents";
                ScannedAddressesIcon = SvgIconsHelper.GetIcon("Fill.Warning", BrushesHelper.Orange.Intensity100);
                ScannedAddressesMessageBackgroundBrush = BrushesHelper.Yellow.Intensity10;
                return;
            }

            ScannedAddressesMessage =
                $"{foundAddresses.Count} email address{(foundAddresses.Count > 1 ? "es" : "")} found in documents";
            ScannedAddressesIcon = SvgIconsHelper.GetIcon("Line.Success", BrushesHelper.Green.Intensity100);
            ScannedAddressesMessageBackgroundBrush = BrushesHelper.Green.Intensity10;
            
            // Each scanned address gets its own command. It selects the address, hides the scan
            // message and list, and tracks the pick with the total found.
            this.ScannedEmailAddressesViewModel = new ScannedEmailAddressesViewModel(foundAddresses.ToImmutableArray(x =>
                new ScannedEmailAddress(x,
                    new RelayCommand(() =>
                    {
                        _SelectScannedEmailAddress(x);

                        _HideEmailAddressScanningMessage();
                        IsScannedEmailAddressesListVisible = false;
                        
                        _tracker.TrackSelectedScannedEmailAddress(foundAddresses.Count);
                    }))));

            _tracker.TrackClinicianMessageComposePageView(foundAddresses.Count);

            // A single address is filled in automatically and the list stays hidden. The success
            // message remains until something hides it. Two or more addresses show the list
            // instead.
            if (foundAddresses.Count == 1)
            {
                _SelectScannedEmailAddress(foundAddresses.First());
                IsScannedEmailAddressesListVisible = false;
                return;
            }

            IsScannedEmailAddressesListVisible = true;
        }

        /// <summary>
        /// Set by _SelectScannedEmailAddress, including the automatic single-address pick. Nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool ScannedEmailAddressClicked { get; private set; }

        /// <summary>
        /// The bound validation properties are updated as a side effect. The return value is the
        /// response's IsValid, so warnings count as valid.
        /// </summary>
        public bool ValidateToFieldAndDisplayValidationMessage()
        {
            var response = _IsToFieldValid();

            _SetValidationFields(response.ValidationMessage, response.InErrorState, response.Icon, response.MessageBrush,
                response.LinkText, response.LinkUrl);

            return response.IsValid;
        }

        /// <summary>
        /// LinkUrl comes from the last validation, so the link opens only while a warning that
        /// carries a link is shown.
        /// </summary>
        public void OnClickLink()
        {
            if (LinkUrl != null)
            {
                _uriOpenerService.Open(LinkUrl);
            }
        }

        /// <summary>
        /// The flag is set first, then the address is assigned, which revalidates. Only after that
        /// is the directory searched. SelectedContact is left unchanged here; only the card is
        /// rebuilt or cleared.
        /// </summary>
        private void _SelectScannedEmailAddress(string singleScannedEmailAddress)
        {
            ScannedEmailAddressClicked = true;
            EmailAddress = singleScannedEmailAddress;

            var contact = EmailAddressBoxWithDirectory.TryGetDirectoryContact(singleScannedEmailAddress);

            SelectedContactCard = contact != null
                ? new SelectedContactViewModel(_schedulerProvider, _externalEmailService, _dialogService, _settingsService, contact, _ClearContact, _OnContactSelected, _IsUrlValidSecure)
                : null;
        }

        private void _HideEmailAddressScanningMessage()
        {
            ScannedAddressesMessage = null;
            ScannedAddressesIcon = null;
            ScannedAddressesMessageBackgroundBrush = null;
        }

        /// <summary>
        /// Called with no arguments, it clears the message, icon and link and resets the brush to
        /// white. For errors, the red state goes to the scanned-addresses area instead of the box
        /// only when the scanned list is visible and the box text is exactly empty. Text "" with
        /// the list shown puts the error on the scanned area. Text " " puts the error on the box.
        /// </summary>
        private void _SetValidationFields(string message = null,
            bool inErrorState = false,
            ImageSource icon = null,
            SolidColorBrush messageBrush = null, string linkText = null, string linkUrl = null)
        {
            ValidationMessage = message;
            ValidationIcon = icon;
            LinkText = linkText;
            LinkUrl = linkUrl;
            ValidationMessageBrush = messageBrush ?? BrushesHelper.GreyScale.White;

            if (inErrorState)
            {
                var displayScannedContextError = IsScannedEmailAddressesListVisible &&
                                                 EmailAddressBoxWithDirectory.Text == string.Empty;

                EmailAddressBoxWithDirectory.InErrorState = !displayScannedContextError;
                ShowScannedAddressesErrorState = displayScannedContextError;
            }
            else
            {
                EmailAddressBoxWithDirectory.InErrorState = false;
                ShowScannedAddressesErrorState = false;
            }
        }

        /// <summary>
        /// The LocalExternalDirectory flag picks the box type, and the two types get different
        /// callbacks. The national box receives no address-validation function, clear callback or
        /// scanned-address check. Both use a validity delegate that reruns _IsToFieldValid on the
        /// current EmailAddress.
        /// </summary>
        private IEmailAddressBoxWithDirectoryPopOverViewModel _CreateEmailAddressBoxWithDirectory(string initialText)
        {
            var isInixNational = _settingsService.GetAppSettings().IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.LocalExternalDirectory);
            if (isInixNational)
            {
                return new EmailAddressBoxWithNationalDirectoryPopOverViewModel(_schedulerProvider, _contactSearchService, _externalEmailService,
                    initialText, _onEditEmailAddress, _OnToFieldLostFocus, _OnContactSelected, () => _IsToFieldValid().IsValid, _fnOpenDirectory);
            }
            
            return new EmailAddressBoxWithDirectoryPopOverViewModel(_schedulerProvider, _externalEmailService, _settingsService,
                _dialogService, _uriOpenerService, _fuzzySearchService,
                _GetEmailAddressValidationFn(),
                initialText, _onEditEmailAddress, _OnClearDirectoryTextBox, _OnContactSelected,
                _HasScannedEmailAddresses, _OnToFieldLostFocus, () => _IsToFieldValid().IsValid, _IsUrlValidSecure);
        }

        /// <summary>
        /// The amber-list flag is read once, when the box is created. Changing the setting later
        /// does not affect an existing box's validation function. With the flag on, an address
        /// passes if it is secure or on the amber list.
        /// </summary>
        private Func<string, bool> _GetEmailAddressValidationFn()
        {
            Func<string, bool> isSecureFn = (address) => _secureEmailAddressValidator.IsValidSecureEmailAddress(address);
            
            var isAmberListEnabled = _settingsService.GetAppSettings().IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.MessagingDomainAmberList);
            
            if (isAmberListEnabled)
                return (address) => isSecureFn(address) || _clinicianMessagingDomainValidator.IsEmailAddressOnAmberList(address);

            return isSecureFn;
        }

        /// <summary>
        /// This checks the amber list for URLs without consulting the MessagingDomainAmberList
        /// flag.
        /// </summary>
        private bool _IsUrlValidSecure(string url) => _secureEmailAddressValidator.IsValidSecureUrl(url) ||
                                                      _clinicianMessagingDomainValidator.IsUrlOnAmberList(url);

        /// <summary>
        /// The address is cleared while the old box is still current. That runs validation and sets
        /// the "Enter an email address" message, which the final _SetValidationFields call then
        /// clears. The new box is assigned before the old one is disposed, so the bound property
        /// never holds a disposed box.
        /// </summary>
        private void _ClearContact()
        {
            SelectedContact = null;
            SelectedContactCard = null;

            EmailAddress = "";

            // A new box is created so no earlier directory choice carries over; the old box is
            // disposed here.
            var oldEmailAddressBoxWithDirectory = EmailAddressBoxWithDirectory;
            EmailAddressBoxWithDirectory = _CreateEmailAddressBoxWithDirectory("");
            oldEmailAddressBoxWithDirectory.Dispose();

            _HideEmailAddressScanningMessage();

            // The scanned list comes back after clearing, but only if an earlier scan found
            // addresses.
            if (_HasScannedEmailAddresses())
            {
                IsScannedEmailAddressesListVisible = true;
            }

            _SetValidationFields();
        }

        /// <summary>
        /// Wired only into the standard box. Updating with null clears any non-delivery warning,
        /// and the validation display is reset.
        /// </summary>
        private void _OnClearDirectoryTextBox()
        {
            _latestNdrCheckAddress.Update(null);
            
            _HideEmailAddressScanningMessage();

            if (_HasScannedEmailAddresses())
            {
                IsScannedEmailAddressesListVisible = true;
            }

            _SetValidationFields();
        }

        /// <summary>
        /// Only a scan that found at least one address creates ScannedEmailAddressesViewModel.
        /// After a scan that found none, this is false unless an earlier scan filled the list.
        /// </summary>
        private bool _HasScannedEmailAddresses() =>
            this.ScannedEmailAddressesViewModel != null &&
            ScannedEmailAddressesViewModel.ScannedEmailAddresses.Any();

        /// <summary>
        /// Reached from the box, from contact cards and from _OnContactsUpdated. Any selection
        /// hides the scan message and list. A null contact clears the card.
        /// </summary>
        private void _OnContactSelected(EmailContact emailContact)
        {
            _HideEmailAddressScanningMessage();

            IsScannedEmailAddressesListVisible = false;

            SelectedContact = emailContact;

            SelectedContactCard = emailContact != null
                ? new SelectedContactViewModel(_schedulerProvider, _externalEmailService, _dialogService, _settingsService, emailContact, _ClearContact, _OnContactSelected, _IsUrlValidSecure)
                : null;
        }
        
        /// <summary>
        /// Runs the check when the address was typed rather than picked from the directory and
        /// passes _IsToFieldValid, which includes warning statuses. Otherwise null clears the
        /// warning. Tracking uses the ValidationMessage left by the last validation; it is not
        /// recomputed here.
        /// </summary>
        private void _OnToFieldLostFocus()
        {
            // Only runs NDR check when user has not already selected a contact, and the To field has a valid assumed email
            if (PickedContactFromDirectory == false &&
                _IsToFieldValid().IsValid)
            {
                _latestNdrCheckAddress.Update(EmailAddress);
            }
            else
            {
                _latestNdrCheckAddress.Update(null);
            }

            if (ValidationMessage != null)
            {
                _tracker.TrackContactValidationDisplayed(ValidationMessage, _emailValidationFlow);
            }
        }

        /// <summary>
        /// The first match wins, so order decides the status. When the email body accepts any
        /// address, only syntax is checked. A blocked address returns BlockedEmail even if it would
        /// also pass as secure. The amber-list check, when its flag is on, runs before the syntax
        /// check, so a listed address becomes OnAmberList without a syntax check. A well-formed
        /// address that no earlier check catches ends as ValidNotSecure. _getEmailBody is called on
        /// every validation.
        /// </summary>
        private ToFieldResponse _IsToFieldValid()
        {
            if (EmailAddress.IsNullEmptyOrWhiteSpace())
            {
                return new ToFieldResponse(ToFieldStatus.NullEmptyWhiteSpace);
            }


            if (EmailHelper.IsAnyEmailAddressAccepted(_getEmailBody()))
            {
                if (EmailHelper.IsValidEmailAddress(EmailAddress))
                {
                    return new ToFieldResponse(ToFieldStatus.ValidAnyAccepted);
                }

                return new ToFieldResponse(ToFieldStatus.InvalidAnyAccepted);
            }

            if (_secureEmailAddressValidator.IsBlockedEmailAddress(EmailAddress))
            {
                return new ToFieldResponse(ToFieldStatus.BlockedEmail);
            }

            if (EmailHelper.IsGsiFamilyDomainEmailAddress(EmailAddress))
            {
                return new ToFieldResponse(ToFieldStatus.GsiFamilyDomain);
            }

            if (_secureEmailAddressValidator.IsValidSecureEmailAddress(EmailAddress))
            {
                return new ToFieldResponse(ToFieldStatus.ValidSecure);
            }

            if (EmailHelper.IsNhsUkEmail(EmailAddress))
            {
                return new ToFieldResponse(ToFieldStatus.NhsUk);
            }

            if (_settingsService.GetAppSettings().IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.MessagingDomainAmberList) &&
                _clinicianMessagingDomainValidator.IsEmailAddressOnAmberList(EmailAddress))
            {
                return new ToFieldResponse(ToFieldStatus.OnAmberList);
            }

            if (!EmailHelper.IsValidEmailAddress(EmailAddress))
            {
                return new ToFieldResponse(ToFieldStatus.Invalid);
            }

            return new ToFieldResponse(ToFieldStatus.ValidNotSecure);
        }

        /// <summary>
        /// Each new address gets one lookup. Null, a failed response or a missing date all clear
        /// the warning. A date sets the warning, formatted as day, short month name and four-digit
        /// year, and reports that date to analytics.
        /// </summary>
        private IDisposable _CreateNdrDetailsSubscription(IDesktopSchedulerProvider schedulerProvider) => _latestNdrCheckAddress
            .GetObservable()
            .ObserveOn(schedulerProvider.Dispatcher)
            .SubscribeAsync(schedulerProvider.ThreadPool, async addr =>
            {
                if (addr == null)
                {
                    NdrReceivedWarning = null;
                    return;
                }
                
                var response = await _externalEmailService.GetNdrDetails(addr);

                if (!response.Success)
                {
                    NdrReceivedWarning = null;
                    return;
                }

                var ndrDate = response.Result?.NdrReceivedAt;
                if (ndrDate != null)
                {
                    NdrReceivedWarning = $"An email failed to deliver to this address on {ndrDate:dd MMM yyyy}. This may be due to the address being incorrect. Please check the email address is correct.";
                    _tracker.TrackNdrWarningDisplayed(ndrDate.Value);
                }
                else
                {
                    NdrReceivedWarning = null;
                }
            });

        /// <summary>
        /// When the contact list changes selectedContact may become out of date, replace to keep in sync
        /// </summary>
        private void _OnContactsUpdated(ImmutableArray<EmailContact> contacts)
        {
            if (SelectedContact == null)
            {
                return;
            }
            
            // Contacts are matched by ExternalEmailContactId. If no match is found, the old
            // contact stays. A match goes through _OnContactSelected, which also hides the scan
            // message and list and rebuilds the card.
            var updatedContact = contacts.FirstOrDefault(x =>
                x.ExternalEmailContactId == SelectedContact.ExternalEmailContactId);

            if (updatedContact != null)
            {
                _OnContactSelected(updatedContact);
            }
        }
    }
}
