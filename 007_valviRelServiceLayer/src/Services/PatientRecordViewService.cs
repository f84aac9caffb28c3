/*
 * Pulls patient record view requests for an organisation from the API, fetches each patient's raw
 * medical record from the principal clinical system and posts it back. When a work ping arrives,
 * _ProcessSyncWork calls _TryGetAndProcessRecordViewWork repeatedly, pausing between calls, and
 * stops at the first call that returns false. Each call validates the fetched work and maps the
 * patient identity. It then asks the shared WorkTracker whether another attempt is allowed,
 * records the outcome in that tracker and sends an audit event. The record goes to one of two API
 * endpoints, chosen by whether its XML parses into the type for its system.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using Serilog;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;

namespace valviRel.ServiceLayer.Services
{
    public class PatientRecordViewService : PatientSyncServiceBase<PatientRecordViewWorkAvailable>, IPatientRecordViewService
    {
        protected override TimeSpan TimeoutForRequest { get; } = TimeSpan.FromMinutes(10);
        /// <summary>
        /// With the base tracker, this 15 minute window is both how far back attempts are counted
        /// and how long they are kept, so MaxPerPatientRequestsPerDay limits failures per 15
        /// minutes, not per day.
        /// </summary>
        protected override TimeSpan PerPatientWorkAttemptPeriod { get; } = TimeSpan.FromMinutes(15);

        public PatientRecordViewService(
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

        protected override PatientRecordViewWorkAvailable CreateSyncWork(OrganisationStatus status) => new() { ValviRelOrgId = status.OrgId };

        protected override int MaxPerPatientRequestsPerDay => 100;

        protected override IObservable<PatientRecordViewWorkAvailable> GetObservableWork(IOrganisationClient organisationClient) =>
            organisationClient.GetObservableRecordViewWorkAvailable();

        /// <summary>
        /// Every ping is accepted; the real checks run on the work fetched by each call, in
        /// _IsValid.
        /// </summary>
        protected override bool SyncDtoValid(PatientRecordViewWorkAvailable dto) => true;

        protected override async Task _ProcessSyncWork(OrganisationData orgData, PatientRecordViewWorkAvailable ping)
        {
            // 30 second delay on client side so take work for 10 mins
            foreach (var _ in Enumerable.Range(0, 20))
            {
                // Any false result ends this run of up to 20 calls early, including when the
                // tracker refuses a patient or the record fetch fails.
                if (!await _TryGetAndProcessRecordViewWork(orgData))
                {
                    return;
                }

                await _systemCalls.TaskDelay(TimeSpan.FromSeconds(30));
            }
        }

        private async Task<bool> _TryGetAndProcessRecordViewWork(
            OrganisationData orgData)
        {
            var workWithResponse = await ApiClientResponseHandler.GetRecordViewWorkWithResponse(_apiClient, orgData.OrgId);
            var work = workWithResponse.Result;
            if (!workWithResponse.Success || !_IsValid(work))
            {
                Log.Information("PatientRecordAccessService: Could not get available work. {apiSuccess} {hasWork}",
                    workWithResponse.Success,
                    work?.HasWork);
                return false;
            }

            // The log scope is disposed when the method returns, so every log entry below carries
            // the request id.
            using var _ = OperationLogContext
                .CreateLogContextForOperation("PatientRecordViewWork")
                .Push(() => work.RequestId);
            
            var chainPatient = PatientIdentityMapper.MapToPatientId(work.PatientRecordToCheck);
            if (chainPatient == null)
            {
                Log.Error("PatientRecordAccessService: Cannot map from Web Patient identity to Chain Identity");
                return false;
            }

            // Refused when the patient already had a successful fetch inside the window or has
            // reached the failure limit; see CanAttemptSyncWork.
            if (!WorkTracker.CanAttemptSyncWork(chainPatient))
            {
                Log.Information("PatientRecordAccessService: Skipping getting medical record for {patient}",
                    chainPatient.AllIdentitiesDisplay());
                return false;
            }

            var stopWatch = Stopwatch.StartNew();
            var medicalRecord = _patientProvider.GetMedicalRecordRaw(orgData, chainPatient);
            var isSuccess = medicalRecord.Success;

            Log.Information(
                "PatientRecordViewService: GetMedicalRecordRaw: {success}. {patientIds} {error} {elapsedMilliseconds} ms",
                isSuccess,
                _LogDescribeTypes(chainPatient),
                medicalRecord.Error,
                stopWatch.ElapsedMilliseconds);
            // Recorded before any result is sent, so a success here blocks further fetches for
            // this patient for the rest of the window, whatever the upload below does.
            WorkTracker.RegisterGetFromPrincipalSystemAttempt(chainPatient, isSuccess);

            // A successful fetch whose system type is Unknown sends nothing to the API, but it
            // still counts as a success for the tracker, the audit and the loop.
            if (isSuccess && medicalRecord.Result.SystemType != PrincipalSystemType.Unknown)
            {
                var workResult = new PatientRecordViewWorkResult
                {
                    ValviRelOrgId = orgData.OrgId,
                    RequestId = work.RequestId,
                    Patient = work.PatientRecordToCheck,
                    PatientRecordSnapshot = new PatientRecordSnapshot
                    {
                        RawMedicalRecord = medicalRecord.Result.Xml,
                        Format = _MapFormat(medicalRecord.Result.SystemType)
                    },
                };

                // Records whose XML does not parse are still posted, through the invalid-result
                // endpoint.
                var resultResponse = _IsXmlValid(medicalRecord.Result)
                    ? await _apiClient.SendRecordViewWorkResult(workResult)
                    : await _apiClient.SendRecordViewInvalidWorkResult(workResult);
            }

            SendAuditEvent(valviRel.Shared.Constants.ClientAuditTypes.AuditEventType.PatientRecordView, isSuccess, medicalRecord.Error);

            return isSuccess;
        }

        /// <summary>
        /// True only when HasWork is true and the patient to check has a non-null, non-empty
        /// PatientExternalIds collection; a null dto gives false.
        /// </summary>
        private static bool _IsValid(PatientRecordViewWork dto) =>
            dto?.HasWork == true &&
            dto.PatientRecordToCheck is
            {
                PatientExternalIds: { } exernalIds
            } &&
            exernalIds.Any();

        /// <summary>
        /// Only Altatec and SystmOne map to a format; any other value throws
        /// ArgumentOutOfRangeException carrying that value.
        /// </summary>
        private RecordSnapshotFormat _MapFormat(PrincipalSystemType resultSystemType)
        {
            return resultSystemType switch
            {
                PrincipalSystemType.Altatec => RecordSnapshotFormat.AltatecXml,
                PrincipalSystemType.SystmOne => RecordSnapshotFormat.SystmOneXml,
                var invalidSystemType => throw new ArgumentOutOfRangeException(nameof(resultSystemType), invalidSystemType, null)
            };
        }

        /// <summary>
        /// Valid means GetClassFromString returned a non-null object for the system's XML type; any
        /// system type other than the two listed counts as invalid.
        /// </summary>
        private static bool _IsXmlValid(RawMedicalRecord rawMedicalRecord)
        {
            switch (rawMedicalRecord.SystemType)
            {
                case PrincipalSystemType.Altatec:
                    return Valvirel.Library.Extensions.XMLHelpers.GetClassFromString<valviRel.Shared.Xml.MedicalRecordType>(
                        rawMedicalRecord.Xml, "Altatec record parsing") != null;
                case PrincipalSystemType.SystmOne:
                    return Valvirel.Library.Extensions.XMLHelpers.GetClassFromString<valviRel.Shared.Xml.GetPatientRecordResponse>(
                        rawMedicalRecord.Xml, "SystemOne record parsing") != null;
                default:
                    return false;
            }
        }
    }
}
