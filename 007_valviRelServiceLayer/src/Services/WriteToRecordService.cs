/*
 * Pulls batches of write-to-record requests for an organisation from the API and writes each
 * consultation into the patient's record through the patient provider. _ProcessSyncWork fetches up
 * to 200 batches per ping, and _TryGetAndProcessWriteToRecordWork runs each item through _DoWork,
 * then waits according to _exponentialDelay. That delay is shared across items and pings, and it
 * also sets the batch size. Every item that passes validation and identity mapping produces an
 * audit event and a result posted back to the API. Unlike the record view service, this code does
 * not consult WorkTracker.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public class WriteToRecordService : PatientSyncServiceBase<WriteToRecordWorkAvailable>, IWriteToRecordService
    {
        protected override TimeSpan TimeoutForRequest { get; } = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Zero means no backoff; otherwise it holds the wait after the last failed item, from 1
        /// second doubling up to 1 hour.
        /// </summary>
        private TimeSpan _exponentialDelay = TimeSpan.Zero;

        public WriteToRecordService(
            IOrganisationClient organisationClient,
            IApiClient apiClient,
            IPatientProvider patientProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings readAppSettings,
            IPatientSyncAuditor auditor)
            : base(organisationClient, apiClient, patientProvider, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls,
                readAppSettings, auditor)
        {
        }

        protected override WriteToRecordWorkAvailable CreateSyncWork(OrganisationStatus status) => new WriteToRecordWorkAvailable { ValviRelOrgId = status.OrgId };

        protected override int MaxPerPatientRequestsPerDay => 100;

        protected override IObservable<WriteToRecordWorkAvailable> GetObservableWork(IOrganisationClient organisationClient) =>
            organisationClient.GetObservableWriteToRecordWorkAvailable();

        protected override bool SyncDtoValid(WriteToRecordWorkAvailable dto) => true;

        protected override async Task _ProcessSyncWork(OrganisationData orgData, WriteToRecordWorkAvailable ping)
        {
            foreach (var _ in Enumerable.Range(0, 200))
            {
                // Ten items per fetch normally, one while a backoff delay is in effect.
                var batchSize = _exponentialDelay == TimeSpan.Zero ? 10 : 1;
                // Stops when a fetch fails, when it returns nothing, or when no item in the batch
                // succeeded.
                if (!await _TryGetAndProcessWriteToRecordWork(orgData, batchSize))
                {
                    return;
                }
            }
        }
        
        private async Task<bool> _TryGetAndProcessWriteToRecordWork(OrganisationData orgData, int batchSize)
        {
            var fetchTime = _systemCalls.DateTimeNow;
            var workWithResponse = await ApiClientResponseHandler.GetWriteToRecordWorkWithResponse(_apiClient, orgData.OrgId, batchSize);
            var availableWork = workWithResponse.Result;

            // A null or empty batch is treated like an API failure and ends the outer loop.
            if (!workWithResponse.Success || availableWork == null || availableWork.Value.IsEmpty)
            {
                Log.Information("WriteToRecordService: Could not get available work. {apiSuccess} {hasWork}",
                    workWithResponse.Success,
                    availableWork?.Any());
                return false;
            }

            var someWorkSucceeded = false;

            foreach (var work in availableWork.Value)
            {
                // Checked before each item, and the elapsed time includes backoff waits, so a
                // batch of 10 can stop with items still unprocessed, returning whether any earlier
                // item succeeded.
                if (_systemCalls.DateTimeNow.Subtract(fetchTime) >= TimeSpan.FromMinutes(10))
                {
                    return someWorkSucceeded;
                }

                var result = await _systemCalls.TaskRunTask(() => _DoWork(orgData, work));
                // Waits after every item, success included; after a success the delay is zero.
                await _UpdateDelayAndWait(result);

                someWorkSucceeded |= result;
            }

            return someWorkSucceeded;
        }
        
        private async Task<bool> _DoWork(OrganisationData orgData, WriteToRecordWork work)
        {
            using var _ = OperationLogContext
                .CreateLogContextForOperation("WriteToRecordWork")
                .Push(() => work.RequestId);
            
            // Invalid or unmappable work returns false before any audit event or result is sent,
            // so the API receives nothing for that request.
            if (!_IsValid(work))
            {
                Log.Error("WriteToRecordService: WriteToRecordWork has missing required fields");
                return false;
            }
            
            var chainPatient = PatientIdentityMapper.MapToPatientId(work.Patient);
            if (chainPatient == null)
            {
                Log.Error("WriteToRecordService: Cannot map from Web Patient identity to Chain Identity");
                return false;
            }

            var stopWatch = Stopwatch.StartNew();
            var outcome = _patientProvider.WriteToRecord(orgData, chainPatient, work.Consultation, isBackgroundProcess: true);
            var isSuccess = outcome.Success;

            Log.Information(
                "WriteToRecordService: Write to Record: {success}. {patientIds} {error} {elapsedMilliseconds} ms",
                isSuccess,
                _LogDescribeTypes(chainPatient),
                outcome.Error, 
                stopWatch.ElapsedMilliseconds);
            SendAuditEvent(valviRel.Shared.Constants.ClientAuditTypes.AuditEventType.WriteToRecord, isSuccess, outcome.Error);

            // Sent for both outcomes, so the API also learns of failed writes.
            await _apiClient.SendWriteToRecordWorkResult(new WriteToRecordWorkResult
            {
                ValviRelOrgId = orgData.OrgId,
                RequestId = work.RequestId,
                Succeeded = isSuccess
            });

            return isSuccess;
        }

        private Task _UpdateDelayAndWait(bool isSuccess)
        {
            var oldDelay = _exponentialDelay;
            // Trace: consecutive failures give waits of 1s, 2s, 4s and so on; the thirteenth would
            // reach 4096s and is capped at 3600s. Any success resets the delay to zero.
            _exponentialDelay = isSuccess
                ? TimeSpan.Zero
                : oldDelay == TimeSpan.Zero
                    ? TimeSpan.FromSeconds(1)
                    : oldDelay.Multiply(2).Min(TimeSpan.FromHours(1));

            return _systemCalls.TaskDelay(_exponentialDelay);
        }

        /// <summary>
        /// Requires a patient and a consultation whose Items array is initialised. A null
        /// Consultation turns the comparison into null == false, which is false. An empty but
        /// initialised Items array passes.
        /// </summary>
        private static bool _IsValid(WriteToRecordWork dto) => dto.Patient is not null && dto.Consultation?.Items.IsDefault == false;
    }
}
