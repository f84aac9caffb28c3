/*
 * Answers demographics-work notifications for an organisation by pulling batches of fetch requests
 * from the API, reading each patient's demographics and SMS consent through the patient provider,
 * and posting one result back per request. The overrides feed the base class its notification
 * source, request timeout, per-patient daily cap and DTO check, while _ProcessSyncWork drives the
 * batch loop. Each request in a batch runs as its own task, and the loop stops once a batch yields
 * no work or no successful request. Every lookup outcome is recorded in WorkTracker, so a patient
 * whose previous attempts within the period all failed gets an immediate failure result instead of
 * another clinical-system call.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.PatientSync
{
    public class FetchDemographicsService : PatientSyncServiceBase<FetchDemographicsWorkAvailable>, IFetchDemographicsService
    {
        protected override TimeSpan TimeoutForRequest { get; } = TimeSpan.FromMinutes(10);

        public FetchDemographicsService(IOrganisationClient organisationClient,
            IApiClient apiClient,
            IPatientProvider patientProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings appSettings,
            IPatientSyncAuditor auditor) :
            base(organisationClient, apiClient, patientProvider, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls, appSettings, auditor)
        {
        }

        /// <summary>
        /// The notification carries only the organisation id; the actual requests are fetched later
        /// in batches.
        /// </summary>
        protected override FetchDemographicsWorkAvailable CreateSyncWork(OrganisationStatus status)
        {
            return new FetchDemographicsWorkAvailable()
            {
                ValviRelOrgId = status.OrgId
            };
        }

        /// <summary>
        /// Per-patient request cap per day that the base class works with.
        /// </summary>
        protected override int MaxPerPatientRequestsPerDay => 100;

        protected override IObservable<FetchDemographicsWorkAvailable> GetObservableWork(IOrganisationClient organisationClient)
        {
            return organisationClient.GetObservableFetchDemographicsWorkAvailable();
        }

        /// <summary>
        /// Every notification is accepted because it holds nothing beyond the organisation id to
        /// validate.
        /// </summary>
        protected override bool SyncDtoValid(FetchDemographicsWorkAvailable dto) => true;

        /// <summary>
        /// Handles at most 200 batches of 10, so one notification covers up to 2000 requests. It
        /// returns early as soon as a batch fails to produce work or produces no successful
        /// request.
        /// </summary>
        protected override async Task _ProcessSyncWork(OrganisationData orgData, FetchDemographicsWorkAvailable work)
        {
            foreach (var _ in Enumerable.Range(0, 200))
            {
                var success = await _TryGetAndProcessFetchDemographicsWork(orgData, 10);

                if (!success)
                {
                    return;
                }
            }
        }

        private async Task<bool> _TryGetAndProcessFetchDemographicsWork(OrganisationData orgData, int batchSize)
        {
            var getWorkResult = await ApiClientResponseHandler.GetFetchDemographicsWorkWithResponse(_apiClient, orgData.OrgId, batchSize);
            // Result?.IsEmpty is a nullable bool, so comparing it with != false is true both when
            // Result is null and when it is empty. Either case, or an API failure, ends the loop.
            if (!getWorkResult.Success || getWorkResult.Result?.IsEmpty != false)
            {
                Log.Information("FetchDemographicsService: Could not get available work. {apiSuccess} {hasWork}", getWorkResult.Success, getWorkResult.Result?.Any());
                return false;
            }

            // Every request in the batch starts through _systemCalls.TaskRunTask and they are
            // awaited together, so one slow patient delays only the completion of its batch.
            var workResults = await Task.WhenAll(getWorkResult.Result.Value.Select(w =>
                    _systemCalls.TaskRunTask(() =>
                        _DoWork(orgData, w))));

            // One success is enough to keep looping. A batch in which every request failed stops
            // processing, even if more work remains on the server.
            return workResults.Any(x => x);
        }

        private async Task<bool> _DoWork(OrganisationData orgData, FetchDemographicsWork work)
        {
            // Pushes the request id into the log context so every log line in this method carries
            // it until the scope is disposed.
            using var logContext = OperationLogContext
                .CreateLogContextForOperation("FetchDemographicsWork")
                .Push(() => work.RequestId);

            if (!_IsValid(work))
            {
                Log.Error("FetchDemographicsService: FetchDemographicsWork has missing required fields");
                return false;
            }

            var patientId = PatientIdentityMapper.MapToPatientId(work.Patient);

            if (patientId == null)
            {
                Log.Error("FetchDemographicsService: Cannot map from Web Patient identity to Chain Identity");
                return false;
            }

            // The server still receives a failure result for this request, so it is answered
            // without another provider call.
            if (WorkTracker.FailedOnAllPreviousAttemptsWithinPeriod(patientId))
            {
                Log.Information("FetchDemographicsService: Short-circuiting EMR Get PatientDemographics call due to previous failure: {requestId} {patientIds}",
                    work.RequestId, _LogDescribeTypes(patientId));

                var failedWorkResult = _CreateFetchDemographicsWorkResult(orgData.OrgId, work.RequestId, success: false, null, null);
                await _apiClient.SendFetchDemographicsWorkResult(failedWorkResult);

                return false;
            }

            var stopwatch = Stopwatch.StartNew();
            var providerPatient = _patientProvider.GetPatientDemographicsWithConsentRecord(orgData, patientId);
            var isSuccess = providerPatient.Success;
            // Recording the outcome here is what feeds the short-circuit check above on later
            // attempts for the same patient.
            WorkTracker.RegisterGetFromPrincipalSystemAttempt(patientId, isSuccess);

            Log.Information("FetchDemographicsService: Get PatientDemographics: {success}. {patientIds} {error} {elapsedMilliseconds} ms",
                isSuccess, _LogDescribeTypes(patientId), providerPatient.Error, stopwatch.ElapsedMilliseconds);
            SendAuditEvent("PatientDemographicSync", isSuccess, providerPatient.Error);

            // On failure Result may be null, so demographics and consent are passed as null and
            // ignored by the builder.
            var workResult = _CreateFetchDemographicsWorkResult(orgData.OrgId, work.RequestId, providerPatient.Success, providerPatient.Result?.PatientDemographics, providerPatient.Result?.SmsConsent.HasConsented);

            await _apiClient.SendFetchDemographicsWorkResult(workResult);

            return isSuccess;
        }

        private static bool _IsValid(FetchDemographicsWork dto) =>
            dto.Patient != null;

        /// <summary>
        /// When success is false, every field except the organisation and request ids is null, and
        /// patientDemographics is never dereferenced. When success is true, patientDemographics
        /// must be non-null.
        /// </summary>
        private static FetchDemographicsWorkResult _CreateFetchDemographicsWorkResult(int orgId, string requestId, bool success,
            IPatientDemographics patientDemographics, bool? hasSmsConsent)
        {
            var result = new FetchDemographicsWorkResult
            {
                ValviRelOrgId = orgId,
                RequestId = requestId,
                PatientIdentity = success ? patientDemographics.PatientIdentity.ToPatientExternalIdentityDto() : null,
                MobileNumber = success ? patientDemographics.Contact.GetMobilePhoneNumber() : null,
                Names = success ? PatientDemographicMapper.MapDemographicNames(patientDemographics).AsNullable() : null,
                Gender = success ? patientDemographics.Gender.ToString() : null,
                DateOfBirth = success ? patientDemographics.DateOfBirth : null,
                HasSmsConsent = success ? hasSmsConsent : null
            };

            return result;
        }
    }
}
