/*
 * Fetches self-book patient booking work for an organisation in batches and maps booking DTOs into
 * domain slots. A work-available notification from the organisation client becomes a
 * SelfBookPatientBookingWorkAvailable carrying the org id, which the base class passes to
 * _ProcessSyncWork. That method then pulls batches from the API and hands each non-empty batch to
 * _TryProcessWork until a round reports no work. Each request is allowed up to ten minutes.
 */
namespace valviRel.ServiceLayer.Services
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Net.Http;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using valviRel.Appointment.PublicDto;
    using Valvirel.Library.Extensions;
    using Desktop.Shared.Extensions;
    using Domain;
    using HubClients;
    using Interfaces;
    using Serilog;
    using Shared.Classes;
    using Shared.DTO;
    using Shared.Patient;

    public partial class AppointmentBookService : SyncWorkServiceBase<SelfBookPatientBookingWorkAvailable, SelfBookPatientBookingWork>, IAppointmentBookService
    {
        private readonly IPatientProvider _patientProvider;
        private readonly ImmutableArray<string> _slotFailureMessages = new[] { "Slot already booked", "Slot not available", "Slot not found", "Appointment not found" }.ToImmutableArray();
        private readonly ImmutableArray<string> _patientFailureMessages = new[] { "Unable to parse matched patients", "Could not find patient in Altatec" }.ToImmutableArray();

        public AppointmentBookService(IOrganisationClient organisationClient,
                                      IApiClient apiClient,
                                      IPatientProvider patientProvider,
                                      IClinicalSystemProvider clinicalSystemProvider,
                                      ISchedulerProvider schedulerProvider,
                                      IIdentityProvider identityProvider,
                                      ISystemCalls systemCalls,
                                      IReadAppSettings appSettings,
                                      IPatientSyncAuditor auditor)
            : base(organisationClient, apiClient, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls, appSettings, auditor)
        {
            _patientProvider = patientProvider;
            // The ten-minute value is read through the get-only override of TimeoutForRequest
            // below, which is assigned only here.
            TimeoutForRequest = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// Each work notification is reduced to the organisation id from its status; the rest of
        /// the status is not carried over.
        /// </summary>
        protected override SelfBookPatientBookingWorkAvailable CreateSyncWork(OrganisationStatus status)
        {
            return new SelfBookPatientBookingWorkAvailable { ValviRelOrgId = status.OrgId };
        }

        protected override TimeSpan TimeoutForRequest { get; }

        /// <summary>
        /// Runs at most 10 rounds of batch size 10, so one notification can request up to 10 × 10 =
        /// 100 work items. It stops as soon as a round returns false, for example when the API call
        /// fails or returns an empty batch.
        /// </summary>
        protected override async Task _ProcessSyncWork(OrganisationData orgData, SelfBookPatientBookingWorkAvailable work)
        {
            foreach (int _ in Enumerable.Range(0, 10))
            {
                var didGetWork = await _TryGetAndProcessAppointmentPatientBookingWork(orgData, 10);
                if (didGetWork == false)
                    return;
            }
        }

        private async Task<bool> _TryGetAndProcessAppointmentPatientBookingWork(OrganisationData orgData, int batchSize)
        {
            var wr = await _apiClient.GetSelfBookPatientBookingWorkWithResponse(orgData.OrgId, batchSize);
            var workAvailable = wr.Result;

            // Treats three cases as no work: a failed call, a null result, or an empty array. In
            // each case it logs and returns false, which ends the loop in _ProcessSyncWork.
            if (wr.Success == false || workAvailable is null || workAvailable.Value.IsEmpty)
            {
                // hasWork is logged as null when the result itself was null, and as false when the
                // array was empty.
                Log.Information("AppointmentBookService: Could not get available work. {apiSuccess} {hasWork}", wr.Success, workAvailable?.Any());
                return false;
            }

            return await _TryProcessWork(orgData, workAvailable.Value, false);
        }
        
        /// <summary>
        /// Returns null instead of throwing when the DTO is null or has no start time, and logs the
        /// serialised DTO. Callers must therefore handle null slots.
        /// </summary>
        private static BookableAppointmentSlot _MapBookableAppointment(BookableAppointment x)
        {
            if (x is null || x.StartTime.HasValue == false)
            {
                Log.Warning("AppointmentBookService: _MapBookableAppointment failure with BookableAppointment DTO {serialised}", x.SerializeSimple());
                return null;
            }

            // A missing duration stays null rather than becoming zero, and null
            // StructuredClinicians likewise give a null clinician array.
            var duration = x.Duration?.ToTimeSpan();
            return new BookableAppointmentSlot(x.Id, x.AltatecSessionId, x.StartTime.Value.DateTime, x.SlotType, x.SiteName, duration, x.Clinicians,
                x.StructuredClinicians?.ToImmutableArray(c => new valviRel.Domain.Clinician(c.UserId, c.DisplayName)));
        }

        /// <summary>
        /// A work item counts as valid only when both its Patient and its OrganisationId are
        /// present.
        /// </summary>
        private static bool _IsValid(SelfBookPatientBookingWork dto)
        {
            return dto.Patient is not null && dto.OrganisationId is not null;
        }
        
        protected override IObservable<SelfBookPatientBookingWorkAvailable> GetObservableWork(IOrganisationClient organisationClient)
        {
            return organisationClient.GetObservableSelfBookPatientBookingWorkAvailable();
        }

        /// <summary>
        /// Every work-available notification is accepted; there is no filtering at this stage.
        /// </summary>
        protected override bool SyncDtoValid(SelfBookPatientBookingWorkAvailable dto)
        {
            return true;
        }
    }
}
