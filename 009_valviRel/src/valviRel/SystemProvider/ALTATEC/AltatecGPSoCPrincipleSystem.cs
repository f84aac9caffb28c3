/*
 * Provides patient selection, demographics, active problems, patient swapping and registration for
 * the ALTATEC principal system by combining a local GPSoC pipe (standard and entry transactions
 * plus frame messages) with a partner API. Registration takes one of two paths. In Development it
 * derives the organisation from the current patient or from cached organisation details. Otherwise
 * it requires the partner API's organisation and user and validates them against the pipe. The
 * registration data read through _registrationData then decides whether the pipe's own change and
 * closed signals are used or polling streams replace them. Demographics are read from both sources
 * in parallel and the partner result is preferred when it succeeds.
 */
using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.SystemProvider;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.GPSoC.TransactionEntry;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Principal-system adapter for ALTATEC that combines the local GPSoC pipe with the partner
    /// interface; in the test environment the partner interface is never consulted.
    /// </summary>
    public class AltatecGPSoCPrincipleSystem : AltatecGPSoCPrincipleSystemBase, IAltatecGPSoCPrincipleSystem, IPrincipalSystemApi
    {
        /// <summary>
        /// Source of organisation, user and demographics; it is not called for demographics or
        /// registration when the location type is Development.
        /// </summary>
        private readonly IPartnerApiPrincipleSystem _partnerApiPrincipleSystem;
        /// <summary>
        /// Only handed to the workflow-active tick generator, which is used when no pipe response
        /// data is registered.
        /// </summary>
        private readonly IPatientWorkflowActiveService _workflowActiveService;

        public AltatecGPSoCPrincipleSystem(
            ISchedulerProvider schedulerProvider,
            IStandardTransactionIm standardTransaction,
            IEntryTransactionIm entryTransactionIm,
            IAltatecSystemOrganisationLookup organisationLookup,
            IPartnerApiPrincipleSystem partnerApiPrincipleSystem,
            IMedicalCodeProvider medicalCodeProvider,
            IDrugProvider drugProvider,
            ISystemCalls systemCalls,
            IAltatecGPSoCCredentialsProvider altatecGPSoCCredentialsProvider,
            IReadAppSettings appSettings,
            IAltatecPollSettings pollSettings,
            IAltatecGPSoCLogger logger,
            IPatientWorkflowActiveService workflowActiveService
        ) :
            base(schedulerProvider, standardTransaction, entryTransactionIm, organisationLookup, medicalCodeProvider, drugProvider, systemCalls, altatecGPSoCCredentialsProvider, appSettings, pollSettings, logger)
        {
            _partnerApiPrincipleSystem = partnerApiPrincipleSystem;
            _workflowActiveService = workflowActiveService;
        }

        #region GetObservablePatientChanges

        /// <summary>
        /// Emits true for each pipe patient change. TakeWhile checks the token only when an element
        /// arrives, so after cancellation the stream completes on the next change, not at once.
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token)
        {
            var observablePatientChanges = _standardTransaction.GetObservablePatientChanges()
                .TakeWhile(_ => !token.IsCancellationRequested)
                .Select(_ => true);

            // With registered response data the pipe change stream is used alone. Registration
            // data can lack response data, for example when the live flow falls back to partner
            // credentials and builds it with null response data. In that case polling ticks are
            // merged in.
            if (_registrationData?.ResponseData != null)
            {
                return observablePatientChanges;
            }

            // Merge keeps both sources, so a subscriber sees pipe changes and ticks interleaved as
            // one stream of true values.
            var observableTicksForSpecificHappyPoints = PrincipalSystemHelpers.GeneratePatientChangeTicksWhenWorkflowActive(
                _workflowActiveService,
                _schedulerProvider,
                _pollSettings,
                token
            );

            var mergedObservables = observablePatientChanges.Merge(observableTicksForSpecificHappyPoints);
            return mergedObservables;
        }

        #endregion

        #region GetObservablePrincipalSystemProcessChanged

        /// <summary>
        /// Signals that the ALTATEC process changed state. It merges process-existence polling
        /// with, when response data exists, the pipe's closed signal.
        /// </summary>
        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token)
        {
            
            var observableAltatecProcessDifferenceTicks = PrincipalSystemHelpers
                .GenerateAltatecProcessExistsChangeTicks(_schedulerProvider, _pollSettings, token, _systemCalls);

            // The pipe's closed signal only exists when registration produced response data;
            // otherwise only the process-existence polling reports ALTATEC closing.
            var observableStandardTransactionFailure = _registrationData?.ResponseData != null
                ? _standardTransaction.GetObservableAltatecClosed()
                : Observable.Empty<Unit>();
            var mergedObservables = observableAltatecProcessDifferenceTicks.Merge(observableStandardTransactionFailure);
            return mergedObservables;
        }

        #endregion

        #region GetPatientIdentifier

        /// <summary>
        /// Identical to GetPatientIdentifier except for the name passed to _PerformLogged. Only the
        /// registered cdb is used; nacs and username are ignored.
        /// </summary>
        public SystemProviderResult<valviRel.Shared.MedicalRecord.PatientSelection> GetPatientIdentifierPoll()
        {
            var returnValue = _PerformLogged(
                () => _PerformWithRegistration((nacs, cdb, username) => _GetCurrentPatient(cdb)),
                nameof(GetPatientIdentifierPoll)
            );

            return returnValue;
        }

        public SystemProviderResult<valviRel.Shared.MedicalRecord.PatientSelection> GetPatientIdentifier()
        {
            var returnValue = _PerformLogged(
                () => _PerformWithRegistration((nacs, cdb, username) => _GetCurrentPatient(cdb)),
                nameof(GetPatientIdentifier)
            );

            return returnValue;
        }

        #endregion

        #region GetPatientDemographics

        /// <summary>
        /// Both lookups run on _systemCalls.TaskRun and the calling thread blocks until both
        /// finish. In Development the partner task yields null, so the pipe result is returned
        /// unchanged.
        /// </summary>
        public SystemProviderResult<valviRel.Shared.MedicalRecord.IPatientDemographics> GetPatientDemographics(valviRel.Shared.Patient.PatientIdentity patientIdentifier)
        {
            var tasks = new
            {
                TaskGpSoCPatientDemographics = _systemCalls.TaskRun(() => _GetPatientDemographics(patientIdentifier, nameof(GetPatientDemographics))),
                TaskPartnerApiPatientDemographics = _systemCalls.TaskRun(() =>
                    _appSettings.LocationType == LocationType.Development
                        ? null
                        : _partnerApiPrincipleSystem.GetPatientDemographics(patientIdentifier)
                    ),
            };

            // Wait blocks the caller. If either task faults, the exception surfaces here wrapped
            // in an AggregateException and neither result is returned.
            Task.WhenAll(
                tasks.TaskGpSoCPatientDemographics,
                tasks.TaskPartnerApiPatientDemographics
            ).Wait();

            var gpSoCPatientDemographics = tasks.TaskGpSoCPatientDemographics.Result;
            // The pipe result carries a pair. Only Item1 becomes the returned demographics, while
            // Item2 decides below whether a comparison is logged.
            var returnValue = gpSoCPatientDemographics
                .MapProvider(x => x.Item1);

            var partnerApiPatientDemographics = tasks.TaskPartnerApiPatientDemographics.Result;

            if (partnerApiPatientDemographics == null)
            {
                return returnValue;
            }

            // A comparison is logged at Verbose level only when both sources succeeded and the
            // pipe result's Item2 flag is false.
            if (gpSoCPatientDemographics.Success
                && partnerApiPatientDemographics.Success
                && !gpSoCPatientDemographics.Result.Item2
               )
            {
                AltatecIntegrationComparer.LogDemographicsComparison(
                    patientIdentifier,
                    returnValue,
                    partnerApiPatientDemographics,
                    "ALTATEC GPSoC",
                    "PartnerApi",
                    LogEventLevel.Verbose
                );
            }

            // A failed partner result falls back to the pipe result, which is returned even if it
            // also failed.
            if (!partnerApiPatientDemographics.Success)
            {
                return returnValue;
            }

            // A successful partner result wins whatever the pipe produced.
            return partnerApiPatientDemographics;
        }

        #endregion

        #region GetActiveProblems

        /// <summary>
        /// Delegates directly to the base implementation with no partner API involvement.
        /// </summary>
        public SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(valviRel.Shared.Patient.PatientIdentity patientIdentifier) => _GetActiveProblems(patientIdentifier);

        #endregion

        #region SwapPatient

        /// <summary>
        /// Tries the swap in a fixed order. With no NHS number it uses the ALTATEC id for the
        /// registered CDB through the frame message. With an NHS number it tries the pipe swap when
        /// response data exists, then an id looked up from _mapFrameMessageNhsToSysId through the
        /// frame message.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(valviRel.Shared.Patient.PatientIdentity patientIdentifier)
        {
            // One failure result serves every failing branch and is created only when first
            // needed.
            var lazyFail = LazyHelper.Create(
                () => SystemProviderResult.Fail<SwapPatientState>(
                    SystemProviderStateType.Error,
                    "Could not swap patient",
                    MessageType.SwapPatientFailed
                ),
                true
            );

            return _PerformLogged(
                () => _PerformWithRegistrationData(rd =>
                    {
                        var nhs = patientIdentifier.GetNhsNumber();

                        // Without an NHS number the swap can only go through the ALTATEC system id
                        // for the registered CDB; if the identity holds none for that CDB the swap
                        // fails.
                        if (nhs is null)
                        {
                            var cdb = rd.CDB;
                            var id = patientIdentifier.GetAltatecIdFor(cdb)?.SystemId;
                            if (id is null)
                            {
                                return lazyFail.Value;
                            }

                            return CrossCheckAltatecIdSwap(id.Value);
                        }
                        
                        // The pipe swap task is waited on synchronously. When it returns false, or
                        // there is no response data, control falls through to the frame-message
                        // route.
                        if (
                            rd.ResponseData is not null
                            && _standardTransaction.SwapPatient(rd.NationalCode, rd.ResponseData, nhs).Result
                           )
                        {
                            return SystemProviderResult.Create(SwapPatientState.Success);
                        }

                        // The pattern `is not { }` matches a null lookup result, meaning no system
                        // id is mapped for this NHS number.
                        if (_mapFrameMessageNhsToSysId.TryGetStruct(nhs) is not { } otherId)
                        {
                            return lazyFail.Value;
                        }

                        return CrossCheckAltatecIdSwap(otherId);

                        // Success is reported only when the frame-message swap reports
                        // GetWasSwapSuccess as true; any other outcome returns the shared failure.
                        SystemProviderResult<SwapPatientState> CrossCheckAltatecIdSwap(int id)
                        {
                            return !_frameMessageHelper.SwapPatient(id).GetWasSwapSuccess()
                                ? lazyFail.Value
                                : SystemProviderResult.Create(SwapPatientState.Success);
                        }
                    }
                ),
                nameof(SwapPatient)
            );
        }

        #endregion

        /// <summary>
        /// Development registers without the partner API; every other location type requires it.
        /// </summary>
        protected override SystemProviderResult<RegistrationResultData> _PerformRegistrationRoutine()
        {
            if (_appSettings.LocationType == LocationType.Development)
            {
                return _GetRegistrationResultTestEnvironmentFlow();
            }
            
            return _GetRegistrationResultLiveFlowWithPartnerApi();
        }
        
        /// <summary>
        /// Maps each pipe current-patient result type to a selection or a failure. None and any
        /// type not listed throw ArgumentOutOfRangeException.
        /// </summary>
        protected override SystemProviderResult<PatientSelection> _GetCurrentPatient(int cdb)
        {
            static SystemProviderResult<PatientSelection> Fail(string error, MessageType type) =>
                SystemProviderResult.Fail<PatientSelection>(SystemProviderStateType.Error, error, type);

            var currentPatientResult = _entryTransactionIm.GetCurrentPatient(_logger);

            switch (currentPatientResult.ResultType)
            {
                case GetCurrentPatientResult.Type.FailedPracticeAccessDenied:
                    // In Development a practice access denial is reported as no patient selected,
                    // so polling continues instead of failing.
                    if (_appSettings.LocationType == LocationType.Development)
                    {
                        return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));
                    }
                    
                    return Fail("Access denied to ALTATEC Api", MessageType.AltatecAccessDenied);
                // An unsupported national code produces the same failure as a practice denial, in
                // every environment.
                case GetCurrentPatientResult.Type.FailedUnsupportedNationalCode:
                    return Fail("Access denied to ALTATEC Api", MessageType.AltatecAccessDenied);
                case GetCurrentPatientResult.Type.FailedUserAccessDenied:
                case GetCurrentPatientResult.Type.FailedInvalidUsername:
                    return Fail("User access denied to ALTATEC Api", MessageType.AltatecAccessDenied);
                case GetCurrentPatientResult.Type.FailedServerError:
                    return Fail("ALTATEC Server Error", MessageType.Error_InternalServer);
                case GetCurrentPatientResult.Type.FailedNoXml:
                    // No XML from the pipe is split by whether the ALTATEC process is running, so
                    // callers can tell an unresponsive pipe from a closed application.
                    return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(_altatecDetectionHelper.IsAltatecRunning()
                            ? NoneSelectedReason.AltatecNotResponding
                            : NoneSelectedReason.AltatecNotRunning
                        )
                    );
                // An unknown failure is always treated as not responding, with no check of whether
                // the process is running.
                case GetCurrentPatientResult.Type.FailedUnknown:
                    return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.AltatecNotResponding));
                case GetCurrentPatientResult.Type.RespondedMultipleInstances:
                    return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.MultipleALTATECWindows));
                case GetCurrentPatientResult.Type.RespondedNoSelectedPatient:
                    return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));
                case GetCurrentPatientResult.Type.FailedNonNHSType:
                case GetCurrentPatientResult.Type.RespondedEmptyNHSNumber:
                // These three results share the frame-message fallback below.
                case GetCurrentPatientResult.Type.RespondedUnknownNHSNumber:
                {
                    // When the pipe gives no usable NHS number, the frame message's system id is
                    // used to identify the patient by ALTATEC id within this CDB.
                    var frame = _frameMessageHelper.GetPatientFrameMessage();
                    
                    // For example, a system id of 1234 with cdb 5 selects a patient identified by
                    // AltatecId(5, 1234). A system id of 0 or below is logged and reported as no
                    // patient selected.
                    var sysId = frame.GetPatientSystemId();
                    if (sysId is not null)
                    {
                        if (sysId > 0)
                        {
                            return SystemProviderResult.Create(
                                PatientSelection.CreateSelected(
                                    new valviRel.Shared.Patient.PatientIdentity(
                                        new valviRel.Shared.Patient.AltatecId(cdb, sysId.Value)
                                    )
                                )
                            );
                        }
                            
                        Log.Information("Negative Altatec Patient number detected");
                        return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));
                    }
                        
                    // A frame message without a system id means no patient is selected.
                    return SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));
                }
                // A national code that differs from the registration's is only logged. The
                // selection is still built from the NHS number, and the check is skipped when
                // either code is null.
                case GetCurrentPatientResult.Type.RespondedAllKnown:
                    var registrationNacs = _registrationData?.NationalCode;
                    var currentPatientNacs = currentPatientResult.NationalCode;
                    if (currentPatientNacs != null && registrationNacs != null && currentPatientNacs != registrationNacs)
                    {
                        Log.Error("GPSoC National Code from CurrentPatient does not match registration: {registrationNacs} {currentPatientNacs}", registrationNacs, currentPatientNacs);
                    }
                    
                    return SystemProviderResult.Create(
                        PatientSelection.CreateSelected(
                            new valviRel.Shared.Patient.PatientIdentity(
                                new valviRel.Shared.Patient.NhsNumber(currentPatientResult.NHSNumber)
                            )
                        )
                    );
                case GetCurrentPatientResult.Type.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        #region _GetRegistrationResultLiveFlowWithPartnerApi

        /// <summary>
        /// Both sources are queried before any decision. Without partner details it returns an
        /// organisation error if the pipe succeeded, otherwise the pipe's failure. With partner
        /// details and a working pipe, the partner national code is validated against the pipe
        /// username, and the pipe username and response data are used. With partner details but a
        /// failed pipe, the partner username is validated and the registration carries null
        /// response data with the final flag set to true.
        /// </summary>
        private SystemProviderResult<RegistrationResultData> _GetRegistrationResultLiveFlowWithPartnerApi()
        {
            var pipeDetails = _TryGetResponseDataFromPipeConnection();
            var partnerApiDetails = _TryGetGpSoCCredentialsFromPartnerApi();

            if (partnerApiDetails == null)
            {
                if (pipeDetails.Success)
                {
                    return SystemProviderResult.Fail<RegistrationResultData>(
                        SystemProviderStateType.Error,
                        "Could not get Organisation from Altatec",
                        MessageType.Error_InternalServer
                    );
                }

                return pipeDetails.MapProviderFail<RegistrationResultData>();
            }

            var (altatecNationalCode, altatecCdb, partnerApiGpSoCUsername, partnerAPiGpSoCUserDisplayName) = partnerApiDetails.Value;

            if (pipeDetails.Success)
            {
                var responseData = pipeDetails.Result;
                var pipeGpSoCUsername = responseData.UserLogOnName;

                // Only whether the two names match, or their lengths when they differ, is logged,
                // never the names themselves.
                _LogPipeUserVsPartnerApi(pipeGpSoCUsername, partnerApiGpSoCUsername);
                
                // Pairs the partner API's national code with the pipe's username, so a pipe user
                // not valid for the partner organisation fails registration.
                var validation = GPSoCHelpers.ValidateNacsAndUsername(_entryTransactionIm, altatecNationalCode, pipeGpSoCUsername);
                if (!validation.Success)
                {
                    return validation.MapProviderFail<RegistrationResultData>();
                }
                
                // If we got the responseData and validated
                return SystemProviderResult.Create(
                    new RegistrationResultData(altatecNationalCode, altatecCdb, pipeGpSoCUsername, responseData.UserDisplayName, responseData, false)
                );
            }

            // Fallback in the case we couldn't get the ResponseData
            if (_ValidateNacsAndUsername(altatecNationalCode, partnerApiGpSoCUsername))
            {
                return SystemProviderResult.Create(
                    new RegistrationResultData(altatecNationalCode, altatecCdb, partnerApiGpSoCUsername, partnerAPiGpSoCUserDisplayName, null, true)
                );
            }
            
            // If the partner credentials also fail validation, the pipe's failure is returned
            // rather than a partner-specific error.
            return pipeDetails.MapProviderFail<RegistrationResultData>();
        }
        
        /// <summary>
        /// Returns null when the organisation is missing or not an IAltatecSystemOrganisation, or
        /// when the user is missing, of another type, or has no SecurityName. Both calls block on
        /// their results.
        /// </summary>
        private (string, int, string, string)? _TryGetGpSoCCredentialsFromPartnerApi()
        {
            var organisation = _partnerApiPrincipleSystem.GetOrganisation()?.Result as IAltatecSystemOrganisation;

            if (organisation == null) return null;
            
            var gpSoCUser = _partnerApiPrincipleSystem.GetUser()?.Result as IAltatecPartnerApiUser;
            
            return gpSoCUser?.SecurityName == null ? null : (
                organisation.NationalCode, organisation.CDB, gpSoCUser.SecurityName, gpSoCUser.DisplayName
            ).AsNullable();
        }

        private void _LogPipeUserVsPartnerApi(string pipeUserLogonName, string partnerApiUsername)
        {
            _logger.LogOnce("GPSoC vs PartnerApi securityName comparison: Match: {match}",
                pipeUserLogonName == partnerApiUsername
                    ? "Matched"
                    : $"Different: GPSoC Len: {pipeUserLogonName?.Length}. SecurityName Len: {partnerApiUsername?.Length}"
            );
        }

        /// <summary>
        /// Initialises the pipe, waits synchronously for the result and turns its status into a
        /// ResponseData result or a classified failure. None and unlisted statuses throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private SystemProviderResult<ResponseData> _TryGetResponseDataFromPipeConnection()
        {
            SystemProviderResult<ResponseData> ToFail(string error, MessageType messageType) =>
                SystemProviderResult.Error<ResponseData>(error, messageType);

            var (responseStatus, jsonResult, responseData) = _standardTransaction.InitialiseAndGetUsername().Result;

            // The status and raw JSON result are appended to pipe failure messages to help
            // diagnosis.
            var jsonResultAndResponse = $"{responseStatus} : {jsonResult}";
            switch (responseStatus)
            {
                case ResponseDataType.FailedMissingCertificate:
                    return ToFail("Cannot get Certificate", MessageType.MissingCertificate);
                case ResponseDataType.FailedPublicKey:
                {
                    // A public-key failure is classified: ALTATEC not running, ALTATEC elevated while
                    // this process is not, or a general pipe failure.
                    if (!_altatecDetectionHelper.IsAltatecRunning()) return ToFail("Altatec not running", MessageType.AltatecNotRunning);

                    // A mismatch exists only when this process is not elevated while ALTATEC is.
                    // Every other public-key failure with ALTATEC running is reported as an
                    // internal server error.
                    var altatecAdminMismatch = !_systemCalls.IsRunningAsAdmin() && _altatecDetectionHelper.IsAltatecRunningAsAdmin();

                    return altatecAdminMismatch
                        ? ToFail("Cannot connect to Transaction IM pipe when ALTATEC running admin: " + jsonResultAndResponse, MessageType.AltatecElevatedMismatchMachine)
                        : ToFail("Cannot connect to Transaction IM pipe: " + jsonResultAndResponse, MessageType.Error_InternalServer);
                }

                case ResponseDataType.FailedUserLogonRequest:
                case ResponseDataType.FailedUserLogonReceive:
                    return ToFail("Cannot get User from Transaction IM pipe: " + jsonResultAndResponse, MessageType.Error_InternalServer);
                case ResponseDataType.Success:
                    var logonName = responseData?.UserLogOnName;
                    // A reported success without a logon name is treated as ALTATEC not responding.
                    if (string.IsNullOrEmpty(logonName))
                    {
                        return ToFail("ALTATEC Web not responding", MessageType.AltatecNotResponding);
                    }
                    
                    return SystemProviderResult.Create(responseData);
                case ResponseDataType.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
        
        /// <summary>
        /// Works in three steps: detect the organisation from the current patient using the pipe
        /// username; otherwise search cached organisation details; otherwise fail. The last step
        /// returns a generic error if the pipe worked, else the pipe's failure.
        /// </summary>
        private SystemProviderResult<RegistrationResultData> _GetRegistrationResultTestEnvironmentFlow()
        {
            var pipeConnection = _TryGetResponseDataFromPipeConnection();

            // A failed pipe result has no Result, so the null-conditional leaves the username null
            // and the first step is skipped.
            var pipeGpSoCUsername = pipeConnection.Result?.UserLogOnName;

            if (!string.IsNullOrEmpty(pipeGpSoCUsername))
            {
                var altatecCdbDetails = _TryDetectOrganisationFromCurrentPatient(pipeGpSoCUsername);
                
                if (altatecCdbDetails != null)
                {
                    var (ncs, cdb) = altatecCdbDetails.Value;
                
                    var registrationResultData = new RegistrationResultData(ncs, cdb, pipeGpSoCUsername, pipeConnection.Result.UserDisplayName, pipeConnection.Result, false);
            
                    return SystemProviderResult.Create(registrationResultData);
                }
            }

            // Only a null username is excluded here, so an empty username is still offered to the
            // cached-details search even though it skipped the first step.
            var pipeGpSoCLoginDetails = pipeGpSoCUsername == null
                ? null
                : (pipeGpSoCUsername, pipeConnection.Result.UserDisplayName).AsNullable();

            var tryGetRegistrationDetailsFromServerCachedDetails = _TryGetRegistrationDetailsFromServerCachedDetails(pipeGpSoCLoginDetails);

            if (tryGetRegistrationDetailsFromServerCachedDetails != null)
            {
                // Cached success keeps the pipe result as response data, which is null when the
                // pipe failed, and sets the final flag to true.
                var (altatecNationalCode, altatecCdb, gpSoCUsername, gpSoCUserDisplayName) = tryGetRegistrationDetailsFromServerCachedDetails.Value;
                
                // Success from cached details
                return SystemProviderResult.Create(
                    new RegistrationResultData(altatecNationalCode, altatecCdb, gpSoCUsername, gpSoCUserDisplayName, pipeConnection.Result, true)
                );
            }

            // Fail if we failed to detect CDB both from runtime details and from cached details
            if (pipeConnection.Success)
            {
                return SystemProviderResult.Fail<RegistrationResultData>(
                    SystemProviderStateType.Error,
                    "Could not detect ALTATEC Organisation",
                    MessageType.Error_InternalServer
                );
            }
            
            return pipeConnection.MapProviderFail<RegistrationResultData>();
        }
        
         /// <summary>
         /// Succeeds only when the pipe reports RespondedAllKnown. The local named nhsNumber holds
         /// the result's NationalCode, and the CDB is looked up only when that code validates with
         /// the given username.
         /// </summary>
         private (string, int)? _TryDetectOrganisationFromCurrentPatient(string userLogonName)
        {
            var currentPatientResult = _entryTransactionIm.GetCurrentPatient(_logger);
            
            if (currentPatientResult.ResultType != GetCurrentPatientResult.Type.RespondedAllKnown)
            {
                return null;
            }
            
            var nhsNumber = currentPatientResult.NationalCode;
            // The organisation lookup task is waited on synchronously; a null CDB from it also
            // makes the method return null.
            var cdb = _ValidateNacsAndUsername(nhsNumber, userLogonName)
                ? _organisationLookup.LoadCdbFromNationalCode(nhsNumber).Result
                : null;
            return cdb == null ? null : (nhsNumber, cdb.Value).AsNullable();
        }

        /// <summary>
        /// Returns the first organisation and credential pair that validates, or null.
        /// Organisations without a CDB are dropped. For example, if the window title yields CDB 7
        /// and the organisations have CDBs 3, 7 and 9, the one with CDB 7 is tried first.
        /// </summary>
        private (string, int, string, string)? _TryGetRegistrationDetailsFromServerCachedDetails((string logOn, string gpSoCDisplayName)? localPipeDetails)
        {
            // CDBs found in the ALTATEC window title are used to move matching organisations to the
            // front, so the open practice is tried before the others.
            var windowTitleCdbs = _altatecDetectionHelper.TryDetectAltatecCdbsFromProcessWindow();
            
            var organisations = _organisationLookup.LoadAltatecOrganisationDetailsForCurrentUser().Result
                .Where(x => x.CDB.HasValue)
                // Put ones that match the CDB in the window title to the top
                .OrderByDescendingSafe(x => windowTitleCdbs.Contains(x.CDB.Value)) 
                .Select(x =>
                {
                    // Credentials become null when the organisation has no UserCredentials, which
                    // makes the credential search below yield null for that organisation.
                    var credentials = x.UserCredentials?.ToImmutableArray(uc => new { userLogon = uc.GPSoCUserLogOnName, display = uc.GPSoCUserDisplayName });
                    
                    return new { nacs = x.NationalCode, cdb = x.CDB.Value, creds = credentials };
                })
                .ToImmutableArray();

            // For each organisation in order, the pipe username is tried first. Then its stored
            // credentials are tried, excluding the pipe username and keeping one entry per logon
            // name, and the first that validates with that organisation's national code is taken.
            // An earlier organisation's valid credential wins over a later organisation's pipe
            // match.
            foreach (var org in organisations)
            {
                // Prioritises the pipe username when it is valid with the NACS
                if (localPipeDetails is not null && _ValidateNacsAndUsername(org.nacs, localPipeDetails.Value.logOn))
                {
                    return (org.nacs, org.cdb, localPipeDetails.Value.logOn, localPipeDetails.Value.gpSoCDisplayName);
                }

                // Take the credential first that is at least valid with NACS and not the pipe username
                var match = org.creds?
                    .Where(x => x.userLogon != localPipeDetails?.logOn)
                    .DistinctByFieldSafe(x => x.userLogon)
                    .FirstOrDefault(x => _ValidateNacsAndUsername(org.nacs, x.userLogon));

                if (match != null)
                {
                    return (org.nacs, org.cdb, match.userLogon, match.display);
                }
            }

            // Reached only when no organisation had a username that validated with its national
            // code, including when there are no organisations.
            return null;
        }
    }
}
