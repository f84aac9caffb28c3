/*
 * Backs the editor for a contact's service and organisation. Each list starts with only the
 * contact's current value, with loading on and selection off. Two subscriptions to the external
 * email service then replace the lists on the dispatcher with results sorted by name. An empty
 * result falls back to the contact's current value, and selection is enabled only when more than
 * one option exists. Both subscriptions are collected in _disposable.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.ExternalEmail.ContactCard
{
    public class EditGlobalContactDetailsViewModel : ViewModelBase
    {
        private bool _isLoadingServices;
        private bool _canSelectService;
        private bool _isLoadingInstitutions;
        private bool _canSelectInstitution;
        private ImmutableArray<EmailContactService> _allServices;
        private ImmutableArray<EmailContactInstitution> _allInstitutions;
        /// <summary>
        /// Collects the two service subscriptions made in the constructor.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public EditGlobalContactDetailsViewModel(IExternalEmailService externalEmailService,
            IDesktopSchedulerProvider schedulerProvider, SimpleEditableContact simpleEditableContact)
        {
            Contact = simpleEditableContact;
            // Seeds each list so the current value can be shown before the service responds; a
            // null value gives an empty list.
            AllServices = _AsCollection(simpleEditableContact.Service);
            AllInstitutions = _AsCollection(simpleEditableContact.Organisation);
            IsLoadingServices = true;
            CanSelectService = false;
            IsLoadingInstitutions = true;
            CanSelectInstitution = false;

            // Every emission, not only the first, resets the list and the flags, so the list
            // follows each update the observable sends.
            externalEmailService.GetObservableAllServices()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(services =>
                {
                    IsLoadingServices = false;
                    AllServices = _ServicesFromResult(services);
                    // One service returned gives Length 1, so CanSelectService stays false because
                    // there is nothing to choose between. Two or more services enable it.
                    CanSelectService = AllServices.Length > 1;
                }).DisposeWith(_disposable);

            externalEmailService.GetObservableAllInstitutions()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(institutions =>
                {
                    IsLoadingInstitutions = false;
                    AllInstitutions = _InstitutionsFromResult(institutions);
                    CanSelectInstitution = AllInstitutions.Length > 1;
                }).DisposeWith(_disposable);
        }

        public SimpleEditableContact Contact { get; }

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
            // An empty result falls back to the contact's own service, or to an empty list if it
            // has none. Otherwise Sort returns a new array ordered by Name using a current-culture
            // comparison.
            if (!services.Any()) return _AsCollection(Contact.Service);

            return services.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
        }

        private ImmutableArray<EmailContactInstitution> _InstitutionsFromResult(
            ImmutableArray<EmailContactInstitution> institutions)
        {
            // Same fallback and ordering as _ServicesFromResult, but using the contact's
            // organisation.
            if (!institutions.Any()) return _AsCollection(Contact.Organisation);

            return institutions.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
        }

        /// <summary>
        /// Gives a one-element array for a value and an empty array for null, so the lists never
        /// contain a null entry from this path.
        /// </summary>
        private static ImmutableArray<T> _AsCollection<T>(T value)
            => value != null ? ImmutableArray.Create(value) : ImmutableArray<T>.Empty;
    }
}
