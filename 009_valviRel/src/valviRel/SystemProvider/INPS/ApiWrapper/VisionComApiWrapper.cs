/*
 * Wraps a remote clinical system's COM service behind typed operations, each returning a
 * SystemProviderResult. Every public operation passes a lambda to _PerformActionLogged, which
 * hands it to the shared session object together with a log-data builder and a result mapper, and
 * can write each stage to the verbose log. Requests are built as generated XML classes, serialised
 * to strings and sent through InvokeService under a service name and the fixed version "1.0". The
 * reply string is parsed as a visionResponse, whose payload sits between serviceContent tags, or
 * otherwise as a visionFault whose text becomes the error. Register creates the connection if
 * needed and logs in, and CloseConnection logs out and always ends the session. The patient
 * operations resolve a per-practice identifier from PatientIdentity, then read demographics and
 * consent codes or write consultation items.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.SystemProvider.INPS.Classes;

using Valvirel.Library.Extensions;

using Serilog;

using regexLib = Valvirel.Library.Extensions.RegexHelpers;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    /// <summary>
    /// Each instance owns one VisionSessionData, created in the constructor, so every operation on
    /// the same instance shares its connection and login state.
    /// </summary>
    public class VisionComApiWrapper : IVisionComApiWrapper
    {
        /// <summary>
        /// Sent as the version argument on every InvokeService call in this class.
        /// </summary>
        private const string _serviceVersion = "1.0";
        /// <summary>
        /// One shared, static entry used by operations that record no error detail for their
        /// session action. It holds an empty message and the Valid state.
        /// </summary>
        private static readonly VisionLogData _emptyLogData = new VisionLogData("", SystemProviderStateType.Valid);
        /// <summary>
        /// Read code filed when a consultation item carries text but no usable code. The Read-code
        /// builder uses it when no Read code is found but text or a SNOMED term exists, and the
        /// SNOMED builder uses it when only free text exists.
        /// </summary>
        private const string _genericReadCodeForNotesSummaryOnComputer = "9344";

        private readonly IVisionAccessFactory _patientAccessFactory;
        private readonly IReadAppSettings _appSettings;
        private readonly IVisionApiCodesProvider _apiCodesProvider;
        private readonly IVisionLogger _logger;
        private readonly VisionSessionData _sessionData;

        public VisionComApiWrapper(IVisionAccessFactory patientAccessFactory, 
                                   IReadAppSettings appSettings,
                               IVisionApiCodesProvider apiCodesProvider,
                               IVisionLogger logger)
        {
            _patientAccessFactory = patientAccessFactory;
            _appSettings = appSettings;
            _apiCodesProvider = apiCodesProvider;
            _logger = logger;
            // The session data receives the same logger and holds the connection that
            // _PerformActionLogged runs every action against.
            _sessionData = new VisionSessionData(logger);
        }

        public SystemProviderResult<RegistrationData> Register()
        {
            // A new access object is created only when the session has no connection, so a
            // repeated Register keeps the existing connection and only runs the login again.
            if (!_sessionData.HasConnection)
            {
                var macroSessionResult = this._patientAccessFactory.Create();
                if (!macroSessionResult.Success)
                {
                    // A factory failure returns before any session action runs, and the session
                    // data is left untouched.
                    return SystemProviderResult.Error<RegistrationData>(macroSessionResult.Error, MessageType.diagnostic);
                }

                _sessionData.SetPatientAccessData(macroSessionResult.Result);
            }

            // reportData is true here, so the raw login outcome and the mapped result are both
            // written to the verbose log when that setting is on.
            var result = this._PerformActionLogged(
                CallerNameHelper.CallerName(),
                (IVisionComWrapper visionAccess) => 
                {
                    // The advertised services are read first, and login is only attempted when an
                    // entry named "Session.Login" is present. A null or unparseable properties
                    // reply also ends in "Service not available".
                    var serviceProperties = XMLHelpers.GetClassFromString<GetServicePropertiesResponse>(visionAccess.GetServiceProperties(), "Vision");
                    var loginService = serviceProperties?.service?.FirstOrDefault(x => x.name == "Session.Login");

                    if (loginService == null)
                    {
                        return SystemProviderResult.Error<RegistrationData>("Service not available", MessageType.diagnostic);
                    }

                    // A null tuple means the codes could not be obtained, and that is reported as
                    // an error, not as a diagnostic.
                    var apiCodeDetails = _apiCodesProvider.GetVisionApiCodes();
                    if (apiCodeDetails == null)
                    {
                        return SystemProviderResult.Error<RegistrationData>("Vision: failed to retrieve api keys", MessageType.error);
                    }

                    var (cipherSupplierCode, cipherSystemCode) = apiCodeDetails.Value;

                    // The login request carries fixed system and supplier names plus the two codes
                    // from the provider.
                    var loginServiceXml = XMLHelpers.GetStringFromClass(_GetLoginRequest(cipherSupplierCode, cipherSystemCode));
                    var xmlLoginResponse = visionAccess.InvokeService(ServiceName.Login, _serviceVersion, loginServiceXml);

                    // _GetServiceContent returns null unless the reply starts with
                    // "<visionResponse>", so a fault reply drops to the else branch and its text
                    // is used.
                    var loginResponse = _GetServiceContent<Classes.loginResponse>(xmlLoginResponse);
                    if (loginResponse?.organization != null && loginResponse?.user != null)
                    {
                        var organisation = new VisionOrganisation(loginResponse.organization.organisationName,
                                                                  loginResponse.organization.organisationOcsCode);

                        // A role is attached only when urpName is present. sdsId and urp are both
                        // parsed with TryParseInt.
                        var user = new VisionUser(loginResponse.user.sdsId.TryParseInt(), loginResponse.user.fullname,
                                                  loginResponse.user.urpName != null ? new UserRole(loginResponse.user.urpName, loginResponse.user.urp.TryParseInt()) : null);

                        return SystemProviderResult.Create(new RegistrationData(organisation, user));
                    }
                    else
                    {
                        // The fault text can itself be null when the reply parses as neither
                        // response nor fault, so the error message may be empty.
                        return SystemProviderResult.Error<RegistrationData>(_GetVisionFault(xmlLoginResponse)?.error?.text, MessageType.diagnostic);
                    }
                },
                (sessData, item) =>
                {
                    // Registration records no error detail; the empty shared log data is returned
                    // whatever the outcome.
                    return _emptyLogData;
                },
                (sessData, item) =>
                {
                    return item;
                }, 
                true);

            // Any failed result, whether from the service checks or from the session action, ends
            // the session data before the result is returned.
            if (!result.Success)
            {
                _sessionData.FinishSessionData();
            }

            return result;
        }

        /// <summary>
        /// Built only from the login reply: name and national code are set, PhoneNumber stays null,
        /// Address is empty, there are no users, and HasLocalSystemConnection is always true.
        /// </summary>
        private class VisionOrganisation : IPrincipalSystemOrganisation
        {
            public PrincipalSystemConnectionType ConnectionType => PrincipalSystemConnectionType.Vision;

            public string Name { get; }

            public string NationalCode { get; }

            public string PhoneNumber { get; }

            public Address Address { get; } = Address.Empty;

            public ImmutableArray<IPrincipalSystemUser> Users { get; } = ImmutableArray<IPrincipalSystemUser>.Empty;

            public bool HasLocalSystemConnection { get; } = true;

            public VisionOrganisation(string name, string nationalCode)
            {
                Name = name;
                NationalCode = nationalCode;
            }
        }

        /// <summary>
        /// Carries the numeric id, full name and optional role from the login reply. UniqueId is
        /// always null.
        /// </summary>
        private class VisionUser : IPrincipalSystemUser
        {
            public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.Vision;

            public int? Id { get; }

            public string DisplayName { get; }

            public string UniqueId { get; }

            public UserRole Role { get; }

            public VisionUser(int? id, string fullname, UserRole role)
            {
                Id = id;
                DisplayName = fullname;
                UniqueId = null;
                Role = role;
            }
        }

        /// <summary>
        /// Sends Logout and ignores its reply. The log-data function returns null and the mapper
        /// returns Unit, and a null overall result is replaced by Unit. Any exception is logged
        /// once and turned into an Error result. The finally block ends the session data on
        /// success, on failure and on exception alike.
        /// </summary>
        public SystemProviderResult<Unit> CloseConnection()
        {
            try
            {
                return this._PerformActionLogged(
                    CallerNameHelper.CallerName(),
               (IVisionComWrapper visionAccess) =>
               {
                   // Logout is sent with a null request body and the reply string is not
                   // inspected.
                   visionAccess.InvokeService(ServiceName.Logout, _serviceVersion, null);
                   return Unit.Instance;
               },
               (VisionSessionData _, Unit __) =>
               {
                   return null;
               },
               (VisionSessionData _, Unit __) => { return SystemProviderResult.Unit; },
               true) ?? SystemProviderResult.Unit;
            }
            catch (Exception ex)
            {
                _logger.LogOnce(ex, "Vision: Error on CloseConnection");
                return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "Error closing connection", MessageType.diagnostic);
            } 
            finally 
            {
                _sessionData.FinishSessionData();
            }
        }

        /// <summary>
        /// Runs the module-state lookup as its own session action and returns the selection as
        /// mapped, with verbose logging enabled.
        /// </summary>
        public SystemProviderResult<VisionIdSelection> GetVisionIdSelection(string nationalCode)
        {
            return this._PerformActionLogged(
                CallerNameHelper.CallerName(),
                (IVisionComWrapper x) => _GetVisionIdSelection(x, nationalCode),
                (VisionSessionData data, SystemProviderResult<VisionIdSelection> id) => _emptyLogData,
                (VisionSessionData data, SystemProviderResult<VisionIdSelection> id) => id,
                true);
        }

        /// <summary>
        /// Shared by GetVisionIdSelection and WriteToRecord, which calls it inside its own action.
        /// Because of that, it takes the access object directly and starts no session action of its
        /// own.
        /// </summary>
        private SystemProviderResult<VisionIdSelection> _GetVisionIdSelection(IVisionComWrapper visionAccess, string nationalCode)
        {
            // GetModuleState takes no request body; the reply holds per-module state, including
            // the selected patient.
            var moduleResponse = visionAccess.InvokeService(ServiceName.GetModuleState, _serviceVersion, null);

            // A reply that does not parse as a visionResponse is treated as a fault, and its error
            // text is returned.
            if (_GetVisionResponse(moduleResponse) == null)
            {
                return SystemProviderResult.Error<VisionIdSelection>(_GetVisionFault(moduleResponse)?.error?.text, MessageType.diagnostic);
            }

            // Only the first module in the list is consulted; a missing module or a missing id
            // yields null.
            var selectedPatientId = _GetServiceContent<moduleStateResponse>(moduleResponse)?.Modules?.ModuleList?.FirstOrDefault()?.selectedPatientId;

            // Both null and 0 mean no patient is selected. For example, an id of 0 gives
            // NoneSelected(NoPatientSelected), while 4512 gives Selected with
            // VisionId(nationalCode, 4512).
            return SystemProviderResult.Create(selectedPatientId is int notNullId && notNullId != 0
                                                ? VisionIdSelection.CreateSelected(new VisionId(nationalCode, notNullId))
                                                : VisionIdSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));
        }

        /// <summary>
        /// Shares the raw fetch with GetMedicalRecord and applies the same consent-only mapping;
        /// the two differ only in the interface type they return.
        /// </summary>
        public SystemProviderResult<ICodedRecord> GetCodedRecord(string nationalCode, PatientIdentity identifier)
        {
            return _GetMedicalRecordRaw(nationalCode, identifier).MapProvider<ICodedRecord>(_MapMedicalRecord);
        }

        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(string nationalCode, PatientIdentity identifier)
        {
            return _GetMedicalRecordRaw(nationalCode, identifier).MapProvider(_MapMedicalRecord);
        }

        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(string nationalCode, PatientIdentity identifier)
        {
            // Returns the parsed clinical response serialised back to XML, so the text is a
            // re-serialisation of the parsed classes, not the reply string as received.
            return _GetMedicalRecordRaw(nationalCode, identifier).MapProvider(x => new RawMedicalRecord(XMLHelpers.GetStringFromClass(x.Response), PrincipalSystemType.Vision));
        }

        /// <summary>
        /// Pairs the parsed clinical-data reply with the demographics fetched in the same session
        /// action, so mapping needs no further service call.
        /// </summary>
        class RecordData
        {
            public RecordData(readAllClinicalDataResponse response, IPatientDemographics demographics)
            {
                this.Response = response;
                this.Demographics = demographics;
            }

            public readAllClinicalDataResponse Response { get; }
            public IPatientDemographics Demographics { get; }
        }

        /// <summary>
        /// Only consent is mapped from the clinical data. A null response or null clinical list
        /// becomes an empty list, which gives two consents that loaded successfully but hold no
        /// codes.
        /// </summary>
        private static IMedicalRecord _MapMedicalRecord(RecordData data)
        {
            var (tppConsent, nhsConsent) = _MapConsent(data.Response?.clinical?.ToImmutableList() ?? ImmutableList<readAllClinicalDataResponseClinical>.Empty);

            return MedicalRecord.CreateWithConsentOnly(data.Demographics, tppConsent, nhsConsent);
        }

        /// <summary>
        /// Demographics are read first, inside the same session action, and a failure there is
        /// passed through unchanged. reportData is false, so patient data is not written to the
        /// verbose log.
        /// </summary>
        private SystemProviderResult<RecordData> _GetMedicalRecordRaw(string nationalCode, PatientIdentity identifier)
        {
            return this.
                _PerformActionLogged(
                   CallerNameHelper.CallerName(),
                   (IVisionComWrapper visionAccess) =>
                   {
                       var demographicsResult = _GetPatientDemographics(nationalCode, identifier, visionAccess);
                       if (!demographicsResult.Success)
                       {
                           return demographicsResult.MapProviderFail<RecordData>();
                       }

                       var demographics = demographicsResult.Result;

                       // The caller's identity is tried first. The fallback is the identity built
                       // from the demographics reply, which also holds any NHS or CHI numbers
                       // returned by the service.
                       var visionId = identifier.GetVisionIdFor(nationalCode)
                                      ?? demographics.PatientIdentity.GetVisionIdFor(nationalCode);

                       if (visionId == null)
                       {
                           return _ErrorNoIdentifiers<RecordData>();
                       }

                       // The request asks only for the four consent code prefixes that _MapConsent
                       // filters on, not for the whole record.
                       var xmlRequest = XMLHelpers.GetStringFromClass(_CreatePatientCommsConsentCodesRequest(visionId.PatientId));
                       var serviceReply = visionAccess.InvokeService(ServiceName.ReadClinicalData, _serviceVersion, xmlRequest);

                       if (_GetVisionResponse(serviceReply) == null)
                       {
                           return SystemProviderResult.Error<RecordData>(_GetVisionFault(serviceReply)?.error?.text, MessageType.diagnostic);
                       }

                       // A reply that is a visionResponse but whose serviceContent does not
                       // deserialise gives null here.
                       var rawDataResult = _GetServiceContent<readAllClinicalDataResponse>(serviceReply);

                       if (rawDataResult == null)
                       {
                           return SystemProviderResult.Error<RecordData>("Failed to deserialize xml", MessageType.diagnostic);
                       }

                       return SystemProviderResult.Create(new RecordData(rawDataResult, demographics));
                   },
                   (data, result) =>
                   {
                       // Unlike most operations, a failure here records its error text and state
                       // type in the log data.
                       return result.Success ?
                                   new VisionLogData("", SystemProviderStateType.Valid) :
                                   new VisionLogData(result.Error, result.StateType);
                   },
                   (data, id) => id,
                   false);
        }

        /// <summary>
        /// Runs the demographics read as its own session action; reportData is false, so patient
        /// details stay out of the verbose log.
        /// </summary>
        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(string nationalCode, PatientIdentity identifier)
        {
            return this._PerformActionLogged(
                CallerNameHelper.CallerName(),
                (IVisionComWrapper visionAccess) => _GetPatientDemographics(nationalCode, identifier, visionAccess),
                (data, id) => _emptyLogData,
                (data, id) => id,
                false);
        }

        private SystemProviderResult<IPatientDemographics> _GetPatientDemographics(string nationalCode, PatientIdentity identifier, IVisionComWrapper visionAccess)
        {
            // Only the caller's identity is used; with no identifier for this national code,
            // nothing is sent.
            var visionId = identifier.GetVisionIdFor(nationalCode);

            if (visionId == null)
            {
                return _ErrorNoIdentifiers<IPatientDemographics>();
            }

            var xmlRequest = XMLHelpers.GetStringFromClass(_GetPatientDemographicsRequest(visionId.PatientId));
            var serviceReply = visionAccess.InvokeService(ServiceName.ReadDemographics, _serviceVersion, xmlRequest);

            if (_GetVisionResponse(serviceReply) == null)
            {
                return SystemProviderResult.Error<IPatientDemographics>(_GetVisionFault(serviceReply)?.error?.text, MessageType.diagnostic);
            }

            var demographicsResponse = _GetServiceContent<readDemographicsResponse>(serviceReply);

            if (demographicsResponse == null)
            {
                return SystemProviderResult.Error<IPatientDemographics>("No content returned from API", MessageType.diagnostic);
            }

            var patient = demographicsResponse.patient;

            if (patient == null)
            {
                return SystemProviderResult.Error<IPatientDemographics>("Expected info to be returned for patient", MessageType.diagnostic);
            }

            var practiceId = patient.prac_id;
            // An entity_id that cannot be parsed becomes 0, which then fails the patient-id
            // comparison below.
            var retrievedPatientId = patient.entity_id.TryParseInt(0);

            // A practice or patient id mismatch is only logged once, not treated as an error, so
            // demographics from the reply are still returned.
            if (practiceId != visionId.NationalCode)
            {
                _logger.LogOnce("GetPatientDemographics: Practice Identifier mismatch: Expected {expected}, Retrieved: {retrieved}", visionId.NationalCode, practiceId);
            }

            if (retrievedPatientId != visionId.PatientId)
            {
                _logger.LogOnce("GetPatientDemographics: Patient Identifier mismatch: Expected {expected}, Retrieved: {retrieved}", visionId.PatientId, retrievedPatientId);
            }

            // The caller's identifiers are combined with the NHS and CHI numbers from the reply.
            // CreateIfSetOrNull and ConcatItems leave out numbers that are not set.
            var patientIdentifiers = PatientIdentity.TryCreateFromSetIdentities(
                identifier.Identifers
                           .ConcatItems(NhsNumber.CreateIfSetOrNull(patient.nhs_no), ChiNumber.CreateIfSetOrNull(patient.chi_no))
                           .ToArray());

            var name = _MapNameData(patient);

            var contactDetails = _MapContactDetails(demographicsResponse.telephone, demographicsResponse.newadd);

            var gender = _MapGender(patient.sex);

            // The sixth constructor argument is always null for this system.
            return SystemProviderResult.Create(new PatientDemographics(patientIdentifiers, name, patient.dob, gender, contactDetails, null) as IPatientDemographics);
        }

        /// <summary>
        /// Builds the same XML that WriteToRecord sends, but makes no service call and runs no
        /// selected-patient check. It returns null when the identity holds no id for this national
        /// code.
        /// </summary>
        public string CreateWriteToRecordAuditData(string nationalCode, PatientIdentity identifier, CreateConsultation consultation, bool useSnomedCodeMapping)
        {
            var visionId = identifier.GetVisionIdFor(nationalCode);
            if (visionId == null)
            {
                return null;
            }

            return XMLHelpers.GetStringFromClass(_WriteToRecordRequest(visionId.PatientId, consultation, useSnomedCodeMapping));
        }

        /// <summary>
        /// Two consents are produced from the code-filtered clinical list: the first uses the SMS
        /// code lookups and the second the email code lookups. Each combines given entries with
        /// declined entries.
        /// </summary>
        private static (CommunicationConsent tpp, CommunicationConsent nhs) _MapConsent(ImmutableList<readAllClinicalDataResponseClinical> clinicalCodes)
        {
            var tppConsent = CommunicationConsent.LoadSuccess(
                                                          Given("9NdP", "9NdP.", SmsConsentCodes.TryGetConsentGiven)
                                                              .Concat(Declined("9NdQ", "9NdQ.", SmsConsentCodes.TryGetConsentDeclined))
                                                              .ToImmutableArray());
            var nhsConsent = CommunicationConsent.LoadSuccess(
                                                          Given("9NdS", "9NdS.", EmailConsentCodes.TryGetConsentGiven)
                                                              .Concat(Declined("9Ndy", "9Ndy.", EmailConsentCodes.TryGetConsentDeclined))
                                                              .ToImmutableArray());

            return (tppConsent, nhsConsent);

            // Every clinical entry whose read_code starts with the prefix is mapped using the
            // fixed exact code, not its own code. The event date is used only when
            // eventdateSpecified is set, and entries the lookup rejects are dropped. For example,
            // entries "9NdP1" and "9NdP." both map through "9NdP.".
            IEnumerable<ConsentMedicalCode> Given(string search, string exact, TryGetConsent tryGetGiven)
            {
                return clinicalCodes.Where(x => x.read_code?.StartsWith(search) ?? false)
                                    .Select(x => _MapConsentCode(exact, x.eventdateSpecified ? x.eventdate.AsNullable() : default(DateTime?), tryGetGiven, true))
                                    .WhereNotNull();
            }

            // Mirrors Given, but uses the declined lookup and records hasConsented as false.
            IEnumerable<ConsentMedicalCode> Declined(string search, string exact, TryGetConsent tryGetDeclined)
            {
                return clinicalCodes.Where(x => x.read_code?.StartsWith(search) ?? false)
                                    .Select(x => _MapConsentCode(exact, x.eventdateSpecified ? x.eventdate.AsNullable() : default(DateTime?), tryGetDeclined, false))
                                    .WhereNotNull();
            }
        }

        /// <summary>
        /// The positional pattern matches only when the lookup returns a tuple; on null it fails
        /// and null is returned, which the callers then filter out.
        /// </summary>
        internal static ConsentMedicalCode _MapConsentCode(string code, DateTime? date, TryGetConsent tryGetConsent, bool hasConsented)
        {
            if (tryGetConsent.Invoke(new MedicalCodeIdentity(code, Scheme.READV2)) is (var medicalCode, var consentType))
            {
                return new ConsentMedicalCode(medicalCode, hasConsented, date, consentType);
            }

            return null;
        }
        
        private static NameData _MapNameData(readDemographicsResponsePatient patient)
        {
            // C# concatenation turns a null part into an empty string. For example, forename1
            // "Ann", forename2 null and surname "Smith" give "Ann  Smith" with a double space.
            var fullName = patient.forename1 + " " + patient.forename2 + " " + patient.surname;
            return NameData.CreateFromPrincipalSystem(patient.title, patient.forename1, patient.surname, fullName);
        }

        private static ContactDetails _MapContactDetails(readDemographicsResponseTelephone[] contactMethods, readDemographicsResponseNewadd address)
        {
            // Entries are ordered with higher pref_contact first and then higher verified, so each
            // FirstOrDefault below picks the most preferred, then verified, entry in its category.
            // A null array leaves every contact value null.
            var filteredMethods = contactMethods
                                  ?.OrderByDescending(x => x.pref_contact)
                                  .ThenByDescending(x => x.verified)
                                  .ToImmutableArray();

            var preferredNumber = filteredMethods?.FirstOrDefault(x => x.category == "COM001")?.number;

            var emailAddress =
                filteredMethods?.FirstOrDefault(x => x.category == "COM019")
                                ?.number;

            var mobileNumber =
                filteredMethods?.FirstOrDefault(x => x.category == "COM004")
                                ?.number;

            // The "COM007" entry fills the first constructor argument, and only the town name is
            // taken from the address.
            return new ContactDetails(
                                      filteredMethods?.FirstOrDefault(x => x.category == "COM007")?.number,
                                      mobileNumber,
                                      preferredNumber,
                                      emailAddress,
                                      address?.town_name);
        }
        
        /// <summary>
        /// Any other string, including null, maps to Gender.Unknown.
        /// </summary>
        private static Gender _MapGender(string sex)
        {
            //hard code values with known system Ids from vision config
            switch (sex)
            {
                case "SEX001":
                    {
                        return Gender.Male;
                    }
                case "SEX002":
                    {
                        return Gender.Female;
                    }
                default:
                    {
                        return Gender.Unknown; 
                    }
            }
        }

        /// <summary>
        /// Asks the service to run module 1 for the given patient; SwapPatient treats a reply
        /// naming module 1 as success.
        /// </summary>
        private static runModuleRequest _CreateRunModuleRequest(VisionId patientId) => new runModuleRequest
        {
            module = new runModuleRequestModule
                     {
                         id = 1,
                         idSpecified = true
                     },
            patient = new[]
                      {
                          new runModuleRequestPatient
                          {
                              patientVisionId      = patientId.PatientId,
                              patientVisionIdSpecified = true
                          }
                      }
        };
        
        /// <summary>
        /// The supplier and system codes come from the api-code provider, while the names and the
        /// decimal version 1.04 are fixed.
        /// </summary>
        private static loginRequest _GetLoginRequest(string supplierCode, string systemCode) =>
            new loginRequest
            {
                system = "valviRel Chain",
                supplier = "valviRel Limited",
                supplierCode = supplierCode, 
                systemCode = systemCode,
                systemVersion = 1.04m
            };

        private static patientDemographicsRequest _GetPatientDemographicsRequest(int visionId) =>
            new patientDemographicsRequest
            {
                patientVisionId = visionId,
                patientVisionIdSpecified = true
            };
                
        /// <summary>
        /// One code list under a single code system, with four patterns ending in "%". Their
        /// prefixes match the four prefixes that _MapConsent filters on.
        /// </summary>
        private static readClinicalDataRequest _CreatePatientCommsConsentCodesRequest(int visionId) => new readClinicalDataRequest
        {
            patient_id = visionId,
            patient_idSpecified = true,
            codeList = new[]
            {
                new readClinicalDataRequestCodeList
                {
                    code_system = "2.16.840.1.113883.2.1.6.2",
                    code = new []
                    {
                        new readClinicalDataRequestCodeListCode {value = "9NdP%"},

                        new readClinicalDataRequestCodeListCode {value = "9NdQ%"},

                        new readClinicalDataRequestCodeListCode {value = "9NdS%"},

                        new readClinicalDataRequestCodeListCode {value = "9Ndy%"}
                    }
                }
            },
            description = "Get patient SMS & Email consent codes"
        };

        /// <summary>
        /// Files one consultation of type "COT103" for the patient. Each item becomes a topic
        /// through the builder chosen by useSnomedCodeMapping, and items the builder returns null
        /// for are left out.
        /// </summary>
        private static vision_filer1 _WriteToRecordRequest(int visionId, CreateConsultation consultation, bool useSnomedCodeMapping)
        {
            return new vision_filer1
            {
                Item = new patient {patient_id = visionId},
                add = new[]
                {
                    new vision_filerAddConsultation
                    {
                        ItemsElementName = new[] {ItemsChoiceType2.type},
                        Items = new object[] {"COT103"},
                        topic = consultation.Items.Select(x => useSnomedCodeMapping 
                                                                   ? _CreateConsultationDataWithSnomedCodes(x, consultation.Date)
                                                                   : _CreateConsultationDataWithReadCodes(x, consultation.Date)).WhereNotNull().ToArray()
                    }
                }
            };
        }

        /// <summary>
        /// The item date falls back to the consultation date. The code is the first Read v2 code,
        /// or else the first SNOMED code mapped through _TryMapSnomedToReadV2, and an unmapped
        /// concept gives null.
        /// </summary>
        private static data _CreateConsultationDataWithReadCodes(ConsultationItem consultationItem, DateTime createdDateTime)
        {
            var date = consultationItem.Date.GetValueOrDefault(createdDateTime);

            var codes = consultationItem.CodedTerm?.Codes ?? ImmutableArray<MedicalCode>.Empty;
            var code = codes.FirstOrDefault(x => x.CodeScheme == Scheme.READV2)?.Code
                       ?? _TryMapSnomedToReadV2(codes.FirstOrDefault(x => x.CodeScheme == Scheme.SNOMED)?.Code);

            // The SNOMED term is kept as text only when no Read code was found, so that
            // information from an unmapped concept is still filed.
            var snomedCode = code == null ? codes.FirstOrDefault(x => x.CodeScheme == Scheme.SNOMED) : null;
            
            // For an attachment item, its URL replaces the free text.
            var freeText = (consultationItem as AttachmentItem)?.Url.ToString() ?? consultationItem.FreeText;
            var freeTextAttribute = _GenerateFreeTextAttribute(freeText);
            var dateAttribute = _GenerateDateAttribute(date);
            // For example, a SNOMED code with Term "Headache" and Code "25064002" gives the text
            // attribute "Headache (25064002)".
            var snomedAttribute = _GenerateFreeTextAttribute(snomedCode != null ? $"{snomedCode.Term} ({snomedCode.Code})" : null);

            // Attribute order is date, SNOMED text, then free text, and null attributes are
            // removed.
            var attributes = new []{ dateAttribute, snomedAttribute, freeTextAttribute}.WhereNotNull().ToArray();

            // One attribute means only the date survived, with no text and no unmapped SNOMED
            // term. Such an item without a Read code is skipped rather than filed as an empty entry.
            if (attributes.Length <= 1 && code == null)
            {
                return null;
            }
            else
            {
                // The generic code is used only when no Read code was found and at least one text
                // attribute survived.
                return new data
                       {
                           attribute = attributes,
                           ItemsElementName = new[] {ItemsChoiceType3.read_code},
                           Items = new object[] {code ?? _genericReadCodeForNotesSummaryOnComputer}
                       };
            }
             
        }
        
        /// <summary>
        /// Returns null for a null concept id and for any concept missing from the two-entry table.
        /// The table is rebuilt on every call.
        /// </summary>
        private static string? _TryMapSnomedToReadV2(string conceptId)
        {
            if (conceptId == null)
            {
                return null;
            }

            var map = new Dictionary<string, string>
                      {
                          {"279991000000102", "9N3G."}, {"184103008", "915J."}
                      };

            return map.TryGetValue(conceptId, out var mapped) ? mapped : null;
        }

        /// <summary>
        /// Precedence: a SNOMED code files its concept and description ids, else a Read code, else
        /// the generic code when free text exists, else null. Unlike the Read-code builder, it adds
        /// no SNOMED term attribute, and a date-only item without codes is dropped.
        /// </summary>
        private static data _CreateConsultationDataWithSnomedCodes(ConsultationItem consultationItem, DateTime createdDateTime)
        {
            var date = consultationItem.Date.GetValueOrDefault(createdDateTime);
            // When CodedTerm is null, both lookups give null.
            var readCode = consultationItem.CodedTerm?.Codes.FirstOrDefault(x => x.CodeScheme == Scheme.READV2)?.Code;
            var snomedDescriptionIdCode = consultationItem.CodedTerm?.Codes.FirstOrDefault(x => x.CodeScheme == Scheme.SNOMED);
            var freeText = (consultationItem as AttachmentItem)?.Url.ToString() ?? consultationItem.FreeText;
            var freeTextAttribute = _GenerateFreeTextAttribute(freeText);
            var dateAttribute = _GenerateDateAttribute(date);

            var attributes = new []{ dateAttribute, freeTextAttribute }.WhereNotNull().ToArray();

            if (snomedDescriptionIdCode != null)
            {
                return new data
                       {
                           attribute = attributes,
                           ItemsElementName = new[] {ItemsChoiceType3.sct_id, ItemsChoiceType3.sct_desc_id},
                           Items = new object[] {snomedDescriptionIdCode.Code, snomedDescriptionIdCode.DescriptionId}
                       };
            }

            if (readCode != null)
            {
                return new data
                       {
                           attribute = attributes,
                           ItemsElementName = new[] {ItemsChoiceType3.read_code},
                           Items = new object[] {readCode}
                       };
            }

            if (!freeText.IsNullEmptyOrWhiteSpace())
            {
                return new data
                       {
                           attribute = attributes,
                           ItemsElementName = new[] {ItemsChoiceType3.read_code},
                           Items = new object[] {_genericReadCodeForNotesSummaryOnComputer}
                       };
            }
            
            return null;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace text, so callers can drop the attribute.
        /// </summary>
        private static attribute _GenerateFreeTextAttribute(string freeText)
        {
            return _GenerateAttribute("TEXT", freeText);
        }

        /// <summary>
        /// The date is formatted with ToUKDate before it becomes the EVENTDATE value.
        /// </summary>
        private static attribute _GenerateDateAttribute(DateTime date)
        {
            return _GenerateAttribute("EVENTDATE", date.ToUKDate());
        }

        /// <summary>
        /// Builds a name and value pair, or returns null when the value is null, empty or
        /// whitespace.
        /// </summary>
        private static attribute _GenerateAttribute(string attributeName, string attributeValue)
        {
            if (attributeValue.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            return new attribute()
                   {
                       ItemsElementName = new[] {ItemsChoiceType1.name, ItemsChoiceType1.value},
                       Items = new object[] {attributeName, attributeValue}
                   };
        }

        /// <summary>
        /// Used as the success test: callers treat a null result as a fault reply.
        /// </summary>
        private static visionResponse _GetVisionResponse(string visionResponseString)
        {
            return XMLHelpers.GetClassFromString<visionResponse>(visionResponseString, "Vision");
        }

        /// <summary>
        /// Callers read only the error fields, through null-conditional access, so an unparseable
        /// fault yields null text.
        /// </summary>
        private static visionFault _GetVisionFault(string visionResponseString)
        {
            return XMLHelpers.GetClassFromString<visionFault>(visionResponseString, "Vision");
        }

        /// <summary>
        /// Requires the reply to begin exactly with "&lt;visionResponse&gt;", so leading whitespace
        /// or an XML declaration gives null. Otherwise it deserialises only the text between the
        /// serviceContent tags.
        /// </summary>
        private static T _GetServiceContent<T>(string visionResponse) where T : class
        {
            if (!visionResponse.StartsWith("<visionResponse>"))
            {
                return null;
            }

            return XMLHelpers.GetClassFromString<T>(regexLib.GetTextBetweenStartAndEnd(visionResponse, "<serviceContent>", "</serviceContent>"), "Vision");
        }

        /// <summary>
        /// Each of the three stages passes through _WithVerboseLog. The error-data stage is always
        /// eligible for logging, while the raw result and the mapped result follow reportData.
        /// </summary>
        private SystemProviderResult<T> _PerformActionLogged<TInter, T>(
            string context,
            Func<IVisionComWrapper, TInter> fnVisionAccess,
            Func<VisionSessionData, TInter, VisionLogData> fnGetLogData,
            Func<VisionSessionData, TInter, SystemProviderResult<T>> fnMapResult,
            bool reportData = true)
        { 
            // The session data decides when each function runs; this wrapper only adds verbose
            // logging around them.
            return _sessionData.PerformAction(
                context,
                ipa => _WithVerboseLog(fnVisionAccess.Invoke(ipa), context, "VisionData", reportData),
                (data, inter) => _WithVerboseLog(fnGetLogData.Invoke(data, inter), context, "ErrorData", true),
                (data, inter) => _WithVerboseLog(fnMapResult.Invoke(data, inter), context, "ResultData", reportData));
        }

        /// <summary>
        /// Writes to the log only when both the LogVerbose setting and reportData are true, and
        /// returns the value unchanged so it can wrap calls inline.
        /// </summary>
        private T _WithVerboseLog<T>(T data, string contextOuter, string contextInner, bool reportData)
        {
            if (_appSettings.LogVerbose && reportData)
            {
                Log.Verbose($"Vision action info: {contextOuter} {contextInner}\n{data.SerializeSimpleIndent()}");
            }

            return data;
        }

        /// <summary>
        /// Shared error used wherever the identity holds no id for the given national code.
        /// </summary>
        private SystemProviderResult<T> _ErrorNoIdentifiers<T>()
        {
            return SystemProviderResult.Error<T>("Could not use provided patient identifiers", MessageType.diagnostic);
        }

        /// <summary>
        /// Writes only to the patient currently selected in the remote system. The selection is
        /// read in the same session action, the write is refused when it fails or names another
        /// patient, and reportData is false.
        /// </summary>
        public SystemProviderResult<Unit> WriteToRecord(string nationalCode, PatientIdentity identifier, CreateConsultation consultation, bool useSnomedCodeMapping)
        {
            return _PerformActionLogged(
                CallerNameHelper.CallerName(),
               (IVisionComWrapper visionAccess) =>
               {
                   var visionId = identifier.GetVisionIdFor(nationalCode);
                   if (visionId == null)
                   {
                       return _ErrorNoIdentifiers<Unit>();
                   }

                   var selectedIdResult = _GetVisionIdSelection(visionAccess, nationalCode);

                   if (!selectedIdResult.Success
                        || !selectedIdResult.Result.VisionId.EqualsSafe(visionId))
                   {
                       return SystemProviderResult.Error<Unit>("Cannot write to record of patient when that patient is not selected", MessageType.diagnostic);
                   }

                   var xmlRequest = XMLHelpers.GetStringFromClass(_WriteToRecordRequest(visionId.PatientId, consultation, useSnomedCodeMapping));
                   var serviceReply = visionAccess.InvokeService(ServiceName.WriteClinicalData, _serviceVersion, xmlRequest);

                   if (_GetVisionResponse(serviceReply) == null)
                   {
                       var fault = _GetVisionFault(serviceReply);

                       // The message combines the fault's text, category and details, as in "text
                       // (category): details", with missing parts left empty.
                       return SystemProviderResult.Error<Unit>(
                                                     $"{fault?.error?.text} ({fault?.error?.category}): {fault?.error?.details}",
                                                     MessageType.diagnostic);
                   }

                   var rawDataResult = _GetServiceContent<writeClinicalDataResponse>(serviceReply);

                   if (rawDataResult == null)
                   {
                       // A visionResponse whose content does not deserialise as a write response
                       // is reported as a diagnostic error.
                       return SystemProviderResult.Error<Unit>("vision failed", MessageType.diagnostic);
                   }

                   return SystemProviderResult.Create(Unit.Instance);
               },
               (data, id) => _emptyLogData,
               (data, id) => id, 
               false);
        }

        /// <summary>
        /// Asks the remote system to run module 1 for the patient. A fault reply gives an Error,
        /// while any parsed reply that does not name module 1 gives a successful result holding
        /// UnknownFailure.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(string nationalCode, PatientIdentity identifier)
        {
            return this._PerformActionLogged(
                CallerNameHelper.CallerName(),
               (IVisionComWrapper visionAccess) =>
               {
                   var visionId = identifier.GetVisionIdFor(nationalCode);
                   if (visionId == null)
                   {
                       return _ErrorNoIdentifiers<SwapPatientState>();
                   }

                   var xmlRequest = XMLHelpers.GetStringFromClass(_CreateRunModuleRequest(visionId));
                   var serviceReply = visionAccess.InvokeService(ServiceName.RunModule, _serviceVersion, xmlRequest);

                   if (_GetVisionResponse(serviceReply) == null)
                   {
                       return SystemProviderResult.Error<SwapPatientState>(_GetVisionFault(serviceReply)?.error?.text, MessageType.diagnostic);
                   }

                   var rawDataResult = _GetServiceContent<runModuleResponse>(serviceReply)?.modules?.module;

                   // The module id must be both specified and equal to 1, the module requested in
                   // _CreateRunModuleRequest.
                   if (rawDataResult == null || rawDataResult.idSpecified is false || rawDataResult.id != 1)
                   {
                       return SystemProviderResult.Create(SwapPatientState.UnknownFailure);
                   }
                   else
                   {
                       return SystemProviderResult.Create(SwapPatientState.Success);
                   }
               },
               (data, id) => _emptyLogData,
               (data, id) => id, 
               true);
        }

        /// <summary>
        /// Service names passed as the first argument to InvokeService.
        /// </summary>
        public static class ServiceName
        {
            public const string GetModuleState = "Session.GetModuleState";
            public const string ModuleSelectPatient = "System.ModuleSelectPatient";
            public const string Login = "Session.Login";
            public const string Logout = "Session.Logout";
            public const string GetUserPermissions = "Session.GetUserPermissions";    
            public const string RunModule = "System.RunModule";
            public const string GetVersions = "System.GetVersions";
            public const string ReadDemographics = "Patient.ReadDemographics";
            public const string ReadAllClinicalData = "Patient.ReadAllClinicalData";
            public const string ReadClinicalData = "Patient.ReadClinicalData";
            public const string DeleteClinicalData = "Patient.DeleteClinicalData";
            public const string WriteClinicalData = "Patient.WriteClinicalData";
        }
    }

    /// <summary>
    /// Session-level operations: connection setup, teardown and reading the current patient
    /// selection.
    /// </summary>
    public interface IVisionApiWrapperSystem
    {
        SystemProviderResult<RegistrationData> Register();

        SystemProviderResult<Unit> CloseConnection();

        SystemProviderResult<VisionIdSelection> GetVisionIdSelection(string nationalCode);
    }

    /// <summary>
    /// Patient-level operations, each keyed by a national code and the patient identity used to
    /// find the per-practice id.
    /// </summary>
    public interface IVisionApiWrapperPatient
    {
        SystemProviderResult<ICodedRecord> GetCodedRecord(string nationalCode, PatientIdentity identifier);
        
        SystemProviderResult<IMedicalRecord> GetMedicalRecord(string nationalCode, PatientIdentity identifier);
        
        SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(string nationalCode, PatientIdentity identifier);

        SystemProviderResult<IPatientDemographics> GetPatientDemographics(string nationalCode, PatientIdentity identifier);

        SystemProviderResult<Unit> WriteToRecord(string nationalCode, PatientIdentity identifier, CreateConsultation consultation, bool useSnomedCodeMapping);

        SystemProviderResult<SwapPatientState> SwapPatient(string nationalCode, PatientIdentity identifier);

        /// <summary>
        /// Creates the write to record audit data.
        /// !!NOTE!!: To be used for displaying audit data ONLY. Can NOT be used to send data to Vision
        /// </summary>
        string CreateWriteToRecordAuditData(string nationalCode, PatientIdentity identifier, CreateConsultation consultation, bool useSnomedCodeMapping);
    }
}
