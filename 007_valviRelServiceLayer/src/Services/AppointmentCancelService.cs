/*
 * Cancels appointments in the clinical system when the organisation hub signals that cancel work
 * is available. Each ping starts up to 10 rounds, and each round asks the API for a batch of up to
 * 10 cancel items. Rounds stop early when a fetch fails, when it returns no items, or when the
 * base's `_TryProcessWork` returns false. The base hands each item to `_DoWork`, one at a time.
 * `_DoWork` validates the item, maps the patient, calls `CancelAppointment`, logs and audits the
 * outcome, and posts a success flag back to the API.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Appointment.PublicDto;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using Serilog;

namespace valviRel.ServiceLayer.Services;

public class AppointmentCancelService : SyncWorkServiceBase<AppointmentCancelWorkAvailable, AppointmentCancelWork>, IAppointmentCancelService
{
    private readonly IPatientProvider _patientProvider;

    public AppointmentCancelService(
        IOrganisationClient organisationClient,
        IApiClient apiClient,
        IClinicalSystemProvider clinicalSystemProvider,
        IPatientProvider patientProvider,
        ISchedulerProvider schedulerProvider,
        IIdentityProvider identityProvider,
        ISystemCalls systemCalls,
        IReadAppSettings readAppSettings,
        IPatientSyncAuditor auditor)
        : base(organisationClient, apiClient, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls, readAppSettings, auditor)
    {
        _patientProvider = patientProvider;
        // Set here because the override below is a getter-only auto-property, which can only be
        // assigned in a constructor.
        TimeoutForRequest = TimeSpan.FromMinutes(10);
    }

    /// <summary>
    /// The ping carries only the organisation id; the cancel items themselves are fetched
    /// separately.
    /// </summary>
    protected override AppointmentCancelWorkAvailable CreateSyncWork(OrganisationStatus status) =>
        new() { ValviRelOrgId = status.OrgId };

    protected override TimeSpan TimeoutForRequest { get; }

    protected override async Task _ProcessSyncWork(OrganisationData orgData, AppointmentCancelWorkAvailable ping)
    {
        const int batchSize = 10;
        // Caps one ping at 10 rounds of 10 items, so at most 100 cancellations per ping.
        const int maxIterations = 10;

        foreach (var _ in Enumerable.Range(0, maxIterations))
        {
            var processed = await _TryGetAndProcessAppointmentCancelWork(orgData, batchSize);
            if (!processed) break;
        }
    }

    private async Task<bool> _TryGetAndProcessAppointmentCancelWork(OrganisationData orgData, int batchSize)
    {
        var resultWork = await ApiClientResponseHandler.GetAppointmentCancelWorkWithResponse(
            _apiClient, orgData.OrgId, batchSize);

        var workToDo = resultWork.Result;
        // True when the API call failed, when `Result` is null, or when `Result` is an empty
        // array.
        if (!resultWork.Success || workToDo is not { IsEmpty: false })
        {
            Log.Information(
                "AppointmentCancelService: Could not get available work. {apiSuccess} {hasWork}",
                resultWork.Success,
                workToDo?.Any());

            return false;
        }

        // With parallelism off, items run one after another in batch order.
        return await _TryProcessWork(
            orgData,
            workToDo.Value,
            canProcessInParallel: false);
    }

    protected override async Task<bool> _DoWork(OrganisationData orgData, AppointmentCancelWork work)
    {
        // The pushes are lambdas, so `RequestId` and `AppointmentId` are read from the work item
        // each time the context needs them.
        using var _ = OperationLogContext.CreateLogContextForOperation(nameof(AppointmentCancelWork))
            .Push(() => work.RequestId)
            .Push(() => work.AppointmentId);

        // An invalid item returns false before any audit or result post, so the API hears nothing
        // about it.
        if (!_IsValid(work))
        {
            Log.Error("AppointmentCancelService: AppointmentCancelWork has missing required fields");
            return false;
        }

        var patientIdentity = PatientIdentityMapper.MapToPatientId(work.Patient);
        if (patientIdentity is null)
        {
            Log.Error("AppointmentCancelService: Cannot map from Web Patient identity to Chain Identity");
            return false;
        }

        // The elapsed time is read when logging, so it covers the `CancelAppointment` call.
        var sw = Stopwatch.StartNew();
        var principalSystemResult =
            _patientProvider.CancelAppointment(orgData, patientIdentity, work.AppointmentId);

        var isSuccess = principalSystemResult.Success;

        Log.Information(
            "AppointmentCancelService: Cancel Appointment: {success}. {patientIds} {error} {elapsedMilliseconds} ms",
            isSuccess,
            _LogDescribeTypes(patientIdentity),
            principalSystemResult.Error,
            sw.ElapsedMilliseconds);

        var resultString = $"AppointmentCancel";
        // The audit runs for failures as well as successes, and before the result is posted.
        SendAuditEvent(resultString, isSuccess, principalSystemResult.Error);

        // Only the success flag goes back to the API; the provider's error text is only logged and
        // audited.
        await _apiClient.SendAppointmentCancelWorkResult(
            new AppointmentCancelWorkResult
            {
                ValviRelOrgId = orgData.OrgId,
                RequestId = work.RequestId,
                Succeeded = isSuccess
            });

        return isSuccess;
    }

    /// <summary>
    /// Both `Patient` and `AppointmentId` are required; the mapper and the provider are not called
    /// without them.
    /// </summary>
    private static bool _IsValid(AppointmentCancelWork dto) =>
        dto.Patient is not null && dto.AppointmentId is not null;

    protected override IObservable<AppointmentCancelWorkAvailable> GetObservableWork(IOrganisationClient organisationClient) =>
        organisationClient.GetObservableAppointmentCancelWorkAvailable();

    protected override bool SyncDtoValid(AppointmentCancelWorkAvailable dto) => true; //No other validation yet but safe to add in future
}
