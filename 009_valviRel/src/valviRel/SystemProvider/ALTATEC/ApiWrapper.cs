/*
 * Turns the ALTATEC partner interface, whose calls return data, error text and an outcome code
 * through out values, into SystemProviderResult values. Nearly every operation goes through
 * _PerformActionLogged and then ALTATECSessionData.PerformAction in three steps. First it runs the
 * raw call with the stored session id. Then it turns the outcome code and error text into
 * AltatecLogData. Only when that is valid does it map the raw output, usually XML read by
 * _DeserialiseXml, into domain objects. Register or RegisterWithLogonDetails must succeed first,
 * because they pick the access method and store the session id and CDB that later calls use;
 * CloseConnection and failed registrations clear that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.MedicalRecord.ALTATEC;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using LocationType = valviRel.Shared.Xml.LocationType;
using Serilog;
using Serilog.Events;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// One instance serves all the listed interfaces and holds a single session, so every caller
    /// shares one connection state. Any call made before a registration has set an access method
    /// fails with "No ALTATEC Web connection".
    /// </summary>
    public class ApiWrapper : IApiWrapper, IApiWrapperSystem, IApiWrapperUser, IApiWrapperPatient, IApiWrapperAppointments, IApiWrapperBookedStatus
    {
        /// <summary>
        /// Built in the constructor rather than injected, and shared with _sessionData. Unknown
        /// slot status warnings raised here and failures logged by PerformAction therefore go
        /// through the same logger instance.
        /// </summary>
        private readonly AltatecSingleRaiseLogger _singleRaiseLogger;
        /// <summary>
        /// Source of candidate access methods. Registration tries them in the order returned and
        /// keeps the first one that gives a usable session.
        /// </summary>
        private readonly IPatientAccessSet _patientAccessSet;
        private readonly IDrugProvider _drugProvider;
        private readonly IReadAppSettings _appSettings;
        private readonly IMedicalCodeProvider _medicalCodeProvider;
        private readonly ISystemCalls _systemCalls;
        /// <summary>
        /// Records successful registrations by process name and CDB. The outcome-1 branch of
        /// _OnRegisterSetSessionAndProcessError reads this back to tell a locked desk apart from
        /// wrong credentials.
        /// </summary>
        private readonly ISystemProviderRegisterSuccessPersistence _registerTracker;
        /// <summary>
        /// Supplies the partner connection details. Both registration paths fail with a
        /// connection-details message when it returns null.
        /// </summary>
        private readonly IAltatecCredentialsProvider _altatecCredentialsProvider;
        /// <summary>
        /// Holds the only changing connection state: access method, session id and CDB. Every
        /// ALTATEC call reads that state through PerformAction.
        /// </summary>
        private readonly ALTATECSessionData _sessionData;
        /// <summary>
        /// Inspects running ALTATEC processes and windows. Several outcome branches consult it to
        /// choose a message type.
        /// </summary>
        private readonly AltatecDetectionHelper _altatecDetectionHelper;

        private const int _applicationType = 2; //PatientAPI
        private const string _uci = "";
        private const string _volumeGroup = "";
        /// <summary>
        /// Used to count the user's running ALTATEC Web processes, as the key for register-success
        /// tracking, and for the process data dump.
        /// </summary>
        private const string _altatecProcessName = "AltatecWeb";
        /// <summary>
        /// Matched with Contains rather than equality in GetOrganisation and GetUser, so the
        /// reported message may carry extra text around it.
        /// </summary>
        private const string _sessionExpiredError = "The Session has expired or is not valid. A new Logon must be performed";

        /// <summary>
        /// Shape shared by the three booked-list calls, so _GetBookedCall can run any of them.
        /// Lambdas given for it must declare their parameter types because of the out parameters.
        /// </summary>
        private delegate void BookedPatientsFunction(IAltatecInterface access, string id, out object booked, out object error, out object outcome);

        #region IApiWrapperAppointments

        /// <summary>
        /// The within and before values are passed through unchanged. The status stamped on each
        /// returned appointment comes from the argument given to _GetBookedCall, not from ALTATEC's
        /// reply.
        /// </summary>
        public SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> GetBookedPatients(int within, int before)
        {
            return _GetBookedCall(AppointmentStatus.Booked, CallerNameHelper.CallerName(), (IAltatecInterface access, string id, out object booked, out object error, out object outcome) =>
            {
                access.GetBookedPatients(id, within, before, out booked, out error, out outcome);
            });
        }

        public SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> GetArrived(int within, int before)
        {
            return _GetBookedCall(AppointmentStatus.Arrived, CallerNameHelper.CallerName(), (IAltatecInterface access, string id, out object booked, out object error, out object outcome) =>
            {
                access.GetArrived(id, within, before, 0, out booked, out error, out outcome);
            });
        }

        public SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> GetSentIn(int within, int before)
        {
            return _GetBookedCall(AppointmentStatus.SentIn, CallerNameHelper.CallerName(), (IAltatecInterface access, string id, out object booked, out object error, out object outcome) =>
            {
                access.GetSentIn(id, within, before, 0, out booked, out error, out outcome);
            });
        }

        /// <summary>
        /// The status is converted inside the ALTATEC callback. An unsupported status therefore
        /// throws there, and PerformAction's catch returns it as a failed result instead of letting
        /// it reach the caller. The patient's CDB must equal the session CDB, or no call is made.
        /// </summary>
        public SystemProviderResult<Unit> SetAppointmentStatus(int slotId, AltatecId patientId, AppointmentStatus status)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
            {
                patientAccess.SetAppointmentStatusEx(id, slotId, patientId.SystemId.ToString(), _ToALTATECStatusInt(status), out object error, out object outcome);
                return new { outcome, error };
            },
            (sessData, item) =>
            {
                // An outcome that is missing or not numeric becomes -2 and falls into the default
                // branch as an unknown error. Outcome 3 is treated as success.
                var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                var errorMessage = item.error as string ?? string.Empty;
                switch (outcomeStatus)
                {
                    case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, patientId, item);
                    case 1: return AltatecLogDataHelper.Valid;
                    case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, patientId, item);
                    case 3: return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                    case 4: return AltatecLogDataHelper.WithError(MessageType.ALTATECDataMapping, errorMessage, patientId, item);
                    case 5: return AltatecLogDataHelper.WithError(MessageType.ALTATECDataMapping, errorMessage, patientId, item);
                    default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, patientId, item);
                }
            },
            (cdb, item) => SystemProviderResult.Create(Unit.Instance),
            canLogDetailedJson: false,
            cdbIfSpecified: patientId.Cdb);
        }

        /// <summary>
        /// Maps to ALTATEC's numeric status codes; for example, SentIn becomes 3. Any other
        /// AppointmentStatus value throws.
        /// </summary>
        private static int _ToALTATECStatusInt(AppointmentStatus status)
        {
            switch (status)
            {
                case AppointmentStatus.Booked:
                    return 0; //Booked
                case AppointmentStatus.Arrived:
                    return 1; //Arrived
                case AppointmentStatus.Started:
                    return 2; //Begun
                case AppointmentStatus.SentIn:
                    return 3; //SendIn / Checked In
                default: throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        /// Shared body for the three booked-list queries. Outcome 3 gives an empty list without
        /// parsing, and outcome 1 parses the BookedPatients XML. Outcomes -1 and 2, and any unknown
        /// code, fail before mapping. The callerName argument becomes the log context for all three
        /// steps.
        /// </summary>
        private SystemProviderResult<ImmutableList<ALTATECBookedAppointment>> _GetBookedCall(AppointmentStatus status, string callerName, BookedPatientsFunction functionCall)
        {
            return _PerformActionLogged(callerName, (access, id) =>
            {
                functionCall(access, id, out object booked, out object error, out object outcome);
                // Parsed here once, so the log-data step and the mapping step both branch on the
                // same value.
                var outcomeStatus = Extensions.TryParseToInt(outcome, -2);
                return new { booked, error, outcome, outcomeStatus};
            },
            (sessData, item) =>
            {
                var errorMessage = item.error as string ?? string.Empty;
                // The patient id is null in these log entries because the query is not about a
                // single patient.
                switch (item.outcomeStatus)
                {
                    case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                    case 1: return AltatecLogDataHelper.Valid;
                    case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                    case 3: return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                    default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                }
            },
            (cdb, item) =>
            {
                // Checked before parsing, so outcome 3 returns an empty list whatever the booked
                // output holds.
                if (item.outcomeStatus == 3) //No Appointment Network Enabled
                {
                    return SystemProviderResult.Create(ImmutableList<ALTATECBookedAppointment>.Empty);
                }
                BookedPatients bookedPatients = _DeserialiseXml<BookedPatients>(item.booked);
                // Null means the booked output could not be read as BookedPatients. The whole call
                // then fails rather than returning a partial list.
                if (bookedPatients == null)
                {
                    return SystemProviderResult.Error<ImmutableList<ALTATECBookedAppointment>>("Unable to parse slots for session", MessageType.ALTATECDataMapping);
                }
                return SystemProviderResult.Create(ImmutableExtensions.FilterNotNullImmutableList(bookedPatients.BookedList.Select(x =>
                {
                    // The appointment date and time come as separate values and are combined here.
                    var bookedPatient = x.Appointment;
                    // The date is parsed as a UK date; if that fails, the appointment keeps
                    // DateTime.MinValue instead of being dropped. Convert.ToDateTime throws on
                    // time text it cannot read, and that exception ends the whole call through
                    // PerformAction's catch.
                    var parsedDate = x.Appointment.Date.TryParseUKDate();
                    var startTime = Convert.ToDateTime(bookedPatient.Time);
                    // Only the hour, minute and second are taken from the parsed time and added to
                    // the parsed date. A time of 14:05:30 gives that date at 14:05:30, and the
                    // date part that Convert.ToDateTime supplies is ignored.
                    DateTime startDateTime = parsedDate is null ? DateTime.MinValue : parsedDate.GetValueOrDefault().AddHours(startTime.Hour).AddMinutes(startTime.Minute).AddSeconds(startTime.Second);
                    // Demographics are built from the patient element with no registration status
                    // and no identity, under the session CDB.
                    return new ALTATECBookedAppointment(
                        patient: MedicalRecordMapper.BuildPatientDemographics(x.Patient, null, cdb, null),
                        status: status,
                        id: bookedPatient.ID.DBID,
                        altatecSessionId: bookedPatient.SessionId,
                        bookedTime: startDateTime);
                })));
            },
            canLogDetailedJson: false);
        }

        #endregion

        #region IApiWrapperUser

        /// <summary>
        /// With the mock principal system setting, the process count is skipped and ALTATEC is
        /// always asked. Otherwise exactly one ALTATEC Web process for the user is required. More
        /// than one gives a successful result with no patient selected, and no API call is made.
        /// </summary>
        public SystemProviderResult<AltatecIdSelection> GetAltatecIdSelection()
        {  
            if (!_appSettings.UseMockPrincipalSystem)
            {
                var detectedInstances = _systemCalls.GetNumberOfProcessesForUser(_altatecProcessName);
                // No ALTATEC Web process for the user is reported as a warning, and no API call is
                // made.
                if (detectedInstances == 0)
                {
                    return SystemProviderResult.Fail<AltatecIdSelection>(SystemProviderStateType.Warning, "ALTATEC Web is not running", MessageType.ALTATECWebNotRunning);
                }
                if (detectedInstances > 1)
                {
                    return SystemProviderResult.Create(AltatecIdSelection.CreateNoneSelected(NoneSelectedReason.MultipleALTATECWindows));
                }   
            }
    
            return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, id) =>
                {
                    altatec.GetCurrentPatientID(id, out int systemIdentifier, out object error, out object outcome);
                    // ALTATEC reports "no current patient" as system id -1. The flag is worked out
                    // once so that both later steps agree on it.
                    return new { outcome, error, systemIdentifier, IsUnsetPatient = systemIdentifier == -1 };
                },
                (sessData, item) =>
                {
                    var outcomeInt = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    // Outcome 2 is a warning here rather than an error. Either non-valid state
                    // still stops mapping, and the call fails with that message type.
                    switch (outcomeInt)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        // Outcome 3 with id -1 counts as success only when the error text contains
                        // "no patient selected", which then maps to NoPatientSelected. A
                        // not-running message asks the user to restart, with logging suspended.
                        // Outcome 3 with a real id succeeds only when the error text is empty and
                        // several instances are detected; the id is then returned as selected.
                        case 3:
                            if (item.IsUnsetPatient)
                            {
                                if (errorMessage.Contains("no patient selected"))
                                {
                                    return AltatecLogDataHelper.Valid;
                                }
                                if (errorMessage.Contains("ALTATECWeb is not running"))
                                {
                                    return AltatecLogDataHelper.WithError(MessageType.ALTATECWebNotRunning, "Please restart ALTATEC Web", null, item, true);
                                }
                                return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                            }
                            if (errorMessage.IsNullOrEmpty() && _altatecDetectionHelper.AreMultipleInstances())
                            {
                                _LogMultipleInstances();
                                return AltatecLogDataHelper.Valid;
                            }
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                        default:
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) => item.IsUnsetPatient
                    ? SystemProviderResult.Create(AltatecIdSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected))
                    : SystemProviderResult.Create(AltatecIdSelection.CreateSelected(new AltatecId(cdb, item.systemIdentifier))),  
                canLogDetailedJson: true);
        }

        /// <summary>
        /// Fetches demographics for one patient; the identifier's CDB must match the session CDB.
        /// Outcome 3 is logged as an invalid PFC warning and, like outcome 2, fails the call. Only
        /// outcome 1 reaches the mapping step.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsRegistration> GetPatientDemographics(AltatecId systemIdentifier)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, id) => 
                {
                    altatec.GetPatientDemographics(id, systemIdentifier.SystemId, out var demographics, out var error, out var outcome);
                    return new {outcome, error, demographics};
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, systemIdentifier, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIWarning, errorMessage, systemIdentifier, item);
                        case 3: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIInvalidPFC,
                            errorMessage, systemIdentifier, item);
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, systemIdentifier, item);
                    }
                },
                (cdb, item) =>
                {
                    MedicalRecordType medicalRecordType = _DeserialiseXml<MedicalRecordType>(item.demographics);
                    if (medicalRecordType == null)
                    {
                        return SystemProviderResult.Error<IPatientDemographicsRegistration>("Could not parse MedicalRecordType", MessageType.ALTATECDataMapping);
                    }
                    // RegistrationStatus may be absent, in which case a null current status is
                    // passed on. The identity built here carries the requested id and no extra
                    // identifiers.
                    PatientDemographics demographics = MedicalRecordMapper.BuildPatientDemographics(medicalRecordType.Registration, medicalRecordType.RegistrationStatus?.CurrentStatus, cdb, new PatientIdentity(systemIdentifier, Array.Empty<IPatientIdentifer>()));
                    if (demographics == null)
                    {
                        return SystemProviderResult.Error<IPatientDemographicsRegistration>("Could not create Patient Demographics", MessageType.ALTATECDataMapping);
                    }
                    return SystemProviderResult.Create<IPatientDemographicsRegistration>(demographics);
                },
                canLogDetailedJson: false,
                cdbIfSpecified: systemIdentifier.Cdb);
        }
        #endregion

        #region IApiWrapperPatient

        /// <summary>
        /// Unlike most calls here, outcome -1 has no case of its own and falls into the default
        /// branch with the other unknown codes.
        /// </summary>
        public SystemProviderResult<ICodedRecordWithDeathStatus> GetCodedRecord(AltatecId identifier)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, id) =>
                {
                    altatec.GetCodedRecord(id, identifier.SystemId, out var medicalRecordText, out var error, out var outcome);
                    return new { outcome, error, medicalRecordText };
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    // Log data gets only the outcome and error, so the record text is never
                    // serialised into the always-full error log.
                    var eventBasedData = new {outcome = item.outcome, error = item.error };

                    switch (outcomeStatus)
                    {
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIWarning, errorMessage, identifier, eventBasedData);
                        case 3: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIInvalidPFC, errorMessage, identifier, eventBasedData);
                        case 4: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIDeductedPatient, errorMessage, identifier, eventBasedData);
                        default:
                            // An error text containing a null-reference message is treated as the
                            // record not being loaded in ALTATEC, and its logging is suspended.
                            // Any other unknown outcome is logged as an unknown error.
                            if (errorMessage.Contains("Object reference not set to an instance of an object"))
                            {
                                return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, identifier, eventBasedData, suspendLog: true);
                            }
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, identifier, eventBasedData);
                    }
                },
                (cdb, item) =>
                {
                    var medicalRecordText = item.medicalRecordText;
                    // PassThrough<MedicalRecord> returns the record unchanged. It fits
                    // Func<MedicalRecord, ICodedRecordWithDeathStatus> through delegate
                    // covariance, so MedicalRecord must implement that interface.
                    return _ParseMedicalRecord<ICodedRecordWithDeathStatus>(cdb, identifier, medicalRecordText, FuncCreator.PassThrough<MedicalRecord>);
                },
                canLogDetailedJson: false,
                cdbIfSpecified: identifier.Cdb);
        }

        /// <summary>
        /// Fetches the raw XML first and parses it as a separate step. A failed fetch is mapped to
        /// this result type by MapProviderFail, and parsing never runs.
        /// </summary>
        public SystemProviderResult<MedicalRecord> GetMedicalRecord(AltatecId identifier)
        {
            SystemProviderResult<RawAltatecRecord> recordRaw = _GetMedicalRecordRaw(identifier);
            if (!recordRaw.Success)
            {
                return recordRaw.MapProviderFail<MedicalRecord>();
            }
            else
            {
                // The CDB comes from the raw record, which is the session CDB at the time of the
                // fetch; it is not read from the session again.
                return _ParseMedicalRecord(recordRaw.Result.Cdb, identifier, recordRaw.Result.Xml, x => x);
            }
        }

        /// <summary>
        /// Returns the same fetch as GetMedicalRecord without parsing. The private record type is
        /// cast up to RawMedicalRecord, so callers see only the base members.
        /// </summary>
        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(AltatecId identifier)
        {
            return _GetMedicalRecordRaw(identifier)
               .MapProvider(x => x as RawMedicalRecord);
        }

        /// <summary>
        /// Outcomes 2, 3 and 4 fail as warnings, each with its own message type. Among unknown
        /// outcomes, a null-reference message and a connection-pool timeout are both reported as
        /// the record not being loaded, with logging suspended.
        /// </summary>
        private SystemProviderResult<RawAltatecRecord> _GetMedicalRecordRaw(AltatecId identifier)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, id) =>
                {
                    altatec.GetMedicalRecord(id, identifier.SystemId, out object medicalRecordText, out object error, out object outcome);
                    return new { outcome, error, medicalRecordText };
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    var eventBasedData = new { outcome = item.outcome, error = item.error };

                    switch (outcomeStatus)
                    {
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIWarning, errorMessage, identifier, eventBasedData);
                        case 3: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIInvalidPFC, errorMessage, identifier, eventBasedData);
                        case 4: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIDeductedPatient, errorMessage, identifier, eventBasedData);
                        default:
                            if (errorMessage.Contains("Object reference not set to an instance of an object"))
                            {
                                return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage,
                                    identifier, eventBasedData, suspendLog: true);
                            }
                            // Both phrases must appear. A timeout text without the pool phrase
                            // falls through to the generic unknown error.
                            if (errorMessage.Contains("Timeout expired.")
                                && errorMessage.Contains("The timeout period elapsed prior to obtaining a connection from the pool."))
                            {
                                return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage,
                                    identifier, eventBasedData, suspendLog: true);
                            }
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, identifier, eventBasedData);
                    }
                },
                (cdb, item) =>
                {
                    // A record output that is not a string becomes null XML here; no parsing
                    // happens at this stage.
                    return SystemProviderResult.Create(new RawAltatecRecord(item.medicalRecordText as string, PrincipalSystemType.Altatec, cdb));
                },
                canLogDetailedJson: false,
                cdbIfSpecified: identifier.Cdb);
        }

        /// <summary>
        /// Deserialises the MedicalRecordType XML, maps it under the given CDB using drug lookups
        /// from _drugProvider, then applies fnCompilerMap. A null mapped record fails with a
        /// data-mapping error, and fnCompilerMap is not called.
        /// </summary>
        private SystemProviderResult<T> _ParseMedicalRecord<T>(int cdb, AltatecId altatecId, object medicalRecordText, Func<MedicalRecord, T> fnCompilerMap) 
            where T : ICodedRecord
        {
            var medicalRecord = MedicalRecordMapper.GetMedicalRecord(_DeserialiseXml<MedicalRecordType>(medicalRecordText), _drugProvider, cdb, new PatientIdentity(altatecId, Array.Empty<IPatientIdentifer>()));
            if (medicalRecord == null)
            {
                return SystemProviderResult.Error<T>("Unable to parse medical record", MessageType.ALTATECDataMapping);
            }
            return SystemProviderResult.Create(fnCompilerMap(medicalRecord));
        }

        /// <summary>
        /// Files a new consultation into the patient's record. Attachments are first written as
        /// files into the temp folder, and the consultation is turned into MedicalRecordType XML.
        /// ALTATEC is given the XML and the folder, and the audit callback then receives a copy of
        /// the XML with attachment data replaced by hashes. The finally block removes the
        /// attachment files on every return path inside the try.
        /// </summary>
        public SystemProviderResult<Unit> WriteToRecord(UserPushData userPushData, OrganisationPushData organisationPushData, AltatecId patientId, CreateConsultation consultation, Action<string, string, string, Result> fnAudit)
        {
            // Attachments without a file name are left out here. They are not written, not picked
            // up by ALTATEC as files, and not deleted afterwards.
            var attachments = consultation.Items.OfType<AttachmentItem>().Where(x => !x.FileName.IsNullOrEmpty()).ToImmutableList();
            // If the temp path cannot be read, the method returns before the try block, so the
            // finally cleanup does not run; nothing has been written at that point.
            var tempFileDirectory = PerformSafe.Perform(() => _systemCalls.PathGetTempPath(), "PathGetTempPath failed: Could not get directory location for ALTATEC Attachment upload", LogEventLevel.Error);
            if (tempFileDirectory == null)
            {
                return SystemProviderResult.Fail<Unit>(SystemProviderStateType.Error, "Could not get directory location to upload attachment", MessageType.ALTATECPartnerAPIError);
            }

            try
            {
                // Files are named only by the cleaned attachment name. Two attachments whose
                // cleaned names are equal therefore end up as one file holding the later content.
                foreach (var attachment in attachments)
                {
                    // Attachments with null content are skipped without failing, and the remaining
                    // ones are still written.
                    if (attachment.FileName != null && attachment.Content != null)
                    {
                        var fileName = PerformSafe.Perform(() => _systemCalls.ReplaceInvalidFileNameCharacters(attachment.FileName, "_"), "Failed to clean file name: " + attachment.FileName, LogEventLevel.Error);
                        if (fileName == null)
                        {
                            return SystemProviderResult.Fail<Unit>(SystemProviderStateType.Error, "Could not create clean file name for ALTATEC Attachment upload", MessageType.ALTATECPartnerAPIError);
                        }
                        var tempFile = PerformSafe.Perform(() => _systemCalls.PathCombine(tempFileDirectory, fileName), "PathCombine failed: Could not create filename for ALTATEC Attachment upload", LogEventLevel.Error);
                        if (tempFile == null)
                        {
                            return SystemProviderResult.Fail<Unit>(SystemProviderStateType.Error, "Could not create temporary filename for attachment upload", MessageType.ALTATECPartnerAPIError);
                        }
                        var recordCreated = PerformSafe.Action(() => _systemCalls.FileWriteAllBytes(tempFile, attachment.Content), "FileWriteAllBytes failed: Could not write content for ALTATEC Attachment upload", LogEventLevel.Error);
                        if (!recordCreated)
                        {
                            return SystemProviderResult.Fail<Unit>(SystemProviderStateType.Error, "Could not write content for attachment upload", MessageType.ALTATECPartnerAPIError);
                        }
                    }
                }

                // The short date check runs after the files are written, so any early return from
                // here still reaches the finally cleanup. A format that cannot be fixed returns a
                // Valid-state failure with a dedicated message type, not an error.
                if (!AltatecDateTimeExtensions.IsCorrectAltatecFormat(_systemCalls))
                {
                    // Try to update system format, if fails escalate
                    if (!AltatecDateTimeExtensions.TryUpdateShortDateToAltatecFormat(_systemCalls))
                    {
                        const string altatecWrongDateFormat = "Your system short date needs to be UK format - dd/MM/YYYY";
                        return SystemProviderResult.Fail<Unit>(SystemProviderStateType.Valid, altatecWrongDateFormat, MessageType.ALTATECPartnerAPIInvalidDateFormat);
                    }
                }

                // Checked only after the temp files exist, so the finally block removes them on
                // this path as well.
                if (userPushData == null || organisationPushData == null)
                {
                    return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "Missing user or organisation data", MessageType.ALTATECPartnerAPIError);
                }
                // Only the user's GP reference code and GUID feed the push data here; the site
                // code is a constant.
                var gpCode = userPushData.GpReferenceCode;
                var gpReferenceGuid = userPushData.GpReferenceGuid;
                var siteCode = "1";
                var consStore = Guid.Empty.ToString().ToUpper();

                var pushData = new MedicalRecordPushData(gpCode, gpReferenceGuid, siteCode, consStore, _MapConsultationTypeToDescription(consultation.ConsultationType));
                // Consultation mapping runs through _systemCalls.TaskRunTask and is waited on with
                // GetAwaiterResult, so this method blocks until the mapping finishes.
                var medicalRecordType = _systemCalls.TaskRunTask(() => MedicalRecordCreator.GetNewConsultation(_medicalCodeProvider, patientId.SystemId.ToString(), pushData, consultation)).GetAwaiterResult();
                if (medicalRecordType == null)
                {
                    return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "Mapping failed", MessageType.ALTATECPartnerAPIBadXMLMapping);
                }

                // This is the string ALTATEC receives. It is produced before the attachment data
                // is replaced below, so the filed record keeps the full attachment content.
                var stringrecord = XMLHelpers.GetStringFromClass(medicalRecordType, false);
                
                if (string.IsNullOrEmpty(stringrecord))
                {
                    return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "Converting record to string failed", MessageType.ALTATECPartnerAPIBadXMLMapping);
                }

                var accessPassword = "PASS";
                var result = _PerformActionLogged(CallerNameHelper.CallerName("WriteToRecord"), (altatec, id) =>
                {
                    // The temp folder is passed so ALTATEC can pick up the attachment files from it.
                    // They must still exist at this point, which is why deletion waits for
                    // finally.
                    altatec.FileRecord(id, accessPassword, patientId.SystemId.ToString(), stringrecord, tempFileDirectory, out var error, out var outcome);
                    return new {outcome, error};
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    // Every non-valid outcome here is a warning, never an error. The guarded case
                    // is tested before the plain case 1, so outcome 1 with error text fails as an
                    // unknown-error warning, and only outcome 1 with empty text is valid.
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, patientId, item);
                        case 1 when !errorMessage.IsNullOrEmpty(): return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, patientId, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIWarning, errorMessage, patientId, item);                        
                        default: return AltatecLogDataHelper.WithWarning(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, patientId, item);
                    }                  
                }, 
                (cdb, item) => SystemProviderResult.Unit, 
                canLogDetailedJson: false,
                cdbIfSpecified: patientId.Cdb);

                // Replaces each attachment's base64 data in the first consultation with a note
                // holding the base64 of its SHA-1 hash, so the audit copy does not hold the file.
                // Index 0 requires the mapped record to have at least one consultation. This
                // changes medicalRecordType only after the filed string was made.
                medicalRecordType.ConsultationList[0].ElementList.Select(x => x.Item).OfType<AttachmentType>()
                    .Where(x => x.AttachmentData != null).ForEach(x =>
                    {
                        x.AttachmentData = "Removing fully encoded image for auditing, Sha1Hash: " +
                                           Convert.ToBase64String(
                                               HashingHelpers.ComputeSha1Hash(Convert.FromBase64String(x.AttachmentData)));
                    });
  
                var finalStringRecord = XMLHelpers.GetStringFromClass(medicalRecordType, false);

                // The audit callback runs whether the filing succeeded or not, and it receives the
                // filing result.
                fnAudit(accessPassword, finalStringRecord, tempFileDirectory, result);

                return result;
            }
            finally
            {
                // Deletion is attempted for every attachment that has a file name, including those
                // skipped above for null content. Each clean and delete step is wrapped in
                // PerformSafe with Information-level messages.
                foreach (var attachment in attachments)
                {
                    var fileName = PerformSafe.Perform(() => _systemCalls.ReplaceInvalidFileNameCharacters(attachment.FileName, "_"), "ApiWrapper: Failed to clean attachment file name: " + attachment.FileName, LogEventLevel.Information);
                    PerformSafe.Action(() => _systemCalls.FileDelete(_systemCalls.PathCombine(tempFileDirectory, fileName)), "ApiWrapper: Failed to delete downloaded attachment: " + fileName, LogEventLevel.Information);
                }
            }
        }

        /// <summary>
        /// Asks ALTATEC to switch its current patient. The outcome code is parsed from the error
        /// out value, and the refusal text from the success out value. An error value of "-1" with
        /// success text "Cannot switch patient - unsaved data" gives UnsavedPatientData, while
        /// outcome 1 gives Success.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(AltatecId patientIdentifier)
        {
            // A negative system id means there is nothing to swap to, so no ALTATEC call is made.
            if (patientIdentifier.SystemId < 0)
            {
                return SystemProviderResult.Create(SwapPatientState.UnknownFailure);
            }

            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
            {
                patientAccess.SwapPatient(id, patientIdentifier.SystemId, out var success, out var error);
                int outcomeStatus = Extensions.TryParseToInt(error, -2);
                var swapTypeError = _ParseSwapTypeError(success as string);
                return new { success, error, outcomeStatus, swapTypeError };
            },
                (altatec, item) =>
                {
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (item.outcomeStatus)
                    {
                        // Outcome -1 is valid here, not an error, so the refusal reason reaches
                        // the mapping step and comes back as a successful SwapPatientState.
                        case -1: return AltatecLogDataHelper.Valid;
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) => item.outcomeStatus == -1 ? SystemProviderResult.Create(item.swapTypeError) : SystemProviderResult.Create(SwapPatientState.Success),
            canLogDetailedJson: true,
            cdbIfSpecified: patientIdentifier.Cdb);
        }

        /// <summary>
        /// Consultation types that are null or not listed here fall back to the generic
        /// description.
        /// </summary>
        private static string _MapConsultationTypeToDescription(CreateConsultationType? consultationType)
        {
            if (consultationType == CreateConsultationType.Telephone) return "Telephone consultation using Valvirel Scribe";
            if (consultationType == CreateConsultationType.FaceToFace) return "Face to face consultation using Valvirel Scribe";
            if (consultationType == CreateConsultationType.ValvirelScribe) return "Consultation using Valvirel Scribe";

            return "Valvirel Consultation"; 
        }

        private SwapPatientState _ParseSwapTypeError(string altatecError)
        {
            // Blank text and text that is not recognised both give UnknownFailure.
            if (altatecError.IsNullEmptyOrWhiteSpace())
            {
                return SwapPatientState.UnknownFailure;
            }
            // Exact, case-sensitive match against whole texts. A message with extra words around a
            // known phrase gives UnknownFailure.
            switch (altatecError)
            {
                case "Cannot switch patient - unsaved data": return SwapPatientState.UnsavedPatientData;
                case "AltatecWeb is locked, patient cannot be swapped at this time": return SwapPatientState.ALTATECLocked;
                case "ALTATECWeb is not running": return SwapPatientState.ALTATECNotRunning;
                default: return SwapPatientState.UnknownFailure;
            }
        }

        #endregion

        #region IApiWrapperSearch

        /// <summary>
        /// Delegates to _SearchForPatients, which rejects blank terms before any ALTATEC call.
        /// </summary>
        public SystemProviderResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(string query) 
            => _SearchForPatients(query);

        #endregion

        #region IApiWrapperSync

        public SystemProviderResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate)
        {
            // The start date is sent as day, month and four-digit year text, and the time of day
            // is dropped.
            var startFromDateText = $"{startFromDate:dd/MM/yyyy}";
            // Reuses the matched-patients pipeline, so the changed-patients reply is also parsed
            // as PatientMatches XML.
            return _GetChangedPatientsCall<IPatientDemographicsRegistration>(new GetChangedPatientData((IAltatecInterface patientAccess, string id, out object patientsData, out object error, out object outcome) =>
                patientAccess.GetChangedPatients(id, startFromDateText, out patientsData, out error, out outcome)));
        }

        /// <summary>
        /// Same as GetChangedPatientsDemographics, but calls the medical-record variant of the
        /// changed-patients query.
        /// </summary>
        public SystemProviderResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate)
        {
            var startFromDateText = $"{startFromDate:dd/MM/yyyy}";
            return _GetChangedPatientsCall<IPatientDemographicsRegistration>(new GetChangedPatientData((IAltatecInterface patientAccess, string id, out object patientsData, out object error, out object outcome) =>
                patientAccess.GetChangedPatientsMR(id, startFromDateText, out patientsData, out error, out outcome)));
        }

        /// <summary>
        /// Pages through patients after lastPatientId. Up to 100 are allowed, so 100 is accepted
        /// and 101 is refused before any ALTATEC call. A null lastPatientId is sent as -1 with no
        /// CDB check; otherwise its CDB must match the session.
        /// </summary>
        public SystemProviderResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(AltatecId lastPatientId, int number)
        {
            if (number > 100)
            {
                return SystemProviderResult.Fail<ImmutableList<IPatientDemographicsRegistration>>(SystemProviderStateType.Error, "Too many patients queried", MessageType.ALTATECDataMapping);
            }

            return _GetChangedPatientsCall<IPatientDemographicsRegistration>(new GetChangedPatientData((IAltatecInterface patientAccess, string id, out object patientsData, out object error, out object outcome) =>
                patientAccess.GetPatientSequence(id, lastPatientId?.SystemId ?? -1, number, out patientsData, out error, out outcome)), lastPatientId?.Cdb);
        }

        /// <summary>
        /// Shared shape for the changed, sequence and search queries. All of them return patient
        /// data, error and outcome through out values.
        /// </summary>
        private delegate void GetChangedPatientData(IAltatecInterface patientAccess, string sessionId, out object patientsData, out object error, out object outcome);

        /// <summary>
        /// Single-type form of the pipeline, for callers that keep the mapped demographics as they
        /// are.
        /// </summary>
        private SystemProviderResult<ImmutableList<T>> _GetChangedPatientsCall<T>(GetChangedPatientData dataDelegate, int? cdbIfSpecifiedInArgs = null) 
            where T : class, IPatientDemographics =>
            _GetChangedPatientsCall<T, T>(dataDelegate, x => x, cdbIfSpecifiedInArgs);

        private SystemProviderResult<ImmutableList<MatchedPatientDemographics>> _SearchForPatients(string searchTerm)
        {
            // A blank search term is rejected before any ALTATEC call is made.
            if (searchTerm.IsNullEmptyOrWhiteSpace())
            {
                return SystemProviderResult.Error<ImmutableList<MatchedPatientDemographics>>("Search term must not be null, empty or whitespace.", MessageType.ALTATECDataMapping);
            }

            var dataDelegate = new GetChangedPatientData((IAltatecInterface patientAccess, string id, out object patientsData, out object error, out object outcome) =>
                patientAccess.GetMatchedPatient(id, searchTerm, out patientsData, out error, out outcome));
            // Declared with an explicit Func type so the generic call below can infer T as
            // IPatientDemographics and U as MatchedPatientDemographics.
            Func<IPatientDemographics, MatchedPatientDemographics> fnToDomainObject = MatchedPatientDemographics.FromPatientDemographics;
            return _GetChangedPatientsCall(dataDelegate, fnToDomainObject);
        }

        /// <summary>
        /// Parses a PatientMatches reply and keeps the entries whose DBID parses as an integer and
        /// whose demographics can be built. Each kept entry is converted with fnToDomainObject. A
        /// missing or empty patient list is a successful empty result, while a non-empty list in
        /// which every entry is dropped is an error.
        /// </summary>
        private SystemProviderResult<ImmutableList<U>> _GetChangedPatientsCall<T, U>(GetChangedPatientData dataDelegate, Func<T,U> fnToDomainObject, int? cdbIfSpecifiedInArgs = null) 
            where T : class, IPatientDemographics 
            where U : class
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
            {
                dataDelegate(patientAccess, id, out var matchedPatients, out var error, out var outcome);
                var outcomeStatus = Extensions.TryParseToInt(outcome, -2);
                return new { error, outcome, matchedPatients, outcomeStatus };
            },
            (sessData, item) =>
            {
                var errorMessage = item.error as string ?? string.Empty;
                switch (item.outcomeStatus)
                {
                    case -1:
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                    case 1:
                        return AltatecLogDataHelper.Valid;
                    case 2:
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                    case 3:
                        // Outcome 3 is treated as success here too, and in the mapping step it
                        // returns an empty list without parsing.
                        return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                    default:
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                }
            },
            (cdb, item) =>
            {
                if (item.outcomeStatus == 3) //No Appointment Network Enabled
                {
                    return SystemProviderResult.Create(ImmutableList<U>.Empty);
                }
                PatientMatches matchedPatients = _DeserialiseXml<PatientMatches>(item.matchedPatients);
                if (matchedPatients == null)
                {
                    return SystemProviderResult.Error<ImmutableList<U>>("Unable to parse matched patients", MessageType.ALTATECDataMapping);
                }
                if (matchedPatients.PatientList == null || matchedPatients.PatientList.None())
                {
                    return SystemProviderResult.Create(ImmutableList<U>.Empty);
                }

                var baseResults = matchedPatients.PatientList.WhereNotNull().Select(x =>
                    {
                        // Entries without an integer DBID are dropped one at a time rather than
                        // failing the whole call. With DBIDs "12" and "abc", only the first entry
                        // is returned.
                        if (!x.DBID.TryParseInt().HasValue)
                        {
                            return null;
                        } else {
                            var patientDemographics = MedicalRecordMapper.BuildPatientDemographics(x, x.CurrentStatus, cdb, null);
                            if(patientDemographics == null) return null;
                            return fnToDomainObject(patientDemographics as T);
                        }
                    })
                    .WhereNotNull()
                    .ToImmutableList();

                // Only reached when the list had entries, so an empty result here means every one
                // of them was dropped.
                if (baseResults.None())
                {
                    return SystemProviderResult.Error<ImmutableList<U>>("Unable to parse a system identifier from matched patients", MessageType.ALTATECDataMapping);
                }

                return SystemProviderResult.Create(baseResults);
            },
            canLogDetailedJson: false,
            cdbIfSpecified: cdbIfSpecifiedInArgs);
        }

        #endregion

        #region Compiler / Misc

        /// <summary>
        /// Reads the practice details, its users and push data in one call. On outcome 2, an
        /// expired-session message is reported as the desk being locked, with logging suspended;
        /// other outcome 2 texts fail as warnings.
        /// </summary>
        public SystemProviderResult<PartnerApiOrganisation> GetOrganisation()
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, id) =>
            {
                altatec.GetOrganisation(id, out var organisationString, out var error, out var outcome);
                return new { outcome, error, organisationString };
            },
            (sessData, item) =>
            {
                var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                var errorMessage = item.error as string ?? string.Empty;
                switch (outcomeStatus)
                {
                    case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                    case 1: return AltatecLogDataHelper.Valid;
                    case 2:
                        if (errorMessage.Contains(_sessionExpiredError))
                        {
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECDeskLocked, errorMessage, null, item, suspendLog: true);
                        }
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                    default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                }
            },
            (cdb, item) =>
            {
                var organisationInfo = _DeserialiseXml<OrganisationInformation>(item.organisationString);
                if (organisationInfo == null)
                {
                    return SystemProviderResult.Error<PartnerApiOrganisation>("Unable to parse organisation information", MessageType.ALTATECDataMapping);
                }
                // Only the first organisation is used. An empty list throws here, and
                // PerformAction's catch turns that into a failed result.
                LocationType organisation = organisationInfo.OrganisationList[0];
                if (organisation == null)
                {
                    return SystemProviderResult.Error<PartnerApiOrganisation>($"Organisation details missing from ALTATEC Web", MessageType.ALTATECDataMapping);
                }
                IdentType locationTypeId = organisation.LocationTypeID;
                if (locationTypeId == null)
                {
                    return SystemProviderResult.Error<PartnerApiOrganisation>($"Organisation details missing Location Type Id", MessageType.ALTATECDataMapping);
                }
                // The location type description is looked up by RefID in LocationTypeList. With no
                // match the description is null, and the push data is still built.
                TypeOfLocationType organisationType = organisationInfo.LocationTypeList.FirstOrDefault(x => x.RefID == locationTypeId.RefID);
                // A missing user list gives no users rather than a failure.
                ImmutableArray<IPrincipalSystemUser> users = organisationInfo.UserList?.Select(_MapUser).ToImmutableArray<IPrincipalSystemUser>() ?? ImmutableArray<IPrincipalSystemUser>.Empty;
                var addressXmlType = organisation.Address;
                var address = addressXmlType != null ? new Address(addressXmlType.HouseNameFlat, addressXmlType.Street, addressXmlType.Town, addressXmlType.County, addressXmlType.PostCode) : Address.Empty;
                var organisationTypeDescription = organisationType?.Description;
                var pushData = new OrganisationPushData(locationTypeId.RefID, locationTypeId.GUID, organisationTypeDescription);

                // The name is normalised by _SantiseOrganisationName before it is stored.
                return SystemProviderResult.Create(new PartnerApiOrganisation(_SantiseOrganisationName(organisation.LocationName), organisation.NationalCode, cdb, address, organisation.Telephone1, users, pushData));
            },
            canLogDetailedJson: true);
        }

        private static string _SantiseOrganisationName(string orgName)
        {
            // Organisation names may be provided all upper or all lower case; those are converted to title case.
            // Names that already have mixed casing are kept as they are.

            if (orgName.IsNullEmptyOrWhiteSpace()) return orgName;
            // Only letters are checked. "NORTH ROAD GP SURGERY" is all upper case, so it is
            // title-cased to "North Road Gp Surgery" and then "Gp" becomes "GP" again; "North Road
            // surgery" has mixed casing and is kept. A name with no letters passes both checks and
            // is title-cased too.
            if (!(orgName.Where(Char.IsLetter).All(Char.IsUpper) || orgName.Where(Char.IsLetter).All(Char.IsLower))) return orgName;

            return orgName.ToTitleCase()?
                    .Replace("Gp", "GP");
        }

        /// <summary>
        /// Reads the logged-in ALTATEC user. On outcome -1 or 2, a "value must be entered for User
        /// Id" message while ALTATEC is detected as running and locked is reported as
        /// running-and-locked, with logging suspended. Outcome 4 means ALTATEC is running but no
        /// one is logged in.
        /// </summary>
        public SystemProviderResult<PartnerApiUser> GetUser()
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, id) =>
            {
                altatec.GetCurrentUser(id, out var userDetails, out var error, out var outcome);
                return new { outcome, error, userDetails };
            },
            (sessData, item) =>
            {
                var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                var errorMessage = item.error as string ?? string.Empty;
                switch (outcomeStatus)
                {
                    case -1: //login failed
                        if (_altatecDetectionHelper.IsAltatecRunningAndLocked() && errorMessage.Contains("A value must be entered for User Id"))
                        {
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECRunningAndLocked, errorMessage, null, item, suspendLog: true);
                        }
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                    case 1: return AltatecLogDataHelper.Valid;
                    case 2: //AltatecWeb or system error 
                        // On outcome 2, an expired session is checked first and reported as the
                        // record not being loaded, before the locked check runs.
                        if (errorMessage.Contains(_sessionExpiredError))
                        {
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, item, suspendLog: true);
                        }
                        if (_altatecDetectionHelper.IsAltatecRunningAndLocked() && errorMessage.Contains("A value must be entered for User Id"))
                        {
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECRunningAndLocked, errorMessage, null, item, suspendLog: true);
                        }
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item); 
                    case 3: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                    case 4: return AltatecLogDataHelper.WithError(MessageType.ALTATECRunningAndNotLoggedIn, errorMessage, null, item, suspendLog: true);
                    default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                }
            },
            (cdb, item) =>
            {
                // The null-conditional covers both unreadable XML and a reply without a Person
                // element; both fail the same way.
                var person = _DeserialiseXml<UserDetails>(item.userDetails)?.Person;
                if (person == null)
                {
                    return SystemProviderResult.Error<PartnerApiUser>("Unable to parse User details", MessageType.ALTATECDataMapping);
                }
                return SystemProviderResult.Create(_MapUser(person));
            },
            canLogDetailedJson: true);
        }

        /// <summary>
        /// The logger, session data and detection helper are all built here from the same
        /// systemCalls. The session starts without an access method, so HasConnection stays false
        /// until a registration sets one.
        /// </summary>
        public ApiWrapper(IPatientAccessSet patientAccessSet, IDrugProvider drugProvider, IReadAppSettings appSettings, IMedicalCodeProvider medicalCodeProvider, ISystemCalls systemCalls, ISystemProviderRegisterSuccessPersistence registerTracker, IAltatecCredentialsProvider altatecCredentialsProvider)
        {
            _singleRaiseLogger = new AltatecSingleRaiseLogger(systemCalls);
            _sessionData = new ALTATECSessionData(_singleRaiseLogger);
            _patientAccessSet = patientAccessSet;
            _drugProvider = drugProvider;
            _appSettings = appSettings;
            _medicalCodeProvider = medicalCodeProvider;
            _systemCalls = systemCalls;
            _registerTracker = registerTracker;
            _altatecCredentialsProvider = altatecCredentialsProvider;
            _altatecDetectionHelper = new AltatecDetectionHelper(systemCalls);
        }

        /// <summary>
        /// True once an access method is set, even before a session id is known.
        /// </summary>
        public bool HasConnection => _sessionData.HasConnection;
        public int? Cdb => _sessionData.Cdb;

        /// <summary>
        /// Returns Ready at once when a connection exists. Otherwise a pre-run check may answer
        /// first, connection details must exist, and an empty registration file is written before
        /// each access method is tried. Outcome 4 maps to Ready. Outcome 1 is accepted only when
        /// ALTATEC shows an empty window, no sign-in or a lock, and it then maps to NotReady, which
        /// the access-method loop treats as not usable.
        /// </summary>
        public SystemProviderResult<RegistrationResult> Register()
        {
            if (HasConnection)
            {
                return _CreateRegistrationReady();
            }

            // A non-null result here ends registration without touching any access method.
            var preRunCheckResult = _altatecDetectionHelper.GetPrincipalSystemShortCutRegistrationResult(_appSettings);
            if (preRunCheckResult != null)
            {
                return preRunCheckResult;
            }

            var altatecConnectionDetails = _altatecCredentialsProvider.GetPartnerConnectionDetails();
            if (altatecConnectionDetails == null)
            {
                return SystemProviderResult.Error<RegistrationResult>("ALTATEC Connection details missing", MessageType.ALTATECConnectionDetailsMissing);
            }

            var loadedCdb = _appSettings.OrganisationAltatecCDB?.ToString();
            // Item2 of the connection details is used as the product id, both for the registration
            // file and for InitializeWithID.
            var productId = altatecConnectionDetails.Value.Item2;
            RegistrationHelper.TryWriteRegistrationFile(_systemCalls, productId, loadedCdb);

            return _TryRegisterOverAllAccessMethods(loadedCdb, () =>
            {
                return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, _) =>
                {
                    // The running state is sampled before initialising, so the outcome-1 branch
                    // can tell whether ALTATEC was already running. The window states are sampled
                    // after the call.
                    var isAltatecRunningPre = _altatecDetectionHelper.IsAltatecRunning();
                    altatec.InitializeWithID(_applicationType, altatecConnectionDetails.Value.Item1, _uci, _volumeGroup, loadedCdb, productId, out var outCdb, out var outcomeHRESULT, out var outcomeEventName, out var patientId, out var error, out var outcome, out var sessionId);
                    var windowState = new
                    {
                        openWithEmptyWindow = _altatecDetectionHelper.IsOpenWithEmptyWindowOnly(),
                        openAndNotSignedIn = _altatecDetectionHelper.IsAltatecRunningAndNotSignedIn(),
                        openAndLocked = _altatecDetectionHelper.IsAltatecRunningAndLocked()
                    };
                    var outcomeStatus = Extensions.TryParseToInt(outcome, -2);
                    return new { outcome, outcomeStatus, sessionId, error, outcomeHRESULT, outcomeEventName, isAltatecRunningPre, windowState, outCdb };
                },
                (sessData, item) =>
                {
                    var windowState = item.windowState;
                    // Any of the three window states makes outcome 1 acceptable; with none of
                    // them, outcome 1 is turned into an error.
                    var isValidCase = windowState.openWithEmptyWindow || windowState.openAndNotSignedIn || windowState.openAndLocked;
                    // This log-data step also stores the session id and CDB, which PerformAction
                    // needs before it will run the mapping step.
                    return _OnRegisterSetSessionAndProcessError(sessData, item.sessionId, item.error, item.outcomeStatus, item.isAltatecRunningPre, isValidCase, item.outCdb);
                },
                (cdb, item) =>
                {
                    // The checks run in order: an empty window takes precedence over not signed
                    // in, which takes precedence over locked.
                    if (item.outcomeStatus == 1)
                    {
                        var windowState = item.windowState;
                        if (windowState.openWithEmptyWindow)
                        {
                            return _CreateRegistrationResultNotReady(MessageType.AltatecLoadingFromLocalCache);
                        }
                        if (windowState.openAndNotSignedIn)
                        {
                            return _CreateRegistrationResultNotReady(MessageType.ALTATECRunningAndNotLoggedIn);
                        }
                        if (windowState.openAndLocked)
                        {
                            return _CreateRegistrationResultNotReady(MessageType.ALTATECRunningAndLocked);
                        }
                    }

                    // Reached for outcome 4, the only valid outcome that maps to Ready.
                    _OnRegisterSuccessLogIfWindowTitleDoesNotMatchCdb(cdb);
                    return _CreateRegistrationReady();
                }, canLogDetailedJson: true);
            });
        }

        /// <summary>
        /// Registers with user-supplied credentials. Unlike Register, it does not return early for
        /// an existing connection, skips the pre-run check and writes no registration file. When
        /// initialisation gives neither an error nor a session id, Logon is called, and its session
        /// id, error and outcome replace those from initialisation.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterWithLogonDetails(string username, string password)
        {
            var altatecConnectionDetails = _altatecCredentialsProvider.GetPartnerConnectionDetails();
            if (altatecConnectionDetails == null)
            {
                return SystemProviderResult.Error<RegistrationResult>("ALTATEC Connection details missing", MessageType.ALTATECConnectionDetailsMissing);
            }

            var loadedCdb = _appSettings.OrganisationAltatecCDB?.ToString();
            return _TryRegisterOverAllAccessMethods(loadedCdb, () =>
            {
                const string helperMethodName = nameof(RegisterWithLogonDetails);

                return _PerformActionLogged(CallerNameHelper.CallerName(helperMethodName), (altatec, _) =>
                {
                    var isAltatecRunningPre = _altatecDetectionHelper.IsAltatecRunning();
                    altatec.InitializeWithID(_applicationType, altatecConnectionDetails.Value.Item1, _uci, _volumeGroup, loadedCdb, altatecConnectionDetails.Value.Item2, out var outCdb, out var _1, out var _2, out var patientId, out var error, out var outcome, out var sessionId);
                    if ((error as string).IsNullOrEmpty() && (sessionId as string).IsNullOrEmpty())
                    {
                        altatec.Logon(patientId as string, username, password, out sessionId, out error, out outcome);
                    }
                    var outcomeStatus = Extensions.TryParseToInt(outcome, -2);
                    return new { outcome, outcomeStatus, error, sessionId, isAltatecRunningPre, outCdb };
                },
                (sessData, item) => _OnRegisterSetSessionAndProcessError(sessData, item.sessionId, item.error, item.outcomeStatus, item.isAltatecRunningPre, true, item.outCdb),
                (cdb, item) => _CreateRegistrationReady(), canLogDetailedJson: true);
            });
        }

        /// <summary>
        /// This function calls try register once per access method until success
        /// </summary>
        private SystemProviderResult<RegistrationResult> _TryRegisterOverAllAccessMethods(string cdb, Func<SystemProviderResult<RegistrationResult>> tryRegister)
        {
            // Holds the latest failure. If every access method fails, the last one's result is
            // returned.
            SystemProviderResult<RegistrationResult> endResult = null;
            foreach (var accessMethodResult in _patientAccessSet.GetPatientAccessMethods())
            {
                if (!accessMethodResult.Success)
                {
                    endResult = accessMethodResult.MapProviderFail<RegistrationResult>();
                    continue;
                }

                var accessMethod = accessMethodResult.Result;
                // The access method must be set before tryRegister runs, because PerformAction
                // refuses to call ALTATEC without one.
                _sessionData.SetPatientAccessData(accessMethod);
                var registerResult = tryRegister();
                // A successful result that is NotReady (ALTATEC is loading, not signed in or locked)
                // still counts as a failure here. The loop moves on and the session is finished.
                if (registerResult.Success && registerResult.Result.CanUseApi)
                {
                    _registerTracker.RegisterSuccess(_altatecProcessName, cdb);
                    return registerResult;
                }
                endResult = registerResult;
                // Clears the access method, session id and CDB, so the next method starts fresh
                // and a failed run leaves HasConnection false.
                _sessionData.FinishSessionData();
            }

            // endResult is still null only when the set yields no access methods at all, and a
            // generic unknown-error result is returned.
            return endResult ?? SystemProviderResult.Error<RegistrationResult>("", MessageType.ALTATECPartnerAPIUnknownError);
        }

        /// <summary>
        /// Stores the session id and CDB from the initialise reply and classifies its outcome. The
        /// CDB is parsed with -1 as the fallback, so after this call the session always has a CDB
        /// value. An out CDB of "abc" is stored as -1, and later calls that pass a real patient CDB
        /// then fail the CDB match. A session id that is not a string is stored as null.
        /// </summary>
        private AltatecLogData _OnRegisterSetSessionAndProcessError(ALTATECSessionData sessData, object sessionId, 
            object error, int outcomeStatus, bool isAltatecRunningPre, bool isCase1Valid, object cdb)
        {
            var eventData = new { sessionId, error, outcomeStatus, isAltatecRunningPre, isCase1Valid };
            sessData.SetSessionIdAndCdb(sessionId as string, cdb.TryParseToInt(-1));

            var errorMessage = error as string ?? string.Empty;
            switch (outcomeStatus)
            {
                // These checks are matched against parts of the message text, and their order
                // matters. The more specific text inside "ALTATEC API Failed..." decides whether
                // logging is suspended.
                case -1:
                    if (errorMessage.Contains("ALTATEC API Failed When Calling Clinical System"))
                    {
                        if (errorMessage.Contains("Object reference not set to an instance of an object"))
                        {
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, eventData, suspendLog: true);
                        }
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, eventData);
                    }
                    if (errorMessage.Contains("A value must be entered for User Id"))
                    {
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, eventData, suspendLog: true);
                    }
                    return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, eventData);
                case 1: //success
                    if (isCase1Valid)
                    {
                        return AltatecLogDataHelper.Valid;
                    }
                    // Outcome 1 in none of the known window states. If ALTATEC was running both
                    // before and after the call, a past successful registration suggests the desk
                    // is locked, and no past success suggests the credentials are wrong.
                    if (isAltatecRunningPre && _altatecDetectionHelper.IsAltatecRunning())
                    {
                        if (_registerTracker.HasEverRegisteredSuccess(_altatecProcessName, sessData.Cdb?.ToString()))
                        {
                            return AltatecLogDataHelper.WithError(MessageType.ALTATECDeskLocked, errorMessage, null, eventData, true);
                        }
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECConnectionInvalidCredentials, errorMessage, null, eventData, true);
                    }
                    return AltatecLogDataHelper.WithError(MessageType.ALTATECRunningAndNotLoggedIn, errorMessage, null, eventData, true);
                // Outcomes 2 and 3 share this handling. An invalid IP address means the record is
                // not loaded; an unmatched supplier id or missing Partner API access rights mean
                // invalid credentials. Only the first two suspend logging.
                case 2: //UCI couldn't be validated
                case 3: //SystemSupplier error
                    if (errorMessage.Contains("Invalid IP Address"))
                    {
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, eventData, suspendLog: true);
                    }
                    if (errorMessage.Contains("Unmatched Supplier Id"))
                    {
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECConnectionInvalidCredentials, errorMessage, null, eventData, suspendLog: true);
                    }
                    if (errorMessage.Contains("access rights to use the PartnerAPI"))
                    {
                        return AltatecLogDataHelper.WithError(MessageType.ALTATECConnectionInvalidCredentials, errorMessage, null, eventData);
                    }
                    return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, eventData);
                // Outcome 4 is valid and, in Register, maps to Ready.
                case 4: return AltatecLogDataHelper.Valid;
                default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPatientRecordNotLoaded, errorMessage, null, eventData);
            }
        }

        /// <summary>
        /// Logs out, and the finally block always clears the session, whether logout succeeded,
        /// failed or was never attempted. The log-data step returns null, which PerformAction
        /// treats as valid. Without a connection, PerformAction returns an error result, and that
        /// result is passed back as is.
        /// </summary>
        public SystemProviderResult<Unit> CloseConnection()
        {
            try
            {
                return _PerformActionLogged(CallerNameHelper.CallerName(), (altatec, _) =>
                {
                    altatec.Logout();
                    return Unit.Instance;
                }, (_, __) => null, (_, __) => SystemProviderResult.Unit) ?? SystemProviderResult.Unit;
            }
            catch (Exception)
            {
                // Catches only exceptions that escape _PerformActionLogged itself, since
                // PerformAction already turns call failures into results.
                return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "Error closing connection", MessageType.ALTATECPartnerAPIUnknownError);
            }
            finally
            {
                _sessionData.FinishSessionData();
            }
        }

        private static SystemProviderResult<RegistrationResult> _CreateRegistrationReady() => SystemProviderResult.Create(RegistrationResult.Ready);
        private static SystemProviderResult<RegistrationResult> _CreateRegistrationResultNotReady(MessageType loadingType) => SystemProviderResult.Create(RegistrationResult.NotReady(loadingType));

        /// <summary>
        /// Maps an ALTATEC person to a PartnerApiUser. The role is null when the person has no
        /// category, and a DBID that is not an integer gives a null id rather than an error.
        /// </summary>
        private static PartnerApiUser _MapUser(PersonType person)
        {
            var pushData = new UserPushData(person.RefID, person.GUID);
            var role = person.Category is null ? null : new UserRole(person.Category.Description, person.Category.DBID?.TryParseInt());
            var displayName = _MapUserDisplayName(person);
            return new PartnerApiUser(person.DBID.TryParseInt(), displayName, person.NationalCode, person.Security1, role, pushData);
        }

        private static string _MapUserDisplayName(PersonType person) => _MapUserDisplayName(person.Title, person.FirstNames, person.LastName);

        /// <summary>
        /// Blank parts are skipped before the rest are joined with single spaces. A title of "Dr"
        /// with blank first names and a last name gives "Dr", one space, then the last name.
        /// </summary>
        private static string _MapUserDisplayName(string title, string firstNames, string lastName) => ImmutableList.Create(title, firstNames, lastName)
                .WhereNot(x => x.IsNullEmptyOrWhiteSpace())
                .ToSeperatedString(" ");
        
        /// <summary>
        /// Only logs: a CDB that differs from those read from ALTATEC window titles does not fail
        /// registration. Nothing is logged when no CDB can be read from the titles, or when any of
        /// them matches.
        /// </summary>
        private void _OnRegisterSuccessLogIfWindowTitleDoesNotMatchCdb(int cdb)
        {
            if (_appSettings.UseMockPrincipalSystem) return;
            var cdbsFromWindowTitle = _altatecDetectionHelper.TryDetectAltatecCdbsFromProcessWindow();
            if (cdbsFromWindowTitle.IsEmpty || cdbsFromWindowTitle.Contains(cdb))
            {
                return;
            }
            Log.Error("ALTATEC Connected with entered cdb '{enteredCdb}' but window title(s) suggest '{windowTitlesCdbs}'", cdb, cdbsFromWindowTitle);
        }

        private void _LogMultipleInstances() => _LogProcessData(false);

        private void _LogProcessData(bool shouldLog)
        {
            if (!shouldLog) return;

            PerformSafe.Action(() =>
            {
                var processesForUser = _systemCalls.GetProcessesForUserDataSet(_altatecProcessName);
                const string wrapper = "<SerializedProcessDataSetBlock>";
                var xml = JSONHelpers.SerializeSimpleIndent(processesForUser);
                Log.Verbose("\n" + wrapper +"\n" + xml + "\n" + wrapper + "\n");
            },
            "Could not serialize ProcessData for multiple instances", LogEventLevel.Error);
        }

        /// <summary>
        /// Wraps each of the three callbacks with _WithVerboseLog before handing them to the
        /// session. The log-data step is always logged in full, which is why some callers pass a
        /// reduced object holding only the outcome and error. canLogDetailedJson controls only the
        /// raw call output and the mapped result.
        /// </summary>
        private SystemProviderResult<T> _PerformActionLogged<TInter, T>(string context, Func<IAltatecInterface, string, TInter> fnALTATECAccess, 
            Func<ALTATECSessionData, TInter, AltatecLogData> fnGetLogData, Func<int, TInter, SystemProviderResult<T>> fnMapResult, bool canLogDetailedJson = true, int? cdbIfSpecified = null)
        {
            return _sessionData.PerformAction(context, cdbIfSpecified, (ipa, a) =>
                    _WithVerboseLog(fnALTATECAccess(ipa, a), context, "ALTATECData", canLogDetailedJson), (data, inter) =>
                    _WithVerboseLog(fnGetLogData(data, inter), context, "ErrorData", true), (cdb, inter) =>
                        _WithVerboseLog(fnMapResult(cdb, inter), context, "ResultData", canLogDetailedJson));
        }

        /// <summary>
        /// Returns data unchanged so it can wrap an expression. Serialisation happens only when
        /// verbose logging is on, and redacted entries still record the context names.
        /// </summary>
        private T _WithVerboseLog<T>(T data, string contextOuter, string contextInner, bool canLogDetailedJson)
        {
            if (_appSettings.LogVerbose)
            {
                var json = canLogDetailedJson ? JSONHelpers.SerializeSimpleIndent(data) : "<redacted>";  
                Log.Verbose("Altatec action info:\n{contextOuter} {contextInner}\n{json}", contextOuter, contextInner, json);
            }
            return data;
        }

        private static T _DeserialiseXml<T>(object xmlString) where T : class
        {
            // Anything that is not a string is passed as null, and it is parsed under the
            // "ALTATECPartnerAPI" namespace.
            return XMLHelpers.GetClassFromString<T>(xmlString as string, "ALTATECPartnerAPI");
        }

        #endregion

        #region IApiWrapperAvailability

        /// <summary>
        /// Lists one patient's appointments between two dates, which are sent as UK date text. A
        /// reply without appointments gives an empty list.
        /// </summary>
        public SystemProviderResult<ImmutableList<ALTATECAppointmentSlot>> GetPatientAppointments(AltatecId patientId, DateTime startDate, DateTime endDate)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    patientAccess.GetPatientAppointments(id, patientId.SystemId.ToString(), startDate.ToUKDate(), endDate.ToUKDate(),
                        out var patientAppointments, out var error, out var outcome);
                    return new { outcome, error, patientAppointments };
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        case 3: return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) =>
                {
                    var patientAppointmentList = _DeserialiseXml<PatientAppointmentList>(item.patientAppointments);
                    // An unreadable reply fails with Warning state here, whereas the other
                    // appointment calls use Error.
                    if (patientAppointmentList == null)
                    {
                        return SystemProviderResult.Fail<ImmutableList<ALTATECAppointmentSlot>>(SystemProviderStateType.Warning, "failed to parse Patient Appointment", MessageType.ALTATECDataMapping);
                    }
                    if (patientAppointmentList.Appointment == null)
                    {
                        return SystemProviderResult.Create(ImmutableList<ALTATECAppointmentSlot>.Empty);
                    }
                    return SystemProviderResult.Create(patientAppointmentList.Appointment.Select(x =>
                    {
                        //Date = x.Date is the date of the slot
                        //EstimatedEndTime is always in the same day as the slot... so just calculate each time exactly from start and duration
                        var startDateTime = (x.Date + " " + x.StartTime).TryParseDateTime("dd/MM/yyyy HH:mm");
                        var duration = x.Duration.TryParseInt();

                        if (!startDateTime.HasValue || !duration.HasValue)
                        {
                            return null;
                        }
                        var durationTimeSpan = TimeSpan.FromMinutes(duration.Value);

                        // Null holders are dropped, and a missing holder list gives an empty one.
                        var holders = x.HolderList?.WhereNotNull().ToImmutableList(_CreateAppointmentHolder) ?? ImmutableList<AppointmentHolder>.Empty;
                        SlotStatus status = _ToSlotStatus(x.Status);
                        return new ALTATECAppointmentSlot(patientId, x.SlotID, status, startDateTime.Value, durationTimeSpan, x.SiteID, x.Reason, x.SessionDBID, x.SessionName, x.Notes, holders);
                    }).FilterNotNullImmutableList());
                },
                canLogDetailedJson: false,
                cdbIfSpecified: patientId.Cdb);
        }

        /// <summary>
        /// The total days between the dates must be under 90: 89.5 days is allowed, and exactly 90
        /// is refused before any ALTATEC call. The range is returned together with the slot types
        /// as given.
        /// </summary>
        public SystemProviderResult<ALTATECAppointmentConfiguration> GetAppointmentConfiguration(DateTime startDate, DateTime endDate)
        {
            var daysBetweenDates = (endDate - startDate).TotalDays;
            if (daysBetweenDates >= 90)
            {
                return SystemProviderResult.Error<ALTATECAppointmentConfiguration>("Too long date range", MessageType.ALTATECDataMapping);
            }

            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    patientAccess.GetAppointmentConfiguration(id, startDate.ToUKDate(), endDate.ToUKDate(), out var appointmentConfigurationString, out var error, out var outcome);
                    return new { outcome, error, appointmentConfigurationString };
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        case 3: return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) =>
                {
                    var configuration = _DeserialiseXml<AppointmentConfiguration>(item.appointmentConfigurationString);
                    if (configuration == null)
                    {
                        return SystemProviderResult.Error<ALTATECAppointmentConfiguration>("Unable to parse appointment configuration", MessageType.ALTATECDataMapping);
                    }

                    var slotTypeList = configuration.SlotTypeList?.ToImmutableList(x =>
                    {
                        // Bookable counts only when it parses to true; missing or unreadable text
                        // gives false.
                        return new SlotType(x.ID, x.Display, x.Description, x.Bookable.TryParseBool() == true);
                    }) ?? ImmutableList<SlotType>.Empty;
                    
                    return SystemProviderResult.Create(new ALTATECAppointmentConfiguration(startDate, endDate, slotTypeList));
                }, canLogDetailedJson: false);
        }

        /// <summary>
        /// Lists the appointment sessions for a slot type across an inclusive date range. Both
        /// dates are sent as UK date text.
        /// </summary>
        public SystemProviderResult<ImmutableList<AppointmentSession>> GetAppointmentSessions(string slotTypeId, DateTime startDateInclusive, DateTime endDateInclusive)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    patientAccess.GetAppointmentSessions(id, 0, slotTypeId, startDateInclusive.ToUKDate(), endDateInclusive.ToUKDate(), 
                        out var appointmentSessionsString, out var error, out var outcome); 
                    return new { outcome, error, appointmentSessionsString };
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        case 3: return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) =>
                {
                    var appointmentSessions = _DeserialiseXml<AppointmentSessionList>(item.appointmentSessionsString);
                    if (appointmentSessions == null)
                    {
                        return SystemProviderResult.Error<ImmutableList<AppointmentSession>>("Unable to parse appointment sessions", MessageType.ALTATECDataMapping);
                    }
                    if (appointmentSessions.AppointmentSession == null)
                    {
                        return SystemProviderResult.Create(ImmutableList<AppointmentSession>.Empty);
                    }
                    var appointmentSessionList = appointmentSessions.AppointmentSession.ToImmutableList(x =>
                    {
                        // Times are split on ':' and only the hour and minute are used; "08:30"
                        // gives 8 hours 30 minutes. A missing or unreadable part counts as 0. An
                        // unreadable date gives DateTime.MinValue for the start and
                        // DateTime.MaxValue for the end.
                        var parsedDate = x.Date.TryParseUKDate();
                        var startTimeArray = x.StartTime.Split(':');
                        var endTimeArray = x.EndTime.Split(':');
                        var startHourString = startTimeArray.ElementAtOrDefault(0);
                        var startMinuteString = startTimeArray.ElementAtOrDefault(1);
                        var endHourString = endTimeArray.ElementAtOrDefault(0);
                        var endMinuteString = endTimeArray.ElementAtOrDefault(1);

                        int? startHour = startHourString?.TryParseInt();
                        int? startMinute = startMinuteString?.TryParseInt();
                        int? endHour = endHourString?.TryParseInt();
                        int? endMinute = endMinuteString?.TryParseInt();

                        DateTime startDateTime = parsedDate?.AddHours(startHour.GetValueOrDefault()).AddMinutes(startMinute.GetValueOrDefault()) ?? DateTime.MinValue;
                        DateTime endDateTime = parsedDate?.AddHours(endHour.GetValueOrDefault()).AddMinutes(endMinute.GetValueOrDefault()) ?? DateTime.MaxValue;
                        var site = x.Site == null ? null : new OrganisationSite(x.Site.DBID, x.Site.Name);
                        // Holders and slot types use empty arrays when ALTATEC sends no list.
                        var holders = x.HolderList == null ? ImmutableArray<AppointmentHolder>.Empty : x.HolderList.ToImmutableArray(_CreateAppointmentHolder);
                        var slotTypes = x.SlotTypeList == null ? ImmutableArray<SessionSlotType>.Empty : x.SlotTypeList.ToImmutableArray(slotsStruct => new SessionSlotType(slotsStruct.TypeID, slotsStruct.Description, slotsStruct.Total, slotsStruct.Blocked, slotsStruct.Embargoed, slotsStruct.Booked));
                        return new AppointmentSession(x.DBID, x.Name, startDateTime, endDateTime, site, holders, slotTypes);
                    });

                    // Only logs. Sessions whose end is before their start, such as 22:00 to 06:00
                    // on the same date, are returned unchanged.
                    _DetectOvernightSessions(appointmentSessionList);

                    return SystemProviderResult.Create(appointmentSessionList);
                }, canLogDetailedJson: false);
        }

        private static void _DetectOvernightSessions(IEnumerable<AppointmentSession> sessions)
        {
            // Each overnight session is reduced to its name, id, start and end for the log, and
            // nothing is logged when there are none.
            var overnightSessions = sessions.Where(x => x.End < x.Start)
                .ToArray(x => new { x.Name, x.Id, x.Start, x.End });
            if (overnightSessions.Any())
            {
                Log.ForContext("sessionsWithEndBeforeStart", overnightSessions, true)
                    .Information("Detected {count} sessions with end time before start time", overnightSessions.Length);
            }
        }


        /// <summary>
        /// The caller supplies the session date because slot times come back without one; each
        /// slot's start is that date plus the slot's hour and minute.
        /// </summary>
        public SystemProviderResult<ImmutableList<ALTATECSlot>> GetSlotsForSession(int appointmentSessionId, DateTime dateOfSession)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    patientAccess.GetSlotsForSession(id, appointmentSessionId, out var slotsForSessionString, out var error, out var outcome);
                    return new { outcome, error, slotsForSessionString };
                },
                (sessData, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        case 3: return AltatecLogDataHelper.Valid; //No Appointment Network Enabled
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) =>
                {
                    var slotList = _DeserialiseXml<SlotList>(item.slotsForSessionString);
                    if (slotList == null)
                    {
                        // ALTATEC's error text is added to this message, unlike the other parse
                        // failures in this class.
                        return SystemProviderResult.Error<ImmutableList<ALTATECSlot>>($"Unable to parse slots for session. {item.error}", MessageType.ALTATECDataMapping);
                    }
                    if (slotList.Slot == null)
                    {
                        return SystemProviderResult.Create(ImmutableList<ALTATECSlot>.Empty);
                    }
                    return SystemProviderResult.Create(slotList.Slot.ToImmutableList(x =>
                    {
                        var startHourString = x.StartTime.Split(':').ElementAtOrDefault(0);
                        var startMinuteString = x.StartTime.Split(':').ElementAtOrDefault(1);

                        int? startHour = startHourString?.TryParseInt();
                        int? startMinute = startMinuteString?.TryParseInt();

                        // SlotLength is taken as minutes, so a length of 10 gives a ten-minute
                        // duration.
                        var duration = TimeSpan.FromMinutes(x.SlotLength);

                        //The altatec API call doesn't return the year or month, so using day for flagging
                        var altatecDateTime = dateOfSession.Date;
                        var startDateTime = altatecDateTime.AddHours(startHour.GetValueOrDefault()).AddMinutes(startMinute.GetValueOrDefault());

                        var patientIdentityData = _CreateIdentity(x.PatientList?.Patient, cdb);
                        var status = _ToSlotStatus(x.Status);
                        // A slot counts as booked when it lists a patient or its status is Booked,
                        // so an Arrived slot with a patient is also booked.
                        bool booked = patientIdentityData != null 
                            || status == SlotStatus.Booked;
                        return new ALTATECSlot(x.DBID, x.Type.TypeID, x.Type.Description, startDateTime, duration, booked, x.Reason, x.Notes, status, patientIdentityData);
                    }));
                }, canLogDetailedJson: false);
        }

        /// <summary>
        /// Builds the slot's patient identity under the session CDB, with no extra identifiers and
        /// an empty fourth name part. No patient gives null.
        /// </summary>
        private PatientIdentityData _CreateIdentity(SlotListSlotPatientListPatient patient, int cdb)
        {
            if (patient is null) return null;
            return new PatientIdentityData(new PatientIdentity(new AltatecId(cdb, patient.DBID), Array.Empty<IPatientIdentifer>()), NameData.CreateFromPrincipalSystem(patient.Title, patient.FirstNames, patient.Surname, string.Empty));
        }

        /// <summary>
        /// Several ALTATEC texts map to one status. For example, "Quiet Send In" maps to SendIn and
        /// "Walked Out" maps to Left. Text that is not recognised gives Unknown and a warning from
        /// the single-raise logger.
        /// </summary>
        private SlotStatus _ToSlotStatus(string slotStatus)
        {
            switch (slotStatus)
            {
                case "DNA": return SlotStatus.DNA;
                case "Slot Available": return SlotStatus.SlotAvailable;
                case "Booked": return SlotStatus.Booked;
                case "Arrived": return SlotStatus.Arrived;
                case "Send In": return SlotStatus.SentIn;
                case "Quiet Send In": return SlotStatus.SentIn;
                case "Left": return SlotStatus.Left;
                case "Walked Out": return SlotStatus.Left;
                case "Start Call": return SlotStatus.TelephoneStart;
                case "Telephone - Complete": return SlotStatus.TelephoneComplete;
                case "Telephone - Not In": return SlotStatus.TelephoneComplete;
                case "Embargoed": return SlotStatus.Embargoed;
                case "Blocked": return SlotStatus.Blocked;
                case "Visited": return SlotStatus.Visited;
                case "Video - Complete": return SlotStatus.VideoComplete;
                case "Video - Start Call": return SlotStatus.VideoStartCall;
                case "Visited - Not In": return SlotStatus.VisitedNotIn;
                case "Video - No Answer": return SlotStatus.VideoNoAnswer;
                case "Cannot Be Seen": return SlotStatus.CannotBeSeen;
                case "Written - Complete": return SlotStatus.WrittenComplete;
                case "Written NotComplete": return SlotStatus.WrittenNotComplete;
                // The doubled braces are literal in the interpolated string, so the template
                // becomes "ALTATEC Slots Could not parse slot status: {status}". The first
                // argument carries the full text, including the status.
                default:
                    const string errorMessage = "Could not parse slot status: ";
                    _singleRaiseLogger.LogWarning(errorMessage + slotStatus, $"ALTATEC Slots {errorMessage}{{status}}", slotStatus); 
                    return SlotStatus.Unknown;
            }
        }

        /// <summary>
        /// Changes a slot's type and adds a note. No CDB check is made because no patient is
        /// involved, and success carries only Unit.
        /// </summary>
        public SystemProviderResult<Unit> SetSlotType(int slotId, string newType, string note)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    patientAccess.SetSlotType(id, slotId, newType, note, out var error, out var outcome);
                    return new { outcome, error };
                },
                (altatec, item) =>
                {
                    var outcomeStatus = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcomeStatus)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
            (cdb, item) => SystemProviderResult.Unit,
            canLogDetailedJson: false);
        }

        /// <summary>
        /// Books a slot for a patient after making sure the system short date format is right. If
        /// the format cannot be fixed, the method returns a Valid-state result with the date-format
        /// message type. A reply saying the slot is already booked is treated as a result, not an
        /// error.
        /// </summary>
        public SystemProviderResult<ALTATECBookedSlot> BookAppointment(string currentUser,int slotId, AltatecId patientIdentifier, string reason, string bookingNote)
        {
            // The format is updated only when the check fails; the && skips the update attempt
            // when the format is already right.
            if (!AltatecDateTimeExtensions.IsCorrectAltatecFormat(_systemCalls) && !AltatecDateTimeExtensions.TryUpdateShortDateToAltatecFormat(_systemCalls))
            {
                // Due to underlying Bookings API with Altatec, Adding any appointment always gets the relative date from system date format metadata
                // To avoid appointments booked in the wrong relative date, we disable booking until we resolve the formatting issue
                // Altatec error that would appear if we tried to book an appointment
                var altatecWrongDateFormat = "Your system short date needs to be UK format - dd/MM/YYYY";
                return SystemProviderResult.Fail<ALTATECBookedSlot>(SystemProviderStateType.Valid, altatecWrongDateFormat, MessageType.ALTATECPartnerAPIInvalidDateFormat);
            }

            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    // A null booking note is sent as empty text.
                    patientAccess.BookAppointment(id, slotId, patientIdentifier.SystemId.ToString(), reason, currentUser, (bookingNote ?? string.Empty), out var appointment, out var error, out var outcome);
                    // Note in case we try to book with the same patient already booked in the slot, we'd get this specific error, otherwise we get the one in the second string collection
                    // If we want to refactor this update this, but essentially is just slot already booked has priority over a formatting issue
                    var alreadyBookedCallInitialErrors = new[] { "Patient already booked in slot", "Slot already booked" };
                    // Exact matches only. "Patient already booked in slot" sets both flags, "Slot
                    // already booked" sets only slotAlreadyBooked, and any other text sets
                    // neither.
                    var slotAlreadyBooked = alreadyBookedCallInitialErrors.Contains(error as string);
                    var slotBookedBySamePatient = alreadyBookedCallInitialErrors[0].Equals(error as string);
                    return new { slot = appointment, error, outcome, slotAlreadyBooked, slotBookedBySamePatient };
                },
                (altatec, item) =>
                {
                    var outcome = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcome)
                    {
                        case -1:
                            {
                                // A slot that is already booked is treated as success, not as an
                                // ALTATEC error.
                                if (item.slotAlreadyBooked) return AltatecLogDataHelper.Valid;
                                return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                            }
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
                (cdb, item) =>
                {
                    // Already-booked replies return the requested slot id and whether this patient
                    // holds it, without parsing the appointment XML.
                    if (item.slotAlreadyBooked)
                    {
                        return SystemProviderResult.Create(new ALTATECBookedSlot(item.slotBookedBySamePatient, slotId));
                    }

                    var appointment = _DeserialiseXml<BookedAppointment>(item.slot);
                    if (appointment?.AppointmentInformation == null)
                    {
                        return SystemProviderResult.Fail<ALTATECBookedSlot>(SystemProviderStateType.Error, "Booked Appointment Result Invalid", MessageType.ALTATECDataMapping);
                    }
                    // A fresh booking always belongs to this patient, and the slot id is taken
                    // from the ALTATEC reply.
                    return SystemProviderResult.Create(new ALTATECBookedSlot(slotBookedBySamePatient: true, appointment.AppointmentInformation.SlotId));
                },
                canLogDetailedJson: false,
                cdbIfSpecified: patientIdentifier.Cdb);
        }

        /// <summary>
        /// Cancels the patient's booking in a slot. The patient's CDB must match the session, and
        /// success carries only Unit.
        /// </summary>
        public SystemProviderResult<Unit> CancelAppointment(int slotId, AltatecId patientIdentifier)
        {
            return _PerformActionLogged(CallerNameHelper.CallerName(), (patientAccess, id) =>
                {
                    patientAccess.CancelAppointment(id, slotId, patientIdentifier.SystemId.ToString(), out var error, out var outcome);
                    return new { outcome, error };
                },
                (altatec, item) =>
                {
                    var outcome = Extensions.TryParseToInt(item.outcome, -2);
                    var errorMessage = item.error as string ?? string.Empty;
                    switch (outcome)
                    {
                        case -1: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIError, errorMessage, null, item);
                        case 1: return AltatecLogDataHelper.Valid;
                        case 2: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIWarning, errorMessage, null, item);
                        default: return AltatecLogDataHelper.WithError(MessageType.ALTATECPartnerAPIUnknownError, errorMessage, null, item);
                    }
                },
            (cdb, item) => SystemProviderResult.Create(Unit.Instance),
            canLogDetailedJson: false,
            cdbIfSpecified: patientIdentifier.Cdb);
        }

        private AppointmentHolder _CreateAppointmentHolder(HolderStruct holder)
        {
            var name = _MapHolderName(holder);
            return new AppointmentHolder(holder.DBID, holder.RefID, name);
        }

        /// <summary>
        /// LastName is preferred, and Surname is used only when LastName is null.
        /// </summary>
        private string _MapHolderName(HolderStruct holder) => _MapUserDisplayName(holder.Title, holder.FirstNames, holder.LastName ?? holder.Surname);

        /// <summary>
        /// Builds the AltatecLogData that PerformAction checks. Only the Valid state lets mapping
        /// run; warning and error states make the call fail, with the message type as its text.
        /// </summary>
        private class AltatecLogDataHelper
        {
            public static AltatecLogData WithWarning<T>(MessageType messageType, string altatecErrorMessage, AltatecId patientId, T altatecApiData, bool suspendLog = false)
                => new AltatecLogData<T>(altatecErrorMessage, patientId, SystemProviderStateType.Warning, messageType, suspendLog, altatecApiData);

            public static AltatecLogData WithError<T>(MessageType messageType, string altatecErrorMessage, AltatecId patientId, T altatecApiData, bool suspendLog = false)
                => new AltatecLogData<T>(altatecErrorMessage, patientId, SystemProviderStateType.Error, messageType, suspendLog, altatecApiData);

            /// <summary>
            /// A single shared instance with no message, no patient and logging suspended. Its
            /// MessageType is the enum default, and it does not matter because the state is Valid.
            /// </summary>
            public static AltatecLogData Valid { get; } = new AltatecLogData<Unit>(string.Empty, null, SystemProviderStateType.Valid, default(MessageType), true, null);

        }

        /// <summary>
        /// Owns the connection state and runs each ALTATEC call in a fixed order: connection check,
        /// CDB check, call, log data, CDB presence check, then either mapping or failure.
        /// </summary>
        private class ALTATECSessionData
        {
            private readonly AltatecSingleRaiseLogger _singleRaiseLogger;
            /// <summary>
            /// Null means there is no connection. Registration sets it, and FinishSessionData
            /// clears it.
            /// </summary>
            private PatientAccessData _altatecAccess;
            private string _sessionId;
            /// <summary>
            /// Null until registration stores a value; PerformAction refuses to map results while
            /// it is null.
            /// </summary>
            private int? _cdb;

            public ALTATECSessionData(AltatecSingleRaiseLogger singleRaiseLogger)
            {
                _singleRaiseLogger = singleRaiseLogger;
                _sessionId = String.Empty;
            }

            public bool HasConnection => _altatecAccess?.PatientAccess != null;
            public int? Cdb => _cdb;

            public SystemProviderResult<T> PerformAction<TInter, T>(string context, int? cdbIfSpecified, 
                Func<IAltatecInterface, string, TInter> fnALTATECAccess, Func<ALTATECSessionData, TInter, AltatecLogData> fnGetLogData, Func<int, TInter, SystemProviderResult<T>> fnMapResult)
            {
                try
                {
                    // Checked first, so no ALTATEC call is attempted without an access method. The
                    // session id may still be empty here.
                    if (!HasConnection)
                    {
                        return SystemProviderResult.Error<T>("No ALTATEC Web connection", MessageType.ALTATECPatientRecordNotLoaded);
                    }

                    // A call for a patient of another organisation is refused without calling
                    // ALTATEC, and a null cdbIfSpecified skips this check. While _cdb is null, any
                    // specified CDB fails here.
                    if (cdbIfSpecified.HasValue && cdbIfSpecified.Value != _cdb)
                    {
                        return SystemProviderResult.Error<T>("Organisation CDB is incorrect", MessageType.ALTATECPatientRecordNotLoaded);
                    }
                    var intermediateD = fnALTATECAccess(_altatecAccess?.PatientAccess, _sessionId);
                    // Log data is worked out before the CDB check below on purpose. During
                    // registration this callback is what stores the session id and CDB, so
                    // reversing the order would fail every registration with "No ALTATEC Web
                    // organisation Id".
                    var logData = fnGetLogData(this, intermediateD);
                    // Every call reaches this point only after the ALTATEC call has run. A missing
                    // CDB therefore turns even a successful outcome into an error, and the mapping
                    // step never sees a null CDB.
                    if (!_cdb.HasValue)
                    {
                        return SystemProviderResult.Error<T>("No ALTATEC Web organisation Id returned by Partner API", MessageType.ALTATECPatientRecordNotLoaded);
                    }

                    var cdb = _cdb.Value;
                    // A null log result counts as valid; CloseConnection relies on this.
                    if (logData == null || logData.State == SystemProviderStateType.Valid)
                    {
                        return fnMapResult(cdb, intermediateD);
                    }
                    else
                    {
                        _singleRaiseLogger.LogFromAltatecError(logData, context, _altatecAccess?.AccessDataContext);
                        // The result's message is the message type's name, such as
                        // "ALTATECPartnerAPIWarning". ALTATEC's own text goes only to the logger.
                        return SystemProviderResult.Fail<T>(logData.State, logData.MessageType.ToString(), logData.MessageType);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the ALTATEC call or from either callback become a failed result
                    // here and are not rethrown to the caller.
                    return _singleRaiseLogger.LogAltatecException<T>(e, context, _altatecAccess?.AccessDataContext);
                }
            }

            public void SetPatientAccessData(PatientAccessData patientAccessData)
            {
                _altatecAccess = patientAccessData;
            }

            /// <summary>
            /// Called from the registration log-data step. It stores a null session id if the reply
            /// had none.
            /// </summary>
            public void SetSessionIdAndCdb(string sessionId, int cdb)
            {
                _sessionId = sessionId;
                _cdb = cdb;
            }

            /// <summary>
            /// Kills the access method's thread inside PerformSafe, then clears all three values.
            /// </summary>
            public void FinishSessionData()
            {
                PerformSafe.Action(() => { _altatecAccess?.KillThread(); }, "Altatec kill thread failed", LogEventLevel.Error);

                _altatecAccess = null;
                _sessionId = String.Empty;
                _cdb = null;
            }
        }

        #endregion


        /// <summary>
        /// Keeps the CDB that was current when the XML was fetched, so GetMedicalRecord parses
        /// under that CDB.
        /// </summary>
        private class RawAltatecRecord: RawMedicalRecord
        {
            public int Cdb { get; }

            public RawAltatecRecord(string xml, PrincipalSystemType systemType, int cdb) : base(xml, systemType)
            {
                Cdb = cdb;
            }
        }

        private static class RegistrationHelper
        {
            /// <summary>
            /// Makes sure an empty file exists in a folder under common application data named by a
            /// hash of the product id. The file name joins hashes of the product id, the CDB and
            /// the machine name. It does nothing when any input is missing or the file already
            /// exists, and its exceptions are caught here rather than passed to the caller.
            /// </summary>
            public static void TryWriteRegistrationFile(ISystemCalls systemCalls, string productId, string cdb)
            {
                if (systemCalls == null || productId.IsNullOrEmpty() || cdb.IsNullOrEmpty())
                {
                    return;
                }

                try
                {
                    var key = productId;
                    var salt = productId;

                    var appsFolder = systemCalls.CommonApplicationDataFolder + "\\PatientApi\\" + HashingHelpers.DoubleHash(key, salt);

                    var registerFilePathFileName = HashingHelpers.SingleHash(key) + HashingHelpers.SingleHash(cdb) +
                                                   HashingHelpers.SingleHash(systemCalls.MachineName) + ".dat";

                    systemCalls.DirectoryCreateDirectorySafe(appsFolder);

                    var registerFullFilePath = systemCalls.PathCombine(appsFolder, registerFilePathFileName);
                    if (systemCalls.FileExists(registerFullFilePath))
                    {
                        return;
                    }
                    
                    systemCalls.FileWriteAllText(registerFullFilePath, String.Empty);
                }
                catch (System.IO.IOException ex) when (ex.Message.Contains("because it is being used by another process."))
                {
                    // Expected when another process holds the file, so not logged
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to write altatec registration file");
                }
            }

        }
    }
}
