/*
 * Drives a contact card. ShowContact sets Contact, whose setter marks activity as loading and
 * pushes the contact into _latestContact. The subscription made in the constructor receives that
 * contact on the dispatcher and runs _DisplayActivity, which fetches metadata from the external
 * email service, sets HasActivity and ContactMetadata, records a view event and clears the loading
 * flag. The commands each record an analytics event, and all but the edit dropdown then act on the
 * current Contact through a callback, the service or the URI opener. Dispose tears down both the
 * observable and its subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.UI.Shared.Components.Buttons;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail.ContactCard
{
    public class ContactCardViewModel : ViewModelWithView<ContactCardView>, IContactCardViewModelForDesigner, IContactCardViewModel, IDisposable
    {
        #region Backing Fields

        /// <summary>
        /// Holds the most recent contact and feeds the activity pipeline; it starts at null.
        /// </summary>
        private readonly LatestValueObservable<EmailContact> _latestContact = LatestValueObservable.CreateObjectEquality<EmailContact>(null);
        private EmailContact _contact;
        private EmailContactMetadata _contactMetadata;
        private bool _hasActivity = false;
        private bool _isLoadingActivity;
        private readonly Action _onBack;
        private readonly Action<EmailContact> _onContactSelected;
        private readonly Action<EmailContact> _onEditContact;
        private readonly IExternalEmailService _externalEmailService;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly IDisposable _metadataSubscription;

        #endregion

        #region Static Constants

        /// <summary>
        /// Static, so one tracker is shared by every instance; all analytics calls in this class go
        /// through it.
        /// </summary>
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();

        /// <summary>
        /// Compared against each metadata field in _TryGetContactMetadata with ==, which is an
        /// exact, case-sensitive string match.
        /// </summary>
        private const string _noDataYet = "No data yet";

        /// <summary>
        /// When a contact is reported, its email address is appended straight after the trailing
        /// '=' with no escaping.
        /// </summary>
        private const string _reportInvalidEmailUrl =
            "https://docs.google.com/forms/d/e/FORM_ID_PLACEHOLDER/viewform?usp=pp_url&entry.ENTRY_ID_PLACEHOLDER=";

        #endregion

        #region Constructors

        public ContactCardViewModel(
            Action onBack,
            Action<EmailContact> onContactSelected,
            Action<EmailContact> onEditContact,
            IExternalEmailService externalEmailService,
            IUriOpenerService uriOpenerService,
            IDesktopSchedulerProvider schedulerProvider)
        {
            _onBack = onBack;
            _onContactSelected = onContactSelected;
            _onEditContact = onEditContact;
            _externalEmailService = externalEmailService;
            _uriOpenerService = uriOpenerService;

            BackButtonViewModel =
                new LinkButtonViewModel(
                    "Back",
                    _OnBackClicked,
                    LinkButtonViewModel.IconType.LeftArrow);

            SelectContactCommand = new RelayCommand(_OnContactSelected);

            ClickEditDropdownCommand = new RelayCommand(_OnEditDropdownClick);

            ClickEditDetailsMenuItemCommand = new RelayCommand(_OnEditDetails);

            HideContactCommand = new AsyncRelayCommand(_OnHideContact);
            
            ReportContactCommand = new RelayCommand(_OnReportContact);

            // Contacts are observed on the dispatcher, and _DisplayActivity is run through
            // SubscribeAsync with the thread-pool scheduler. The subscription is kept so that
            // Dispose can end it.
            _metadataSubscription = _latestContact
                .GetObservable()
                .ObserveOn(schedulerProvider.Dispatcher)
                .SubscribeAsync(schedulerProvider.ThreadPool, _DisplayActivity);
        }

        #endregion

        /// <summary>
        /// Disposable.Create wraps the two disposals and is disposed at once, so calling Dispose
        /// runs them immediately: the observable first, then the subscription.
        /// </summary>
        public void Dispose() => Disposable.Create(
            () =>
            {
                _latestContact.Dispose();
                _metadataSubscription.Dispose();
            }).Dispose();

        #region Public Properties

        public EmailContact Contact
        {
            get { return _contact; }
            // The action given to SetPropertyWithAction marks activity as loading before handing
            // the contact to _latestContact. _DisplayActivity clears the flag once the contact has
            // been processed.
            private set => SetPropertyWithAction(ref _contact, value, contact =>
            {
                IsLoadingActivity = true;
                _latestContact.Update(contact); // We don't want to do expensive async/await in the Contact setter, so notifying through a threadsafe object instead
            });
        }

        public EmailContactMetadata ContactMetadata
        {
            get => _contactMetadata;
            set => SetProperty(ref _contactMetadata, value);
        }

        public bool HasActivity
        {
            get => _hasActivity;
            private set => SetProperty(ref _hasActivity, value);
        }

        public bool IsLoadingActivity
        {
            get => _isLoadingActivity;
            private set => SetProperty(ref _isLoadingActivity, value);
        }

        public ICommand SelectContactCommand { get; }

        public System.Windows.Media.ImageSource SelectButtonIcon =>
            SvgIconsHelper.GetIcon("Line.Mail", BrushesHelper.GreyScale.White);

        #endregion

        #region View for Designer Properties

        public ILinkButtonViewModel BackButtonViewModel { get; }
        
        public ICommand ClickEditDetailsMenuItemCommand { get; }
        public ICommand ClickEditDropdownCommand { get; }
        public ICommand HideContactCommand { get; }
        public ICommand ReportContactCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Public entry point for showing a contact. Passing null still goes through the setter and
        /// ends with HasActivity set to false.
        /// </summary>
        public void ShowContact(EmailContact contact) => Contact = contact;

        #endregion

        #region Privates Methods

        private void _OnContactSelected()
        {
            _tracker.TrackSelectedContactCard(Contact.Service?.Name, Contact.Institution?.Name);
            _onContactSelected(Contact);
        }

        private void _OnBackClicked()
        {
            _tracker.TrackBackFromContactCard();
            _onBack();
        }
        
        private void _OnEditDropdownClick()
        {
            _tracker.TrackClinicianContactEdit(Contact.ExternalEmailContactId);
        }

        private void _OnEditDetails()
        {
            _tracker.TrackClinicianContactEditDetail(Contact.ExternalEmailContactId);
            _onEditContact(Contact);
        }

        /// <summary>
        /// The event is recorded before hiding, and _onBack runs only after HideContact has
        /// completed. The tracked notes length is 0 when Notes is null.
        /// </summary>
        private async Task _OnHideContact()
        {
            _tracker.TrackClinicianContactEditDelete(Contact.ExternalEmailContactId, Contact.Service?.Name, Contact.Notes?.Length ?? 0);
            await _externalEmailService.HideContact(Contact);
            _onBack();
        }

        private void _OnReportContact()
        {
            _tracker.TrackClinicianContactEditInvalid(Contact.ExternalEmailContactId);
            _uriOpenerService.Open(_reportInvalidEmailUrl + Contact.EmailAddress);
        }

        /// <summary>
        /// Runs for each contact that comes from _latestContact. A null contact only clears
        /// HasActivity and leaves ContactMetadata as it was. Otherwise metadata is fetched and
        /// applied. Both branches end by clearing IsLoadingActivity.
        /// </summary>
        private async Task _DisplayActivity(EmailContact contact)
        {
            if (contact == null)
            {
                HasActivity = false;
            }
            else
            {
                var metadataResult = await _externalEmailService.GetContactMetadata(contact);
                HasActivity = _TryGetContactMetadata(metadataResult, out var metadata);
                ContactMetadata = metadata;
                // Called after HasActivity is set, so the event reports the new value.
                _TrackContactCardLoaded(contact);
            }
            IsLoadingActivity = false;
        }

        /// <summary>
        /// Returns false with null metadata when the call failed, or when MessagesSentToContact,
        /// OpenRate and ResponseRate all equal _noDataYet. If only some match, the result is kept
        /// and true is returned. For example, OpenRate of "No data yet" with MessagesSentToContact
        /// of "3" still succeeds.
        /// </summary>
        private static bool _TryGetContactMetadata(WrappedResult<EmailContactMetadata> result, out EmailContactMetadata metadata)
        {
            metadata = null;
            if (!result.Success)
            {
                return false;
            }
            if (result.Result.MessagesSentToContact == _noDataYet
                && result.Result.OpenRate == _noDataYet
                && result.Result.ResponseRate == _noDataYet)
            {
                return false;
            }

            metadata = result.Result;
            return true;
        }

        private void _TrackContactCardLoaded(EmailContact contact)
        {
            _tracker.TrackViewedContactCard(
                contactId: contact.ExternalEmailContactId,
                hasService: contact.Service != null,
                hasOrganisation: contact.Institution != null,
                hasActivity: HasActivity,
                showActivity: true
            );            
        }
        #endregion
    }
}
