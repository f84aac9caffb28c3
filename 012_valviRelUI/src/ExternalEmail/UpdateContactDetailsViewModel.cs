using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// Edits an existing contact's name, service, organisation, phone and website, then saves them
    /// through the external email service.
    /// </summary>
    public class UpdateContactDetailsViewModel : ViewModelBase, IUpdateContactDetailsViewModel, IDisposable
    {
        static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();
        readonly IExternalEmailService _externalEmailService;
        readonly Action _performAfterSave;
        bool _isSaving;
        bool _isLoadingServices;
        bool _canSelectService;
        bool _isLoadingInstitutions;
        bool _canSelectInstitution;
        ImmutableArray<EmailContactService> _allServices;
        ImmutableArray<EmailContactInstitution> _allInstitutions;

        readonly CompositeDisposable _disposable = new CompositeDisposable();

        public UpdateContactDetailsViewModel(
            IExternalEmailService externalEmailService,
            IDesktopSchedulerProvider schedulerProvider,
            EmailContact contact,
            Action performAfterSave,
            Action onSkip)
        {
            _externalEmailService = externalEmailService;

            _performAfterSave = performAfterSave;

            OriginalContact = contact;
            // Editing is done on a copy so OriginalContact stays available for change detection
            // when saving.
            Contact = new ContactCard.SimpleEditableContact(contact.DisplayName, contact.Service, contact.Institution, contact.Notes, 
                                                contact.PhoneNumber, contact.WebsiteUrl, contact.EmailAddress, null, false, ()=>{});

            // Until the lists load, each picker shows only the contact's current value, or nothing
            // if it has none.
            AllServices = _AsCollection(contact.Service);
            AllInstitutions = _AsCollection(contact.Institution);

            // Pickers stay disabled until their list arrives.
            IsLoadingServices = true;
            CanSelectService = false;
            IsLoadingInstitutions = true;
            CanSelectInstitution = false;

            SaveCommand = new AsyncRelayCommand(_OnSave, _CanSave);
            CancelCommand = new RelayCommand(
                () =>
                {
                    _tracker.TrackClinicianContactEditSkip();
                    onSkip.Invoke();
                });

            externalEmailService.GetObservableAllServices()
                                .ObserveOn(schedulerProvider.Dispatcher)
                                .Subscribe(services =>
                                {
                                    IsLoadingServices = false;
                                    AllServices = _ServicesFromResult(services);
                                    // Choosing is allowed only when there is a real choice and the
                                    // contact had no service yet; an existing service cannot be
                                    // changed here.
                                    CanSelectService = AllServices.Length > 1
                                                       && OriginalContact.Service is null;
                                })
                                .DisposeWith(_disposable);

            externalEmailService.GetObservableAllInstitutions()
                                .ObserveOn(schedulerProvider.Dispatcher)
                                .Subscribe(institutions =>
                                {
                                    IsLoadingInstitutions = false;
                                    AllInstitutions = _InstitutionsFromResult(institutions);
                                    // Same rule as services: the list must offer more than one
                                    // entry and the contact must have no organisation yet.
                                    CanSelectInstitution = AllInstitutions.Length > 1 
                                                           && OriginalContact.Institution is null;
                                })
                                .DisposeWith(_disposable);

            // There is a bug in WPF data validation where the control doesn't grab the error state of a bound property that validates the first time the binding's Source updates.
            // This seems to be a restriction of INotifyDataError validation only, not ExceptionValidationRule or ValidationRule, which work properly.
            // See: https://developercommunity.visualstudio.com/t/validationstateupdated-doesnt-seem-to-propagate-to/1400758
            // Note that even if do not have this fix in, the underlying data is not affected, and the error will halt the underlying property being updated.
            // This fix is needed because the header can accept the input while the Edit box then cannot get itself out of Error state.
            Observable.FromEventPattern<DataErrorsChangedEventArgs>(
                          h => Contact.ErrorsChanged += h,
                          h => Contact.ErrorsChanged -= h)
                      .Subscribe(result => SaveCommand.RaiseCanExecuteChanged())
                      .DisposeWith(_disposable);
        }

        /// <summary>
        /// Ends the service, institution and error subscriptions.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }

        public EmailContact OriginalContact { get; }
        public ContactCard.SimpleEditableContact Contact { get; }
        public AsyncRelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }
        /// <summary>
        /// Re-raises CanExecute so Save is disabled while a save is in progress.
        /// </summary>
        bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Save needs the edited contact to be free of validation errors and no save already
        /// running.
        /// </summary>
        private bool _CanSave() => !Contact.HasErrors && !IsSaving;

        public bool IsLoadingServices
        {
            get => _isLoadingServices;
            private set => SetProperty(ref _isLoadingServices, value);
        }

        public bool CanSelectService
        {
            get => _canSelectService;
            set => SetProperty(ref _canSelectService, value);
        }

        public bool IsLoadingInstitutions
        {
            get => _isLoadingInstitutions;
            private set => SetProperty(ref _isLoadingInstitutions, value);
        }

        public bool CanSelectInstitution
        {
            get => _canSelectInstitution;
            set => SetProperty(ref _canSelectInstitution, value);
        }

        public ImmutableArray<EmailContactService> AllServices
        {
            get => _allServices;
            private set => SetProperty(ref _allServices, value);
        }

        public ImmutableArray<EmailContactInstitution> AllInstitutions
        {
            get => _allInstitutions;
            private set => SetProperty(ref _allInstitutions, value);
        }

        private ImmutableArray<EmailContactService> _ServicesFromResult(ImmutableArray<EmailContactService> services)
        {
            // NOTE: When there is no existing Service name set, we do not want users to be able to set a blank value
            if (!services.Any())
            {
                // An empty list falls back to the current value alone, so the picker never ends up
                // with nothing to choose.
                return _AsCollection(Contact.Service);
            }

            // Sorted by name in the current culture for display.
            return services.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
        }

        private ImmutableArray<EmailContactInstitution> _InstitutionsFromResult(ImmutableArray<EmailContactInstitution> institutions)
        {
            // NOTE: When there is no existing Institution name set, we do not want users to be able to set a blank value
            if (!institutions.Any())
            {
                return _AsCollection(Contact.Organisation);
            }

            return institutions.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
        }

        private static ImmutableArray<T> _AsCollection<T>(T value)
        {
            return value != null ? ImmutableArray.Create(value) : ImmutableArray<T>.Empty;
        }

        private async Task _OnSave()
        {
            // Blocks a second save until this one completes.
            IsSaving = true;

            var editedContact = _GenerateUpdatedContact(OriginalContact);
            await _UpdateContact(OriginalContact, editedContact);
            // The changed flags compare the original contact with the edited values; phone and
            // website are reported as set whenever they differ.
            _tracker.TrackClinicianContactEditSave(true,
                                                   OriginalContact.ExternalEmailContactId,
                                                   editedContact.Service is not null,
                                                   !Equals(OriginalContact.Service, Contact.Service),
                                                   editedContact.Institution is not null,
                                                   !Equals(OriginalContact.Institution, Contact.Organisation),
                                                   editedContact.DisplayName is not null,
                                                   OriginalContact.DisplayName != Contact.DisplayName,
                                                   notesChanged: false,
                                                   postMessageSend: true,
                                                   phoneNumberChanged: OriginalContact.PhoneNumber != Contact.PhoneNumber,
                                                   websiteUrlChanged: OriginalContact.WebsiteUrl != Contact.WebsiteUrl
                                                   );

            // If the update throws, this line is never reached, and Save stays disabled.
            IsSaving = false;

            _performAfterSave.Invoke();
        }

        private EmailContact _GenerateUpdatedContact(EmailContact existingContact)
        {
            // Identity, row versions, notes and source type are carried over from the original;
            // only the edited fields are taken from Contact.
            return new EmailContact(existingContact.ExternalEmailContactId,
                                    existingContact.EmailAddress,
                                    Contact.DisplayName,
                                    existingContact.OrganisationName,
                                    Contact.Service,
                                    Contact.Organisation,
                                    existingContact.ContactSourceType,
                                    false,
                                    existingContact.Notes,
                                    existingContact.RowVersionBase64,
                                    existingContact.OrganisationContactDataRowVersionBase64,
                                    phoneNumber: Contact.PhoneNumber,
                                    websiteUrl: Contact.WebsiteUrl);
        }

        private async Task _UpdateContact(EmailContact existingContact, EmailContact editedContact)
        {
            // In order that we don't create a local contact if the name has changed, and then not be able to join
            // this contact with other users, we check whether the name has changed first and update
            // the organisation table if it has; phone and website are organisation data too
            if (existingContact.DisplayName != Contact.DisplayName
                || existingContact.PhoneNumber != Contact.PhoneNumber || existingContact.WebsiteUrl != Contact.WebsiteUrl)
            {
                await _externalEmailService.UpdateOrganisationContactData(editedContact);
            }

            // The global contact is updated only when service or organisation changed.
            if (!Equals(existingContact.Service, Contact.Service) || !Equals(existingContact.Institution, Contact.Organisation))
            {
                await _externalEmailService.UpdateGlobalContact(editedContact);
            }
        }
    }
}
