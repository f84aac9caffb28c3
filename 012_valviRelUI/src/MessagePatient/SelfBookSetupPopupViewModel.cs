/*
 * Drives a multi-step popup for setting up a Self-Book link: the user picks an appointment type,
 * an organisation and a slot type, and the result goes back through a close callback. A
 * StepManager runs three steps in order: choose slot type, a setup example shown only for
 * telephone, and a final step that closes the popup. Slot types come from a reactive pipeline that
 * joins the latest organisation code with the latest appointment type, loads availability through
 * a per-organisation cache and feeds the list into SlotTypeSelector. A shared counter keeps the
 * loading overlay visible while any nested operation is still running. Analytics calls are made
 * along the way, and the subjects, subscription and selector are released in Dispose.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Appointment.PublicDto;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;
using DynamicData;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Interfaces;
using PatientSelfBookRequest = Valvirel.PatientMessaging.PublicDto.PatientSelfBookRequest;
using AppOrigin = Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue.AppOrigin;

namespace valviRel.UI.MessagePatient
{
    public class SelfBookSetupPopupViewModel : ViewModelBase, ISelfBookSetupPopupViewModel, IDisposable
    {
        /// <summary>
        /// Key for the user's own organisation, both in the availability cache and as the selected
        /// ODS code; _ClosePopup compares against it to report no target organisation.
        /// </summary>
        private const string _odsKeyForDefaultOrg = "";

        private readonly ISelfBookConfigurationService _selfBookConfigurationService;
        /// <summary>
        /// Collects the subjects, the availability subscription and the slot type selector so
        /// Dispose can release them; entries may be null, which Dispose skips.
        /// </summary>
        private readonly List<IDisposable?> _disposables = new List<IDisposable?>();
        private readonly AppOrigin _appOrigin;

        private readonly Task _startTask;

        private bool _isButtonsPaneVisible;

        private readonly Action<SelfBookSetupCloseResponse?> _onCloseCallback;
        /// <summary>
        /// Availability per ODS code; cleared and seeded with the default organisation each time
        /// the choose-slot-type step is entered, so other organisations are fetched again after
        /// that.
        /// </summary>
        private readonly Dictionary<string, SlotTypesAvailability> _availabilityByOdsCodeCache = new Dictionary<string, SlotTypesAvailability>();
        /// <summary>
        /// Together with the next subject, this is one input of the CombineLatest pipeline that
        /// recomputes the slot type list.
        /// </summary>
        private readonly DisposeSafeSubject<string?> _selectedTargetOdsCodeSubject;
        private readonly DisposeSafeSubject<PatientSelfBookRequest.SelfBookRequestType?> _selectedSelfBookTypeSubject;
        private ImmutableArray<OdsCodeAndName> _availableOds = ImmutableArray<OdsCodeAndName>.Empty;
        /// <summary>
        /// Slot type name mapped to its remaining appointment count for the current organisation
        /// and appointment type.
        /// </summary>
        private ImmutableSortedDictionary<string, int> _currentSlotTypesWithAvailability = ImmutableSortedDictionary<string, int>.Empty;

        private string _selectedSlotType;
        private bool _showSlotNotSelectedErrorMessage;
        private bool _showChooseTargetOdsDropDown;
        /// <summary>
        /// Counts overlapping overlay requests, because moves and data loads can nest.
        /// </summary>
        private int _showOverlayCounter;
        private readonly string _defaultTitle;
        private bool _showNoAppointmentsAvailableErrorMessage;
        private bool _showAppointmentTypeNotAvailableErrorMessage;
        private string _currentSlotTypes;
        private string _selectedTargetOdsCode = _odsKeyForDefaultOrg;
        private string _nextButtonText = "Next";
        private string _title = "Introducing Self-Book";
        private bool _isBackButtonVisible;
        private bool _isSpecificClinicianEnabled;
        private bool _showSpecificClinicianCheckbox;
        private SelfBookSetupStep _currentStep;
        private readonly StepManager<SelfBookSetupStep> _stepManager;
        /// <summary>
        /// Null until an appointment type is set; ShowChooseSlotType depends on it.
        /// </summary>
        private PatientSelfBookRequest.SelfBookRequestType? _selfBookType = null;
        private static readonly SelfBookDesktopTracker _tracker = new SelfBookDesktopTracker(DesktopAnalytics.Tracker);
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        /// <summary>
        /// Shown until the server's availability response replaces it.
        /// </summary>
        private int _weeksAvailable = 3;
        /// <summary>
        /// Used by _ClosePopup to report how long the popup stayed open.
        /// </summary>
        private readonly DateTimeOffset _initialisedTimestamp;

        /// <summary>
        /// Maps the current step to the page label sent with analytics events.
        /// </summary>
        private string AnalyticsPageOrigin => CurrentStep switch
        {
            SelfBookSetupStep.ChooseSlotType => "BookingSlotConfigure",
            SelfBookSetupStep.SetupExample => "BookingSlotSetupExample",
            _ => "Unknown"
        };

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public SelfBookSetupStep CurrentStep
        {
            get => _currentStep;
            private set => SetProperty(ref _currentStep, value);
        }

        public bool IsButtonsPaneVisible
        {
            get => _isButtonsPaneVisible;
            private set => SetProperty(ref _isButtonsPaneVisible, value);
        }

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            private set => SetProperty(ref _isBackButtonVisible, value);
        }

        public bool ShowLoadingOverlay
        {
            // Visible while at least one request is open: two true sets followed by one false
            // leave the counter at 1, so the overlay stays on.
            get => _showOverlayCounter > 0;
            private set
            {
                // Locks so increments from different callers do not lose counts, then raises the
                // change event by hand because the value is derived.
                lock (this)
                {
                    _showOverlayCounter += value ? 1 : -1;
                    OnPropertyChanged(nameof(ShowLoadingOverlay));
                }
            }
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            private set => SetProperty(ref _nextButtonText, value);
        }

        public bool ShowSlotNotSelectedErrorMessage
        {
            get => _showSlotNotSelectedErrorMessage;
            private set => SetProperty(ref _showSlotNotSelectedErrorMessage, value);
        }

        public bool ShowNoAppointmentsAvailableErrorMessage
        {
            get => _showNoAppointmentsAvailableErrorMessage;
            private set => SetProperty(ref _showNoAppointmentsAvailableErrorMessage, value);
        }

        public bool ShowAppointmentTypeNotAvailableErrorMessage
        {
            get => _showAppointmentTypeNotAvailableErrorMessage;
            private set => SetProperty(ref _showAppointmentTypeNotAvailableErrorMessage, value);
        }

        public string? SelectedSlotType
        {
            get => _selectedSlotType;
            set
            {
                // The slot type handler below runs on every set, clearing both slot error messages
                // and sending a tracking event.
                SetProperty(ref _selectedSlotType, value);
                _OnChooseSlotType(_selectedSlotType);
            }
        }

        public int WeeksAvailable
        {
            get => _weeksAvailable;
            private set => SetProperty(ref _weeksAvailable, value);
        }

        public string CurrentSlotTypes
        {
            get => _currentSlotTypes;
            private set => SetProperty(ref _currentSlotTypes, value);
        }

        public bool ShowChooseTargetOdsDropdown
        {
            get => _showChooseTargetOdsDropDown;
            private set => SetProperty(ref _showChooseTargetOdsDropDown, value);
        }

        public string SelectedTargetOdsCode
        {
            get => _selectedTargetOdsCode;
            set
            {
                // Every set is also pushed into the ODS subject, which starts a new availability
                // lookup in the pipeline.
                SetProperty(ref _selectedTargetOdsCode, value);
                _selectedTargetOdsCodeSubject.SafeOnNext(value);
            }
        }

        public ImmutableArray<OdsCodeAndName> AvailableOds
        {
            get => _availableOds;
            private set => SetProperty(ref _availableOds, value);
        }


        public bool IsTelephone
        {
            get => _selfBookType == PatientSelfBookRequest.SelfBookRequestType.Telephone;
            // Both flags share the single _selfBookType field, so setting this to false selects
            // FaceToFace, and IsFaceToFace does the same in reverse.
            set => SetPropertyWithAction(ref _selfBookType, value ? PatientSelfBookRequest.SelfBookRequestType.Telephone : PatientSelfBookRequest.SelfBookRequestType.FaceToFace, _ => _OnChooseAppointmentType(true));
        }

        public bool IsFaceToFace
        {
            get => _selfBookType == PatientSelfBookRequest.SelfBookRequestType.FaceToFace;
            set => SetPropertyWithAction(ref _selfBookType, value ? PatientSelfBookRequest.SelfBookRequestType.FaceToFace : PatientSelfBookRequest.SelfBookRequestType.Telephone, _ => _OnChooseAppointmentType(true));
        }

        public bool IsSpecificClinicianEnabled
        {
            get => _isSpecificClinicianEnabled;
            set => SetProperty(ref _isSpecificClinicianEnabled, value);
        }

        public bool ShowSpecificClinicianCheckbox
        {
            get => _showSpecificClinicianCheckbox;
            private set => SetProperty(ref _showSpecificClinicianCheckbox, value);
        }

        /// <summary>
        /// Computed from _selfBookType, so _OnChooseAppointmentType raises its change event
        /// explicitly.
        /// </summary>
        public bool ShowChooseSlotType => _selfBookType.HasValue;
        public ICommand CloseCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand OpenWhatIsSelfBookCommand { get; }
        public ICommand OpenSelfBookIntroductionPageCommand { get; }
        public ICommand OpenSelfBookHavingProblemsPageCommand { get; }
        public SelfBookSlotTypeSelectorViewModel SlotTypeSelector { get; }

        /// <summary>
        /// Order matters: commands come first, then the subjects and pipeline, and the step manager
        /// starts last, so step callbacks that push into the subjects find them created.
        /// </summary>
        public SelfBookSetupPopupViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            Action<SelfBookSetupCloseResponse?> onCloseCallback,
            Action<Action<string>> openWhatIsSelfBookPage,
            Action<Action<string>> openSelfBookTelephoneIntroductionPage,
            Action<Action<string>> openSelfBookFaceToFaceIntroductionPage,
            Action<Action<string>> openSelfBookHavingProblemsPage,
            ISelfBookConfigurationService selfBookConfigurationService,
            AppOrigin appOrigin)
        {
            _showSpecificClinicianCheckbox = selfBookConfigurationService.IsSpecificClinicianPatientExperienceChoiceEnabled();
            _onCloseCallback = onCloseCallback;
            _selfBookConfigurationService = selfBookConfigurationService;
            _appOrigin = appOrigin;
            _schedulerProvider = schedulerProvider;
            // Start time for the duration reported on close.
            _initialisedTimestamp = _schedulerProvider.ThreadPool.Now;

            #region commands

            _stepManager = new StepManager<SelfBookSetupStep>();
            // The page opener calls back with the uri it opened, and that uri is tracked along
            // with the current step's label and appointment type.
            OpenWhatIsSelfBookCommand = new RelayCommand(() => openWhatIsSelfBookPage(uri => Valvirel.Library.Extensions.PerformSafe.ActionNoLog(() => _tracker.TrackClickBookingResource(_appOrigin, AnalyticsPageOrigin, _selfBookType, uri))));
            OpenSelfBookHavingProblemsPageCommand = new RelayCommand(() => openSelfBookHavingProblemsPage(uri => Valvirel.Library.Extensions.PerformSafe.ActionNoLog(() => _tracker.TrackClickBookingResource(_appOrigin, AnalyticsPageOrigin, _selfBookType, uri))));
            // Picks the telephone or face-to-face introduction page from IsTelephone when the
            // command runs.
            OpenSelfBookIntroductionPageCommand = new RelayCommand(() => (IsTelephone ? openSelfBookTelephoneIntroductionPage : openSelfBookFaceToFaceIntroductionPage)(uri => Valvirel.Library.Extensions.PerformSafe.ActionNoLog(() => _tracker.TrackClickBookingResource(_appOrigin, AnalyticsPageOrigin, _selfBookType, uri))));
            CloseCommand = new RelayCommand(() => _ClosePopup(false, $"Close button on step {CurrentStep}"));
            // Back and Next share one handler that waits for the step manager to finish starting.
            BackCommand = new AsyncRelayCommand(() => _OnUserPressMove(false));
            NextCommand = new AsyncRelayCommand(() => _OnUserPressMove(true));


            #endregion

            #region Slot type selection

           // Carries the sorted slot type names from the pipeline to SlotTypeSelector.
           var slotTypesListSubject = new DisposeSafeSubject<ImmutableArray<string>>();
           // Carries the chosen slot type to SlotTypeSelector, both from the pipeline and from the
           // selector's own callback.
           var selectedSlotTypeSubject = new DisposeSafeSubject<string?>();
           _selectedTargetOdsCodeSubject = new DisposeSafeSubject<string?>();
           _selectedSelfBookTypeSubject = new DisposeSafeSubject<PatientSelfBookRequest.SelfBookRequestType?>();

           _disposables.Add(slotTypesListSubject);
           _disposables.Add(selectedSlotTypeSubject);
           _disposables.Add(_selectedTargetOdsCodeSubject);
           _disposables.Add(_selectedSelfBookTypeSubject);

            // CombineLatest emits only after both the ODS code and the appointment type have
            // produced a value, and then again on each change to either. The handler runs on the
            // dispatcher and reads the current properties rather than the emitted tuple.
            var availabilitySubscription =
                _selectedTargetOdsCodeSubject.SafeObservable()
               .CombineLatest(_selectedSelfBookTypeSubject.SafeObservable(), (ods, requestType) => (requestType, ods))
               .SubscribeAsync(schedulerProvider.Dispatcher, async data =>
               {
                   ShowLoadingOverlay = true;
                   try
                   {
                   // Only codes that are not null or empty and not already cached are fetched; the
                   // default organisation is seeded by the choose-slot-type step.
                   if (!SelectedTargetOdsCode.IsNullOrEmpty() && !_availabilityByOdsCodeCache.ContainsKey(SelectedTargetOdsCode))
                   {
                       var slotTypeAvailability = await _selfBookConfigurationService.GetSlotTypesForCrossOrgBookingFromServer(SelectedTargetOdsCode);
                       _availabilityByOdsCodeCache.Add(SelectedTargetOdsCode, slotTypeAvailability);
                   }

                   // A code missing from the cache throws here, and the catch below logs it and
                   // the finally hides the overlay.
                   var availability = _availabilityByOdsCodeCache[SelectedTargetOdsCode];
                   // Telephone or face-to-face availability is picked by appointment type; with no
                   // type chosen the list is empty.
                   _currentSlotTypesWithAvailability = _selfBookType is { }
                       ? _selfBookType == PatientSelfBookRequest.SelfBookRequestType.Telephone
                            ? availability.Telephone
                            : availability.FaceToFace
                       : ImmutableSortedDictionary<string, int>.Empty;
                   // The error shows only when a type is chosen and has no slot types, e.g. a
                   // face-to-face dictionary with no entries.
                   ShowAppointmentTypeNotAvailableErrorMessage = _selfBookType is not null && _currentSlotTypesWithAvailability.IsEmpty;

                   slotTypesListSubject.SafeOnNext(_currentSlotTypesWithAvailability?.Keys.OrderBySafe(x => x).ToImmutableArray() ?? ImmutableArray<string>.Empty);

                   // A slot type chosen earlier that is absent from the new list raises the
                   // no-appointments error and is not pushed to the selector; otherwise the error
                   // clears and the current choice, possibly null, is re-sent.
                   if (!SelectedSlotType.IsNullOrEmpty() && _currentSlotTypesWithAvailability?.ContainsKey(SelectedSlotType) != true)
                   {
                       ShowNoAppointmentsAvailableErrorMessage = true;
                   }
                   else
                   {
                       ShowNoAppointmentsAvailableErrorMessage = false;
                       selectedSlotTypeSubject.SafeOnNext(SelectedSlotType);
                   }

                   }
                   catch (Exception ex)
                   {
                       Log.Error(ex, "Failed to load slot types for the selected organisation");
                   }
                   finally
                   {
                       ShowLoadingOverlay = false;
                   }
               });
            _disposables.Add(availabilitySubscription);

            // The selector's callback sets SelectedSlotType, which clears errors and tracks the
            // choice, then echoes the value back to the selection stream.
            SlotTypeSelector = new SelfBookSlotTypeSelectorViewModel(
                schedulerProvider,
                slotTypesListSubject.SafeObservable(),
                it =>
                {
                    ShowLoadingOverlay = true;

                    SelectedSlotType = it;
                    selectedSlotTypeSubject.SafeOnNext(it);

                    ShowLoadingOverlay = false;
                },
                selectedSlotTypeSubject.SafeObservable()
            );
            _disposables.Add(SlotTypeSelector);

            #endregion
            

            #region Configure steps

            _selfBookType = null;
            _defaultTitle = "Add a Self-Book link";
            
            // Steps are registered in order: choose slot type, setup example, finish and close.
            _stepManager
                .AddStep(_GetStepChooseSlotType)
                .AddStep(_GetStepSetupExample)
                .AddStep(_GetStepFinishAndClose);

            // The continuation only logs a fault and does not rethrow, so awaiting _startTask in
            // _OnUserPressMove completes even when Start failed.
            _startTask = _stepManager.Start().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log.Error(t.Exception, "_stepManager.Start faulted");
                }
            });
            CurrentStep = _stepManager.CurrentStep;

            #endregion
        }

        /// <summary>
        /// Updates the Next label, pushes the type into the pipeline so the slot list reloads,
        /// shows the buttons pane and raises change events for the derived flags.
        /// </summary>
        private void _OnChooseAppointmentType(bool isUserAction)
        {
            if (isUserAction)
            {
                _tracker.TrackSelectBookingAppointmentType(_appOrigin, _selfBookType);
            }

            // Telephone goes on to the setup example step, so its button says "Save and next".
            // Face-to-face skips that step, so its button already says "Add booking link".
            NextButtonText = _selfBookType == PatientSelfBookRequest.SelfBookRequestType.Telephone
                ? "Save and next"
                : "Add booking link";

            ShowLoadingOverlay = true;
            _selectedSelfBookTypeSubject.SafeOnNext(_selfBookType);
            ShowLoadingOverlay = false;

            IsButtonsPaneVisible = true;
            OnPropertyChangedExplicit(nameof(ShowChooseSlotType));
            OnPropertyChangedExplicit(nameof(IsButtonsPaneVisible));
            OnPropertyChangedExplicit(nameof(IsTelephone));
            OnPropertyChangedExplicit(nameof(IsFaceToFace));
        }

        private void _OnChooseSlotType(string? selectedSlotType)
        {
            ShowSlotNotSelectedErrorMessage = false;
            ShowNoAppointmentsAvailableErrorMessage = false;
            _tracker.TrackSelectSlotType(_appOrigin, _selfBookType, selectedSlotType);
        }


        /// <summary>
        /// Defines the first step, whose entry reloads availability and resets choices, and whose
        /// two Next checks must both return true.
        /// </summary>
        private void _GetStepChooseSlotType(StepManager<SelfBookSetupStep>.IStepBuilder stepBuilder) =>
            stepBuilder.WithIdentifier(SelfBookSetupStep.ChooseSlotType)
                .AfterEnter(async c =>
                {
                    ShowLoadingOverlay = true;
                    Title = _defaultTitle;
                    IsButtonsPaneVisible = false;
                    ShowSlotNotSelectedErrorMessage = false;
                    // The back button shows only if a previous step exists.
                    IsBackButtonVisible = _stepManager.PreviousStep != SelfBookSetupStep.None;

                    var data = await _selfBookConfigurationService.GetAvailabilityFromServer();

                    // Clearing before seeding removes cross-organisation entries left from an
                    // earlier visit.
                    _availabilityByOdsCodeCache.Clear();
                    _availabilityByOdsCodeCache.Add(_odsKeyForDefaultOrg, data.DefaultOrgSlotTypesAvailability);
                    WeeksAvailable = data.WeeksAvailable;
                    // Sorting by Key != default puts the default organisation first, because false
                    // sorts before true, then orders the rest by name: entries named Home
                    // (default), Zeta and Alpha end up as Home, Alpha, Zeta.
                    AvailableOds = data.CrossOrgAvailableOdsAndNames
                        .OrderBy(x => x.Key != _odsKeyForDefaultOrg)
                        .ThenBy(x => x.Value)
                        .Select(x => new OdsCodeAndName(x.Key, x.Value))
                        .ToImmutableArray();
                    // The dropdown appears only when there is more than one organisation to choose
                    // from.
                    ShowChooseTargetOdsDropdown = AvailableOds.Length > 1;
                    SelectedTargetOdsCode = _odsKeyForDefaultOrg;
                    SelectedSlotType = default(string?);
                    SlotTypeSelector.SearchBox.Text = "";

                    // Moving forward defaults the appointment type to FaceToFace without tracking
                    // it. Coming back keeps the earlier type and tracks it as a user action.
                    if (c.Direction != EStepDirection.Back)
                    {
                        _selfBookType = PatientSelfBookRequest.SelfBookRequestType.FaceToFace;
                        _OnChooseAppointmentType(isUserAction: false);
                    }
                    
                    if (c.Direction == EStepDirection.Back)
                    {
                        _OnChooseAppointmentType(isUserAction: true);
                    }
                    
                    
                    ShowLoadingOverlay = false;
                })
                
                .OnNext(c =>
                {
                    // First check: no slot type chosen shows the error and returns false. A
                    // tracking event is sent only on that failure; the second check reports the
                    // other outcomes.
                    ShowSlotNotSelectedErrorMessage = _selectedSlotType == null;
                    if (ShowSlotNotSelectedErrorMessage)
                    {
                        _tracker.TrackSaveSlotAndNext(
                            _appOrigin, _selfBookType, _selectedSlotType,
                            ShowSlotNotSelectedErrorMessage || ShowNoAppointmentsAvailableErrorMessage,
                            ShowSlotNotSelectedErrorMessage ? "No slot selected" : ShowNoAppointmentsAvailableErrorMessage ? "No appointments available" : null);
                    }
                    return (!ShowSlotNotSelectedErrorMessage);
                })
                .OnNext(c =>
                {
                    // A slot type missing from the dictionary counts as 0. For example, a type
                    // with 0 remaining appointments sets the error and returns false, while a
                    // count of 5 passes.
                    var count = _currentSlotTypesWithAvailability.GetValueOrDefault(SelectedSlotType!, 0);
                    ShowNoAppointmentsAvailableErrorMessage = count <= 0;
                    _tracker.TrackSaveSlotAndNext(
                        _appOrigin, _selfBookType, _selectedSlotType,
                        ShowSlotNotSelectedErrorMessage || ShowNoAppointmentsAvailableErrorMessage,
                        ShowSlotNotSelectedErrorMessage ? "No slot selected" : ShowNoAppointmentsAvailableErrorMessage ? "No appointments available" : null);
                    return (!ShowNoAppointmentsAvailableErrorMessage);
                }
            );


        /// <summary>
        /// Waits for the step manager's start, tries the move, and syncs CurrentStep whether or not
        /// the move was allowed. The overlay counter brackets the whole call.
        /// </summary>
        private async Task _OnUserPressMove(bool isNext)
        {
            ShowLoadingOverlay = true;
            await _startTask;
            _ = await (isNext ? _stepManager.TryMoveNext() : _stepManager.TryMoveBack());
            CurrentStep = _stepManager.CurrentStep;
            ShowLoadingOverlay = false;
        }

        private void _GetStepSetupExample(StepManager<SelfBookSetupStep>.IStepBuilder stepBuilder) =>
            stepBuilder.WithIdentifier(SelfBookSetupStep.SetupExample)
                .AfterEnter(async c =>
                {
                    // For telephone, this step is shown with its own buttons. For face-to-face it
                    // re-enters _OnUserPressMove to advance straight to the finish step, nesting a
                    // second overlay increment inside the first.
                    if (_selfBookType == PatientSelfBookRequest.SelfBookRequestType.Telephone)
                    {
                        NextButtonText = "Add booking link";
                        IsButtonsPaneVisible = true;
                        IsBackButtonVisible = _stepManager.PreviousStep != SelfBookSetupStep.None;

                        return;
                    }

                    await _OnUserPressMove(isNext: true);
                });

        /// <summary>
        /// Entering the last step closes the popup as a success.
        /// </summary>
        private void _GetStepFinishAndClose(StepManager<SelfBookSetupStep>.IStepBuilder stepBuilder) => stepBuilder
           .WithIdentifier(SelfBookSetupStep.FinishAndClose)
           .AfterEnter(c => 
           {
               _ClosePopup(returnSuccess: true, "Last next button");
           });

        /// <summary>
        /// Logs the reason, sends either the add-link or the closed-modal event with the elapsed
        /// seconds, and passes the result to the owner's callback.
        /// </summary>
        private void _ClosePopup(bool returnSuccess, string reason)
        {
            Log.Information("Modal closed for '{reason}' with success {success}", reason, returnSuccess);

            // For example, closing 90 seconds after construction reports 90.
            var totalSeconds = (_schedulerProvider.ThreadPool.Now - _initialisedTimestamp).TotalSeconds;

            if (returnSuccess)
            {
                _tracker.TrackAddBookingLink(
                    _appOrigin, AnalyticsPageOrigin, _selfBookType, _selectedSlotType, totalSeconds);
            }
            else
            {
                _tracker.TrackClosedModal(
                    _appOrigin, AnalyticsPageOrigin, _selfBookType, _selectedSlotType, totalSeconds);
            }

            // Falls back to "Default Practice" when the selected code is not in AvailableOds.
            var odsName = AvailableOds.FirstOrDefault(x => x.Code == _selectedTargetOdsCode)?.Name ?? "Default Practice";
            // Null when the checkbox is hidden; otherwise true only for a successful close with
            // the checkbox ticked.
            var specificClinicianEnabled = _showSpecificClinicianCheckbox ? returnSuccess && _isSpecificClinicianEnabled : (bool?)default;
            // On failure the appointment type and slot type are cleared. Target code and name are
            // null when the default organisation is selected.
            _onCloseCallback(new SelfBookSetupCloseResponse(
                succeed: returnSuccess,
                appointmentType: returnSuccess ? _selfBookType : default,
                chosenSlotType: returnSuccess ? SelectedSlotType : default,
                isSpecificClinicianPatientChoiceEnabled: specificClinicianEnabled,
                clinicianGroupIds: default,
                clinicianNames: default,
                targetOdsCode: _selectedTargetOdsCode == _odsKeyForDefaultOrg ? null : _selectedTargetOdsCode,
                targetOdsName: _selectedTargetOdsCode == _odsKeyForDefaultOrg ? null : odsName,
                availabilityPeriod: AppointmentAvailabilityPeriod.Default,
                linkExpiryInDays: null
                ));
        }
    
        /// <summary>
        /// Disposes each collected item, then clears the list so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            _disposables.ForEach(x => x?.Dispose());
            _disposables.Clear();
        }
    }
}
