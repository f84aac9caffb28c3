/*
 * Pulls appointment-book work for an organisation from the API, reads the booked appointments in
 * each requested time window from the clinical system, and posts the mapped appointments back. A
 * ping for an organisation reaches _ProcessSyncWork, which fetches single-item batches and passes
 * each to the base class's _TryProcessWork. _DoWork is the override that handles one work item: it
 * validates the item, rejects it if the clocks disagree, reads appointments, audits the read and
 * reports the result. The API client, clinical system provider and system clock all come from the
 * base class.
 */
using System.Linq;
using System.Threading.Tasks;
using valviRel.Appointment.PublicDto;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;

namespace valviRel.ServiceLayer.Services
{
    using Appointment = valviRel.Appointment.PublicDto.Appointment;
    using Clinician = valviRel.Appointment.PublicDto.Clinician;

    public class AppointmentBookSyncService : SyncWorkServiceBase<AppointmentBookWorkAvailable, AppointmentBookWork>,
        IAppointmentBookSyncService
    {
        protected override TimeSpan TimeoutForRequest { get; } = TimeSpan.FromMinutes(10);

        public AppointmentBookSyncService(
            IOrganisationClient organisationClient,
            IApiClient apiClient,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings appSettings,
            IPatientSyncAuditor auditor)
            : base(organisationClient, apiClient, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls,
                appSettings, auditor)
        {
        }

        protected override AppointmentBookWorkAvailable CreateSyncWork(OrganisationStatus status)
        {
            // The ping carries only the organisation id taken from the status.
            return new AppointmentBookWorkAvailable
            {
                ValviRelOrgId = status.OrgId
            };
        }

        protected override async Task _ProcessSyncWork(OrganisationData orgData, AppointmentBookWorkAvailable ping)
        {
            // At most ten work items are handled per ping, one per fetch. The loop stops early at
            // the first failed fetch, empty batch or unsuccessful processing.
            foreach (int i in Enumerable.Range(0, 10))
            {
                bool success = await _TryGetAndProcessAppointmentBookWork(orgData, 1);
                if (!success)
                    break;
            }
        }

        private async Task<bool> _TryGetAndProcessAppointmentBookWork(OrganisationData orgData, int batchSize)
        {
            var workResult = await ApiClientResponseHandler.GetAppointmentBookWorkWithResponse(_apiClient, orgData.OrgId, batchSize);
            var work = workResult.Result;
            // This is true when the API call failed or the result is null or empty, so work.Value
            // below is only reached with at least one item.
            if (!workResult.Success || work is not { IsEmpty: false })
            {
                Serilog.Log.Information("AppointmentBookSyncService: Could not get available work. {apiSuccess} {hasWork}",
                    workResult.Success, work?.Any());
                return false;
            }

            return await _TryProcessWork(orgData, work.Value, true);
        }

        protected override async Task<bool> _DoWork(OrganisationData orgData, AppointmentBookWork work)
        {
            // RequestId, From and To are attached to every log entry written inside this method
            // until the context is disposed at its end.
            using var logContext = OperationLogContext.CreateLogContextForOperation("AppointmentBookWork", null)
                .Push(() => work.RequestId)
                .Push(() => work.From)
                .Push(() => work.To);

            // Both ends of the window are required because the read and the result below use From
            // and To.
            if (!_IsValid(work))
            {
                Serilog.Log.Error("AppointmentBookSyncService: AppointmentBookWork has missing required fields");
                return false;
            }

            var now = _systemCalls.DateTimeOffsetNow;
            // A server time more than 30 minutes away from local time rejects the work. For
            // example, a local time of 10:00 against a server time of 10:45 gives 45 minutes, so a
            // failed result with no appointments is posted and false is returned, whatever that
            // post returns.
            if (work.Now.HasValue && Math.Abs((now - work.Now.Value).TotalMinutes) > 30)
            {
                Serilog.Log.Information("AppointmentBookSyncService: DateTimeOffset.Now mismatch {clientTime} vs {serverTime}", now, work.Now.Value);

                var dodgyNowResponse = await _apiClient.SendAppointmentBookWorkResult(new AppointmentBookWorkResult
                {
                    OrganisationId = orgData.OrgId,
                    RequestId = work.RequestId,
                    Success = false,
                    From = work.From,
                    To = work.To,
                    Appointments = ImmutableArray<Appointment>.Empty,
                });
                return false;
            }


            // A window that starts in the past is clamped to start now. For example, From 08:00
            // with now 09:15 gives 09:15. The clamped start is what gets reported back, while the
            // log line below records the original From.
            var from = work.From is { } a && a < now ? now : work.From;
            var sw = Stopwatch.StartNew();
            // The clinical system is queried in local wall-clock time.
            var appointmentsResult = _clinicalSystemProvider.GetBookedAppointments(orgData, from!.Value.LocalDateTime, work.To!.Value.LocalDateTime);
            var success = appointmentsResult.Success;
            Log.Information("AppointmentBookSyncService: GetBookedAppointments: {from} {success}. {bookedAppointmentCount} {error} {elapsedMilliseconds} ms",
                work.From, success, appointmentsResult.Result?.Appointments?.Count, appointmentsResult.Error, sw.ElapsedMilliseconds);

            // The audit event is sent whether the read succeeded or failed.
            SendAuditEvent("AppointmentBookSync", success, appointmentsResult.Error);

            // On a failed read an empty list is still posted, with Success false. StartTime takes
            // its offset from the Kind of x.Time, so unspecified or local times get the local
            // offset.
            var appointments = success ? appointmentsResult.Result.Appointments.ToImmutableArray(x => new Appointment
            {
                Id = x.AppointmentId,
                AltatecSessionId = x.AltatecSessionId,
                SlotType = x.SlotType,
                SiteName = x.SiteName,
                StartTime = new DateTimeOffset(x.Time),
                BookedPatientDemographics = PatientDemographicMapper.MapDemographicsDto<PatientDemographicDetails>(x.Patient.TryUpcastToFullDemographics()),
                StructuredClinicians = x.Clinicians.Select(clinician => new Clinician
                {
                    UserId = clinician.UserId,
                    DisplayName = clinician.DisplayName
                }).ToImmutableArray()
            }) : ImmutableArray<Appointment>.Empty;
            var workResultPost = await _apiClient.SendAppointmentBookWorkResult(new AppointmentBookWorkResult
            {
                OrganisationId = orgData.OrgId,
                RequestId = work.RequestId,
                Success = success,
                From = from,
                To = work.To,
                Appointments = appointments,
                SourceSystemType = appointmentsResult?.Result?.SystemType.ToDto(),
            });

            // Both the appointment read and the result post must succeed for the item to count as
            // done.
            var fullyOk = success && workResultPost.Success;
            return fullyOk;
        }

        private static bool _IsValid(AppointmentBookWork dto)
        {
            // Only the window bounds are checked, and RequestId is not validated.
            return dto.From is not null && dto.To is not null;
        }

        protected override IObservable<AppointmentBookWorkAvailable> GetObservableWork(IOrganisationClient organisationClient)
        {
            return organisationClient.GetObservableAppointmentBookWorkAvailable();
        }

        /// <summary>
        /// Every ping is accepted without checks.
        /// </summary>
        protected override bool SyncDtoValid(AppointmentBookWorkAvailable dto)
        {
            return true;
        }
    }
}
