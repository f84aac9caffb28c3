/*
 * Manages appointments and the registration handshake for the SystmOne client integration.
 * Appointment responses are mapped into clinics and slots, and book and cancel calls go through
 * _PerformLogged and _PerformWithIdentity. Cancellations and appointment writes become
 * UpdatePatientRecordRequest messages that are audited and then sent with
 * _PerformRegisteredWithData. Registration builds a SystmOneData connection: device id, API key, a
 * GetFunctions handshake, user and organisation metadata, then the CTV3 mapping cache. That
 * connection is cached in _systmOneData, which is read without a lock and written only while
 * _dataLock is held, so concurrent callers share one connection.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Valvirel.Library.Extensions;
using Serilog;
using valviRel.Domain;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using valviRel.Shared.Constants;
using Microsoft.Win32;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem, IPrincipalSystemApi, IDisposable
    {
        /// <summary>
        /// Converts one clinic from an appointment response into the domain type. A missing Slot
        /// array becomes an empty list rather than null. Each slot goes through
        /// _MapAppointmentSlot, which can return null for a slot it cannot use.
        /// </summary>
        private static SystmOneClinic _MapAppointment(AppointmentResponse appointment) => new SystmOneClinic
        (
            userName: appointment.UserName,
            siteName: appointment.SiteName,
            clinicType: appointment.ClinicType,
            slots: appointment.Slot?.ToImmutableList(_MapAppointmentSlot) ?? ImmutableList<SystmOneAppointmentSlot>.Empty
        );

        /// <summary>
        /// Returns null, not a failure, when the slot itself is null or its start time will not
        /// parse. A slot whose DateTimeStart is "not a date" is therefore dropped to null here.
        /// </summary>
        private static SystmOneAppointmentSlot _MapAppointmentSlot(AppointmentSlot slot)
        {
            if (slot == null) return null;
            // DateTime.TryParse uses the current culture, so how ambiguous day/month strings parse
            // depends on the machine's locale. AsNullable lifts the parsed value to DateTime? so
            // both branches of the conditional share a type with null.
            var startTimeParsed = DateTime.TryParse(slot.DateTimeStart, out var startTime) ? startTime.AsNullable() : null;

            if (!startTimeParsed.HasValue) return null;

            // SlotType and Duration are passed through unchanged; only the start time is
            // validated.
            return new SystmOneAppointmentSlot(slot.SlotType, startTimeParsed.Value, slot.Duration);
        }

        /// <summary>
        /// Both delegates given to _PerformWithIdentity make the same _CancelAppointment call with
        /// orgData.NationalCode. The national code that the second delegate receives is ignored, so
        /// the outcome does not depend on which identity path is taken.
        /// </summary>
        public Result CancelAppointment(
            OrganisationData orgData,
            PatientIdentity patientIdentifier,
            string appointmentIdentifier)
        {
            // _PerformLogged captures the caller name through CallerMemberName, so the API call is
            // logged as "CancelAppointment".
            return _PerformLogged(() => _PerformWithIdentity

            (
                patientIdentifier: patientIdentifier,
                fnPerformWithResolvedIdentity: identity => _CancelAppointment
                (
                    patientIdentifier: patientIdentifier,
                    identity: identity,
                    nationalCode: orgData.NationalCode,
                    appointmentIdentifier: appointmentIdentifier
                ),
                fnPerformWithNationalCodeRequest: (identity, nationalCode) => _CancelAppointment
                (
                    patientIdentifier: patientIdentifier,
                    identity: identity,
                    nationalCode: orgData.NationalCode,
                    appointmentIdentifier: appointmentIdentifier
                ),
                nationalCode: orgData.NationalCode
            ));
        }

        public Result BookAppointment(
            OrganisationData orgData,
            PatientIdentity patientIdentifier,
            BookableAppointmentSlot bookableSlot,
            string bookingNote)
        {
            // The whole booking, including identity resolution, runs inside the logging wrapper,
            // so a failure at any stage is logged under "BookAppointment".
            return _PerformLogged(() =>
            {
                // The feature flag is read once per call, before identity resolution. Both
                // delegates therefore see the same value even if the setting changes mid-call.
                bool hasScrapeEmbargoedFeatureFlag = _appSettings.IsFeatureEnabled(FeatureName.ScrapeChangeS1EmbargoedSlots);

                return _PerformWithIdentity

                (
                    patientIdentifier: patientIdentifier,
                    fnPerformWithResolvedIdentity: identity => _BookAppointment
                    (
                        patientIdentifier: patientIdentifier,
                        bookableSlot: bookableSlot,
                        identity: identity,
                        nationalCode: orgData.NationalCode,
                        bookingNote: bookingNote,
                        hasScrapeEmbargoedFeatureFlag: hasScrapeEmbargoedFeatureFlag
                    ),
                    fnPerformWithNationalCodeRequest: (identity, nationalCodeIfSpecified) => _BookAppointment
                    (
                        patientIdentifier: patientIdentifier,
                        bookableSlot: bookableSlot,
                        identity: identity,
                        nationalCode: orgData.NationalCode,
                        bookingNote: bookingNote,
                        hasScrapeEmbargoedFeatureFlag: hasScrapeEmbargoedFeatureFlag
                    ),
                    nationalCode: orgData.NationalCode
                );
            });
        }

        /// <summary>
        /// Builds the write request for a new appointment in a given clinic slot, audits it and
        /// sends it using the dedicated appointment-creation timeout instead of the default one.
        /// </summary>
        private Result _CreateAppointment
        (
            PatientIdentity patient,
            ClientIntegrationRequestFunctionParametersIdentity mappedIdentity,
            string userName,
            string siteName,
            string clinicType,
            DateTime slotStartTime,
            double slotDurationMins,
            string slotType,
            string comments,
            string nationalCode,
            bool leaveRecordOpen
        )
        {
            // The request is built with a nested object initialiser into the existing
            // FunctionParameters object. Identity, the clinic description, the slot and the
            // free-text comments all sit under NonClinical.Appointment.
            var request = new UpdatePatientRecordRequest
            {
                FunctionParameters =
                {
                    Identity = mappedIdentity,
                    NonClinical = new ClientIntegrationRequestFunctionParametersNonClinical
                    {
                        Appointment = new ClientIntegrationRequestFunctionParametersNonClinicalAppointment
                        {
                            Clinic = new ClientIntegrationRequestFunctionParametersNonClinicalAppointmentClinic
                            {
                                ClinicType = clinicType,
                                SiteName = siteName,
                                UserName = userName,
                                Slot = new ClientIntegrationRequestFunctionParametersNonClinicalAppointmentSlot
                                {
                                    DateTimeStart = slotStartTime,
                                    Duration = slotDurationMins.ToString(CultureInfo.InvariantCulture),
                                    SlotType = slotType
                                }
                            },
                            Comments = comments
                        }
                    },
                    LeaveRecordOpen = leaveRecordOpen ? new ClientIntegrationRequestFunctionParametersLeaveRecordOpen() : null
                }
            };

            // The audit entry pairs the patient identity with the serialised request, so the exact
            // XML that was written can be traced later.
            var auditMethod = AuditMethod.Create(
                "WriteToRecord",
                _CreateIdentityParamValue(patient),
                _CreateAuditIfHasValue("WriteToRecordData", request.SerializeSimple()));

            return _PerformRegisteredWithData(
                request,
                auditMethod,
                nationalCode,
                _createAppointmentResponseTimeout);
        }

        /// <summary>
        /// Sends an appointment status change for an existing appointment UID. The status text is
        /// fixed at "Cancelled by Patient", and the record is never left open.
        /// </summary>
        private Result _CancelAppointment(
            PatientIdentity patientIdentifier,
            ClientIntegrationRequestFunctionParametersIdentity identity,
            string nationalCode,
            string appointmentIdentifier)
        {
            // Only a null national code is rejected; an empty string passes through to
            // _PerformRegisteredWithData.
            if (nationalCode == null)
            {
                return Result.Fail("National code not provided");
            }

            var request = new UpdatePatientRecordRequest
            {
                FunctionParameters =
                {
                    Identity = identity,
                    NonClinical = new ClientIntegrationRequestFunctionParametersNonClinical
                    {
                        Appointment = new ClientIntegrationRequestFunctionParametersNonClinicalAppointment
                        {
                            AppointmentUID = appointmentIdentifier,
                            Status = "Cancelled by Patient"
                        }
                    },
                    LeaveRecordOpen = null
                }
            };

            var auditMethod = AuditMethod.Create(
                "WriteToRecord",
                _CreateIdentityParamValue(patientIdentifier),
                _CreateAuditIfHasValue("WriteToRecordData", request.SerializeSimple()));

            // No timeout argument is passed, so cancellation uses whatever default
            // _PerformRegisteredWithData applies rather than _createAppointmentResponseTimeout.
            return _PerformRegisteredWithData(request, auditMethod, nationalCode);
        }

        /// <summary>
        /// Reads diary entries, optionally bounded by date, user and site, and returns them
        /// together with the organisation from the registered connection. Every filter is optional,
        /// so a call with no arguments sends an unfiltered GetDiary.
        /// </summary>
        private SystemProviderResult<(SystmOneOrganisation organisation, DiaryEntry[] diaryEntries)> _GetDiaryResponse(
            DateTime? startDate = null, DateTime? endDate = null,
            string userName = null, string siteName = null,
            bool appointmentsOnly = false, bool visitsOnly = false, string nationalCodeIfSpecified = null)
        {
            var request = new GetDiaryRequest();

            // Date bounds are set only when supplied, so an absent bound leaves that side of the
            // range unset rather than sending a default DateTime.
            if (startDate.HasValue)
            {
                request.FunctionParameters.MinDateTime = startDate.Value;
            }
            if (endDate.HasValue)
            {
                request.FunctionParameters.MaxDateTime = endDate.Value;
            }

            // User and site are always assigned, so a null argument simply leaves that filter
            // unset.
            request.FunctionParameters.UserName = userName;
            request.FunctionParameters.SiteName = siteName;

            // The appointments and visits filters work by the presence of an empty element, not by
            // a value. Passing both flags sends both elements.
            if (appointmentsOnly)
            {
                request.FunctionParameters.Appointments = new ClientIntegrationRequestFunctionParametersAppointments();
            }

            if (visitsOnly)
            {
                request.FunctionParameters.Visits = new ClientIntegrationRequestFunctionParametersVisits();
            }

            var auditMethod = AuditMethod.Create("GetDiary");
            
            // The selector turns the GetDiaryResponse into the (organisation, entries) tuple,
            // taking the entries from x.Response.Result. _ReadMedicalRecordResponse is passed as
            // the reader used to process the response.
            return
                _PerformRegisteredWithData(request,
                    (GetDiaryResponse x, SystmOneOrganisation organisation) => (organisation, x.Response.Result),
                    auditMethod,
                    nationalCodeIfSpecified,
                    _ReadMedicalRecordResponse<GetDiaryRequest>);
        }
        
        /// <summary>
        /// Returns the cached connection if there is one, or else registers a new one, using
        /// double-checked locking. The first check reads the field once into a local without the
        /// lock, so the common case costs no locking. The second check inside the lock stops two
        /// threads from both running _PerformRegister.
        /// </summary>
        private (SystmOneData systmOneData, SystemProviderResult<RegistrationResult> registrationResult) _RegisterAndGetResult()
        {
            try
            {
                // The snapshot keeps the null test and the returned value consistent even if
                // another thread writes _systmOneData between them.
                var systmOneDataSnapshot = _systmOneData;
                if (systmOneDataSnapshot != null)
                {
                    return (systmOneDataSnapshot, _CreateRegistrationReady());
                }

                lock (_dataLock)
                {
                    if (_systmOneData != null)
                    {
                        return (_systmOneData, _CreateRegistrationReady());
                    }

                    // Before the slow registration path, the detection helper can explain why
                    // registration cannot work at all, for example SystmOne not being open. In
                    // that case a not-ready result is returned and no connection is attempted.
                    var shortCircuitRegistrationResult = _GetShortCircuitRegistrationResult();
                    if (shortCircuitRegistrationResult != null)
                    {
                        return (null, shortCircuitRegistrationResult);
                    }

                    // if SystmOne process is running, the state should be known, so fall through to the following
                    return _PerformRegister();
                }
            }
            catch (SocketException ex)
            {
                // A refused connection while registering usually means the SystmOne process has
                // gone. The short-circuit check is repeated so the caller gets a specific reason
                // such as SystmOneNotOpen, and only if none applies does it fall back to a generic
                // failure.
                if (ex.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    // SystmOne process has gone away while waiting
                    var value = _GetShortCircuitRegistrationResult()
                                ?? _RegistrationFailedResult("SystmOne connection refused");
                    return (null, value);
                }

                // Other socket errors keep their code in the message, for example
                // "ConnectionReset: <message>".
                return _RegistrationFailed($"{ex.SocketErrorCode}: {ex.Message}");
            }
            catch (Exception ex)
            {
                // we don't expect anything here, so log something useful
                _logger.LogOnce(ex, "Register Failed");
                // This also catches the ArgumentOutOfRangeException that
                // _GetShortCircuitRegistrationResult throws for an unknown detection state,
                // turning it into a failed registration.
                return _RegistrationFailed(ex.Message);
            }
        }

        /// <summary>
        /// Runs the full registration over a new stream in strict order: device id, API key,
        /// GetFunctions handshake, logged-on user metadata, organisation metadata, then the CTV3
        /// cache. Each step depends on the previous one succeeding.
        /// </summary>
        private (SystmOneData systmOneData, SystemProviderResult<RegistrationResult> registrationResult)
            _PerformRegister()
        {
            // The device id must exist before anything is sent, because it goes with every request
            // and is used to recognise refusal messages.
            var deviceId = _GetStableDeviceIdForUser();
            if (deviceId == null)
            {
                return _RegistrationFailed("SystmOne failed to generate deviceId");
            }

            var systmOneApiKeyResult = _apiKeyProvider.GetSystmOneApiKey();
            var systmOneApiKey = systmOneApiKeyResult.Result;

            // This rejects only the case where the provider reports success but returns an empty
            // key.
            if (systmOneApiKeyResult.Success && systmOneApiKey.IsNullOrEmpty())
            {
                return _RegistrationFailed("SystmOne failed to retrieve api key", MessageType.ApiKeyGenerationFailed);
            }

            // streamToDispose holds ownership of the stream until registration succeeds. Every
            // early return and every exception after creation disposes the stream in the finally
            // block.
            IDisposable streamToDispose = null;
            try
            {
                // Constructing this could potentially throw
                var networkStream = _systmOneStreamFactory.Create();
                streamToDispose = networkStream;

                // The GetFunctions request is the handshake. A timeout here is reported as not
                // ready with ConnectTimedOut rather than as an error, so the caller can treat it
                // as a state to retry.
                var intialiseResult = _SendRequest(new GetFunctionsRequest(), deviceId, systmOneApiKey, networkStream);
                if (intialiseResult.isTimeout)
                {
                    return (null, _CreateRegistrationResultNotReady(MessageType.ConnectTimedOut));
                }
                var initialiseResponse = intialiseResult.text.GetClassFromString<GetFunctionsResponse>("SystmOne");
                // A null or empty function list means SystmOne answered with an error, so the same
                // text is parsed again as an error response.
                if (initialiseResponse?.Response == null ||
                    initialiseResponse.Response.Length == 0)
                {
                    var errorResponse = intialiseResult.text.GetClassFromString<ClientIntegrationErrorResponse>("SystmOne");
                    var errorMessage = errorResponse?.Response?.ErrorMessage ?? string.Empty;
                    
                    // Intercept any errors that could result from incorrect messaging
                    const string deviceRefusedString = "DeviceID [{0}] has been refused connection permission by the SystmOne user";
                    
                    // The refusal text is matched with this device's own id substituted in. If the
                    // error's DeviceID equals the local id, the type is OlderDeviceIdRefused;
                    // otherwise it is DeviceIdRefused.
                    if (errorMessage.Contains(string.Format(deviceRefusedString, deviceId)))
                    {
                        var messageErrorType = errorResponse?.DeviceID == deviceId
                            ? MessageType.OlderDeviceIdRefused
                            : MessageType.DeviceIdRefused;
                        
                        return (null, _CreateRegistrationResultNotReady(messageErrorType));
                    }
                    
                    if (errorMessage.Contains("Unknown APIKey"))
                    {
                        return (null, _CreateRegistrationResultNotReady(MessageType.ApiKeyInvalidOrExpired));
                    }

                    return _RegistrationFailed("SystmOne failed to connect");
                }
                
                // Each request gets its own stopwatch, which _ProcessStreamResponse receives along
                // with the stream result.
                var timer = _StartStopwach();
                // The metadata request carries an empty LoggedOnUserOnly element, which limits the
                // response to the logged-on user. The first user returned is mapped, and
                // FirstOrDefault hands null to _MapSystmOneUser if the list is empty.
                var userResult = _ProcessStreamResponse
                (
                    _SendRequest(
                        new GetOrganisationMetadataRequest
                        {
                            // With our integration we only see the logged on user's metadata
                            FunctionParameters = new GetOrganisationMetadataFunctionParameters
                            {
                                LoggedOnUserOnly = string.Empty
                            }
                        },
                        deviceId,
                        systmOneApiKey,
                        networkStream),
                    (GetOrganisationMetaDataResponse x) => _MapSystmOneUser(x.Response.User.FirstOrDefault()),
                    new AuditParams(null, null, AuditMethod.Create("GetUser")),
                    timer
                );

                if (!userResult.Success)
                {
                    return _RegistrationFailed(userResult.Error, userResult.MessageType);
                }
                
                var organisationTimer = _StartStopwach();
                // The second metadata request has no filter and fetches the organisation. Its raw
                // text is kept so it can be copied into the audit entry.
                var organisationStreamResult = _SendRequest(new GetOrganisationMetadataRequest(), deviceId, systmOneApiKey, networkStream);
                
                // The full organisation response goes into the audit only when the feature flag is
                // on; otherwise the audit data array is empty.
                var data = _appSettings.IsFeatureEnabled(FeatureName.IncludeSystmOneGetOrganisationResponseInAudit)
                    ? new NameValuePair[] { new NameValuePair { Name = "Response", Value = organisationStreamResult.text } }
                    : Array.Empty<NameValuePair>();
                // The resolved user is attached to the organisation audit entry, which is why the
                // user request must complete first.
                var organisationResult = _ProcessStreamResponse<GetOrganisationMetadataRequest, GetOrganisationMetaDataResponse, SystmOneOrganisation>
                (
                    organisationStreamResult, 
                    _TryMapSystmOneOrganisation,
                    new AuditParams
                    (
                        userResult.Result,
                        null,
                        AuditMethod.Create("GetOrganisation", data)
                    ),
                    organisationTimer
                );

                if (!organisationResult.Success)
                {
                    return _RegistrationFailed(organisationResult.Error, organisationResult.MessageType);
                }

                // Registration blocks for at most _httpRequestTimeout while the CTV3 mappings
                // load. If that wait expires, registration fails and the finally block disposes
                // the stream.
                if (!_ctv3MappingCache.FetchMappings().Wait(_httpRequestTimeout))
                {
                    Log.Information("SystmOne: Timed out loading CTV3 mapping cache after {TimeOutSeconds}",
                        _httpRequestTimeout.TotalSeconds);
                    return _RegistrationFailed(userResult.Error, userResult.MessageType);
                }

                // The device id stored is the one SystmOne returned in the handshake, not the
                // locally computed one.
                var systmOneData = new SystmOneData(networkStream, initialiseResponse.DeviceID, systmOneApiKey,
                    userResult.Result, organisationResult.Result);
                // Clearing streamToDispose before publishing hands ownership of the stream to
                // SystmOneData, so the finally block leaves it open.
                streamToDispose = null;
                // The field is written only after SystmOneData is fully built, so the lock-free
                // read in _RegisterAndGetResult never sees a half-made connection.
                _systmOneData = systmOneData;

                return (systmOneData, _CreateRegistrationReady());
            }
            finally
            {
                streamToDispose?.Dispose();
            }
        }

        /// <summary>
        /// Wraps a failure with no connection, as returned from the registration methods.
        /// </summary>
        private (SystmOneData systmOneData, SystemProviderResult<RegistrationResult> registrationResult)
            _RegistrationFailed(string message, MessageType? overrideType = null)
            => (null, _RegistrationFailedResult(message, overrideType));

        /// <summary>
        /// Failures default to MessageType.ConnectFailed unless the caller supplies a more specific
        /// type.
        /// </summary>
        private SystemProviderResult<RegistrationResult> _RegistrationFailedResult(
            string message, MessageType? overrideType = null)
            => SystemProviderResult.Fail<RegistrationResult>(SystemProviderStateType.Error, message, overrideType ?? MessageType.ConnectFailed);

        /// <summary>
        /// Null error types are dropped, so a call given only nulls yields a failure with an empty
        /// error list.
        /// </summary>
        private InitialRegistrationResult _CreateFailedResult(params InitialRegistrationResult.ErrorType?[] errorTypes)
            => InitialRegistrationResult.Failed(
                errorTypes.WhereNotNull().ToArray());

        /// <summary>
        /// Turns the detection helper's state into a not-ready registration result. Null means
        /// nothing blocks registration, and an unlisted state throws.
        /// </summary>
        private SystemProviderResult<RegistrationResult> _GetShortCircuitRegistrationResult()
        {
            var shortCircuitRegistrationType = _systmOneDetectionHelper.GetShortCircuitRegistrationType();
            if (shortCircuitRegistrationType == null) return null;

            switch (shortCircuitRegistrationType)
            {
                case SystmOneShortCircuitType.SystmOneNotOpen:
                    return _CreateRegistrationResultNotReady(MessageType.SystmOneNotOpen);
                case SystmOneShortCircuitType.SystmOneOtherUserHasOpen:
                    return _CreateRegistrationResultNotReady(MessageType.SystmOneOtherUserHasOpen);
                case SystmOneShortCircuitType.SystmOneWaitingLogin:
                    return _CreateRegistrationResultNotReady(MessageType.SystmOneWaitingLogin);
                case SystmOneShortCircuitType.SystmOneCannotConnectToCurrentInstance:
                    return _CreateRegistrationResultNotReady(MessageType.SystmOneCannotConnectToCurrentInstance);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Translates a registration failure into the error type reported by initial registration.
        /// A detected short-circuit state takes precedence over the message type, so a timeout
        /// while SystmOne is closed reports SystmOneNotRunning.
        /// </summary>
        private InitialRegistrationResult.ErrorType? _MapErrorTypes(MessageType messageType, string error)
        {
            var shortCircuitRegistrationType = _systmOneDetectionHelper.GetShortCircuitRegistrationType();
            if (shortCircuitRegistrationType != null)
            {
                switch (shortCircuitRegistrationType)
                {
                    case SystmOneShortCircuitType.SystmOneNotOpen:
                        return InitialRegistrationResult.ErrorType.SystmOneNotRunning;
                    case SystmOneShortCircuitType.SystmOneOtherUserHasOpen:
                        return InitialRegistrationResult.ErrorType.SystmOneOtherUserHasOpen;
                    case SystmOneShortCircuitType.SystmOneWaitingLogin:
                        return InitialRegistrationResult.ErrorType.SystmOneNotLoggedIn;
                    case SystmOneShortCircuitType.SystmOneCannotConnectToCurrentInstance:
                        return InitialRegistrationResult.ErrorType.SystmOneCannotConnectToCurrentInstance;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Device-related outcomes become actionable types: a timeout or a refused new device
            // asks for the integration to be unblocked, and a refused device whose id SystmOne
            // recognises asks for approval. Connection and API key failures become
            // OtherInternalProblem.
            switch (messageType)
            {
                case MessageType.None:
                    return null;

                case MessageType.ConnectTimedOut:
                case MessageType.DeviceIdRefused:
                    return InitialRegistrationResult.ErrorType.SystmOneUnblockIntegration;

                case MessageType.OlderDeviceIdRefused:
                    return InitialRegistrationResult.ErrorType.SystmOneApproveIntegration;

                case MessageType.ConnectFailed:
                case MessageType.ApiKeyGenerationFailed:
                case MessageType.ApiKeyInvalidOrExpired:
                    return InitialRegistrationResult.ErrorType.OtherInternalProblem;
                default:
                    // Any other message type is logged once and mapped to null, which
                    // _CreateFailedResult would then drop.
                    _logger.LogOnce("Unexpected error type from Registration failure: {messageType} {error}",
                        messageType, error);
                    return null;
            }
        }
        
        private static SystemProviderResult<RegistrationResult> _CreateRegistrationReady()
            => SystemProviderResult.Create(RegistrationResult.Ready);

        private static SystemProviderResult<RegistrationResult> _CreateRegistrationResultNotReady(MessageType type)
            => SystemProviderResult.Create(RegistrationResult.NotReady(type));

        /// <summary>
        /// Derives the device id by hashing the user's stable id to 16 characters. A null, empty or
        /// whitespace stable id yields null, and _PerformRegister then fails.
        /// </summary>
        private string _GetStableDeviceIdForUser()
        {
            var stableId = _userIdProvider.GetStableIdForUser();
            if (stableId.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            return SystmOneHasher.GenerateSystmOne16CharHash(stableId);
        }


        /// <summary>
        /// Logs registration calls, except successful results whose CanUseApi is false, such as
        /// SystmOne being closed or awaiting login; these return without logging. Failures and
        /// ready results are logged.
        /// </summary>
        private SystemProviderResult<RegistrationResult> _PerformLoggedRegistration(
            Func<SystemProviderResult<RegistrationResult>> fnPerform,
            [CallerMemberName] string callerName = null)
        {
            var registrationResult = fnPerform();

            if (registrationResult.Success && !registrationResult.Result.CanUseApi)
            {
                return registrationResult;
            }

            _logger.LogApiCall(callerName, registrationResult);

            return registrationResult;
        }

        /// <summary>
        /// Runs the operation and logs its result under the calling member's name, which
        /// CallerMemberName supplies at compile time.
        /// </summary>
        private SystemProviderResult<T> _PerformLogged<T>(
            Func<SystemProviderResult<T>> fnPerform,
            [CallerMemberName] string callerName = null)
        {
            var result = fnPerform();
            _logger.LogApiCall(callerName, result);
            return result;
        }

        /// <summary>
        /// Overload for operations returning a plain Result or a subtype; it returns the same
        /// static type it was given, so callers keep their concrete result type.
        /// </summary>
        private T _PerformLogged<T>(
            Func<T> fnPerform,
            [CallerMemberName] string callerName = null)
            where T : Result
        {
            var result = fnPerform();
            _logger.LogApiCall(callerName, result);
            return result;
        }
    }
}
