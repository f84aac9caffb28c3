/*
 * Builds SystmOne patient-record requests and turns their responses into domain results: the
 * currently selected patient, demographics with optional consent, attachment and letter lists,
 * single documents, full medical records in raw or parsed form, and booked appointment slots from
 * diary entries. Each request method puts an identity and a filter into a request object. The
 * filter's non-null section properties choose which parts of the record come back. The method then
 * creates an audit entry naming the operation and patient, and passes request, mapping lambda,
 * audit and optional national code to _PerformRegisteredWithData or its Raw variant. That call
 * feeds the response and a national code into the lambda. The _MapTo helpers then convert the
 * wrapped record data into raw or domain medical records.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.Shared;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Serilog;
using Serilog.Events;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem, IPrincipalSystemApi, IDisposable
    {
        /// <summary>
        /// Asks the system for its current activity and turns the identity in the response into a
        /// patient selection. No audit entry is written and no national code is supplied, so the
        /// national code the lambda receives comes from the perform call itself.
        /// </summary>
        private SystemProviderResult<PatientSelection> _GetPatientIdentifier()
        {
            GetCurrentActivityRequest request = new GetCurrentActivityRequest();
            
            Func<GetCurrentActivityResponse, string, PatientSelection> func =
                (x, nationalCode) =>
                {
                    // The null-conditional access makes a missing Response and a missing Identity
                    // behave the same, and both lead to the none-selected result below.
                    ClientIntegrationResponseResponseIdentity identity = x.Response?.Identity;

                    if (identity == null) { return PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected); }

                    // The mapper combines the NHS number and pseudo number with the national code
                    // passed into the lambda. A null result falls through to NoPatientSelected, so
                    // a response whose identity cannot be mapped looks the same as having no
                    // patient open.
                    PatientIdentity ident = SystmOneMedicalRecordMapper.MapPatientIdentity(identity.NHSNumber, nationalCode, identity.PseudoNumber);
                    if (ident != null) { return PatientSelection.CreateSelected(ident); }

                    return PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected);
                };

            return _PerformRegisteredWithData(request, func, AuditMethod.NoAudit, null);
        }

        /// <summary>
        /// Resolves the patient's FunctionParametersIdentity through _PerformWithIdentity, then
        /// loads demographics through the overload below. Both callbacks forward the national code
        /// from orgData, or null when orgData is null, rather than the nationalCode argument of the
        /// second callback.
        /// </summary>
        private SystemProviderResult<(IPatientDemographics patientDemographics, IConsentRecord consent)> _GetPatientDemographics(
            OrganisationData    orgData,
            PatientIdentity     patientIdentifier,
            bool                loadConsentCodes              = false,
            TimeSpan?           overrideStreamTimeout = null)
        {
            
            return _PerformWithIdentity(
                patientIdentifier,
                identity => {
                    return _GetPatientDemographics(patientIdentifier, identity, orgData?.NationalCode, loadConsentCodes, overrideStreamTimeout);
                },
                (identity, nationalCode) => {
                    return _GetPatientDemographics(patientIdentifier, identity, orgData?.NationalCode, loadConsentCodes, overrideStreamTimeout);
                },
                orgData?.NationalCode);
        }

        private SystemProviderResult<(IPatientDemographics patientDemographics, IConsentRecord consent)> _GetPatientDemographics(
            PatientIdentity     patientIdentifier,
            FunctionParametersIdentity identity,
            string              nationalCodeIfSpecified,
            bool                loadConsentCodes,
            TimeSpan?           overrideStreamTimeout = null)
        {
            // An empty object on a filter property requests that section of the record. Here only
            // demographics are requested unless consent codes are wanted.
            FunctionParametersFilter filter = new FunctionParametersFilter { Demographics = new object() };

            // Consent loading adds the clinical-codes section and caps both effective and entry
            // dates at the current local time. The same flag is passed to the mapper so it knows
            // to build the consent record.
            if (loadConsentCodes)
            {
                filter.ClinicalCodes   = new object();
                filter.MaxEffectiveDate = DateTime.Now;
                filter.MaxEntryDate     = DateTime.Now;
            }
            
            // FunctionParameters uses a nested object initializer, which sets properties on the
            // instance the request already holds instead of assigning a new one. The request type
            // must therefore create FunctionParameters in its constructor, or this line throws a
            // NullReferenceException.
            GetPatientRecordRequest request = new GetPatientRecordRequest
                                              {
                                                  FunctionParameters =
                                                  {
                                                      Identity = identity,
                                                      Filter = filter, 
                                                      LeaveRecordOpen = null,
                                                  },
                                              };

            // The audit entry records the operation name with the patient identifier formatted by
            // _CreateIdentityParamValue. The same pattern is used by every audited request in this
            // file.
            AuditMethod audit = AuditMethod.Create("GetPatientDemographics", _CreateIdentityParamValue(patientIdentifier));
            
            Func<GetPatientRecordResponse, string, (IPatientDemographics patientDemographics, IConsentRecord consent)> func =
                (x, nationalCode) => SystmOneMedicalRecordMapper.MapDemographicsAndConsent(patientIdentifier, x, nationalCode, loadConsentCodes);

            // overrideStreamTimeout is the only difference from a default call. Callers of the
            // organisation overload can pass it through to here unchanged.
            return _PerformRegisteredWithData(
                request,
                func,
                audit,
                nationalCodeIfSpecified,
                overrideStreamTimeout);
        }
        
        /// <summary>
        /// Lists a patient's attachments and letters, with results held in _attachmentsCache keyed
        /// by the FunctionParametersIdentity. The lambda that builds and performs the request is
        /// handed to the cache, so a cached result for the same identity can be returned instead.
        /// </summary>
        private SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> _GetAttachments(
            PatientIdentity     patientIdentifier,
            FunctionParametersIdentity identity,
            string              nationalCodeIfSpecified)
        {
            return _attachmentsCache.TryGetCachedResult(identity, () => {
                // Only the attachments and letters sections are requested, with effective and
                // entry dates capped at the current local time.
                GetPatientRecordRequest request = new GetPatientRecordRequest
                                                  {
                                                      FunctionParameters =
                                                      {
                                                          Identity = identity,
                                                          Filter =  new FunctionParametersFilter
                                                                    {
                                                                        Attachments = new object(),
                                                                        Letters = new object(),
                                                                        MaxEffectiveDate = DateTime.Now,
                                                                        MaxEntryDate = DateTime.Now,
                                                                    },
                                                      },
                                                  };

                AuditMethod audit = AuditMethod.Create("GetDocumentList", _CreateIdentityParamValue(patientIdentifier));

                return _PerformRegisteredWithData<GetPatientRecordRequest, GetPatientRecordResponse, ImmutableArray<ProviderAttachmentMetadata>>(
                    request,
                    (x, nationalCode) => {
                        // When the response has no clinical section or no events, an empty array
                        // is returned rather than a failure.
                        ClientIntegrationRequestFunctionParametersClinicalEvent[] clinical = x.Response.Clinical?.Event;
                        if (clinical == null) { return ImmutableArray<ProviderAttachmentMetadata>.Empty; }

                        // Each clinical event contributes its attachments, mapped with the event
                        // for context. An event whose Attachment array is null contributes nothing
                        // through the empty-array fallback, which is cast so both branches of ??
                        // have the same type. For example, an event with two attachments and an
                        // event with none yield two entries.
                        IEnumerable<ProviderAttachmentMetadata> attachmentsIEnumerable = clinical
                                                                                         .SelectMany(y => y.Attachment?.Select(a => _MapAttachment(y, a))
                                                                                                             ?? (IEnumerable<ProviderAttachmentMetadata>) ImmutableArray<ProviderAttachmentMetadata>.Empty);

                        // Letters are gathered the same way as attachments, from the same events,
                        // through _MapLetter.
                        IEnumerable<ProviderAttachmentMetadata> lettersIEnumerable = clinical
                                                                                     .SelectMany(y => y.Letter?.Select(l => _MapLetter(y, l))
                                                                                                      ?? (IEnumerable<ProviderAttachmentMetadata>) ImmutableArray<ProviderAttachmentMetadata>.Empty);
                        
                        // Attachments come before letters in the returned array. The two lazy
                        // sequences are only enumerated when FilterNotNullImmutableArray
                        // materialises them.
                        return attachmentsIEnumerable.Concat(lettersIEnumerable).FilterNotNullImmutableArray();
                    },
                    audit,
                    nationalCodeIfSpecified,
                    _ReadMedicalRecordResponse<GetPatientRecordRequest>,
                    _medicalRecordResponseTimeout);
            });
        }

        private SystemProviderResult<Attachment> _GetAttachment(
            PatientIdentity     patientIdentifier,
            FunctionParametersIdentity identity,
            string              documentId,
            string              nationalCodeIfSpecified)
        {
            // PerformSafe turns a failing temp-path lookup into a logged error. The null check
            // below handles that outcome.
            string tempPath = PerformSafe.Perform(() => _systemCalls.PathGetTempPath(), "PathGetTempPath failed: Could not get directory location for SystmOne Attachment download", LogEventLevel.Error);
            // Without a download directory the method fails at once with a download-failure
            // message, and no request is sent to the system.
            if(tempPath == null) { return SystemProviderResult.Fail<Attachment>(SystemProviderStateType.Error, "Could not get directory location to download attachment", MessageType.GpSystemDownloadDocumentFailure); }
            
            // The document identified by DocumentUid is written by the system into the temp
            // directory. _GenerateAttachmentDataFromGetDocumentResponse then builds the Attachment
            // from the response and the same documentId.
            GetDocumentRequest request = new GetDocumentRequest
                                         {
                                             FunctionParameters =
                                             {
                                                 Identity     = identity,
                                                 DocumentUid  = documentId,
                                                 WriteTo      = tempPath,
                                                 LeaveRecordOpen = null,
                                             },
                                         };

            AuditMethod audit = AuditMethod.Create("GetDocument", _CreateIdentityParamValue(patientIdentifier));

            return _PerformRegisteredWithData<GetDocumentRequest, GetDocumentResponse, Attachment>(
                request,
                (response, nationalCode) => _GenerateAttachmentDataFromGetDocumentResponse(response, documentId),
                audit,
                nationalCodeIfSpecified);
        }
        
        /// <summary>
        /// Fetches the full record through the Raw perform path, using the medical-record reader
        /// and timeout. The lambda wraps the response with its national code as
        /// SystemOneRawRecordData, for _MapToRawRecord to use.
        /// </summary>
        private SystemProviderResult<SystemOneRawRecordData> _GetMedicalRecordRawResponse(
            PatientIdentity patientIdentifier, 
            FunctionParametersIdentity identity,
            string nationalCodeIfSpecified)
        {
            (GetPatientRecordRequest request, AuditMethod audit) = _GetMedicalRecordRequest(patientIdentifier, identity);
            
            return _PerformRegisteredWithDataRaw(
                request,
                (x, nationalCode) => new SystemOneRawRecordData(x, nationalCode),
                audit,
                nationalCodeIfSpecified,
                _ReadMedicalRecordResponse<GetPatientRecordRequest>,
                _medicalRecordResponseTimeout);
        }
        
        /// <summary>
        /// Sends the same request as the raw variant, but through the default perform path without
        /// a custom reader or timeout. It wraps the typed response as SystemOneRecordData for the
        /// domain mappers.
        /// </summary>
        private SystemProviderResult<SystemOneRecordData> _GetMedicalRecordResponse(
            PatientIdentity patientIdentifier,
            FunctionParametersIdentity identity, 
            string nationalCodeIfSpecified)
        {
            (GetPatientRecordRequest request, AuditMethod audit) = _GetMedicalRecordRequest(patientIdentifier, identity);
            
            return _PerformRegisteredWithData<GetPatientRecordRequest, GetPatientRecordResponse, SystemOneRecordData>(
                request,
                (x, nationalCode) => new SystemOneRecordData(x, nationalCode),
                audit,
                nationalCodeIfSpecified);
        }

        /// <summary>
        /// Shared by the raw and parsed record fetches, so both send an identical filter and
        /// identical audit details.
        /// </summary>
        private (GetPatientRecordRequest request, AuditMethod audit) _GetMedicalRecordRequest(PatientIdentity patientIdentifier, FunctionParametersIdentity identity)
        {
            // Eight sections are requested: demographics, clinical codes, vaccinations,
            // sensitivities, medication, activity, results and narrative. Attachments and letters
            // are excluded; those are fetched separately by _GetAttachments.
            GetPatientRecordRequest request = new GetPatientRecordRequest
                                              {
                                                  FunctionParameters =
                                                  {
                                                      Identity = identity,
                                                      Filter = new FunctionParametersFilter
                                                      {
                                                          Demographics     = new object(),
                                                          ClinicalCodes    = new object(),
                                                          Vaccinations     = new object(),
                                                          Sensitivities    = new object(),
                                                          Medication       = new object(),
                                                          Activity         = new object(),
                                                          Results          = new object(),
                                                          Narrative        = new object(),
                                                          MaxEffectiveDate = DateTime.Now,
                                                          MaxEntryDate     = DateTime.Now,
                                                      },
                                                  },
                                              };


            AuditMethod audit = AuditMethod.Create("GetMedicalRecord", _CreateIdentityParamValue(patientIdentifier));
            return (request, audit);
        }

        /// <summary>
        /// Tags the raw response as SystmOne so downstream code can tell which principal system
        /// produced it.
        /// </summary>
        private SystemProviderResult<RawMedicalRecord> _MapToRawRecord(SystemProviderResult<SystemOneRawRecordData> systemProviderResult)
        {
            return systemProviderResult.MapProvider(x => new RawMedicalRecord(x.RawRecordResponse, PrincipalSystemType.SystmOne));
        }

        /// <summary>
        /// Builds a record holding only consent-related data, using the patient identifier and the
        /// national code that came with the response.
        /// </summary>
        private SystemProviderResult<IMedicalRecord> _MapToDomainRecord(PatientIdentity patientIdentifier, SystemProviderResult<SystemOneRecordData> systemProviderResult)
        {
            return systemProviderResult.MapProvider(x => SystmOneMedicalRecordMapper.CreateWithConsentOnly(patientIdentifier, x.RecordResponse, x.NationalCode));
        }

        private SystemProviderResult<IMedicalRecord> _MapToDomainRecordComplete(PatientIdentity patientIdentifier, SystemProviderResult<SystemOneRecordData> systemProviderResult)
        {
            // The complete record is built from the record response alone. Neither the patient
            // identifier nor the national code reaches the mapper.
            return systemProviderResult.MapProvider(x => SystmOneMedicalRecordMapper.GetMedicalRecord(systemProviderResult.Result.RecordResponse));
        }

        /// <summary>
        /// Flattens diary entries into booked slots, since one entry can yield several slots
        /// through ToImmutableListMany. Slots whose type or site the organisation does not know are
        /// logged but still returned, so this method never filters the list.
        /// </summary>
        private ImmutableList<BookedAppointmentSlot> _MapDiaryToBookedAppointmentSlots(
            SystmOneOrganisation organisation,
            DiaryEntry[] diaryEntries,
            DateTime notBefore,
            bool hasScrapeEmbargoedFeatureFlag)
        {
            ImmutableList<BookedAppointmentSlot> result =
                diaryEntries
                    .ToImmutableListMany(entry => _MapDiaryEntryToBookedAppointmentSlots(organisation, entry, notBefore, hasScrapeEmbargoedFeatureFlag));

            // Slot types missing from the organisation are gathered only for the log message
            // below.
            var outOfScopeSlotTypes = result
                                      .Where(slot => !organisation.HasSlotType(slot.SlotType))
                                      .ToArray();

            if (outOfScopeSlotTypes.Any())
            {
                Log.Information("SystmOneApiPrincipalSystem: Detected {count} booked appointment(s) with SlotType not at practice\n{slotTypes}",
                                outOfScopeSlotTypes.Length,
                                _UniqueOrdered(outOfScopeSlotTypes.Select(slot => slot.SlotType)));
            }

            // The site check is independent of the slot-type check, so one slot can appear in both
            // log messages.
            var inaccessibleSlots = result
                                    .Where(slot => !organisation.HasSite(slot.SiteName))
                                    .ToArray();

            if (inaccessibleSlots.Any())
            {
                Log.Information("SystmOneApiPrincipalSystem: Detected {count} booked appointment(s) with SiteName not at practice\n{siteNames}",
                                inaccessibleSlots.Length,
                                _UniqueOrdered(inaccessibleSlots.Select(slot => slot.SiteName)));
            }

            return result;
        }

        /// <summary>
        /// Removes duplicates, then sorts with the default comparer, which keeps log output stable
        /// and short; for example B, A, B becomes A, B.
        /// </summary>
        private static T[] _UniqueOrdered<T>(IEnumerable<T> items) =>
            items.Distinct().OrderBy(x => x).ToArray();
    }
}
