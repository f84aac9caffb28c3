/*
 * Backs a patient contact-details panel with a first name, a mobile number and an email address,
 * used to send advice by SMS or by email. Both public constructors chain to a private one that
 * sets defaults for SMS mode. The first constructor follows an observable of patient details for
 * the name, SMS number and email. The second follows only a mobile-number stream and adds an info
 * link. Values from the streams are written to the backing fields directly, while edits through
 * the public setters call onDetailsUpdate. IDataErrorInfo validation depends on the mode chosen by
 * UpdateDeliveryMethod, and Dispose releases the stream subscriptions.
 */
namespace valviRel.UI.PatientServices
{
    using System;
    using Valvirel.Library.Extensions;
    using ServiceLayer.Entities;
    using valviRel.Shared.Classes;
    using System.ComponentModel;
    using System.Reactive.Linq;
    using System.Windows.Input;

    public class PatientAdviceDetailsViewModel : ViewModelBase, IDataErrorInfo, IDisposable
    {
        private readonly Action _onDetailsUpdate;
        private readonly bool _allowNaMobile;
        /// <summary>
        /// Set by whichever public constructor ran; the private constructor leaves it unset, so it
        /// is only valid for objects built through a public constructor.
        /// </summary>
        private readonly IDisposable _subscription;
        protected string _title;
        private string _firstName;
        private bool _firstNameVisible;
        private string _mobileNumber;
        private string _emailAddress;
        private bool _mobileNumberVisible;
        private bool _emailAddressVisible;
        /// <summary>
        /// Both titles are built only by the detailed-patient constructor.
        /// </summary>
        private readonly string _smsTitle;
        private readonly string _emailTitle;

        public PatientAdviceDetailsViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<IPatientDetails> observableDetails,
            string initialFirstName,
            Action onDetailsUpdate,
            string mobileNumberWatermark,
            bool allowNAMobileNumber,
            string emailAddressWatermark,
            Action<PatientAdviceMessageDelivery> onPatientSmsEmailToggle
        ) : this(
            initialFirstName,
            onDetailsUpdate,
            mobileNumberWatermark,
            allowNAMobileNumber,
            emailAddressWatermark
        )
        {
            // Writes CallingName into _firstName and raises FirstName directly, which skips the
            // FirstName setter and therefore its onDetailsUpdate call.
            var firstNameUpdates =
                observableDetails.Subscribe(x => SetProperty(ref _firstName, x.CallingName, nameof(FirstName)));

            // Each updater gets a source stream, a callback that invokes onDetailsUpdate, and a
            // writer that stores an incoming value in the backing field and raises the matching
            // property change.
            var textBoxSmsTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                observableDetails.Select(x => x.SMSNumber),
                _ => onDetailsUpdate(),
                msg => SetProperty(ref _mobileNumber, msg, nameof(MobileNumber))
            );

            var textBoxEmailAddressTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                observableDetails.Select(x => x.EmailAddress),
                _ => onDetailsUpdate(),
                msg => SetProperty(ref _emailAddress, msg, nameof(EmailAddress))
            );

            // The three subscriptions are chained with Combine into the single _subscription that
            // Dispose releases.
            _subscription = firstNameUpdates
                .Combine(textBoxSmsTypingUpdater)
                .Combine(textBoxEmailAddressTypingUpdater);

            InfoLinkVisible = false;
            // Titles are fixed from the initial name; for example "Sam" gives "Sam's number" and
            // "Sam's email". Later CallingName updates do not change them.
            _smsTitle = $"{initialFirstName}\'s number";
            _emailTitle = $"{initialFirstName}\'s email";
            // Starts with the SMS title to match the private constructor's default of a visible
            // mobile field and a hidden email field.
            _title = _smsTitle;
        }

        public PatientAdviceDetailsViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            string title,
            IObservable<string> observableMobileNumber,
            Action onDetailsUpdate,
            string mobileNumberWatermark,
            bool allowNAMobile,
            bool infoLinkVisible,
            string infoLinkHoverText,
            Action infoLinkAction
        ) : this("", onDetailsUpdate, mobileNumberWatermark, allowNAMobile, "")
        {
            // The caller's title replaces the default, and only one updater, for the mobile
            // number, is subscribed.
            _title = title;
            _subscription = new TextBoxTypingUpdater(
                schedulerProvider,
                observableMobileNumber,
                _ => onDetailsUpdate(),
                msg => SetProperty(ref _mobileNumber, msg, nameof(MobileNumber))
            );
            InfoLinkVisible = infoLinkVisible;
            InfoLinkHoverText = infoLinkHoverText;
            InfoLinkCommand = new RelayCommand(infoLinkAction);
        }

        /// <summary>
        /// Shared defaults: the name is shown, the mobile field is visible and the email field is
        /// hidden, which is SMS mode. Both fields start as empty strings, so validation never
        /// receives null for them.
        /// </summary>
        private PatientAdviceDetailsViewModel(
            string initialFirstName,
            Action onDetailsUpdate,
            string mobileNumberWatermark,
            bool allowNaMobile,
            string emailAddressWatermark
        )
        {
            _firstName = initialFirstName;
            _firstNameVisible = true;
            _mobileNumber = "";
            _emailAddress = "";
            _mobileNumberVisible = true;
            _emailAddressVisible = false;
            MobileNumberWatermark = mobileNumberWatermark;
            EmailAddressWatermark = emailAddressWatermark;
            _onDetailsUpdate = onDetailsUpdate;
            _allowNaMobile = allowNaMobile;
            ScrollManager = new ScrollManager();
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string FirstName
        {
            get => _firstName;
            private set => SetProperty(ref _firstName, value, _ => _onDetailsUpdate(), false);
        }

        public bool FirstNameVisible
        {
            get => _firstNameVisible;
            set => SetProperty(ref _firstNameVisible, value);
        }

        public string MobileNumber
        {
            get => _mobileNumber;
            set => SetProperty(ref _mobileNumber, value, _ => _onDetailsUpdate(), false);
        }

        public string MobileNumberWatermark { get; }

        public bool MobileNumberVisible
        {
            get => _mobileNumberVisible;
            // InputFieldVisible is computed from this flag, so a change here also raises
            // InputFieldVisible.
            private set => SetProperty(ref _mobileNumberVisible, value, _ => OnPropertyChangedExplicit(nameof(InputFieldVisible)), false);
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value, _ => _onDetailsUpdate(), false);
        }

        public bool EmailAddressVisible
        {
            get => _emailAddressVisible;
            private set => SetProperty(ref _emailAddressVisible, value, _ => OnPropertyChangedExplicit(nameof(InputFieldVisible)), false);
        }

        /// <summary>
        /// True when either field is visible; after UpdateDeliveryMethod exactly one of the two is
        /// visible.
        /// </summary>
        public bool InputFieldVisible => MobileNumberVisible || EmailAddressVisible;

        public string EmailAddressWatermark { get; }
        public bool InfoLinkVisible { get; }
        public ICommand InfoLinkCommand { get; }
        public string InfoLinkHoverText { get; }
        public ScrollManager ScrollManager { get; }

        /// <summary>
        /// The order of cases matters: the first match wins. In email mode the EmailAddress column
        /// is validated as an email address. "N/A" is accepted only when allowed, and only in SMS
        /// mode. Unknown columns return null, meaning no error.
        /// </summary>
        string IDataErrorInfo.this[string columnName] =>
            columnName switch
            {
                nameof(EmailAddress) when EmailAddressVisible && !EmailHelper.IsValidEmailAddress(EmailAddress) =>
                    "Please enter a valid email address",
                nameof(MobileNumber) when EmailAddressVisible =>
                    string.Empty,
                nameof(MobileNumber) when _allowNaMobile && MobileNumberHelper.IsNA(MobileNumber) =>
                    string.Empty,
                nameof(MobileNumber) when
                    !MobileNumberHelper.GetUkMobileNumberValidity(MobileNumber).Success =>
                    "Please enter a valid UK mobile number",
                nameof(MobileNumber) =>
                    string.Empty,
                nameof(FirstName) when !FirstName.IsNullOrEmpty() =>
                    string.Empty,
                nameof(FirstName) =>
                    "Please enter a first name",
                _ =>
                    null
            };

        /// <summary>
        /// No object-level error is reported; all validation is per field, through the indexer.
        /// </summary>
        string IDataErrorInfo.Error => string.Empty;

        /// <summary>
        /// Any value other than Email, null included, selects SMS mode. Because the indexer checks
        /// EmailAddressVisible, switching mode also switches which field is validated. In email
        /// mode MobileNumber always passes, and EmailAddress is checked only while it is visible.
        /// </summary>
        public void UpdateDeliveryMethod(PatientAdviceMessageDelivery? messageDelivery)
        {
            var isEmailDelivery = messageDelivery == PatientAdviceMessageDelivery.Email;
            MobileNumberVisible = !isEmailDelivery;
            EmailAddressVisible = isEmailDelivery;
            Title = isEmailDelivery ? _emailTitle : _smsTitle;
        }

        public void Dispose()
        {
            // Ends the name, number and email stream subscriptions created by the constructor.
            _subscription.Dispose();
        }
    }
}
