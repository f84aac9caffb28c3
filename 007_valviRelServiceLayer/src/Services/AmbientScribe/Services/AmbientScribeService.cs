/*
 * Saves parsed ambient-scribe consultation items to the patient record and checks the local
 * patient against the server's copy. WriteToRecord rejects empty or badly coded items and maps the
 * request into consultation items. It then runs the orchestrator write through the system-calls
 * abstraction and records an analytics event for the outcome. GetPatientIdentity upserts a patient
 * built from local details and returns the server's identity. PatientMatches fetches the server
 * identity for a numeric patient ID and succeeds only when at least one external ID type/value
 * pair matches the local identity. Both server calls use the current organisation's ValviRelId as
 * the workspace, and redaction is handed to the validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using valviRel.Domain;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Mapping;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.DTO.Organisation;
using valviRel.Shared.DTO.Patient;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;
using JetBrains.Annotations;
using Serilog;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Shared.Patient;
using PatientIdentity = valviRel.Shared.Patient.PatientIdentity;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Services
{
    public class AmbientScribeService : IAmbientScribeService
    {
        private readonly IWriteToRecordOrchestrator _writeToRecordOrchestrator;
        private readonly IApiClient _apiClient;
        private readonly ISystemCalls _systemCalls;
        private readonly IIdentityProvider _identityProvider;
        private readonly IConsultationItemValidator _consultationItemValidator;
        /// <summary>
        /// Only the mapping-failure log in WriteToRecord uses this prefix; the other log messages
        /// spell out the same text inline.
        /// </summary>
        private const string _logPrefix = "[Scribe][AmbientScribeService] ";

        public AmbientScribeService(IWriteToRecordOrchestrator writeToRecordOrchestrator,
            IApiClient apiClient,
            ISystemCalls systemCalls,
            IIdentityProvider identityProvider,
            IConsultationItemValidator consultationItemValidator)
        {
            _writeToRecordOrchestrator = writeToRecordOrchestrator;
            _apiClient = apiClient;
            _systemCalls = systemCalls;
            _identityProvider = identityProvider;
            _consultationItemValidator = consultationItemValidator;
        }

        /// <summary>
        /// Returns Fail without writing anything when items are null or empty, when any validation
        /// error exists, or when mapping fails; otherwise it returns the outcome of the
        /// orchestrator write. setConsultationType takes the consultation type from the request
        /// description instead of the default scribe type, and anonymousPatientId is used only for
        /// analytics.
        /// </summary>
        public async Task<Result> WriteToRecord([NotNull] PatientIdentity patientIdentity,
            SaveToRecordRequest request,
            PrincipalSystemType principalSystemType,
            bool setConsultationType = false,
            Guid? anonymousPatientId = null)
        {
            if (request.ConsultationItems == null || request.ConsultationItems.None())
            {
                return Result.Fail("Request does not contain parsed consultation items");
            }

            var validationErrors = _consultationItemValidator.ValidateConsultationItems(request.ConsultationItems);
            if (validationErrors.Any())
            {
                // Builds one message from a header line followed by one '-error;' line per error.
                // For example, two errors a and b give 'Validation Errors with Clinical
                // Coding\n\n-a;\n-b;', with a blank line because the header already ends in a
                // newline and Join adds another.
                const string joinSeparator = "\n";
                const string displayText = "Validation Errors with Clinical Coding\n";
                var errorList = new List<string>{displayText};
                errorList.AddRange(validationErrors.Select(e => "-" + e + ";"));
                return Result.Fail(string.Join(joinSeparator, errorList.ToArray()));
            }
            
            // The boolean tells the mapper whether the principal system type is the one compared
            // here. The mapper's error text is both logged and returned unchanged.
            var mapConsultationItems = ConsultationItemMapper.MapFromRequest(request, principalSystemType == PrincipalSystemType.SystmOne);
            if (!mapConsultationItems.Success)
            {
                Log.Information(_logPrefix + mapConsultationItems.Error);
                return Result.Fail(mapConsultationItems.Error);
            }
            
            // The write is awaited before analytics runs, so the tracked success flag is the real
            // outcome of the write. The last argument labels the caller for the orchestrator.
            var result = await _systemCalls.TaskRun(() => _writeToRecordOrchestrator.WriteConsultationToRecord(patientIdentity,
                CreateConsultation.Generate(mapConsultationItems.Result,
                    consultationType: setConsultationType ? ConsultationTypeMapper.Map(request.ConsultationTypeDescription) : CreateConsultationType.ValvirelScribe), 
                "AmbientScribeService"));

            // Tracking runs on success and on failure alike, and the NHS-number check flags
            // well-known test patients so they can be told apart in analytics.
            DesktopAnalytics.Tracker.AmbientScribe()
                .TrackSaveToRecord(result.Success, request.ConsultationId, patientIdentity.GetNhsNumber().IsWellKnownTestNhsNumber(), anonymousPatientId);
            // Only the success flag and error text of the orchestrator result are passed on to the
            // caller.
            return result.Success ? Result.Succeed() : Result.Fail(result.Error);
        }

        /// <summary>
        /// Sends an upsert built from local patient details and returns the server's identity on
        /// success, or its error on failure. Surname, first names and title each become a
        /// one-element array inside an official-use name.
        /// </summary>
        public async Task<WrappedResult<valviRel.Shared.DTO.Patient.PatientIdentity>> GetPatientIdentity(
            PatientInfo patientInfo,
            PrincipalSystemType systemProvider)
        {
            var upsertResponse =
                await ApiClientResponseHandler.GetUpsertPatientResponse(_apiClient,
                    new PatientUpsertRequest
                    {
                        Gender = patientInfo.Gender,
                        PatientName = new PatientName
                        {
                            Family = ImmutableCollectionsMarshal.AsImmutableArray(new[] { patientInfo.Surname }),
                            Given = ImmutableCollectionsMarshal.AsImmutableArray(new[] { patientInfo.FirstNames }),
                            Prefix = ImmutableCollectionsMarshal.AsImmutableArray(new[] { patientInfo.Title }),
                            Use = PatientNameUse.Official
                        },
                        DateOfBirth = patientInfo.DateOfBirthData.DateOfBirth,
                        PatientIdentity = patientInfo.PatientIdentity?.ToPatientExternalIdentityDto(),
                        WorkspaceId = _identityProvider.GetOrganisation().ValviRelId
                    });

            return upsertResponse.Success
                ? WrappedResult.Create<valviRel.Shared.DTO.Patient.PatientIdentity>(upsertResponse.Result)
                : WrappedResult.Fail<valviRel.Shared.DTO.Patient.PatientIdentity>(upsertResponse.Error);
        }

        /// <summary>
        /// Confirms that the patient open locally is the one the server holds under
        /// originalPatientId, and on a match returns the server's AnonymousPatientId. Each failure
        /// is logged and returned as Fail with a fixed message.
        /// </summary>
        public async Task<WrappedResult<Guid?>> PatientMatches(
            PatientIdentity patientIdentity, string originalPatientId)
        {
            if (originalPatientId.IsNullEmptyOrWhiteSpace())
            {
                Log.Information("[Scribe][AmbientScribeService] Patient ID is null or empty or whitespace");
                return WrappedResult.Fail<Guid?>("Failed to get patient ID from Tandem SaveToRecord message as a string");
            }

            // The ID must parse as a 32-bit int: '1234' passes, while '12a' or '99999999999'
            // fails.
            if (!int.TryParse(originalPatientId, out var patientId))
            {
                Log.Information("[Scribe][AmbientScribeService] Patient ID is not an integer");
                return WrappedResult.Fail<Guid?>("Failed to parse patient ID from Tandem SaveToRecord message to an integer");
            }

            var workspaceId = _identityProvider.GetOrganisation().ValviRelId;
            if (!workspaceId.HasValue)
            {
                Log.Information("[Scribe][AmbientScribeService] Failed to get workspace ID");
                return WrappedResult.Fail<Guid?>("Failed to get workspace ID");
            }

            var response = await ApiClientResponseHandler.GetPatientIdentityWithResponse(_apiClient, workspaceId.Value, patientId);
            if (!response.Success)
            {
                Log.Information("[Scribe][AmbientScribeService] Failed to get patient identity: {Error}", response.Error);
                return WrappedResult.Fail<Guid?>("Failed to get patient identity");
            }

            // ExternalIds may be null, in which case the missing server IDs are caught by the
            // HasValue check below.
            var responsePatientExternalIds = response.Result.ExternalIds?.PatientExternalIds;
            var requestPatientExternalIds = patientIdentity.ToPatientExternalIdListDto();

            // Each ID is projected to an anonymous {Type, Value} pair. Anonymous types compare by
            // value, so Contains below matches on both fields together.
            var responseTypeValues = responsePatientExternalIds?.ToImmutableArray(x => new { x.Type, x.Value });
            if (!responseTypeValues.HasValue)
            {
                Log.Information("[Scribe][AmbientScribeService] Failed to find patient external IDs in response from server");
                return WrappedResult.Fail<Guid?>("Failed to find patient external IDs in response from server");
            }

            var requestTypeValues = requestPatientExternalIds.ToImmutableArray(x => new { x.Type, x.Value });
            // One shared pair is enough. For example, local {A,1},{B,2} against server {B,2},{C,3}
            // matches on {B,2}, but the same type with a different value never counts as a match.
            if (requestTypeValues.Any(x => responseTypeValues.Value.Contains(x)))
            {
                return WrappedResult.Create(response.Result.AnonymousPatientId);
            }

            // Only the ID types are logged, so the identifier values stay out of the log.
            Log.Information(
                "[Scribe][AmbientScribeService] Patients do not match. Record patient external IDs: {RecordIds}. Server patient external IDs: {ServerIds}",
                requestTypeValues.Select(x => x.Type.ToString()).ToJoinedString(", "),
                responseTypeValues.Value.Select(x => x.Type.ToString()).ToJoinedString(", "));

            return WrappedResult.Fail<Guid?>("Patients do not match");
        }

        /// <summary>
        /// Returns the validator's JSON view of the items, with identifying values masked.
        /// </summary>
        public string GetScribeRedactedConsultationItems(List<ConsultationItemDto> consultationItems)
        {
            return _consultationItemValidator.GetRedactedConsultationItems(consultationItems);
        }
    }
}
