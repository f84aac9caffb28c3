/*
 * Reads a patient's demographics from the local patient provider and, when the user is approved
 * and the requested workspace matches the signed-in organisation, sends them to the server as a
 * patient-details update. FetchDemographicsAndPushToServer drives the flow: it fetches, tries the
 * push, then builds its result from whatever the server returned. Each push-path check that fails
 * is logged and yields null, so the caller still gets demographics-only data. Only a failed local
 * fetch makes the whole call return null.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Service;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class PatientDemographicsService : IPatientDemographicsService
    {
        public PatientDemographicsService(
            IIdentityProvider identityProvider,
            IPatientProvider patientProvider,
            IApiClient apiClient)
        {
            _identityProvider = identityProvider;
            _apiClient = apiClient;
            _patientProvider = patientProvider;
        }

        public async Task<MaterialisedPatientDemographics> FetchDemographicsAndPushToServer(int workspaceId,
            PatientIdentity patientIdentity)
        {
            var patientDemographics = FetchPatientDemographics(patientIdentity);
            if (patientDemographics == null)
            {
                return null;
            }

            // A null response (unapproved user, workspace mismatch or failed API call) falls
            // through to the demographics-only result below.
            var patientIdentityResponse = await _TryPushDemographicsToServer(patientDemographics, patientIdentity, workspaceId);
            var combinedPatientIdentity =
                PatientIdentityMapper.MapToPatientId(patientIdentityResponse?.PatientId.PatientExternalIdentity);

            // The full result needs both the server's ValviRel id and the mapped external
            // identity; if either is missing, the local demographics are returned on their own.
            if (patientIdentityResponse?.PatientId.ValviRelId == null || combinedPatientIdentity == null)
            {
                return MaterialisedPatientDemographics.CreateDemographicsOnly(patientDemographics);
            }

            // The combined identity from the server is attached to the demographics before they
            // are paired with the server id.
            var patientDemographicsWithCombinedIdentity = 
                patientDemographics.TryUpcastWithCombinedIdentity(
                    combinedPatientIdentity);

            return MaterialisedPatientDemographics.Create(
                patientIdentityResponse.PatientId.ValviRelId, patientDemographicsWithCombinedIdentity);
        }

        public IPatientDemographics FetchPatientDemographics(PatientIdentity patientIdentity)
        {
            // The provider call runs through PerformSafe with the failure message and Error log
            // level; the wrapped result carries either the demographics or an error.
            var demographicsResult = PerformSafe.Perform(() =>
                    _patientProvider.GetPatientDemographics(patientIdentity), _failureMessage, LogEventLevel.Error);
            var patientDemographics = demographicsResult?.Result;

            // A null result, whether from an error or from the provider returning nothing, is
            // logged at Information level with any error and handed back as null.
            if (patientDemographics == null)
            {
                Log.Information("PatientDemographicsService: {message} due to error {error}", _failureMessage,
                    demographicsResult?.Error);
            }

            return patientDemographics;
        }

        /// <summary>
        /// Returns null without calling the server unless the user is approved and the requested
        /// workspace is the organisation the user is signed into.
        /// </summary>
        private async Task<UpdatePatientIdentityResponse> _TryPushDemographicsToServer(
            IPatientDemographicsBasic demographics,
            PatientIdentity patientIdentity,
            int workspaceId)
        {
            if (!_identityProvider.IsUserApproved())
            {
                Log.Warning("PatientDemographicsService: User not approved when pushing demographics to server");
                return null;
            }

            // ValviRelId is nullable here; _IsCurrentWorkspace treats null as not current.
            var authorisedWorkspaceId = _identityProvider.GetOrganisation().ValviRelId;
            return _IsCurrentWorkspace(authorisedWorkspaceId, workspaceId)
                ? await _PushDemographicsToServer(demographics, patientIdentity, OrgId.Create(workspaceId))
                : null;
        }

        /// <summary>
        /// Example: current 12 and other 12 returns true; current 12 and other 7, or current null,
        /// logs a warning and returns false.
        /// </summary>
        private bool _IsCurrentWorkspace(int? current, int other)
        {
            if (current.HasValue == false)
            {
                Log.Warning("PatientDemographicsService: Unset OrgId when pushing demographics to server");
                return false;
            }
  
            if (current != other)
            {
                Log.Warning(
                    "PatientDemographicsService: Attempted to push demographics to server for non current workspace: {currentWorkspaceId}, {otherWorkspaceId}",
                    current, other);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an update request from the patient's external identity and demographics for the
        /// given organisation, and returns the server's response, or null when the call reports
        /// failure.
        /// </summary>
        private async Task<UpdatePatientIdentityResponse> _PushDemographicsToServer(
            IPatientDemographicsBasic demographics, PatientIdentity patientIdentity, OrgId orgId)
        {
            var extPatientId = patientIdentity.ToPatientExternalIdentityDto();

            var request = new UpdatePatientDetailsRequest
            {
                OrganisationId = orgId.Id,
                Patient = PatientThreadHelpers.BuildUpdatedPatientThreadPatient(extPatientId, demographics)
            };

            var result = await _apiClient.PatientThreadUpdatePatientDetailsWithResponse(request);
            // A failed call is logged with its error and turned into null, which keeps the
            // caller's fallback to a demographics-only result.
            if (!result.Success)
            {
                Log.Warning("PatientDemographicsService: Failed to push demographics to server {reason}",
                    result.Error);
                return null;
            }

            return result.Result;
        }


        private readonly IIdentityProvider _identityProvider;
        private readonly IPatientProvider _patientProvider;
        private readonly IApiClient _apiClient;

        /// <summary>
        /// Shared by the PerformSafe call and the Information log that follows it.
        /// </summary>
        private const string _failureMessage = "Failed to fetch patient demographics";
    }
}
