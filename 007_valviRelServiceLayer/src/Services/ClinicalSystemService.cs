/*
 * Adapts a clinical system provider and a patient provider to the service-layer interface. It
 * converts domain enums and results into service-layer types and builds observable streams for
 * connection readiness, patient selection, demographics and write permission. The constructor
 * derives one "initialised" stream from ObserveExistingInitialise, counting CompletedSuccess or
 * BeginPatientPoll as connected. That stream feeds both a readiness pair and a subscription that
 * keeps a latest-value write flag current, and Dispose releases both. Most other methods pass
 * straight through to the provider, though RefreshCurrentPatientMedicalRecord fetches demographics
 * and consent per patient in parallel tasks.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using SearchType = valviRel.ServiceLayer.Entities.SearchType;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
using InitialisationStage = valviRel.ServiceLayer.Entities.InitialisationStage;
using ProviderStateChange = valviRel.ServiceLayer.Entities.ProviderStateChange;
using RegistrationResult = valviRel.ServiceLayer.Entities.RegistrationResult;
using SwapPatientState = valviRel.ServiceLayer.Entities.SwapPatientState;
using SearchParams = valviRel.ServiceLayer.Entities.SearchParams;
using NoneSelectedReason = valviRel.Shared.MedicalRecord.NoneSelectedReason;

namespace valviRel.ServiceLayer.Services
{
    public class ClinicalSystemService : IClinicalSystemService
    {
        private readonly IClinicalSystemProvider _clinicalSystemProvider;
        private readonly IPatientProvider _patientProvider;
        private readonly IWorkflowStateHelper _workflowStateHelper;
        private readonly ISystemCalls _systemCalls;
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// Latest write-permission flag. It starts at false and is changed only by the
        /// constructor's subscription, which sets it from the organisation when the connection flag
        /// changes.
        /// </summary>
        private readonly LatestValueObservable<bool> _subjectCanWriteToRecord = LatestValueObservable.CreateStructEquality(false);
        /// <summary>
        /// Subscription that feeds _subjectCanWriteToRecord. It lives as long as the service and is
        /// released in Dispose.
        /// </summary>
        private readonly IDisposable _subCanWriteToRecord;

        /// <summary>
        /// Pairs the connection flag with whether the organisation has a local system connection.
        /// Both current-patient streams combine it with patient data and use IsConnected to choose
        /// between ConnectedWithItem and NotConnected.
        /// </summary>
        private readonly IObservable<(bool IsConnected, bool HasLocalSystemConnection)> _obsIsProviderReady;

        public ClinicalSystemService(
            IWorkflowStateHelper workflowStateHelper,
            IClinicalSystemProvider clinicalSystemProvider,
            IPatientProvider patientProvider,
            ISystemCalls systemCalls,
            ISchedulerProvider schedulerProvider
        )
        {
            _clinicalSystemProvider = clinicalSystemProvider;
            _patientProvider = patientProvider;
            _workflowStateHelper = workflowStateHelper;
            _systemCalls = systemCalls;
            _schedulerProvider = schedulerProvider;

            // ObserveOn moves the selectors below, including the synchronous
            // GetOrganisation().Result waits, onto the thread pool rather than the thread that
            // emits the stage.
            var isConnectedToProvider = clinicalSystemProvider.ObserveExistingInitialise(true)
                .ObserveOn(schedulerProvider.ThreadPool)
                .Select(connection => connection is Domain.InitialisationStage.CompletedSuccess or Domain.InitialisationStage.BeginPatientPoll);

            // The organisation is fetched again on every stage emission, and a missing
            // organisation counts as no local connection. The struct-distinct step drops repeats,
            // so two BeginPatientPoll stages that both give (true, true) reach subscribers once.
            _obsIsProviderReady = isConnectedToProvider
                .Select(isConnected => (isConnected, clinicalSystemProvider.GetOrganisation().Result?.HasLocalSystemConnection ?? false))
                .DistinctUntilChangedStruct();

            // Because of the distinct step, the organisation is read only when the connection flag
            // flips. A permission change while the provider stays connected is reflected only
            // after a disconnect and reconnect.
            _subCanWriteToRecord = isConnectedToProvider
                .DistinctUntilChangedSafe()
                .Subscribe(
                    isConnected =>
                    {
                        // Disconnected always gives false. Connected with no organisation also
                        // gives false.
                        var canWriteToRecord = isConnected
                            ? clinicalSystemProvider.GetOrganisation().Result?.CanWriteToRecord() ?? false
                            : false;

                        _subjectCanWriteToRecord.Update(canWriteToRecord);
                    }
                );
        }

        public void Dispose()
        {
            // Disposing the subscription first stops further Update calls before the flag's
            // observable is disposed.
            _subCanWriteToRecord.Dispose();
            _subjectCanWriteToRecord.Dispose();
        }

        public PrincipalSystemType DetectPrincipalSystemType()
            => _clinicalSystemProvider.DetectPrincipalSystemType().CastEnumDirect<PrincipalSystemType>();

        /// <summary>
        /// Synchronous check that waits on GetOrganisation and returns false when no organisation
        /// is returned.
        /// </summary>
        public bool HasActiveLocalClinicalSystemConnection()
            => _clinicalSystemProvider.GetOrganisation().Result?.HasLocalSystemConnection ?? false;

        /// <summary>
        /// Emits the organisation once initialisation has completed (CompletedSuccess, then the patient poll); other stages map to null and
        /// WhereNotNull drops them, so subscribers never see null.
        /// </summary>
        public IObservable<PrincipleSystemBasicOrganisation> GetPrincipalSystemBasicOrganisation() =>
            _clinicalSystemProvider
                .ObserveExistingInitialise(true)
                .Select(s => s is Domain.InitialisationStage.CompletedSuccess or Domain.InitialisationStage.BeginPatientPoll ? _ToPrincipleSystemBasicOrganisation(_clinicalSystemProvider.GetOrganisation().Result) : null)
                .WhereNotNull();

        /// <summary>
        /// Copies only the name, national code and local-connection flag into the service-layer
        /// type.
        /// </summary>
        private static PrincipleSystemBasicOrganisation _ToPrincipleSystemBasicOrganisation(IPrincipalSystemOrganisation principalSystemOrganisation) =>
            new(principalSystemOrganisation.Name, principalSystemOrganisation.NationalCode, principalSystemOrganisation.HasLocalSystemConnection);

        public IObservable<bool> GetObservableCanWriteToRecord()
        {
            // Subscribers see false while the provider is not connected, or when the connected
            // organisation is missing or cannot write.
            return _subjectCanWriteToRecord.GetObservable();
        }

        public RegistrationResult TryFirstTimeRegister()
        {
            // On failure, each provider error is mapped, duplicates are removed, and
            // RestartComputer is added at the end. For example, errors [SystmOneNotRunning,
            // WrongPartnerKey, SystmOneNotRunning] give [SystmOneNotRunning, RestartComputer]. If
            // every error maps to nothing, the list holds only RestartComputer. An error kind that
            // _MapErrorType does not list makes this throw.
            var firstTimeRegisterResult = _clinicalSystemProvider.TryFirstTimeRegisterRoutine();

            return firstTimeRegisterResult.RegisterSuccess
                ? RegistrationResult.Success
                : RegistrationResult.Failed(firstTimeRegisterResult.Errors
                    .SelectMany(_MapErrorType)
                    .Distinct()
                    .ConcatItems(RegistrationErrorType.RestartComputer)
                    .ToImmutableArray());
        }

        public Task<Result> RestartSystemProvider()
            => _clinicalSystemProvider.RestartSystemProvider();

        public async Task<Result> RestartComputer()
        {
            // Fails early, using the start type's description as the message, when no process was
            // started or the start type does not report success.
            var infoResult = _systemCalls.RestartComputerSafe();

            if (infoResult.Process is null || infoResult.StartType.StartSuccess() == false)
            {
                return Result.Fail(infoResult.StartType.GetDescription());
            }

            // The same span supplies the 3-second interval and, through the cast of TotalSeconds,
            // the number 3 passed as the last argument.
            var sleepTimeSpan = TimeSpan.FromSeconds(3);

            //When using the UAC this can happen asynchronously so we cannot depend on the exit code being available
            await _systemCalls.TryPerformOnLoopFor(
                () => _systemCalls.ProcessHasExitedSafe(infoResult.Process.Id),
                sleepTimeSpan,
                (int)sleepTimeSpan.TotalSeconds
                );

            // Success is returned once the wait finishes, whether or not the process was seen to
            // exit.
            return Result.Succeed();
        }

        public IObservable<InitialisationStage> InitialiseSystem() =>
            _clinicalSystemProvider.InitialiseSystem().Select(x => x.CastEnumDirect<InitialisationStage>());

        public IObservable<ProviderStateChange> GetObservableStateChanges() =>
            _clinicalSystemProvider.GetObservableStateChangesFilterSame().Select(DomainMapper.MapStateChange);

        public IObservable<Unit> GetObservableInitialiseSuccess(bool withInitialValue = true)
            => _clinicalSystemProvider.ObserveExistingInitialiseSuccess(withInitialValue);

        /// <summary>
        /// A failed selection becomes null instead of an error, so subscribers cannot tell a
        /// failure from a successful selection whose identity is null.
        /// </summary>
        public IObservable<PatientIdentity> GetObservablePatientChange(bool withInitialValue = true)
            => _clinicalSystemProvider
                .GetObservablePatientSelection(withInitialValue)
                .Select(x => x.Success ? x.Result.PatientIdentity : null);

        /// <summary>
        /// On failure, default for the nullable enum is null, the same value an absent reason would
        /// give.
        /// </summary>
        public IObservable<NoneSelectedReason?> GetObservableNoneSelectedReason(bool withInitialValue = true)
            => _clinicalSystemProvider
                .GetObservablePatientSelection(withInitialValue)
                .Select(x => x.Success ? x.Result.NoneSelectedReason : default);

        public IObservable<PatientInfo> GetObservableCurrentPatient()
        {
            // Emits null whenever the provider has no demographics, and otherwise the mapped
            // patient.
            return _clinicalSystemProvider
                .GetObservablePatientDemographics(true)
                .Select(x => x.Result)
                .Select(x => x == null ? null : DomainMapper.MapPatient(x));
        }

        public IObservable<ProviderConnectionChange> GetObservableProviderConnection()
        {
            var isConnected = _clinicalSystemProvider
                .GetObservableStateChangesFilterSame()
                .Select(state => state.ConnectionType == Domain.ConnectionType.Open)
                .DistinctUntilChanged(); //This is here because we observe on building window and are seeing more invocations than the initial single state

            var isInitialised = _clinicalSystemProvider
                .ObserveExistingInitialise(true)
                .Select(x => x is Domain.InitialisationStage.CompletedSuccess or Domain.InitialisationStage.BeginPatientPoll);

            // CombineLatest emits nothing until both sources have emitted. The provider is queried
            // again for each distinct pair. isInitialised is not stored in
            // ProviderConnectionChange, so when only it flips the rebuilt object can equal the
            // previous one, and the deep comparison then drops it.
            return Observable.CombineLatest(
                    isConnected,
                    isInitialised,
                    (isConnected, isInitialised) => (isConnected, isInitialised)
                    )
                .ObserveOn(_schedulerProvider.ThreadPool)
                .DistinctUntilChanged()
                .Select(x => new ProviderConnectionChange(
                    x.isConnected,
                    _clinicalSystemProvider.DetectPrincipalSystemType().CastEnumDirect<PrincipalSystemType>(),
                    _clinicalSystemProvider.GetAttachmentsFeatureState(),
                    _clinicalSystemProvider.CanSaveAttachments(),
                    _clinicalSystemProvider.GetCachedUser().Result?.Role?.Role,
                    GetSupportedSearchType()
                    )
                )
                .DistinctUntilChangedByDeepPropertyWiseComparison();
        }

        public IObservable<ProviderStateResult<ProviderCurrentPatientResult>> GetObservableCurrentPatientDemographics()
        {
            // Waits for both readiness and demographics before emitting. While disconnected, each
            // emission is NotConnected whatever the patient data, and the deep comparison
            // suppresses the repeats.
            return Observable.CombineLatest(
                    _obsIsProviderReady,
                    _clinicalSystemProvider.GetObservablePatientDemographics(true),
                    (connection, currentPatient) => (connection, currentPatient)
                )
                .Select(x => x.connection.IsConnected
                    ? ProviderStateResult<ProviderCurrentPatientResult>.ConnectedWithItem(new ProviderCurrentPatientResult(x.connection.HasLocalSystemConnection, x.currentPatient))
                    : ProviderStateResult<ProviderCurrentPatientResult>.NotConnected()
                )
                .DistinctUntilChangedByDeepPropertyWiseComparison();
        }

        public IObservable<ProviderStateResult<ProviderCurrentPatientIdentityResult>> GetObservableCurrentPatientIdentity()
        {
            // Unlike the demographics stream, this one has no distinct step, so every readiness or
            // patient-change emission passes through, even when it equals the previous one.
            return Observable.CombineLatest(
                    _obsIsProviderReady,
                    GetObservablePatientChange(true),
                    (connection, currentPatient) => (connection, currentPatient)
                )
                .Select(x => x.connection.IsConnected
                    ? ProviderStateResult<ProviderCurrentPatientIdentityResult>.ConnectedWithItem(new ProviderCurrentPatientIdentityResult(x.connection.HasLocalSystemConnection, x.currentPatient))
                    : ProviderStateResult<ProviderCurrentPatientIdentityResult>.NotConnected()
                );
        }

        public async Task<bool> RefreshCurrentPatientMedicalRecord()
        {
            var oneWayUpdateConsultationStates = _workflowStateHelper.GetOneWayUpdateConsultationStates();

            // With no one-way update states there is nothing to refresh, and this counts as
            // success.
            if (oneWayUpdateConsultationStates.None())
            {
                return true;
            }

            // Grouping by structural equality of the identity means each patient is fetched once,
            // even when several consultations share that patient.
            var groupedByPatient = oneWayUpdateConsultationStates
                .GroupBy(x => x.PatientDemographics.PatientIdentity.GetStructuralEquality());

            var updates = groupedByPatient
                .ToImmutableArray(grp => Task.Run(() =>
                {
                    var demographicsResult = _patientProvider.GetPatientDemographics(grp.First().PatientDemographics.PatientIdentity);

                    // When either fetch fails, that group returns false and its states are left
                    // unchanged. Other groups still run.
                    if (!demographicsResult.Success)
                        return false;

                    var smsConsentResult = _patientProvider.GetConsentRecord(grp.First().PatientDemographics.PatientIdentity);
                    if (!smsConsentResult.Success)
                        return false;

                    _patientProvider.RegisterRecentPatient(demographicsResult.Result);

                    // Every state in the group receives the same demographics and consent result.
                    grp.ForEach(state => state.UpdateFromPrincipalSystem(demographicsResult.Result, smsConsentResult.Result));

                    return true;
                }));

            // If any task throws, the await rethrows and no boolean is returned.
            await Task.WhenAll(updates.ToArray());

            // True only if every group succeeded. For example, three states for two patients start
            // two tasks, and if one patient's consent fetch fails the other patient is still
            // updated but the method returns false.
            return updates.All(x => x.Result);
        }

        public SwapPatientState SwapPatientInSystemProvider(PatientIdentity patientIdentity)
        {
            // A null identity is answered locally, without calling the provider.
            if (patientIdentity == null) return SwapPatientState.NoPatientSpecified;
            return _clinicalSystemProvider.SwapPatient(patientIdentity).CastEnumDirect<SwapPatientState>();
        }

        public SearchType GetSupportedSearchType()
        {
            var supportedSearch = _clinicalSystemProvider.GetSupportedSearch();

            switch (supportedSearch)
            {
                case Domain.SearchType.QueryString:
                    return SearchType.QueryString;
                case Domain.SearchType.Structured:
                    return SearchType.Structured;
                case Domain.SearchType.Pds:
                    return SearchType.Pds;
                //For CDB systems which are unknown
                case Domain.SearchType.None:
                    // None splits in two: an Unknown principal system gives UnknownClinicalSystem,
                    // and any detected system gives NoSearchSupported.
                    return _clinicalSystemProvider.DetectPrincipalSystemType() == Domain.PrincipalSystemType.Unknown
                        ? SearchType.UnknownClinicalSystem
                        : SearchType.NoSearchSupported;
                default:
                    // Any domain value not listed above throws rather than falling back to a
                    // default.
                    throw new ArgumentOutOfRangeException(
                        nameof(supportedSearch),
                        supportedSearch,
                        "Unexpected Supported Search type"
                    );
            }
        }

        public WrappedResult<ImmutableArray<IPatientDemographics>> SearchPatientDemographics(SearchParams searchParams)
        {
            // Each result is passed through TryUpcastToFullDemographics before being collected.
            var searchResult = _patientProvider
                .SearchPatients(searchParams.ToDomain())
                .Map(lst => lst.ToImmutableArray(x => x.TryUpcastToFullDemographics()).ToRef()
                );

            // On failure the caller gets an empty array along with the provider's error and helper
            // text.
            return searchResult.Success
                ? WrappedResult.Create(searchResult.Result.Array)
                : WrappedResult.FailStruct<ImmutableArray<IPatientDemographics>>(ImmutableArray<IPatientDemographics>.Empty, searchResult.Error, searchResult.HelperText);
        }

        public WrappedResult<ImmutableArray<PatientInfo>> SearchPatients(SearchParams searchParams) => searchParams switch
        {
            null => WrappedResult.FailStruct<ImmutableArray<PatientInfo>>(ImmutableArray<PatientInfo>.Empty, "Must specify search parameters."),
            _ => _patientProvider
                .SearchPatients(searchParams.ToDomain())
                .Map(lst =>
                    WrappedResult.Create(lst.ToImmutableArray(DomainMapper.MapPatientInfo).ToRef().Array)
                )
                .UnwrapOrElse((error, helperText) => WrappedResult.FailStruct<ImmutableArray<PatientInfo>>(ImmutableArray<PatientInfo>.Empty, error, helperText))
        };

        public IObservable<(bool, PatientVoipDetails)> GetObservableVoipDetails() =>
            _clinicalSystemProvider.GetObservablePatientDemographics(true)
                .Select(result =>
                {
                    var patientDemographics = result.Result;
                    // No current patient gives (false, null). Otherwise the flag is true and the
                    // details carry the mapped patient, the mobile number taken from the contacts,
                    // and the home telephone.
                    if (patientDemographics is null)
                        return (false, null);

                    var contacts = patientDemographics.Contact;
                    return (true,
                        new PatientVoipDetails(
                            DomainMapper.MapPatient(patientDemographics),
                            contacts.GetMobilePhoneNumber(),
                            contacts.HomeTelephone
                          ));
                });

        public PatientInfo GetCurrentPatientWithDemographics()
        {
            // One provider call returns both the selection and the demographics. The result is
            // null unless both succeeded and both carry values.
            var result = _clinicalSystemProvider.GetPatientSelectionAndDemographics();
            if (!result.PatientSelection.Success || result.PatientSelection.Result?.PatientIdentity is null ||
                !result.PatientDemographics.Success || result.PatientDemographics.Result is null)
                return null;

            return DomainMapper.MapPatient(result.PatientDemographics.Result);
        }

        public void FetchCurrentPatientDemographicsIfNotCached()
        {
            var currentPatientSelection = _clinicalSystemProvider.GetPatientSelectionOnly(true).Result;
            // The provider is called only when a selection exists, it names no patient, and the
            // reason is NotCached. The returned result is not used.
            if (currentPatientSelection != null &&
                currentPatientSelection.PatientIdentity == null &&
                currentPatientSelection.NoneSelectedReason == NoneSelectedReason.NotCached)
                _clinicalSystemProvider.GetPatientSelectionAndDemographics();
        }

        /// <summary>
        /// Each named error maps to its single matching value, and None maps to None. The grouped
        /// cases return an empty sequence, so only the RestartComputer that TryFirstTimeRegister
        /// adds remains for them. Any other value throws.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<RegistrationErrorType> _MapErrorType(InitialRegistrationResult.ErrorType type) => type switch
        {
            InitialRegistrationResult.ErrorType.None => new[] { RegistrationErrorType.None },
            InitialRegistrationResult.ErrorType.AltatecNotRunning => new[] { RegistrationErrorType.AltatecNotRunning },
            InitialRegistrationResult.ErrorType.AltatecBrokenInstance => new[] { RegistrationErrorType.AltatecBrokenInstance },
            InitialRegistrationResult.ErrorType.AltatecMultipleInstances => new[] { RegistrationErrorType.AltatecMultipleInstances },
            InitialRegistrationResult.ErrorType.EmasManagerPermissions => new[] { RegistrationErrorType.EmasManager },
            InitialRegistrationResult.ErrorType.InvalidOrganisationCdb => new[] { RegistrationErrorType.InvalidOrganisationCdb },
            InitialRegistrationResult.ErrorType.AltatecNotLoggedIn => new[] { RegistrationErrorType.AltatecNotLoggedIn },
            InitialRegistrationResult.ErrorType.SystmOneNotRunning => new[] { RegistrationErrorType.SystmOneNotRunning },
            InitialRegistrationResult.ErrorType.SystmOneOtherUserHasOpen => new[] { RegistrationErrorType.SystmOneOtherUserHasOpen },
            InitialRegistrationResult.ErrorType.SystmOneNotLoggedIn => new[] { RegistrationErrorType.SystmOneNotLoggedIn },
            InitialRegistrationResult.ErrorType.SystmOneApproveIntegration => new[] { RegistrationErrorType.SystmOneApproveIntegration },
            InitialRegistrationResult.ErrorType.SystmOneUnblockIntegration => new[] { RegistrationErrorType.SystmOneUnblockIntegration },
            InitialRegistrationResult.ErrorType.SystmOneBrokenInstance => new[] { RegistrationErrorType.SystmOneBrokenInstance },
            InitialRegistrationResult.ErrorType.SystmOneCannotConnectToCurrentInstance => new[] { RegistrationErrorType.SystmOneCannotConnectToCurrentInstance },
            InitialRegistrationResult.ErrorType.VisionNotRunning => new[] { RegistrationErrorType.VisionNotRunning },
            InitialRegistrationResult.ErrorType.VisionLoginError => new[] { RegistrationErrorType.VisionLoginError },
            // Partner API and Vision set-up failures have no remedy of their own; RestartComputer is added after.
            InitialRegistrationResult.ErrorType.RegisteredButNoApiAccess
                or InitialRegistrationResult.ErrorType.WrongPartnerKey
                or InitialRegistrationResult.ErrorType.NotOdsCodeOfLicenceHolderInAltatec
                or InitialRegistrationResult.ErrorType.ProblemSendingRequestToAltatec
                or InitialRegistrationResult.ErrorType.OtherInternalProblem
                or InitialRegistrationResult.ErrorType.InvalidPartnerSystemState
                or InitialRegistrationResult.ErrorType.InitialRegistrationFailure => Array.Empty<RegistrationErrorType>(),
            _ => throw new ArgumentOutOfRangeException(paramName: nameof(type), actualValue: type, null)
        };
    }
}
