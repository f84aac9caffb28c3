/*
 * Builds, sends and reads SystmOne client integration requests over a shared registered stream
 * connection, then turns the XML replies into domain results and audit events. A call first picks
 * a patient identity: the NHS number, or else a pseudo number for the logged-in organisation. It
 * then passes through layered _PerformRegisteredWithData overloads that all end in one core
 * overload. That core takes _dataLock, registers or reuses the shared SystmOneData, checks the
 * organisation national code, writes the request and reads the reply within a timeout. The reply
 * is checked, deserialised and mapped, an audit event is sent when the method has an event type,
 * and any failed result disposes the shared connection data so the next call registers again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.Shared.Attachments;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Serilog;
using Serilog.Events;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem, IPrincipalSystemApi, IDisposable
    {
        private SystmOneOrganisation _TryMapSystmOneOrganisation(GetOrganisationMetaDataResponse orgResponseXml)
        {
            // The national code is the first site ID that is not null, empty or whitespace, so for
            // sites with IDs "" and "A1" it is "A1". With no such ID, or no response or sites,
            // null is returned and no organisation is built.
            string nationalCode = orgResponseXml?.Response?.Site?.Select(x => x.ID).FirstOrDefault(x => !x.IsNullEmptyOrWhiteSpace());
            if (string.IsNullOrEmpty(nationalCode))
            {
                return null;
            }

            // First cannot throw here, because nationalCode was taken from this same site list.
            ClientIntegrationResponseResponseSite organisation = orgResponseXml.Response.Site.First(x => x.ID == nationalCode);

            // Users that _MapSystmOneUser maps to null are dropped, and a missing user list gives
            // an empty sequence rather than null.
            IEnumerable<SystmOneUser> users = orgResponseXml.Response.User?.Select(_MapSystmOneUser).WhereNotNull() ?? Enumerable.Empty<SystmOneUser>();

            // A missing address block becomes Address.Empty, so the organisation never holds a
            // null address.
            Address address = organisation.Address != null ? new Address(organisation.Address.HouseNumber, organisation.Address.Road, organisation.Address.Town, organisation.Address.County, organisation.Address.Postcode) : Address.Empty;

            // The hash set removes duplicate slot types, and a missing list gives an empty set.
            ImmutableHashSet<string> slotTypes = orgResponseXml.Response.SlotType?.ToImmutableHashSet() ?? ImmutableHashSet<string>.Empty;

            // The set is filled from the Name of every site, not only the matched one.
            ImmutableHashSet<string> clinicianCodes = orgResponseXml.Response.Site?.ToImmutableHashSet(x => x.Name) ?? ImmutableHashSet<string>.Empty;

            return new SystmOneOrganisation(organisation.Name, nationalCode, organisation.Telephone, address, users, slotTypes, clinicianCodes);
        }

        private Attachment _GenerateAttachmentDataFromGetDocumentResponse(GetDocumentResponse response, string documentId)
        {
            // With no DocumentFile path in the reply there is nothing to read, so null is returned
            // before any file access.
            string filePath = response?.Response?.DocumentFile;
            if (filePath == null)
            {
                return null;
            }

            // Both the bytes and the creation time are read before FileDeleteSafe is called on the
            // same path. The delete call is made whether or not these reads returned data.
            byte[] attachmentData = PerformSafe.Perform(() => _systemCalls.FileReadAllBytes(filePath), "SystmOne::GetAttachment: Cannot read file from filePath", LogEventLevel.Error);
            DateTimeOffset? fileCreatedAt = PerformSafe.Perform(() => _systemCalls.GetFileCreatedAt(filePath), "SystmOne::GetAttachment: Cannot read file from filePath", LogEventLevel.Error);

            _systemCalls.FileDeleteSafe(filePath);
            // A null byte array gives a null attachment. Otherwise the attachment is sourced as a
            // medical record, keyed by documentId and carrying the path and the possibly null
            // creation time.
            return attachmentData == null ? null : Attachment.CreateWithLoadedAttachments(AttachmentSourceType.MedicalRecord, documentId, filePath, attachmentData, fileCreatedAt);
        }

        private static ProviderAttachmentMetadata _MapAttachment(
            ClientIntegrationRequestFunctionParametersClinicalEvent clinicalEvent,
            ClientIntegrationRequestFunctionParametersClinicalEventAttachment attachment)
        {
            // An attachment needs both a document UID and a file name; without either, null is
            // returned.
            if (attachment?.DocumentUID == null || attachment.FileName == null)
            {
                return null;
            }

            string id = attachment.DocumentUID;
            string title = attachment.FileName;
            // The file name serves as both title and description.
            string description = attachment.FileName;
            // DateTimeSpecified is the XmlSerializer companion flag for an optional element. When
            // it is false the DateTime value is only the default, so null is used instead.
            DateTime? date = clinicalEvent.DateTimeSpecified ? clinicalEvent.DateTime.AsNullable() : (DateTime?)null;

            return new ProviderAttachmentMetadata(id, title, description, date);
        }

        private static ProviderAttachmentMetadata _MapLetter(
            ClientIntegrationRequestFunctionParametersClinicalEvent clinicalEvent,
            ClientIntegrationRequestFunctionParametersClinicalEventLetter letter)
        {
            // A letter needs both a document UID and a type; without either, null is returned.
            if (letter?.DocumentUID == null || letter.Type == null)
            {
                return null;
            }

            string id = letter.DocumentUID;
            string title = letter.Type;
            // The description appends " letter" to the type, so type "Referral" gives "Referral
            // letter".
            string description = letter.Type + " letter";
            DateTime? date = clinicalEvent.DateTimeSpecified ? clinicalEvent.DateTime.AsNullable() : (DateTime?)null;

            return new ProviderAttachmentMetadata(id, title, description, date);
        }

        private SystemProviderResult<T> _PerformWithIdentity<T>(
            PatientIdentity patientIdentifier,
            Func<FunctionParametersIdentity, SystemProviderResult<T>> fnPerformWithResolvedIdentity,
            Func<FunctionParametersIdentity, string, SystemProviderResult<T>> fnPerformWithNationalCodeRequest,
            string nationalCode = null)
        {
            // Adapts the generic identity selector to requests that take
            // FunctionParametersIdentity. An NHS number fills NhsNumber, while a pseudo number
            // fills PseudoNumber and its national code is handed on so the request can be bound to
            // that organisation. When neither exists, the failure carries
            // OrganisationMetaDataCouldNotRetrieveIntegrationKey.
            return _PerformWithIdentity(patientIdentifier, 
                nhsNumber => fnPerformWithResolvedIdentity(new FunctionParametersIdentity { NhsNumber = nhsNumber }),
                pseudoNumber => fnPerformWithNationalCodeRequest(new FunctionParametersIdentity { PseudoNumber = pseudoNumber.PseudoNumber }, pseudoNumber.NationalCode),
                message => SystemProviderResult.Fail<T>(SystemProviderStateType.Error, message, MessageType.OrganisationMetaDataCouldNotRetrieveIntegrationKey), nationalCode);
        }

        private Result _PerformWithIdentity(
            PatientIdentity patientIdentifier,
            Func<ClientIntegrationRequestFunctionParametersIdentity, Result> fnPerformWithResolvedIdentity,
            Func<ClientIntegrationRequestFunctionParametersIdentity, string, Result> fnPerformWithNationalCodeRequest,
            string nationalCode = null)
        {
            // Same adaptation for requests taking
            // ClientIntegrationRequestFunctionParametersIdentity, whose property is NHSNumber. The
            // failure here is a plain Result with no data.
            return _PerformWithIdentity(patientIdentifier,
                nhsNumber => fnPerformWithResolvedIdentity(new ClientIntegrationRequestFunctionParametersIdentity { NHSNumber = nhsNumber }),
                pseudoNumber => fnPerformWithNationalCodeRequest(new ClientIntegrationRequestFunctionParametersIdentity { PseudoNumber = pseudoNumber.PseudoNumber }, pseudoNumber.NationalCode),
                message => Result.Fail(message, null), nationalCode);
        }

        private TResult _PerformWithIdentity<TResult>(
            PatientIdentity patientIdentifier,
            Func<string, TResult> fnPerformWithNhsNumber,
            Func<SystmOnePseudoNumber, TResult> fnPerformWithPseudoNumber,
            Func<string, TResult> fnGetFail,
            string nationalCodeIfSpecified = null
        ) where TResult : Result
        {
            // The NHS number wins whenever present. The pseudo number is only looked up when it is
            // null, and that lookup takes _dataLock and may register.
            string nhsNumber = patientIdentifier.GetNhsNumber();
            if (nhsNumber != null)
            {
                return fnPerformWithNhsNumber(nhsNumber);
            }

            // The pseudo number is resolved for the organisation currently registered. When
            // nationalCodeIfSpecified is set, the lookup fails unless that organisation matches
            // it.
            SystmOnePseudoNumber systmOneId = _GetSystmOneIdFromIdentifier(patientIdentifier, nationalCodeIfSpecified);
            if (systmOneId != null)
            {
                return fnPerformWithPseudoNumber(systmOneId);
            }

            // Reached when there is neither an NHS number nor a pseudo number, including when
            // registration or the national code check fails during the lookup.
            return fnGetFail("NHSNumber and SystmOne PseudoNumber are both null");
        }

        private Result _PerformRegisteredWithData<TRequest>(TRequest request, AuditMethod auditMethod, string nationalCodeIfSpecified = null, TimeSpan? overrideStreamTimeout = default) where TRequest : ClientIntegrationRequest
        {
            // For requests whose reply carries no data, the response is parsed as EmptyResponse
            // and Unit.Create2 discards it. Success therefore means only that a well-formed,
            // error-free reply arrived.
            return _PerformRegisteredWithData<TRequest, EmptyResponse, Unit>(request, Unit.Create2, auditMethod, nationalCodeIfSpecified, overrideStreamTimeout);
        }

        private SystemProviderResult<TResult> _PerformRegisteredWithData<TRequest, TResponse, TResult>(TRequest request, Func<TResponse, string, TResult> fnMap, AuditMethod auditMethod,
            string nationalCodeIfSpecified = null, TimeSpan? overrideStreamTimeout = default)
            where TResponse : ClientIntegrationResponse
            where TRequest : ClientIntegrationRequest
        {
            // Uses the single-line _ReadResponse and gives the mapper the registered
            // organisation's national code rather than the whole organisation.
            return _PerformRegisteredWithData(request,
                (response, data, sw) => _ProcessStreamResponse<TRequest, TResponse, TResult>(
                    (response.raw, response.timedOut, request),
                    x => fnMap(x, data.Organisation.NationalCode),
                    new AuditParams(data.User, data.Organisation, auditMethod),
                    sw),
                nationalCodeIfSpecified,
                _ReadResponse<TRequest>,
                overrideStreamTimeout);
        }

        private SystemProviderResult<TResult> _PerformRegisteredWithData<TRequest, TResponse, TResult>(
            TRequest request,
            Func<TResponse, SystmOneOrganisation, TResult> fnMap,
            AuditMethod auditMethod,
            string nationalCodeIfSpecified,
            Func<StreamReader, TimeSpan?, (string raw, bool timedOut)> readResponse,
            TimeSpan? overrideStreamTimeout = default)
            where TResponse : ClientIntegrationResponse
            where TRequest : ClientIntegrationRequest
        {
            // Like the overload above, but with a caller-chosen reader such as
            // _ReadMedicalRecordResponse for multi-line replies, and a mapper that receives the
            // full SystmOneOrganisation.
            return _PerformRegisteredWithData(request, (response, data, sw) => _ProcessStreamResponse<TRequest, TResponse, TResult>((response.raw, response.timedOut, request), x => fnMap(x, data.Organisation), new AuditParams(data.User, data.Organisation, auditMethod), sw), nationalCodeIfSpecified, readResponse, overrideStreamTimeout);
        }

        private SystemProviderResult<TResult> _PerformRegisteredWithDataRaw<TRequest, TResult>(TRequest request, Func<string, string, TResult> fnMap, AuditMethod auditMethod,
            string nationalCodeIfSpecified, Func<StreamReader, TimeSpan?, (string raw, bool timedOut)> readResponse, TimeSpan? overrideStreamTimeout = default)
            where TRequest : ClientIntegrationRequest
        {
            // Skips XML deserialisation. After the timeout, empty and error-element checks, the
            // raw reply string goes straight to fnMap and its value is wrapped as a success.
            return _PerformRegisteredWithData(request,
                (response, data, sw) => _ProcessStreamRawResponse<TRequest, TResult>((response.raw, response.timedOut, request),
                    x => SystemProviderResult.Create(fnMap(x, data.Organisation.NationalCode)),
                    new AuditParams(data.User, data.Organisation, auditMethod),
                    sw),
                nationalCodeIfSpecified,
                readResponse,
                overrideStreamTimeout);
        }

        private SystemProviderResult<TResult> _PerformRegisteredWithData<TRequest, TResult>(
            TRequest request,
            Func<(string raw, bool timedOut), SystmOneData, Stopwatch, SystemProviderResult<TResult>> fnMap,
            string nationalCodeIfSpecified,
            Func<StreamReader, TimeSpan?, (string raw, bool timedOut)> readResponse,
            TimeSpan? overrideStreamTimeout = default)
            where TRequest : ClientIntegrationRequest
        {
            return _PerformRegisteredWithLock(
                data =>
                {
                    try
                    {
                        // The stopwatch starts before the request is written, so the elapsed time
                        // audited later covers writing, waiting and mapping.
                        Stopwatch sw = _StartStopwach();

                        (string raw, bool timedOut) response = data.PerformOnStream(x => _GetRawResponse(request, x.stream, x.encryptionKey, x.deviceId, readResponse, overrideStreamTimeout));
                        // fnMap runs inside both the lock and the try, so an exception thrown
                        // while mapping also becomes a failure result.
                        return fnMap(response, data, sw);
                    }
                    catch (Exception e)
                    {
                        // Any exception, including a faulted read surfacing from Wait, becomes a
                        // SystmOneOtherError failure. Because it is a failure,
                        // _PerformRegisteredWithLock then disposes the connection data.
                        _logger.LogOnce(e, "Api Call Failed {type}", typeof(TRequest));
                        return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Error, e.Message, MessageType.SystmOneOtherError);
                    }
                },
                _MapRegistrationFailure<TResult>,
                nationalCodeIfSpecified);
        }

        private static Stopwatch _StartStopwach()
        {
            return Stopwatch.StartNew();
        }

        private SystemProviderResult<TResult> _ProcessStreamResponse<TRequest, TResponse, TResult>(
            (string raw, bool timedOut, TRequest request) streamResponse,
            Func<TResponse, TResult> fnMap,
            AuditParams audit,
            Stopwatch sw,
            bool canLogResponseVerbose = false
        )
            where TResponse : ClientIntegrationResponse
            where TRequest : ClientIntegrationRequest
        {
            return _ProcessStreamRawResponse<TRequest, TResult>(streamResponse, stringResponse => _MapResponseStringToObject<TRequest, TResponse, TResult>(stringResponse, streamResponse.request, fnMap, canLogResponseVerbose), audit, sw);
        }

        private SystemProviderResult<TResult> _ProcessStreamRawResponse<TRequest, TResult>((string raw, bool timedOut, TRequest request) streamResponse,
            Func<string, SystemProviderResult<TResult>> fnMap, AuditParams audit, Stopwatch sw)
            where TRequest : ClientIntegrationRequest
        {
            SystemProviderResult<TResult> Run()
            {
                // The checks run in a fixed order: timeout, empty reply, error element, then
                // mapping. A timed-out read carries a null raw string, so the timeout must be
                // tested first.
                if (streamResponse.timedOut)
                {
                    return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Error, _timedOutMessageStart, MessageType.OrganisationMetaDataTimedOut);
                }

                string stringResponse = streamResponse.raw;

                if (stringResponse.IsNullOrEmpty())
                {
                    return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Error, "Empty xml response", MessageType.OrganisationMetaDataCouldNotParseXML);
                }

                // Custom error response
                if (stringResponse.Contains("<ErrorMessage>") && stringResponse.Contains("</ErrorMessage>"))
                {
                    // The error type is parsed only when both tags appear as substrings in the
                    // reply.
                    ClientIntegrationErrorResponse errorResponse = stringResponse.GetClassFromString<ClientIntegrationErrorResponse>("SystmOne");
                    string error = errorResponse?.Response?.ErrorMessage;

                    // If the error reply cannot be parsed or has no message, the string falls
                    // through to fnMap and is handled as a normal reply.
                    if (error != null)
                    {
                        return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Error, error, MessageType.OrganisationMetaDataCouldNotParseXML);
                    }
                }

                return fnMap(stringResponse);
            }

            // Run is a local function so every outcome, success or failure, reaches the single
            // audit step below.
            var result = Run();
            AuditMethod auditMethod = audit.Method;
            // Methods with no event type are not audited.
            if (auditMethod.EventType.IsNullOrEmpty()) return result;
            
            // The audit event gets the error text only for a failed result, together with the
            // success flag and the elapsed time from the stopwatch.
            string auditError = result.Success ? null : result.Error;
            _auditor.SendGpSocAuditEvent("SystmOne", audit.Organisation?.NationalCode, audit.User?.UniqueId, auditMethod.EventType, auditMethod.Parameters, result.Success, auditError, sw.Elapsed);
            return result;
        }

        private SystemProviderResult<TResult> _MapResponseStringToObject<TRequest, TResponse, TResult>(string stringResponse, TRequest request,
            Func<TResponse, TResult> fnMap, bool canLogResponseVerbose)
            where TRequest : ClientIntegrationRequest
            where TResponse : ClientIntegrationResponse
        {
            // A null value here means the string did not deserialise as TResponse.
            TResponse response = stringResponse.GetClassFromString<TResponse>("SystmOne");

            if (response == null)
            {
                // The full reply is logged only when canLogResponseVerbose is set. The calls made
                // from _ProcessStreamResponse in the _PerformRegisteredWithData overloads leave it
                // at false.
                if (canLogResponseVerbose)
                {
                    Log.Verbose("Unexpected problem occurred when parsing XML. Response:\n{stringResponse}", stringResponse);
                }

                return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Error, "Could not parse XML", MessageType.SystmOneOtherError);
            }

            // A Function or RequestUID that differs from the request is only logged, not treated
            // as a failure, so mapping still runs on that reply. The request's RequestUID is set
            // fresh in _GetRawResponse.
            if (response.Function != request.Function || response.RequestUID != request.RequestUID)
            {
                _logger.LogOnce("Unexpected response:\nExpected: {expectedFunction}, {expectedRequestedUId}\nActual: {actualFunction}, {actualRequestUId}",
                    request.Function, request.RequestUID, response.Function, response.RequestUID);
            }

            TResult result = fnMap(response);

            // A null mapped value becomes a failure result, so a mapper can reject a reply by
            // returning null.
            if (result == null)
            {
                return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Error, "Failed to map response", MessageType.OrganisationMetaDataCouldNotParseXML);
            }

            return SystemProviderResult.Create(result);
        }

        private static SystemProviderResult<TResult> _MapRegistrationFailure<TResult>(SystemProviderResult<RegistrationResult> x)
        {
            // A successful registration result arrives here only when no connection data came with
            // it. It is reported as a Warning using the result's NotReadyMessage, or
            // RegistrationNotReady when that is null.
            if (x.Success)
            {
                return SystemProviderResult.Fail<TResult>(SystemProviderStateType.Warning, x.Error, x.Result.NotReadyMessage ?? MessageType.RegistrationNotReady);
            }

            // A failed registration keeps its own failure details.
            return x.MapProviderFail<TResult>();
        }

        private TResult _PerformRegisteredWithLock<TResult>(Func<SystmOneData, TResult> fnPerformInLock, Func<SystemProviderResult<RegistrationResult>, TResult> fnFailMapper, string nationalCodeIfSpecified = null) 
            where TResult : Result
        {
            // Registration, the national code check, and the whole request and reply on the shared
            // stream all run under _dataLock, so only one request uses the connection at a time.
            lock (_dataLock)
            {
                (SystmOneData data, SystemProviderResult<RegistrationResult> registrationResult) = _RegisterAndGetResult();

                if (data == null)
                {
                    return fnFailMapper(registrationResult);
                }

                // When a national code is requested, a connection registered for a different
                // organisation is refused. No disposal happens on this path, so the connection is
                // kept.
                if (nationalCodeIfSpecified != null && data.Organisation.NationalCode != nationalCodeIfSpecified)
                {
                    Log.Information("Mismatched organisation national code {Expected} {Actual}", nationalCodeIfSpecified, data.Organisation.NationalCode);
                    return fnFailMapper(Errors.NationalCodeMismatch<RegistrationResult>());
                }

                TResult result = fnPerformInLock(data);
                // Any unsuccessful result, not only an exception, disposes the shared connection
                // so the next call registers again. _DisposeData takes _dataLock again, which
                // Monitor allows on the same thread.
                if (!result.Success)
                {
                    _DisposeData();
                }

                return result;
            }
        }

        private (string raw, bool timedOut) _GetRawResponse<TRequest>(
            TRequest xmlObject,
            Stream stream,
            string apiKey,
            string deviceId,
            Func<StreamReader, TimeSpan?, (string raw, bool timedOut)> readResponse,
            TimeSpan? overrideStreamTimeout = default)
            where TRequest : ClientIntegrationRequest
        {
            // Connection details and a fresh RequestUID are written onto the request object
            // itself, which _MapResponseStringToObject later compares against the reply.
            xmlObject.APIKey = apiKey;
            xmlObject.FunctionVersion = 1.0m;
            xmlObject.RequestUID = Guid.NewGuid().ToString();
            xmlObject.DeviceID = deviceId;
            xmlObject.DeviceVersion = "v1.0";

            // AutoFlush is off and a single Flush follows the write, so the whole request XML is
            // pushed to the stream before reading starts. Neither writer nor reader is disposed,
            // since disposing either would close the shared stream.
            var writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = false };
            var reader = new StreamReader(stream, Encoding.UTF8);

            string requestXmlString = xmlObject.GetStringFromClass(false);
            writer.Write(requestXmlString);
            writer.Flush();

            return readResponse(reader, overrideStreamTimeout);
        }

        private (string raw, bool timedOut) _ReadResponse<TRequest>(StreamReader reader, TimeSpan? overrideStreamTimeout)
        {
            // Only one line is read; multi-line replies need _ReadMedicalRecordResponse.
            Task<string> readTask = reader.ReadLineAsync();
            // If the wait times out, the read task keeps running. This continuation logs its
            // exception if it later faults, so the fault is still observed.
            readTask.ContinueWith(t => _logger.LogOnce(t.Exception,  "GetRawResponse Failed after timeout {type}", typeof(TRequest)), TaskContinuationOptions.OnlyOnFaulted);

            // A per-call override wins; otherwise _streamReadTimeout applies.
            var readTimeout = overrideStreamTimeout ?? _streamReadTimeout;
            // Wait throws if the read faults within the timeout, and the exception reaches the
            // catch in the core _PerformRegisteredWithData.
            bool finished = readTask.Wait(readTimeout);
            
            if (!finished)
            {
                Log.Information("SystmOne: Timed out reading response after {TimeOutSeconds}", readTimeout.TotalSeconds);
            }
            // A timeout yields (null, true), which _ProcessStreamRawResponse reports before
            // looking at the string.
            return finished ? (readTask.Result, false) : (null, true);
        }
        
        // Note that this approach is somewhat opportunistic, relying on the presence of a </ClientIntegrationResponse> response.
        // There is a defined timeout and terminating the `for` loop.
        // Every time we receive string response(s), we check if the string ends with the delimiter.
        // However, if the user has more records than PageSize, the delimiter will be in the middle of the response in the stream, and we will not opportunistically detect it at `EndsWith`.
        // Rinse and repeat until we reach the timeout.
        private (string raw, bool timedOut) _ReadMedicalRecordResponse<TRequest>(StreamReader reader, TimeSpan? overrideStreamTimeout)
        {
            var responseBuilder = new StringBuilder();

            // Each attempt waits up to the read timeout, so the total wait is bounded only by
            // 10000 times that timeout.
            const int maxMedicalRecordAttempts = 10000;

            int attemptsRemaining = maxMedicalRecordAttempts;
            for (; attemptsRemaining > 0; attemptsRemaining--)
            {
                (string raw, bool timedOut) response = _ReadResponse<TRequest>(reader, overrideStreamTimeout);
                // A timeout on any line discards the lines already collected and returns (null,
                // true).
                if (response.timedOut)
                {
                    Log.Information("SystmOneApiPrincipalSystem: ReadMedicalRecordResponse timed out");
                    return response;
                }
                // Lines are joined with no separator, because ReadLineAsync strips line endings.
                responseBuilder.Append(response.raw);

                if (response.raw.EndsWith("</ClientIntegrationResponse>")) break;
            }

            // attemptsRemaining reaches 0 only when every attempt ran without a line ending in the
            // closing tag. The lines gathered so far are still returned and marked as not timed
            // out.
            if (attemptsRemaining == 0)
            {
                Log.Warning("SystmOneApiPrincipalSystem: Failed to retrieve expected full response");
            }
            return (responseBuilder.ToString(), false);
        }

        private void _DisposeData()
        {
            // The unlocked null check is a fast exit. The null-conditional inside the lock covers
            // another thread clearing the field in between.
            if (_systmOneData == null) return;

            lock (_dataLock)
            {
                Log.Information("Disposing of system one connection and cache");
                _systmOneData?.Dispose();
                _systmOneData = null;
            }
        }

        private NameValuePair _CreateIdentityParamValue(PatientIdentity patientIdentifier)
        {
            // Builds the patient parameter for audit events, preferring the NHS number in the same
            // way as _PerformWithIdentity.
            string nhsNumber = patientIdentifier.GetNhsNumber();
            if (!nhsNumber.IsNullOrEmpty())
            {
                return _CreateAuditIfHasValue("NHSNumber", nhsNumber);
            }
            
            // The pseudo number lookup passes no national code, so it uses whatever organisation
            // is registered; it takes _dataLock and may trigger registration.
            string pseudoNumber = _GetSystmOneIdFromIdentifier(patientIdentifier)?.PseudoNumber;

            if (!pseudoNumber.IsNullOrEmpty())
            {
                // The pseudo number is recorded under the name InternalPatientNumber.
                return _CreateAuditIfHasValue("InternalPatientNumber", pseudoNumber);
            }

            // Returns null when the patient has neither identifier, or when the pseudo number
            // lookup failed.
            return null;
        }

        private SystmOnePseudoNumber _GetSystmOneIdFromIdentifier(PatientIdentity patientIdentifier, string nationalCodeIfSpecified = null)
        {
            // Returns the registered organisation's national code. Registration failures and a
            // national code mismatch become a failed WrappedResult. When data exists the wrapped
            // result always succeeds, so this lookup never disposes the connection.
            WrappedResult<string> loggedInOrgCode = _PerformRegisteredWithLock(x => WrappedResult.Create(x.Organisation.NationalCode), x => x.MapFail<string>(), nationalCodeIfSpecified);

            if (!loggedInOrgCode.Success) return null;

            // The patient's SystmOne ID is chosen for the logged-in organisation's national code.
            return patientIdentifier.GetSystmOneIdFor(loggedInOrgCode.Result);
        }

        private static NameValuePair _CreateAuditIfHasValue(string name, string value)
        {
            return NameValuePair.CreateIfHasValue(name, value);
        }

    }
}
