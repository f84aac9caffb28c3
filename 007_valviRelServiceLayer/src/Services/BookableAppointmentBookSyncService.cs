/*
 * Fetches self-book scrape work for an organisation from the API, asks the clinical system for
 * bookable appointments in each requested window, and posts the appointments back to the API. The
 * base class drives the work through the overridden hooks. GetObservableWork supplies the
 * work-available notifications. _ProcessSyncWork then pulls work items one at a time and hands
 * each batch to the base _TryProcessWork. _DoWork handles a single SelfBookScrapeWork item end to
 * end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using Serilog;
using valviRel.Appointment.PublicDto;
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services
{
    public class BookableAppointmentBookSyncService : SyncWorkServiceBase<SelfBookScrapeWorkAvailable, SelfBookScrapeWork>, IBookableAppointmentBookSyncService
    {
        protected override TimeSpan TimeoutForRequest { get; } = TimeSpan.FromMinutes(10);
        public BookableAppointmentBookSyncService(
            IOrganisationClient organisationClient,
            IApiClient apiClient,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings appSettings,
            IPatientSyncAuditor auditor)
            : base(organisationClient, apiClient, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls, appSettings, auditor)
        {
        }
        /// <summary>
        /// Builds a work-available notification that carries only the organisation id from the
        /// status.
        /// </summary>
        protected override SelfBookScrapeWorkAvailable CreateSyncWork(OrganisationStatus status)
        {
            return new SelfBookScrapeWorkAvailable()
            {
                ValviRelOrgId = status.OrgId,
            };
        }

        protected override IObservable<SelfBookScrapeWorkAvailable> GetObservableWork(IOrganisationClient organisationClient)
        {
            return organisationClient.GetObservableBookableAppointmentBookWorkAvailable();
        }

        /// <summary>
        /// Accepts every notification, because no field is checked.
        /// </summary>
        protected override bool SyncDtoValid(SelfBookScrapeWorkAvailable dto)
        {
            return true;
        }

        /// <summary>
        /// Drains queued work one item at a time, making up to ten fetches with a batch size of 1.
        /// It stops at the first fetch that fails, returns nothing, or whose processing reports
        /// failure. For example, with three items queued, rounds one to three process them and
        /// round four finds no work and returns.
        /// </summary>
        protected override async Task _ProcessSyncWork(OrganisationData orgData, SelfBookScrapeWorkAvailable ScrapeWork)
        {
            for (int i = 0; i < 10; i++)
            {
                if (!await _TryGetAndProcessBookableAppointmentBookWork(orgData, 1))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false when the API call fails or yields a null or empty batch, which ends the
        /// caller's loop. Otherwise the outcome comes from the base _TryProcessWork.
        /// </summary>
        private async Task<bool> _TryGetAndProcessBookableAppointmentBookWork(OrganisationData orgData, int batchSize)
        {
            var workWithResponse = await ApiClientResponseHandler.GetSelfBookScrapeWorkWithResponse(_apiClient, orgData.OrgId, batchSize);

            var work = workWithResponse.Result;

            if (!workWithResponse.Success || (work == null || work.Value.IsEmpty))
            {
                Log.Information(
                    "BookableAppointmentBookSyncService: Could not get available work. {apiSuccess} {hasWork}",
                    workWithResponse.Success,
                    work?.Any());
                return false;
            }

            return await _TryProcessWork(orgData, work.Value, true);
        }

        /// <summary>
        /// Returns true only when both the clinical-system query and the post of its result
        /// succeed.
        /// </summary>
        protected override async Task<bool> _DoWork(OrganisationData orgData, SelfBookScrapeWork work)
        {
            using var logContext = OperationLogContext
                .CreateLogContextForOperation("SelfBookScrapeWork")
                .Push(() => work.RequestId)
                .Push(() => work.From)
                .Push(() => work.To)
                .Push(() => work.SlotTypes);

            // From and To are both required, and a request missing either is rejected before
            // anything is posted.
            if (!_IsValid(work))
            {
                Log.Error("BookableAppointmentBookSyncService: BookableAppointmentBookWork has missing required fields");
                return false;
            }

            var clientTime = _systemCalls.DateTimeOffsetNow;

            // A server-supplied Now that differs from the client clock by more than 30 minutes in
            // either direction fails the request. For example, client 10:00 against server 10:45
            // gives 45 minutes. A failure result with no appointments and the original window is
            // still posted, so the request gets an answer.
            if (work.Now is { } now && Math.Abs((clientTime - now).TotalMinutes) > 30)
            {
                Log.Information("BookableAppointmentBookSyncService: DateTimeOffset.Now mismatch {clientTime} vs {serverTime}", clientTime, now);

                var cancelResult = await _apiClient.SendSelfBookScrapeBookWorkResult(new SelfBookScrapeBookWorkResult
                {
                    OrganisationId = orgData.OrgId,
                    RequestId = work.RequestId,
                    Success = false,
                    From = work.From,
                    To = work.To,
                    Appointments = ImmutableArray<BookableAppointment>.Empty,
                });

                return false;
            }

            // Clamps the start to the client's current time so past slots are not requested. For
            // example, From 09:00 with a clock of 10:00 queries from 10:00. The clamped value, not
            // the original From, is what gets posted back.
            var from = (work.From < clientTime) ? clientTime : work.From;

            // The elapsed time is only reported in the log line below.
            var timer = Stopwatch.StartNew();

            // The clinical system is queried with local wall-clock times converted from the
            // offsets.
            var result = _clinicalSystemProvider.GetBookableAppointments(orgData, from.Value.LocalDateTime, work.To.Value.LocalDateTime, work.SlotTypes);

            var success = result.Success;

            Log.Information(
                "BookableAppointmentBookSyncService: GetBookableAppointments: {from} {success}. {bookableAppointmentCount} {error} {elapsedMilliseconds} ms {failedSessionIdCount}. {fromAsDateTime}, {fromOrNow}",
                work.From,
                success,
                result.Result?.Appointments?.Count,
                result.Error,
                timer.ElapsedMilliseconds,
                result.Result?.FailedSessionIds?.Length,
                work.From?.DateTime,
                from);

            SendAuditEvent("BookableAppointmentBookSync", success, result.Error);

            // On failure an empty list is sent. The DateTimeOffset constructor turns slot times
            // into offsets using the local offset unless the DateTime is UTC. Missing structured
            // clinicians or a missing duration stay null.
            var bookableAppointments = success
                ? result.Result.Appointments.ToImmutableArray(x =>
                    new BookableAppointment()
                    {
                        Id = x.AppointmentId,
                        AltatecSessionId = x.AltatecSessionId,
                        SlotType = x.SlotType,
                        SiteName = x.SiteName,
                        StartTime = new DateTimeOffset(x.Time),
                        Clinicians = x.Clinicians,
                        StructuredClinicians = x.StructuredClinicians?.ToImmutableArray(c => new valviRel.Appointment.PublicDto.Clinician() { UserId = c.UserId, DisplayName = c.DisplayName }),
                        Duration = x.Duration is { } duration ? TimeSpanDto.FromTimeSpan(duration) : null
                    })
                : ImmutableArray<BookableAppointment>.Empty;

            // This is posted on failure too, carrying the empty list and any failed session ids
            // the result holds.
            var appointmentsResult = await _apiClient.SendSelfBookScrapeBookWorkResult(new SelfBookScrapeBookWorkResult
            {
                OrganisationId = orgData.OrgId,
                RequestId = work.RequestId,
                Success = success,
                From = from,
                To = work.To,
                Appointments = bookableAppointments,
                SourceSystemType = result.Result?.SystemType.ToDto(),
                FailedSessionIds = result.Result?.FailedSessionIds,
            });

            return success && appointmentsResult.Success;
        }

        private static bool _IsValid(SelfBookScrapeWork dto)
        {
            return dto.From.HasValue && dto.To.HasValue;
        }
    }
}
