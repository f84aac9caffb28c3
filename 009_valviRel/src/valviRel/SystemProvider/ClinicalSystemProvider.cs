/*
 * Wraps a principal clinical system API behind a connection state machine and a cache of user,
 * organisation, patient selection and demographics. InitialiseSystem starts a thread-pool routine
 * once. The routine registers, fetches user, organisation and current patient, then starts a
 * patient poll, and each stage and connection state is published through latest-value observables.
 * Every API call goes through _PerformWithHandling, which turns warnings, errors and exceptions
 * into published states and can schedule a timed re-registration. A replaceable cancellation token
 * source is shared by the poll and pending restarts, so cancelling it stops both. A relevant
 * settings change, a manual organisation change or a system process change tears the poll down and
 * runs initialisation again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using static Valvirel.Library.Extensions.EnumerableExtensions;

namespace valviRel.SystemProvider
{
    public class ClinicalSystemProvider : IClinicalSystemProvider
    {
        /// <summary>
        /// Static failure results reused whenever a cached or fetched value is missing, so callers
        /// receive these fixed messages rather than the API's own error text.
        /// </summary>
        private static readonly WrappedResult<PatientSelection> _getCachedWrappedPatientIdentityFailed =
            WrappedResult.Fail<PatientSelection>("Patient has not been retrieved");

        /// <summary>
        /// Returned as the demographics half of a selection result when the lookup gives no patient
        /// identity, and stored into the cache in that case.
        /// </summary>
        private static readonly WrappedResult<IPatientDemographics> _getPatientDemographicsWithNoIdentityFailed =
            WrappedResult.Fail<IPatientDemographics>("No patient identity for demographic lookup");


        private static readonly WrappedResult<IPrincipalSystemUser> _getCachedUserFailed =
            WrappedResult.Fail<IPrincipalSystemUser>("User has not been retrieved");

        private static readonly WrappedResult<IPrincipalSystemOrganisation> _getCachedOrganisationFailed =
            WrappedResult.Fail<IPrincipalSystemOrganisation>("Organisation has not been retrieved");

        private readonly ISchedulerProvider _schedulerProvider;
        /// <summary>
        /// Built in the constructor around the injected provider; _principalSystemApiProvider below
        /// calls GetProviderWithDispatcherLog on every access instead of keeping one result.
        /// </summary>
        private readonly PrincipalSystemApiProviderWithThreadAccessLog _principalSystemApiProviderWithLog;

        private IPrincipalSystemApiProvider _principalSystemApiProvider =>
            _principalSystemApiProviderWithLog.GetProviderWithDispatcherLog();

        /// <summary>
        /// Starts as Closed, so DetectPrincipalSystemType ignores the cached organisation until
        /// some step publishes an Open state.
        /// </summary>
        private readonly LatestValueObservable<ProviderStateChange> _subjectStateChange =
            LatestValueObservable.Create(ProviderStateChange.Create(ConnectionType.Closed,
                MessageType.PrincipalSystemClosedConnectionLost, default(PatientIdentity)));

        /// <summary>
        /// Null means no stage has been produced yet; both public stage observables filter it out
        /// with WhereHasValue, so subscribers only see real stages.
        /// </summary>
        private readonly LatestValueObservable<InitialisationStage?> _initialiseSubject =
            LatestValueObservable.Create<InitialisationStage?>(null);

        /// <summary>
        /// Raised by RegisterUserSelectedOrganisation. Only a running patient poll subscribes, and
        /// it reacts by cancelling the poll and restarting initialisation without a
        /// connection-attempt state.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _subjectManualSystemChange = DisposeSafe.CreateSubject<Unit>();

        private readonly SystemProviderDataCache _cachedData = new SystemProviderDataCache();
        private readonly IPatientDemographicsCache _patientDemographicsCache;
        private readonly ISystemProviderPollSettings _pollSettings;

        /// <summary>
        /// This source is replaced, not reset, each time polls are cancelled. _SafeToken reads its
        /// token through PerformSafeStruct, and a null result makes _StartPollPatient and
        /// _AutoReRegister return without doing anything.
        /// </summary>
        private DisposeSafe<CancellationTokenSource> _patientChangeTokenSource =
            DisposeSafe.CreateCancellationTokenSource();

        /// <summary>
        /// Wraps the settings subscription and the first initialisation, so they run on the first
        /// InitialiseSystem call and not again on later ones.
        /// </summary>
        private readonly Lazy<Unit> _lazyInitialise;

        private IDisposable _subSettings;
        private IDisposable _subPatientPoll;
        private IDisposable _subInitialiseRoutine;
        /// <summary>
        /// Changed only with Interlocked by WithPatientPollSuspension. While it is above zero, poll
        /// notifications are dropped, not queued; nested suspensions keep it positive until the
        /// outermost one ends.
        /// </summary>
        private int _suspendPollingCount = 0;

        public ClinicalSystemProvider(
            ISchedulerProvider schedulerProvider,
            IReadAppSettings appSettings,
            ISystemProviderPollSettings pollSettings,
            IPrincipalSystemApiProvider principalSystemApiProvider,
            IPatientDemographicsCache patientDemographicsCache
        )
        {
            _schedulerProvider = schedulerProvider;
            _principalSystemApiProviderWithLog = new PrincipalSystemApiProviderWithThreadAccessLog(principalSystemApiProvider);
            _patientDemographicsCache = patientDemographicsCache;
            _pollSettings = pollSettings;

            // Deferred, so constructing the provider does no API work. On a relevant settings
            // change the API is reset and Closed is published with the reset message.
            // Initialisation then restarts at once and raises a connection attempt.
            _lazyInitialise = LazyHelper.CreateUnit(() =>
            {
                _subSettings = _GetProviderAppSettingsChange(schedulerProvider.ThreadPool, appSettings)
                    .Subscribe(_ =>
                    {
                        _principalSystemApiProvider.ResetOnSettingsChange();
                        // Passes false so no timed re-register is scheduled; the next line
                        // restarts initialisation immediately instead.
                        _OnProviderError(MessageType.ProviderNeedsResetDueToSettingsChange, false);
                        _KickOffInitialisationRoutine(true);
                    });

                _KickOffInitialisationRoutine(true);
            });
        }

        public IObservable<InitialisationStage> InitialiseSystem()
        {
            // Starts the routine only on the first call; every call returns a stream of the stage
            // subject with the null placeholder removed.
            _lazyInitialise.Evaluate();

            return _initialiseSubject.GetObservable()
                .WhereHasValue();
        }

        public PrincipalSystemType DetectPrincipalSystemType()
        {
            // The cached organisation's type counts only while the latest state is Open;
            // otherwise, or when no organisation is cached, detection falls through to the API
            // provider.
            var currentConnectionPrincipalSystemType = _subjectStateChange.LatestValue.ConnectionType == ConnectionType.Open
                ? _cachedData.Organisation?.PrincipalSystemType()
                : null;

            return currentConnectionPrincipalSystemType ?? _principalSystemApiProvider.DetectPrincipalSystemType();
        }

        /// <summary>
        /// Asks the provider for a search type, keeping only results other than SearchType.None as
        /// acceptable.
        /// </summary>
        public SearchType GetSupportedSearch() =>
            _principalSystemApiProvider.GetFirstOrDefaultResult(
                p => p.GetSupportedSearch(),
                p => p != SearchType.None);

        public InitialRegistrationResult TryFirstTimeRegisterRoutine()
        {
            // An exception thrown by the register call itself publishes ConnectionFailed,
            // schedules a re-register and returns Failed.
            try
            {
                var response = _principalSystemApiProvider.PerformFirstTimeRegisterRoutine();

                // The lambda only returns the result already obtained, so this call just routes
                // its state: a warning publishes OpenWarning, and an error publishes Closed and
                // schedules a re-register.
                _SystemProviderSafeWithErrorHandling(() => response.RegistrationResult);
                // Follow-up failures go through the same routing, but with auto-restart off, so an
                // error closes the connection without queuing another re-register.
                response.PostRegisterFailedCalls.ForEach(x => _SystemProviderSafeWithErrorHandling(() => x, onErrorAutoRestart: false));

                return response.InitialRegistrationResult;
            }
            catch (Exception)
            {
                _OnProviderError(MessageType.ConnectionFailed, true);
                return InitialRegistrationResult.Failed();
            }
        }

        public Task<Result> RestartSystemProvider() => _principalSystemApiProvider.RestartSystemProvider();

        public void RegisterUserSelectedOrganisation(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user, ImmutableArray<Feature> features, bool tryConnectToLocalSystems)
        {
            _principalSystemApiProvider.RegisterUserSelectedOrganisation(organisation, user, features, tryConnectToLocalSystems);
            // Raised after registration, so a running poll cancels itself and restarts
            // initialisation through its manual-change subscription.
            _subjectManualSystemChange.SafeOnNext(Unit.Instance);
        }

        public IObservable<InitialisationStage> ObserveExistingInitialise(bool withInitialValue)
        {
            return _initialiseSubject.GetObservable(withInitialValue)
                .WhereHasValue();
        }

        public IObservable<WrappedResult<PatientSelection>> GetObservablePatientSelection(bool includeInitial)
        {
            // ScanPairChanges gets _PatientSelectionHasChanged as its change test and a null seed,
            // and the selector keeps only the newer value of each pair.
            return _cachedData.PatientChange.GetObservable(includeInitial)
                .ScanPairChanges(_PatientSelectionHasChanged, default(WrappedResult<PatientSelection>))
                .Select(x => x.Next);
        }

        public IObservable<WrappedResult<IPatientDemographics>> GetObservablePatientDemographics(bool includeInitial)
            => _cachedData.DemographicsChange.GetObservable(includeInitial);

        public IObservable<ProviderStateChange> GetObservableStateChanges()
        {
            // A null previous state counts as a change, so the first state is always let through;
            // later states pass only when HasChanged reports a difference.
            return _subjectStateChange.GetObservable()
                .ScanPairChanges(x => x.Previous?.HasChanged(x.Next) ?? true, null)
                .Select(x => x.Next);
        }

        public IObservable<bool> ObserveOpenState()
        {
            // Each state change only re-reads the latest stage, because the state value is
            // discarded. The result is true only when that stage is BeginPatientPoll, and repeated
            // values are suppressed.
            return GetObservableStateChanges()
                .CombineLatest(ObserveExistingInitialise(true), (_, init) => init)
                .Select(inStg => inStg == InitialisationStage.BeginPatientPoll)
                .DistinctUntilChangedSafe();
        }

        public WrappedResult<IPrincipalSystemUser> GetUser()
        {
            var user = _cachedData.User;
            // On a cache miss it fetches from the API with auto-restart on error, unlike the
            // initialisation fetch, which passes false.
            if (user == null)
            {
                return _GetAndCacheUser(true);
            }

            return SystemProviderResult.Create(user);
        }

        public WrappedResult<IPrincipalSystemUser> GetCachedUser()
        {
            var user = _cachedData.User;
            // Never calls the API; a missing user gives the shared "User has not been retrieved"
            // failure.
            return user == null ? _getCachedUserFailed : SystemProviderResult.Create(user);
        }

        public WrappedResult<IPrincipalSystemOrganisation> GetOrganisation()
        {
            var org = _cachedData.Organisation;
            if (org == null)
            {
                // A cache miss triggers an API fetch with auto-restart, and the fetched
                // organisation is cached, or a failure clears the cache.
                return _GetAndCacheOrganisation(true);
            }

            return SystemProviderResult.Create(org);
        }

        public WrappedResult<IPrincipalSystemOrganisation> GetCachedOrganisation()
        {
            var organisation = _cachedData.Organisation;
            return organisation == null
                ? _getCachedOrganisationFailed
                : SystemProviderResult.Create(organisation);
        }

        public WrappedResult<PatientSelection> GetPatientSelectionOnly(bool canUseCachedValue)
        {
            // Perform-only handling: errors come back as results but publish no state and schedule
            // no restart. With canUseCachedValue false, or no cached selection, the API is asked.
            return _SystemProviderSafePerformOnly(api =>
            {
                if (canUseCachedValue)
                {
                    var patientIdentifier = _cachedData.CurrentPatientIdentifier;
                    if (patientIdentifier != null) return SystemProviderResult.Create(patientIdentifier);
                }

                return api.GetPatientIdentifier();
            });
        }

        public PatientSelectionResult GetPatientSelectionAndDemographics()
        {
            // Always queries the API and ignores the cached selection.
            var patientIdentifierResult = _SystemProviderSafePerformOnly(x => x.GetPatientIdentifier());

            if (patientIdentifierResult.Success && patientIdentifierResult.Result.PatientIdentity != null)
            {
                // Fetching demographics also writes the selected patient into the cache when the
                // fetch succeeds, and clears the cache when it fails.
                var demographics = _GetAndCacheDemographics(patientIdentifierResult.Result.PatientIdentity);
                return new PatientSelectionResult(patientIdentifierResult, demographics);
            }

            // Stores the API's own selection result, even a failed one, together with the
            // no-identity demographics failure.
            _cachedData.SetPatientData(patientIdentifierResult, _getPatientDemographicsWithNoIdentityFailed);

            return new PatientSelectionResult(
                patientIdentifierResult.Success ? patientIdentifierResult : _getCachedWrappedPatientIdentityFailed,
                _getPatientDemographicsWithNoIdentityFailed);
        }

        public WrappedResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointments(OrganisationData orgData, DateTime startFromDateTime, DateTime endAtDateTime)
        {
            // Perform-only, so appointment failures never change the connection state.
            return _SystemProviderSafePerformOnly(api => api.GetBookedAppointmentSlots(orgData, startFromDateTime,
                endAtDateTime));
        }

        public WrappedResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointments(OrganisationData orgData, DateTime startFromDateTime, DateTime endAtDateTime, ImmutableArray<string>? slotTypes)
        {
            return _SystemProviderSafePerformOnly(api => api.GetBookableAppointmentSlots(orgData, startFromDateTime,
                endAtDateTime, slotTypes));
        }

        public SwapPatientState SwapPatient(PatientIdentity patientIdentity)
        {
            // A null identity returns before any API call and leaves the cache untouched.
            if (patientIdentity == null)
            {
                return SwapPatientState.NoPatientSpecified;
            }

            var swapPatientState = _SystemProviderSafePerformOnly(x => x.SwapPatient(patientIdentity));
            // Only an API success with SwapPatientState.Success takes the change path. That path
            // caches the patient, publishes Open and fetches demographics, as a polled change
            // would.
            if (swapPatientState.Success && swapPatientState.Result == SwapPatientState.Success)
            {
                _OnPatientChange(WrappedResult.Create(PatientSelection.CreateSelected(patientIdentity)));
            }
            else
            {
                // Any other outcome, including a failed API call, clears the patient and
                // demographics cache and publishes "Empty" failures on both streams.
                _cachedData.ClearPatientCache();
            }

            return swapPatientState.Result;
        }

        public void WithPatientPollSuspension(Action action)
        {
            try
            {
                Interlocked.Increment(ref _suspendPollingCount);
                action();
            }
            finally
            {
                // In finally, so an exception from action still releases the suspension; otherwise
                // polling would stay suppressed for good.
                Interlocked.Decrement(ref _suspendPollingCount);
            }
        }

        public DateTime? GetPrincipalSystemInstanceOpenTime() => _principalSystemApiProvider.GetPrincipalSystemInstanceOpenTime();

        public bool IsPrincipalSystemOpenAndLoaded() => _principalSystemApiProvider.IsPrincipalSystemOpenAndLoaded();

        public IPrincipalSystemInstances GetPrincipalSystemInstances() => _principalSystemApiProvider.GetPrincipalSystemInstances();

        public ImmutableArray<(PrincipalSystemType PrincipalSystemType, IPrincipalSystemInstances PrimarySystemInstances)>
            GetAllSystemInstances() => _principalSystemApiProvider.GetAllSystemInstances();

        public PrincipalSystemFeatureSupportType GetAttachmentsFeatureState() =>
            _principalSystemApiProvider.IsOptionalFeatureSupported(PrincipalSystemOptionalFeature.GetAttachments);

        public bool CanSaveAttachments() =>
            _principalSystemApiProvider.IsOptionalFeatureSupported(PrincipalSystemOptionalFeature.SaveAttachments)
            != PrincipalSystemFeatureSupportType.NotSupported;


        public void Dispose()
        {
            // Publishes Closed before the subjects are disposed, so subscribers see the final
            // state. The restart flag is false, so no timer is queued.
            _OnProviderError(MessageType.ConnectionFailed, false);
            // Cancelling stops a pending auto re-register and the poll's TakeWhile checks before
            // the subscriptions themselves are disposed.
            _patientChangeTokenSource.PerformSafeAction(x => x.Cancel());
            _patientChangeTokenSource.Dispose();
            _subSettings?.Dispose();
            _subPatientPoll?.Dispose();
            _subInitialiseRoutine?.Dispose();
            _subjectStateChange.Dispose();
            _cachedData.Dispose();
            _initialiseSubject.Dispose();
            _subjectManualSystemChange.Dispose();
            // Reset last, after all local subscriptions and subjects are gone.
            _principalSystemApiProvider.ResetOnSettingsChange();
        }

        private static IObservable<Unit> _GetProviderAppSettingsChange(
            IScheduler scheduler,
            IReadAppSettings appSettings)
        {
            // Projects only the settings that affect the connection into a tuple. Settings events
            // that leave the tuple unchanged are dropped by DistinctUntilChangedStruct, and
            // Skip(1) discards the first distinct tuple, so only later changes trigger a reset.
            return appSettings.GetObservableChanges()
                .ObserveOn(scheduler)
                .Select(_ =>
                    (
                        appSettings.OrganisationAltatecCDB,
                        appSettings.LocationType,
                        appSettings.UseMockPrincipalSystem,
                        appSettings.MockPrincipalSystem,
                        appSettings.VisionRegion,
                        appSettings.IsFeatureEnabled(FeatureName.UsePublicHealthLinkApi),
                        appSettings.IsFeatureEnabled(FeatureName.UseDevMedicusOrganisations)
                    )
                )
                .DistinctUntilChangedStruct()
                .Skip(1)
                .ToObsUnit();
        }

        private void _OnProviderError(MessageType messageType, bool shouldAutoRestart)
        {
            // The Closed state is published before the poll is cancelled and the patient cache is
            // cleared.
            _OnNextStateChangeClosed(messageType);
            _CancelPollsWithOptionalRestart(shouldAutoRestart);
        }

        private void _CancelPollsWithOptionalRestart(bool shouldAutoRestart)
        {
            _CancelPatientChangePollAndConnectionRestart();
            // Clearing publishes "Empty" failures on both the patient and demographics streams.
            _cachedData.ClearPatientCache();
            if (shouldAutoRestart)
            {
                // Schedules one delayed re-initialisation using the new token created just above.
                _AutoReRegister();
            }
        }

        private void _CancelPatientChangePollAndConnectionRestart()
        {
            // The old source is cancelled and disposed before being replaced. Anything holding its
            // token, such as a pending restart timer or poll TakeWhile, stops, while later work
            // gets a fresh uncancelled token.
            var prevToken = _patientChangeTokenSource;

            prevToken.PerformSafeAction(x => x.Cancel());
            prevToken.Dispose();

            _patientChangeTokenSource = DisposeSafe.CreateCancellationTokenSource();

            _subPatientPoll?.Dispose();
            _subPatientPoll = null;
        }

        private void _KickOffInitialisationRoutine(bool raiseConnectionAttempt)
        {
            // Cancels the poll and any pending timed restart first, so a restart scheduled earlier
            // cannot start a second routine.
            _CancelPatientChangePollAndConnectionRestart();

            // The previous routine's subscription is disposed before the new one is created, so
            // its remaining stages stop reaching the stage subject.
            _subInitialiseRoutine?.Dispose();
            _subInitialiseRoutine = _schedulerProvider.ThreadPool.CreateSequence(() => _YieldInitialisationRoutine(raiseConnectionAttempt))
                .Subscribe(x => _initialiseSubject.Update(x));
        }

        private SystemProviderResult<T> _SystemProviderSafeWithErrorHandling<T>(
            Func<IPrincipalSystemApi, SystemProviderResult<T>> fnPerform,
            bool onErrorAutoRestart = true)
        {
            // Runs fnPerform against the provider via PerformOnProvider, then applies the same
            // state handling as the overload below.
            return _SystemProviderSafeWithErrorHandling(() => _principalSystemApiProvider.PerformOnProvider(fnPerform), onErrorAutoRestart);
        }

        private SystemProviderResult<T> _SystemProviderSafeWithErrorHandling<T>(
            Func<SystemProviderResult<T>> fnPerform,
            bool onErrorAutoRestart = true)
        {
            // Warning publishes OpenWarning with the cached patient identity. An error result
            // publishes Closed with its own message type, and a thrown exception publishes Closed
            // with ConnectionFailed. Both error paths schedule a re-register only when
            // onErrorAutoRestart is true.
            return _PerformWithHandling(fnPerform,
                r => _OnNextStateChangeOpenWarning(r.MessageType, _cachedData.CurrentPatientIdentifier?.PatientIdentity),
                r => _OnProviderError(r.MessageType, onErrorAutoRestart),
                _ => _OnProviderError(MessageType.ConnectionFailed, onErrorAutoRestart));
        }

        private SystemProviderResult<T> _SystemProviderSafePerformOnly<T>(
            Func<IPrincipalSystemApi, SystemProviderResult<T>> fnPerform)
        {
            return _SystemProviderSafePerformOnly(() => _principalSystemApiProvider.PerformOnProvider(fnPerform));
        }

        private SystemProviderResult<T> _SystemProviderSafePerformOnly<T>(
            Func<SystemProviderResult<T>> fnPerform)
        {
            // All three handlers are empty, so results are converted the same way but have no
            // effect on state or restarts.
            return _PerformWithHandling(fnPerform, _ => { }, _ => { }, _ => { });
        }

        private static SystemProviderResult<T> _PerformWithHandling<T>(
            Func<SystemProviderResult<T>> fnPerform,
            Action<SystemProviderResult<T>> onWarning,
            Action<SystemProviderResult<T>> onError,
            Action<Exception> onException)
        {
            try
            {
                // A null response becomes a ConnectionFailed error naming the type, for example
                // "Unknown error getting IPrincipalSystemUser", and then goes through the switch
                // like any other result.
                var response = fnPerform() ?? SystemProviderResult.Error<T>($"Unknown error getting {typeof(T).Name}", MessageType.ConnectionFailed);
                switch (response.StateType)
                {
                    case SystemProviderStateType.Warning:
                        onWarning(response);
                        return response;
                    case SystemProviderStateType.Error:
                        onError(response);
                        return response;
                    case SystemProviderStateType.Valid:
                        return response;
                    default:
                        // Thrown inside the try, so an unknown state type is caught below and
                        // reported through onException as a ConnectionFailed error.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                onException(e);
                // Any exception, from the call or from a handler, becomes a failed result carrying
                // the exception message.
                return SystemProviderResult.Fail<T>(SystemProviderStateType.Error, e.Message, MessageType.ConnectionFailed);
            }
        }

        private IDisposable _StartPollPatient()
        {
            // With no token or no registered connection, an empty disposable is returned and no
            // poll runs. Initialisation still goes on to report BeginPatientPoll.
            var token = _SafeToken();
            if (token == null) return System.Reactive.Disposables.Disposable.Empty;

            var connection = _principalSystemApiProvider.GetRegisteredProvider().Result;
            if (connection == null) return System.Reactive.Disposables.Disposable.Empty;

            // A poll error clears the patient cache and publishes Closed but schedules no restart;
            // completion only clears the cache.
            IDisposable sub = _BuildObservablePatientChange(connection, token.Value)
                .Subscribe(
                    _OnObservablePatientChange,
                    ex =>
                    {
                        _cachedData.ClearPatientCache();
                        _OnNextStateChangeClosed(MessageType.ConnectionFailed);
                    },
                    () =>
                    {
                        _cachedData.ClearPatientCache();
                    });

            // TakeWhile checks the token on each notification, so after cancellation the
            // subscription ends at the next value. A process change cancels the polls and
            // schedules a timed re-register.
            IDisposable subConnectionUpDated = connection.GetObservablePrincipalSystemProcessChanged(token.Value)
                .TakeWhile(_ => !token.Value.IsCancellationRequested)
                .Subscribe(_ => _CancelPollsWithOptionalRestart(true));

            IDisposable subManualSystemChange = _subjectManualSystemChange.SafeObservable()
                .TakeWhile(_ => !token.Value.IsCancellationRequested)
                .Subscribe(_ =>
                {
                    // Cancels without a timed restart and reinitialises immediately, skipping the
                    // connection-attempt state.
                    _CancelPollsWithOptionalRestart(false);
                    _KickOffInitialisationRoutine(false);
                });

            // One disposable ends all three subscriptions, which is what
            // _CancelPatientChangePollAndConnectionRestart disposes.
            return sub.Combine(subConnectionUpDated, subManualSystemChange);
        }


        private void _AutoReRegister()
        {
            // The token is captured now, so a later cancellation of this source, not of its
            // replacement, is what stops the timer.
            var tokenSafe = _SafeToken();
            if (tokenSafe == null) return;

            // The subscription is not stored; it is stopped only by the condition check on the
            // captured token. Take(1) means at most one re-initialisation per call, after one
            // AutoRestartPollInterval.
            _schedulerProvider.ThreadPool.GenerateAtIntervalFixed(
                    _pollSettings.AutoRestartPollInterval,
                    _ => !tokenSafe.Value.IsCancellationRequested,
                    _ => Unit.Instance
                )
                .Take(1)
                .Subscribe(_ => _KickOffInitialisationRoutine(false));
        }

        private IObservable<ObservablePatientChange> _BuildObservablePatientChange(
            IPrincipalSystemApi principalSystem,
            CancellationToken token)
        {
            // Seeds both halves of the first pair with the cached selection when it has an
            // identity, else with a failed "Initial" result, so the first poll is compared against
            // what is already cached.
            var currentPatientWrapped = _cachedData.CurrentPatientIdentifier?.PatientIdentity != null
                ? WrappedResult.Create(_cachedData.CurrentPatientIdentifier)
                : WrappedResult.Fail<PatientSelection>("Initial");
            var initial = ScanPair.Create(currentPatientWrapped, currentPatientWrapped);

            return principalSystem.GetObservablePatientChanges(token)
                .Select(shouldFetch =>
                    shouldFetch
                        ? _SystemProviderSafeWithErrorHandling(principalSystem.GetPatientIdentifierPoll)
                        : SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.DowntimePeriod))
                )
                .Scan(initial, (agg, next) => ScanPair.Create(agg?.Next, next))
                .Select(_GetObservablePatientChange)
                .Where(x => x.Change != ObservablePatientChange.ChangeType.NoChange)
                .TakeWhile(_ => !token.IsCancellationRequested);
        }

        private CancellationToken? _SafeToken() =>
            _patientChangeTokenSource.PerformSafeStruct(x => x.Token);

        private void _OnObservablePatientChange(ObservablePatientChange observablePatient)
        {
            // Suppressed changes are lost, but the next poll still compares against the cache, so
            // a missed patient switch is picked up then.
            if (_suspendPollingCount > 0) return;

            switch (observablePatient.Change)
            {
                case ObservablePatientChange.ChangeType.NoChange:
                    return;
                case ObservablePatientChange.ChangeType.PatientChange:
                    _OnPatientChange(observablePatient.CurrentPatient);
                    return;
                case ObservablePatientChange.ChangeType.DemographicsCache:
                    // A missing identity is only logged, and no fetch is attempted.
                    var patientIdentifier = observablePatient.CurrentPatient?.Result?.PatientIdentity;
                    if (patientIdentifier == null) Log.Verbose("Patient Id should be set");
                    if (patientIdentifier != null)
                    {
                        _GetAndCacheDemographics(patientIdentifier);
                    }

                    return;
                default:
                    throw new ArgumentException();
            }
        }

        private void _OnPatientChange(WrappedResult<PatientSelection> patientIdentifierResult)
        {
            // Demographics are passed as null, which the cache turns into an "Empty" failure, so
            // stale demographics of the previous patient are never shown.
            _cachedData.SetPatientData(patientIdentifierResult, demographics: null);
            var patientIdentifier = patientIdentifierResult?.Success == true
                ? patientIdentifierResult.Result
                : null;
            // A failed selection updates the cache but publishes no connection state.
            if (patientIdentifier == null) return;

            _OnNextStateChangeOpen(patientIdentifier.PatientIdentity);
            // A successful selection with no identity publishes Open with
            // ConnectionOpenPatientNone and fetches nothing.
            if (patientIdentifier.PatientIdentity != null)
            {
                var demographicResult = _GetAndCacheDemographics(patientIdentifier.PatientIdentity);
                if (demographicResult.Success)
                {
                    // Only patients whose demographics were fetched successfully are registered as
                    // recent.
                    _patientDemographicsCache.RegisterRecentPatient(demographicResult.Result);
                }
            }
        }

        private ObservablePatientChange _GetObservablePatientChange(ScanPair<WrappedResult<PatientSelection>> pair)
        {
            var nextPatientIdentifier = pair.Next;
            // A patient change takes priority over a demographics retry.
            if (_PatientDataOrCacheHasChanged(pair))
            {
                return new ObservablePatientChange(ObservablePatientChange.ChangeType.PatientChange, nextPatientIdentifier);
            }

            // When a patient is selected but demographics are not cached, for example after a
            // failed fetch, every poll step asks for them again until one succeeds.
            if (_cachedData.Demographics == null &&
                nextPatientIdentifier?.Result?.PatientIdentity != null)
            {
                return new ObservablePatientChange(ObservablePatientChange.ChangeType.DemographicsCache, nextPatientIdentifier);
            }

            return new ObservablePatientChange(ObservablePatientChange.ChangeType.NoChange, nextPatientIdentifier);
        }

        private bool _PatientDataOrCacheHasChanged(ScanPair<WrappedResult<PatientSelection>> pair)
        {
            // Also compares with the cache, because SwapPatient and error paths change the cache
            // outside the poll. Example: the cache holds patient A and the poll gives the pair (B,
            // B). The selection test says no change, but A does not identify the same patient as
            // B, so this returns true.
            if (_PatientSelectionHasChanged(pair)) return true;

            var nextPatientIdentifier = pair?.Next?.Result;
            var lastPatientIdentifier = _cachedData.CurrentPatientIdentifier;

            if (nextPatientIdentifier == null || lastPatientIdentifier == null)
            {
                // When one side is null this returns true; when both are null it returns false.
                return nextPatientIdentifier != lastPatientIdentifier;
            }

            // A change between selection states, such as selected versus none selected for
            // downtime, counts even when both identities are null.
            if (lastPatientIdentifier.NoneSelectedReason != nextPatientIdentifier.NoneSelectedReason)
            {
                return true;
            }

            // When the cached identity is null, this counts as a change only if the next selection
            // has an identity.
            return !(lastPatientIdentifier.PatientIdentity?.IdentifiesSamePatient(nextPatientIdentifier.PatientIdentity)
                     ?? nextPatientIdentifier.PatientIdentity == null);
        }

        private static bool _PatientSelectionHasChanged(ScanPair<WrappedResult<PatientSelection>> pair)
        {
            // A change in the success flag always counts, such as the failed "Initial" seed
            // followed by a successful none-selected result.
            if (pair?.Previous?.Success != pair?.Next?.Success) return true;

            // if both identities aren't null, compare for identities equality
            var nextPatientIdentity = pair?.Next?.Result?.PatientIdentity;
            var lastPatientIdentity = pair?.Previous?.Result?.PatientIdentity;
            if (nextPatientIdentity != null && lastPatientIdentity != null)
            {
                return !nextPatientIdentity.IdentifiesSamePatient(lastPatientIdentity);
            }

            // if exactly one identity is null, return true, if both are null, return false
            return nextPatientIdentity != lastPatientIdentity;
        }

        /// <summary>
        /// Runs lazily on the thread pool; each yielded stage is pushed to the initialise subject.
        /// Register runs first, then user, organisation and patient are fetched in parallel, and
        /// the patient poll starts only after all three succeed. Any failure schedules a
        /// re-register and ends with Failed, so a caller never sees CompletedSuccess after Failed in one
        /// run.
        /// </summary>
        private IEnumerable<InitialisationStage> _YieldInitialisationRoutine(bool raiseConnectionAttempt)
        {
            // Yielded before any work, so subscribers learn at once that a run has started.
            yield return InitialisationStage.Registering;

            if (raiseConnectionAttempt)
            {
                _OnNextStateChangeConnectionStatus(MessageType.ConnectionInitializing,
                    null);
            }

            bool success;
            // With no system available, Closed is published with PrincipalSystemNotSupported and
            // register is never called.
            if (_principalSystemApiProvider.IsAnyPrincipalSystemAvailable())
            {
                var registerResult =
                    _SystemProviderSafeWithErrorHandling(x => x.RegisterAndGetResult(), false);
                success = _ProcessRegisteredResult(registerResult);
            }
            else
            {
                _OnNextStateChangeClosed(MessageType.PrincipalSystemNotSupported);
                success = false;
            }

            if (!success)
            {
                _AutoReRegister();
                yield return InitialisationStage.Failed;
                yield break;
            }

            _OnNextStateChangeConnectionStatus(MessageType.ConnectionRegistered,
                 null);
            // The stage yields do not wait for the tasks; the three fetches run in parallel while
            // these stages are reported.
            yield return InitialisationStage.GettingPatient;

            // False because the combined failure check below schedules the single re-register.
            var taskGetUser = Task.Run(() => _GetAndCacheUser(false));
            _OnNextStateChangeConnectionStatus(MessageType.GettingUser, null);
            yield return InitialisationStage.GettingUser;

            var taskGetOrganisation = Task.Run(() => _GetAndCacheOrganisation(false));
            _OnNextStateChangeConnectionStatus(MessageType.GettingOrganisation, null);
            yield return InitialisationStage.GettingOrganisation;

            var taskCurrentPatientIdentifier = Task.Run(() =>
            {
                var currentPatientIdentifierResult = _SystemProviderSafeWithErrorHandling(x => x.GetPatientIdentifier());
                // Publishes Open as soon as the patient is known, so the connection can appear
                // open before CompletedSuccess.
                _OnPatientChange(currentPatientIdentifierResult);
                return currentPatientIdentifierResult;
            });

            // Blocks this thread-pool thread until all three finish. Any single failure
            // reschedules and ends the run with Failed.
            Task.WaitAll(taskGetUser, taskGetOrganisation, taskCurrentPatientIdentifier);
            if (!new Result[] { taskGetUser.Result, taskGetOrganisation.Result, taskCurrentPatientIdentifier.Result }.All(x => x.Success))
            {
                _AutoReRegister();
                yield return InitialisationStage.Failed;
                yield break;
            }

            yield return InitialisationStage.CompletedSuccess;

            _subPatientPoll?.Dispose();
            // Started after CompletedSuccess, and BeginPatientPoll follows it; ObserveOpenState
            // treats BeginPatientPoll as the open state.
            _subPatientPoll = _StartPollPatient();
            yield return InitialisationStage.BeginPatientPoll;
        }

        private bool _ProcessRegisteredResult(SystemProviderResult<RegistrationResult> registerResult)
        {
            // Register failures return false without a state change here, because the error
            // handling has already published Closed.
            if (!registerResult.Success) return false;

            if (registerResult.Result.CanUseApi) return true;

            var notReadyMessage = registerResult.Result.NotReadyMessage;
            // When the API is not usable, NoLogin is published with the not-ready message if there
            // is one. Either way false is returned, so the caller schedules a re-register.
            if (notReadyMessage != null) _OnNextStateChangeNoLogin(notReadyMessage.Value);

            return false;
        }

        private WrappedResult<IPatientDemographics> _GetAndCacheDemographics(PatientIdentity patientIdentifier)
        {
            // The demographics cache decides whether the API is called. Its request path is
            // perform-only, so a demographics failure never changes the connection state.
            var demographicsResultWrapped = _patientDemographicsCache.GetCachedOrRequestPatientDemographics(patientIdentifier,
                id => _SystemProviderSafePerformOnly(x => x.GetPatientDemographics(id)));

            if (demographicsResultWrapped.Success)
            {
                // Writes the patient and demographics together, so both streams update for the
                // same identity.
                _cachedData.SetPatientData(
                    WrappedResult.Create(PatientSelection.CreateSelected(patientIdentifier)),
                    demographicsResultWrapped);
            }
            else
            {
                // A failed fetch clears the patient as well, and the next poll then sees the cache
                // differ and reports a patient change.
                _cachedData.ClearPatientCache();
            }

            return demographicsResultWrapped;
        }

        private WrappedResult<IPrincipalSystemUser> _GetAndCacheUser(bool onErrorAutoRestart)
        {
            var result = _SystemProviderSafeWithErrorHandling(x => x.GetUser(), onErrorAutoRestart);
            var user = result.Success ? result.Result : null;
            // Stores null on failure, so a later GetUser call refetches instead of keeping a stale
            // user.
            _cachedData.SetUser(user);
            return user == null ? _getCachedUserFailed : result;
        }

        private WrappedResult<IPrincipalSystemOrganisation> _GetAndCacheOrganisation(bool onErrorAutoRestart)
        {
            var result = _SystemProviderSafeWithErrorHandling(x => x.GetOrganisation(), onErrorAutoRestart);
            var org = result.Success ? result.Result : null;
            // On failure the cached organisation is cleared, which also stops
            // DetectPrincipalSystemType from using it.
            _cachedData.SetOrganisation(org);
            return org == null ? _getCachedOrganisationFailed : result;
        }

        private void _OnNextStateChangeOpen(PatientIdentity patientIdentifier)
        {
            var messageType = patientIdentifier != null
                ? MessageType.ConnectionOpenPatientFound
                : MessageType.ConnectionOpenPatientNone;

            _OnNextStateChange(ConnectionType.Open, messageType, patientIdentifier);
        }

        private void _OnNextStateChangeConnectionStatus(MessageType messageType, PatientIdentity patientIdentifier)
            => _OnNextStateChange(ConnectionType.ConnectionStatus, messageType, patientIdentifier);

        private void _OnNextStateChangeOpenWarning(MessageType messageType, PatientIdentity patientIdentifier)
            => _OnNextStateChange(ConnectionType.OpenWarning, messageType, patientIdentifier);

        private void _OnNextStateChangeNoLogin(MessageType messageType)
            => _OnNextStateChange(ConnectionType.NoLogin, messageType, null);

        private void _OnNextStateChangeClosed(MessageType messageType)
            => _OnNextStateChange(ConnectionType.Closed, messageType, null);

        private void _OnNextStateChange(ConnectionType type, MessageType messageType, PatientIdentity patientIdentifier)
        {
            // Every state change goes through this single update of the latest-value subject that
            // GetObservableStateChanges reads.
            _subjectStateChange.Update(ProviderStateChange.Create(type, messageType, patientIdentifier));
        }

        /// <summary>
        /// The classification of one poll step, carrying the selection that produced it so handlers
        /// do not re-query.
        /// </summary>
        private class ObservablePatientChange
        {
            public ObservablePatientChange(
                ChangeType change,
                WrappedResult<PatientSelection> currentPatient)
            {
                Change = change;
                CurrentPatient = currentPatient;
            }

            public ChangeType Change { get; }
            public WrappedResult<PatientSelection> CurrentPatient { get; }

            public enum ChangeType
            {
                NoChange,
                PatientChange,
                DemographicsCache
            }
        }

        /// <summary>
        /// Each setter writes the plain property and then the matching stream. A null input becomes
        /// a failed "Empty" result, so the streams never receive null, and the property takes that
        /// result's Result value.
        /// </summary>
        private class SystemProviderDataCache : IDisposable
        {
            public IPrincipalSystemUser User { get; private set; }
            public IPrincipalSystemOrganisation Organisation { get; private set; }
            public PatientSelection CurrentPatientIdentifier { get; private set; }
            public IPatientDemographics Demographics { get; private set; }

            public LatestValueObservable<WrappedResult<PatientSelection>> PatientChange { get; } =
                LatestValueObservable.Create(WrappedResult.Fail<PatientSelection>("Initial"));

            public LatestValueObservable<WrappedResult<IPatientDemographics>> DemographicsChange { get; } =
                LatestValueObservable.Create(WrappedResult.Fail<IPatientDemographics>("Initial"));


            public void SetUser(IPrincipalSystemUser user) => User = user;

            public void SetOrganisation(IPrincipalSystemOrganisation organisation) => Organisation = organisation;

            public void SetPatientData(
                WrappedResult<PatientSelection> patientIdentifier,
                WrappedResult<IPatientDemographics> demographics)
            {
                _SetPatient(patientIdentifier);
                // Patient is written before demographics, so a demographics subscriber can read
                // the matching selection from the cache.
                _SetDemographics(demographics);
            }

            public void ClearPatientCache()
            {
                _SetPatient(null);
                _SetDemographics(null);
            }

            public void Dispose()
            {
                // The properties are cleared before the two streams are disposed.
                User = null;
                Organisation = null;
                CurrentPatientIdentifier = null;
                Demographics = null;

                _GetDisposables().ForEach(x => x.Dispose());
            }

            private void _SetPatient(WrappedResult<PatientSelection> result)
            {
                var forSet = _SetOrEmpty(result);
                CurrentPatientIdentifier = forSet.Result;
                PatientChange.Update(forSet);
            }

            private void _SetDemographics(WrappedResult<IPatientDemographics> result)
            {
                var forSet = _SetOrEmpty(result);
                Demographics = forSet.Result;
                DemographicsChange.Update(forSet);
            }

            private static WrappedResult<T> _SetOrEmpty<T>(WrappedResult<T> result)
                where T : class
            {
                // Substitutes a failed "Empty" result for null, as used by ClearPatientCache.
                return result ?? WrappedResult.Fail<T>("Empty");
            }

            private IEnumerable<IDisposable> _GetDisposables()
            {
                yield return PatientChange;
                yield return DemographicsChange;
            }
        }
    }
}
