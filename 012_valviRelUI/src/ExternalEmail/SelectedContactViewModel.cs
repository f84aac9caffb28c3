/*
 * Presents one selected email contact with commands to clear it, edit it in a modal dialog and
 * toggle an activity panel. Contact values flow into a latest-value observable, and a subscription
 * set up in the constructor hands each one to _DisplayActivity, which loads metadata and sets
 * HasActivity and ContactMetadata. Assigning Contact therefore starts another metadata load.
 * Dispose ends both the observable and that subscription.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.UI.ExternalEmail.AddContact;
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail
{
    public class SelectedContactViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Shared by every instance; records contact-card edits and activity-link clicks.
        /// </summary>
        static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IExternalEmailService _externalEmailService;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly Action<EmailContact> _editContactCallback;

        /// <summary>
        /// Compared against each metadata statistic in _DisplayActivity to spot a contact with no
        /// recorded activity.
        /// </summary>
        const string _noDataYet = "No data yet";

        readonly IDisposable _metadataSubscription;
        readonly LatestValueObservable<EmailContact> _latestContact;
        private readonly Func<string, bool> _isUrlValidSecureFn;
        EmailContact _contact;
        EmailContactMetadata _contactMetadata;
        bool _showActivity;
        bool _hasActivity;

        public SelectedContactViewModel(IDesktopSchedulerProvider schedulerProvider,
                                        IExternalEmailService externalEmailService,
                                        IDialogService dialogService,
                                        ISettingsService settingsService,
                                        EmailContact emailContact,
                                        Action clearContact,
                                        Action<EmailContact> editContactCallback,
                                        Func<string, bool> isUrlValidSecureFn)
        {
            _schedulerProvider = schedulerProvider;
            _externalEmailService = externalEmailService;
            _settingsService = settingsService;
            _dialogService = dialogService;
            _contact = emailContact;

            // Seeded with the constructor's contact; later values arrive through the Contact
            // setter.
            _latestContact = LatestValueObservable.CreateObjectEquality(emailContact);
            _editContactCallback = editContactCallback;
            _isUrlValidSecureFn = isUrlValidSecureFn;
            ClearContact = new RelayCommand(clearContact);
            EditContact = new RelayCommand(_EditContact);
            ToggleShowActivity = new RelayCommand(_ToggleShowActivity);

            // Both flags start false, so the activity option stays hidden until metadata shows
            // there is something to display.
            ShowActivity = false;
            HasActivity = false;
            // Results are observed on the dispatcher before _DisplayActivity runs; the
            // subscription is kept so Dispose can stop further metadata loads.
            _metadataSubscription = _latestContact
                                    .GetObservable(true)
                                    .ObserveOn(schedulerProvider.Dispatcher)
                                    .SubscribeAsync(schedulerProvider.ThreadPool, _DisplayActivity);
        }

        public void Dispose()
        {
            _latestContact.Dispose();
            _metadataSubscription.Dispose();
        }

        public EmailContact Contact
        {
            get => _contact;
            // Besides the usual property update, passes the new contact to _latestContact, which
            // feeds it to the metadata subscription.
            set => SetPropertyWithAction(ref _contact, value, x => _latestContact.Update(x));
        }

        public EmailContactMetadata ContactMetadata
        {
            get => _contactMetadata;
            set => SetProperty(ref _contactMetadata, value);
        }

        public RelayCommand ClearContact { get; }
        public RelayCommand EditContact { get; }
        public RelayCommand ToggleShowActivity { get; }

        public bool ShowActivity
        {
            get => _showActivity;
            private set => SetProperty(ref _showActivity, value);
        }

        public bool HasActivity
        {
            get => _hasActivity;
            private set => SetProperty(ref _hasActivity, value);
        }

        /// <summary>
        /// Records the edit, then opens a modal dialog whose view model gets two callbacks: save
        /// hands the edited contact to the owner's callback and closes the dialog, cancel only
        /// closes it. _contact itself is not changed here.
        /// </summary>
        void _EditContact()
        {
            _tracker.TrackClinicanContactCardEdit(_contact.ExternalEmailContactId);
            _dialogService.CreateAndShowModalDialog($"Edit contact card", dialog =>
            {
                return new EditContactDetailsViewModel(
                    _contact,
                    _schedulerProvider,
                    _externalEmailService,
                    _dialogService,
                    _tracker,
                    editedContact =>
                    {
                        _editContactCallback.Invoke(editedContact);
                        dialog.Close();
                    },
                    () =>
                    {
                        dialog.Close();
                        return Task.CompletedTask;
                    },
                    _isUrlValidSecureFn);
            });
        }

        /// <summary>
        /// Every early exit sets HasActivity false but leaves ContactMetadata at its previous
        /// value; only the final path replaces the metadata.
        /// </summary>
        private async Task _DisplayActivity(EmailContact contact)
        {
            var appSettings = _settingsService.GetAppSettings();
            // The feature flag and a null contact are checked before any service call, so neither
            // case makes a request.
            if (appSettings.IsFeatureEnabled(FeatureName.ShowActivityForContactCards) is false || contact is null)
            {
                HasActivity = false;
                return;
            }

            // A failed lookup hides the activity option instead of reporting an error.
            var metadataResult = await _externalEmailService.GetContactMetadata(contact);
            if (!metadataResult.Success)
            {
                HasActivity = false;
                return;
            }

            var metadata = metadataResult.Result;

            // If there is no activity to show, then don't bother the user with the button
            if (metadata.MessagesSentToContact == _noDataYet
                && metadata.OpenRate == _noDataYet
                && metadata.ResponseRate == _noDataYet)
            {
                HasActivity = false;
                return;
            }

            // ContactMetadata is set before HasActivity turns true.
            ContactMetadata = metadata;
            HasActivity = true;
        }

        private void _ToggleShowActivity()
        {
            ShowActivity = !ShowActivity;
            // Logs the state after the toggle, so true means the panel was just opened.
            _tracker.TrackClickedContactActivityLink(Contact.ExternalEmailContactId, ShowActivity);
        }
    }
}
