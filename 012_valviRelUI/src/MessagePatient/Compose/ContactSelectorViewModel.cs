/*
 * Drives a contact picker for messaging a patient: it builds SMS and email entries from the
 * incoming MessagePatientState stream, tracks the selected entry and the typed contact text, and
 * validates that text. Each state push adds entries for the initial SMS number and email address
 * the first time they appear, refreshes consent, and recomputes the validation error and loading
 * flag. Picking an entry or typing a value pushes the delivery mode and contact back out through
 * the constructor callbacks. A throttled pipeline asks the service whether an SMS to the current
 * number is likely to fail, and the warning is shown only while there is no validation error.
 * Dispose stops every subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Extensions;
using valviRel.UI.Pharmacy;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using static valviRel.ServiceLayer.Entities.CommunicationConsent;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// Owners must call Dispose, because the constructor subscribes to the state and loaded streams
    /// and keeps those subscriptions until then.
    /// </summary>
    public class ContactSelectorViewModel : ViewModelBase, IContactSelectorViewModel, IDisposable
    {
        private readonly PrincipalSystemType _principalSystemType;
        private readonly ContactChanged _onContactChanged;
        private readonly Action<PatientAdviceMessageDelivery> _onDeliveryModeChange;

        /// <summary>
        /// Given the workflow and delivery mode, returns whether an entry must be disabled and the
        /// reason to show; it is consulted on every state update for entries built from state.
        /// </summary>
        private readonly Func<ActiveWorkflow, PatientAdviceMessageDelivery, (bool Success, string Reason)>
            _fnShouldDisableItem;

        private readonly Action<valviRel.ServiceLayer.Entities.ClinicianMessaging.UseCase?, PatientTriageRequestDetailsWrapper> _fnOpenSolvelinWindow;
        private readonly IMessagePatientService _messagePatientService;
        private readonly PatientSessionKey _sessionKey;
        private readonly AnalyticPropertyValue.AppOrigin _appOrigin;

        /// <summary>
        /// Fallback entries that take whatever the user typed when it matches no known entry; both
        /// start hidden.
        /// </summary>
        private readonly ContactSelectorItem _editableSms;
        private readonly ContactSelectorItem _editableEmail;
        /// <summary>
        /// Holds entries from state under _GetKey keys, plus the two editable entries under fixed
        /// keys that never match the "Type_value" form, so lookups by key never return an editable
        /// entry; it is also the set whose IsSelected flags are cleared on each selection.
        /// </summary>
        private readonly Dictionary<string, ContactSelectorItem> _allItems;
        private readonly IDisposable _disposable;

        public ImmutableArray<ContactSelectorSection> Sections { get; }

        private ContactSelectorItem _selectedItem;
        private double _popupWidth = 455;
        private bool _isExpanded;
        private string _contactValue;
        private string _validationError;
        private bool _hasValidationError;
        private bool _hasLikelyToFailWarning;
        private bool _isLoading;
        private readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();
        private bool _showBadgeOnDropdown;
        private bool _showBadgeOnSolvelinEntryPoint;
        /// <summary>
        /// Read on a thread-pool thread inside the prediction pipeline, so a throttled value that
        /// fires after Dispose skips the service call.
        /// </summary>
        private bool _isDisposing;

        public ICommand ChangeIsExpandedCommand { get; }

        /// <summary>
        /// The public setter passes true, treating the change as a user pick that reaches analytics
        /// and the delivery-mode callback; internal updates use _UpdateSelectedItem with false.
        /// </summary>
        public ContactSelectorItem SelectedItem
        {
            get => _selectedItem;
            set => SetPropertyWithAction(
                ref _selectedItem,
                val: value,
                action: v => _OnSelectedItemChanged(v, true));
        }

        public double PopupWidth
        {
            get => _popupWidth;
            set => SetProperty(ref _popupWidth, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        /// <summary>
        /// The public setter passes true, so a typed value is sent to _onContactChanged; internal
        /// syncs go through _UpdateContactValue.
        /// </summary>
        public string ContactValue
        {
            get => _contactValue;
            set => SetPropertyWithAction(
                ref _contactValue,
                val: value,
                action: v => _OnContactValueChanged(v, true));
        }

        /// <summary>
        /// Setting the error also sets HasValidationError from whether the text is non-blank, which
        /// in turn raises a change for HasLikelyToFailWarning.
        /// </summary>
        public string ValidationError
        {
            get => _validationError;
            private set => SetPropertyWithAction(
                ref _validationError,
                val: value,
                action: val => HasValidationError = !val.IsNullEmptyOrWhiteSpace());
        }

        public bool HasValidationError
        {
            get => _hasValidationError;
            private set => SetPropertyWithAction(ref _hasValidationError, value, _ => OnPropertyChangedExplicit(nameof(HasLikelyToFailWarning)));
        }

        /// <summary>
        /// Has no backing field, so both of its inputs raise its change notification explicitly; a
        /// validation error always hides the warning.
        /// </summary>
        public bool HasLikelyToFailWarning => !HasValidationError && _hasLikelyToFailWarning;

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public string SelectorTooltipText => "Message via mobile or email";

        /// <summary>
        /// A new RelayCommand is built on each read; the first click dismisses the badge through
        /// the service, and every click opens the window with no use case and no request details.
        /// </summary>
        public ICommand OnFixedItemClick =>
            new RelayCommand(() =>
            {
                if (ShowBadgeOnSolvelinEntryPoint)
                {
                    _messagePatientService.DismissBadgeOnPatientContactSolvelinEntryPoint();
                    ShowBadgeOnSolvelinEntryPoint = false;
                }

                _fnOpenSolvelinWindow(null, null);
                _composeTracker.TrackSelectedContactOption("Email a healthcare professional", AnalyticPropertyValue.AppOrigin.TpAscription);
            });

        public bool ShowBadgeOnDropdown
        {
            get => _showBadgeOnDropdown;
            set => SetProperty(
                ref _showBadgeOnDropdown,
                value);
        }

        public bool ShowBadgeOnSolvelinEntryPoint
        {
            get => _showBadgeOnSolvelinEntryPoint;
            set => SetProperty(
                ref _showBadgeOnSolvelinEntryPoint,
                value);
        }

        public ContactSelectorViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<MessagePatientState> state,
            PrincipalSystemType principalSystemType,
            ContactChanged onContactChanged,
            Action<PatientAdviceMessageDelivery> onDeliveryModeChange,
            Func<ActiveWorkflow, PatientAdviceMessageDelivery, (bool Success, string Reason)> fnShouldDisableItem,
            ISettingsService settingsService,
            Action<valviRel.ServiceLayer.Entities.ClinicianMessaging.UseCase?, PatientTriageRequestDetailsWrapper> fnOpenSolvelinWindow,
            IObservable<bool> obsSolvelinLoaded,
            IMessagePatientService messagePatientService,
            PatientSessionKey sessionKey,
            AnalyticPropertyValue.AppOrigin appOrigin)
        {
            _principalSystemType = principalSystemType;
            _onContactChanged = onContactChanged;
            _onDeliveryModeChange = onDeliveryModeChange;
            _fnShouldDisableItem = fnShouldDisableItem;
            _fnOpenSolvelinWindow = fnOpenSolvelinWindow;
            _messagePatientService = messagePatientService;
            _sessionKey = sessionKey;
            _appOrigin = appOrigin;

            // This one setting decides whether the second section exists, whether either badge can
            // show, and whether the editable email entry has a rounded bottom.
            var isSolvelinSectionDisplayed = settingsService.GetAppSettings().IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.SolvelinRightRailV1);

            _editableSms = new ContactSelectorItem(PatientAdviceMessageDelivery.Sms, string.Empty,
                ModeConsent.ModeNotLoaded, principalSystemType)
            {
                IsVisible = false,
                HasRoundedBottom = false
            };
            _editableEmail = new ContactSelectorItem(PatientAdviceMessageDelivery.Email, string.Empty,
                ModeConsent.ModeNotLoaded, principalSystemType)
            {
                IsVisible = false,
                HasRoundedBottom = !isSolvelinSectionDisplayed
            };
            _allItems = new Dictionary<string, ContactSelectorItem>
            {
                {"EditableSms", _editableSms},
                {"EditableEmail", _editableEmail}
            };

            // The first toggle with the badge showing records the dismissal through the service
            // and hides the badge, so it stays dismissed on later clicks.
            ChangeIsExpandedCommand = new RelayCommand(() =>
            {
                if (ShowBadgeOnDropdown)
                {
                    _messagePatientService.DismissBadgeOnPatientContactDropdown();
                    ShowBadgeOnDropdown = false;
                }

                _composeTracker.TrackClickedContactDropdown();
                IsExpanded = !IsExpanded;
            });

            var patientMessagingTitle = _GetPrincipalSystemSectionTitle(principalSystemType);
            // The first section always exists and starts with the editable email and SMS entries;
            // the second is null when the feature is off and is filtered out, so Sections holds
            // one or two sections.
            Sections = new[]
            {
                new ContactSelectorSection(
                    title: patientMessagingTitle,
                    items: ImmutableArray.Create(_editableEmail, _editableSms),
                    multipleSections: isSolvelinSectionDisplayed),
                isSolvelinSectionDisplayed ? new ContactSelectorSection(
                    title: "Healthcare professional messaging",
                    items: ImmutableArray<ContactSelectorItem>.Empty,
                    multipleSections: true) : null
            }.FilterNotNullImmutableArray();

            // Subscribed only after Sections exists, because _UpdateFromState indexes Sections[0];
            // no scheduler is applied, so it runs on whatever thread the state stream emits on.
            var stateSubscription = state.Subscribe(_UpdateFromState);

            var solvelinSubscription = obsSolvelinLoaded
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_UpdateSolvelinSection);

            // Runs on the thread pool and passes a state only when its delivery mode and SMS
            // number pair changes, the origin is TpAscription, the mode is SMS and the number is a
            // valid UK mobile.
            var smsSuccessPredictionPipeline = state.ObserveOn(schedulerProvider.ThreadPool).DistinctUntilChangedSafe(x => (x.MessageDelivery, x.SMSNumber))
                .Where(x => _appOrigin == AnalyticPropertyValue.AppOrigin.TpAscription
                            && x.MessageDelivery == PatientAdviceMessageDelivery.Sms
                            && x.SMSNumber.IsValidUkMobileNumber());

            // Clears the warning at once on each qualifying change, so a warning for the previous
            // number does not linger while the new prediction waits out the throttle.
            var hasLikelyToFailWarningSubscription = smsSuccessPredictionPipeline.ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_ => _SetHasLikelyToFailWarning(false));

            // Only a number left unchanged for one second is queried, so quick typing sends one
            // request after the pause; Switch drops the result of an older request once a newer
            // one starts.
            var getSmsSuccessPredictionSubscription = smsSuccessPredictionPipeline
                .Throttle(TimeSpan.FromSeconds(1), schedulerProvider.ThreadPool)
                .Select(async x =>
                {
                    if (_isDisposing)
                        return (false, x.SMSNumber);
                    var prediction = await _messagePatientService.GetSmsSuccessPrediction(_sessionKey, x.SMSNumber);
                    return (IsMessageLikelyToFail: prediction.IsMessageLikelyToFail, x.SMSNumber);
                })
                .Switch()
                .Select(x => (x.IsMessageLikelyToFail, x.SMSNumber))
                .WithLatestFrom(state, (x, y) => (x.IsMessageLikelyToFail, x.SMSNumber, y.SMSNumber))
                .Where(x => MobileNumberHelper.ConsiderEqual(x.Item2, x.Item3))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(x => _SetHasLikelyToFailWarning(x.IsMessageLikelyToFail ?? false));

            // One disposable for all four subscriptions, released together in Dispose.
            _disposable = stateSubscription.Combine(solvelinSubscription,
                getSmsSuccessPredictionSubscription,
                hasLikelyToFailWarningSubscription);
            IsLoading = true;
            // Each badge shows only when the feature is on and the service reports it has not yet
            // been dismissed.
            ShowBadgeOnDropdown = !messagePatientService.GetHasDismissedBadgeOnPatientContactDropdown() && isSolvelinSectionDisplayed;
            ShowBadgeOnSolvelinEntryPoint = !messagePatientService.GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint() && isSolvelinSectionDisplayed;
        }

        private void _SetHasLikelyToFailWarning(bool val) =>
            SetPropertyWithAction(ref _hasLikelyToFailWarning, val, _ => OnPropertyChangedExplicit(nameof(HasLikelyToFailWarning)));

        private string _GetKey(string contactValue, PatientAdviceMessageDelivery type) =>
            $"{type}_{contactValue.ToLowerInvariant()}";

        /// <summary>
        /// Unknown and any unlisted value fall through to the generic directory title.
        /// </summary>
        private static string _GetPrincipalSystemSectionTitle(PrincipalSystemType principalSystem)
        {
            switch (principalSystem)
            {
                case PrincipalSystemType.Altatec:
                    return "Patient messaging (ALTATEC Directory)";
                case PrincipalSystemType.SystmOne:
                    return "Patient messaging (SystmOne Directory)";
                case PrincipalSystemType.Vision:
                    return "Patient messaging (Vision Directory)";
                case PrincipalSystemType.Unknown:
                default:
                    return "Patient messaging (System Directory)";
            }
        }

        /// <summary>
        /// A newly seen SMS entry is selected without pushing back to the service, and validation
        /// then targets SMS whatever the state's delivery mode; otherwise validation follows
        /// state.MessageDelivery, and a new email entry is not auto-selected.
        /// </summary>
        private void _UpdateFromState(MessagePatientState state)
        {
            var newSmsItem = _AddItemToSectionIfDoesNotExistOrUpdate(state.ActiveWorkflow,
                PatientAdviceMessageDelivery.Sms, state.InitialSMSNumber, state.SMSNumber,
                state.CommunicationConsent.SmsConsent, Sections[0]);
            var newEmailItem = _AddItemToSectionIfDoesNotExistOrUpdate(state.ActiveWorkflow,
                PatientAdviceMessageDelivery.Email, state.InitialEmailAddress, state.EmailAddress,
                state.CommunicationConsent.EmailConsent, Sections[0]);

            if (newSmsItem != null)
            {
                _UpdateSelectedItem(newSmsItem, false);
                _SetValidationError(state, PatientAdviceMessageDelivery.Sms);
            }
            else
                _SetValidationError(state, state.MessageDelivery);

            _editableSms.UpdateConsent(state.CommunicationConsent.SmsConsent);
            _editableEmail.UpdateConsent(state.CommunicationConsent.EmailConsent);

            // Stays loading until both email and SMS consent report loaded.
            IsLoading = !state.CommunicationConsent.EmailConsent.IsLoaded ||
                        !state.CommunicationConsent.SmsConsent.IsLoaded;
        }

        /// <summary>
        /// With only one section there is nothing to update; otherwise the loading placeholder and
        /// the fixed entry swap according to the loaded flag.
        /// </summary>
        private void _UpdateSolvelinSection(bool isLoaded)
        {
            if (Sections.Length <= 1)
            {
                return;
            }

            Sections[1].DisplayLoadingFixedItem = !isLoaded;
            Sections[1].DisplayFixedItem = isLoaded;
        }

        /// <summary>
        /// Any delivery mode other than SMS or email clears the error.
        /// </summary>
        private void _SetValidationError(MessagePatientState state, PatientAdviceMessageDelivery messageDelivery)
        {
            switch (messageDelivery)
            {
                case PatientAdviceMessageDelivery.Sms:
                    ValidationError = MobileNumberHelper.GetUkMobileNumberValidity(state.SMSNumber).Success
                        ? string.Empty
                        : "Please enter a valid UK mobile number";
                    break;
                case PatientAdviceMessageDelivery.Email:
                    ValidationError = EmailHelper.IsValidEmailAddress(state.EmailAddress)
                        ? string.Empty
                        : "Please enter a valid email address";
                    break;
                default:
                    ValidationError = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Returns the entry only when it is created; a null initial value or an existing key
        /// returns null, and an existing entry is only disabled or given the new consent. The key
        /// comes from the initial value while a new entry shows the current value.
        /// </summary>
        private ContactSelectorItem _AddItemToSectionIfDoesNotExistOrUpdate(ActiveWorkflow workflow,
            PatientAdviceMessageDelivery messageDelivery,
            string initialValue, string currentValue, ModeConsent consent, ContactSelectorSection section)
        {
            if (initialValue == null)
                return null;

            var (disable, reason) = _fnShouldDisableItem(workflow, messageDelivery);
            var key = _GetKey(initialValue, messageDelivery);
            if (_allItems.TryGetValue(key, out var item))
            {
                if (disable)
                    item.UpdateToDisabled(reason);
                else
                    item.UpdateConsent(consent);

                return null;
            }

            var newItem = new ContactSelectorItem(
                messageDeliveryMode: messageDelivery,
                value: currentValue,
                modeConsent: consent, principalSystemType: _principalSystemType);

            if (disable)
                newItem.UpdateToDisabled(reason);

            _allItems.Add(key, newItem);
            section.AddItem(newItem);
            return newItem;
        }

        /// <summary>
        /// Maps the text onto an entry first, then, for user changes, sends it as the SMS number or
        /// email address depending on the selected type, with the other argument null; SelectedItem
        /// must be non-null here.
        /// </summary>
        private void _OnContactValueChanged(string contactValue, bool updateServiceLayer)
        {
            _SetSelectedItemFromExisting(SelectedItem.Type, contactValue, updateServiceLayer);

            if (updateServiceLayer)
            {
                var isEmailType = SelectedItem.Type == PatientAdviceMessageDelivery.Email;
                var smsNumber = isEmailType ? null : contactValue;
                var emailAddress = isEmailType ? contactValue : null;
                _onContactChanged(smsNumber, emailAddress);
            }
        }

        private void _SetSelectedItemFromExisting(PatientAdviceMessageDelivery messageDelivery, string contactValue, bool updateServiceLayer)
        {
            var key = _GetKey(contactValue, messageDelivery);
            if (!_allItems.TryGetValue(key, out var item))
            {
                item = messageDelivery == PatientAdviceMessageDelivery.Sms ? _editableSms : _editableEmail;
                item.ContactValue = contactValue;
            }

            _UpdateSelectedItem(item, updateServiceLayer);
        }

        /// <summary>
        /// Clearing every IsSelected flag before setting one keeps a single selected entry; the SMS
        /// warning is cleared, and the contact text is synced from the chosen entry.
        /// </summary>
        private void _OnSelectedItemChanged(ContactSelectorItem contactSelectorItem, bool updateServiceLayer)
        {
            _allItems.Values.ForEach(x => x.IsSelected = false);
            _SetHasLikelyToFailWarning(false);

            if (contactSelectorItem != null)
            {
                contactSelectorItem.IsSelected = true;

                _UpdateContactValue(contactSelectorItem.ContactValue, updateServiceLayer);

                if (updateServiceLayer)
                {
                    _composeTracker.TrackSelectedContactOptionOld(contactSelectorItem.Type.ToString());
                    _composeTracker.TrackSelectedContactOption(contactSelectorItem.Type.GetAnalyticsName(), AnalyticPropertyValue.AppOrigin.TpAscription);
                    _onDeliveryModeChange(contactSelectorItem.Type);
                }
            }
        }

        /// <summary>
        /// Writes the field with an explicit flag, letting state-driven updates skip the service
        /// callbacks the public setter would trigger.
        /// </summary>
        private void _UpdateSelectedItem(ContactSelectorItem update, bool updateServiceLayer) =>
            SetPropertyWithAction(
                ref _selectedItem,
                val: update,
                action: u => _OnSelectedItemChanged(u, updateServiceLayer));

        private void _UpdateContactValue(string update, bool updateServiceLayer) =>
            SetPropertyWithAction(ref _contactValue, val: update, action: c => _OnContactValueChanged(c, updateServiceLayer));

        public void Dispose()
        {
            // Set before disposing so a prediction already past the throttle returns without
            // calling the service.
            _isDisposing = true;
            _disposable?.Dispose();
        }
    }
}
