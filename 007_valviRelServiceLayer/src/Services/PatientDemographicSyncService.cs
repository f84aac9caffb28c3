/*
 * Reads patient demographics from the clinical system for patients named in pushed work, and
 * reports them to the API. Work arrives only through the hub's demographic observable: there is no
 * initial fetch, no fetch while the hub is down, and no work built from organisation status. Each
 * patient identity is mapped, checked against `WorkTracker`, fetched, and recorded as an attempt.
 * Patients that succeed become `PatientDemographicUpdate` entries, and the rest are dropped. A
 * non-empty set is sent in one result and then audited.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Serilog;

namespace valviRel.ServiceLayer.Services;

public class PatientDemographicSyncService :
    PatientSyncServiceBase<PatientDemographicsSyncWork>,
    IPatientDemographicSyncService
{
    protected override TimeSpan TimeoutForRequest =>
        TimeSpan.FromMinutes(10);

    public PatientDemographicSyncService(
        IOrganisationClient organisationClient,
        IApiClient apiClient,
        IPatientProvider patientProvider,
        IClinicalSystemProvider clinicalSystemProvider,
        ISchedulerProvider schedulerProvider,
        IIdentityProvider identityProvider,
        ISystemCalls systemCalls,
        IReadAppSettings readAppSettings,
        IPatientSyncAuditor auditor
    ) : base(
        organisationClient,
        apiClient,
        patientProvider,
        clinicalSystemProvider,
        schedulerProvider,
        identityProvider,
        systemCalls,
        readAppSettings,
        auditor) { }

    protected override bool AttemptInitialWorkFetch => false;
    protected override bool AttemptRoutineWorkFetchIfHubDown => false;

    /// <summary>
    /// Returns null for any status; work here comes only from the DTOs of `GetObservableWork`.
    /// </summary>
    protected override PatientDemographicsSyncWork CreateSyncWork(OrganisationStatus status) => null;

    protected override int MaxPerPatientRequestsPerDay => 2;

    protected override IObservable<PatientDemographicsSyncWork> GetObservableWork(IOrganisationClient organisationClient) =>
        organisationClient.GetObservablePatientDemographicWorkToDo();

    /// <summary>
    /// Rejects work whose patient list is null or empty.
    /// </summary>
    protected override bool SyncDtoValid(PatientDemographicsSyncWork dto) =>
        dto.PatientDemographicsToCheck is { IsEmpty: false };

    protected override async Task _ProcessSyncWork(OrganisationData orgData, PatientDemographicsSyncWork work)
    {
        // The log context holds only the operation name; per-patient identities appear in
        // individual log messages.
        using var _ = OperationLogContext.CreateLogContextForOperation(nameof(PatientDemographicsSyncWork));

        // With `?.`, a null patient list leaves `patientDemographicUpdates` null instead of
        // throwing.
        var patientDemographicUpdates = work.PatientDemographicsToCheck?
            .Select
            (
                patientIdentityDto =>
                {
                    var patientIdentity = PatientIdentityMapper.MapToPatientId(patientIdentityDto);
                    if (patientIdentity is null)
                    {
                        Log.Error("PatientDemographicSyncService: Cannot map from Web Patient identity to Chain Identity");
                        return null;
                    }

                    // Patients the tracker rejects are skipped without contacting the clinical
                    // system.
                    if (!WorkTracker.CanAttemptSyncWork(patientIdentity))
                    {
                        Log.Information("PatientDemographicSyncService: Skipping getting demographics for {patient}", patientIdentity.AllIdentitiesDisplay());
                        return null;
                    }

                    var sw = Stopwatch.StartNew();
                    var principalSystemResult =
                        _patientProvider.GetPatientDemographicsWithRegistration(orgData, patientIdentity);
                    var isSuccess = principalSystemResult.Success;

                    Log.Information(
                        "PatientDemographicSyncService: GetPatientDemographicsWithRegistration: {success}. {patientIds} {error} {elapsedMilliseconds} ms",
                        isSuccess,
                        _LogDescribeTypes(patientIdentity),
                        principalSystemResult.Error,
                        sw.ElapsedMilliseconds);

                    // Recorded before the failure return, so failed fetches are registered with
                    // the tracker as well as successful ones.
                    WorkTracker.RegisterGetFromPrincipalSystemAttempt(patientIdentity, isSuccess);

                    if (!isSuccess) return null;

                    // `GetUser` is read synchronously through `Result` for each patient; a null
                    // user leaves `ClinicalSystem` null.
                    var user = _clinicalSystemProvider.GetUser().Result;
                    var result = principalSystemResult.Result;
                    var updateDto = new PatientDemographicUpdate
                    {
                        PatientIdentity = patientIdentity.ToPatientExternalIdentityDto(),
                        MobileNumber = result.PatientDemographics.Contact.GetMobilePhoneNumber(),
                        CancelMessagesType = result.PatientRegistration.GetCancelType(),
                        ClinicalSystem = user?.ConnectionType.MapConnectionType()
                    };

                    return updateDto;
                }
            )
            .FilterNotNullImmutableArray();

        // True when the list was null or every patient was dropped; the API is then not called and
        // no audit is sent.
        if (patientDemographicUpdates?.None() ?? true)
        {
            Log.Information("PatientDemographicSyncService: No work received");
            return;
        }

        await _apiClient.SendPatientDemographicSyncResult(
            new PatientDemographicSyncWorkResult
            {
                ValviRelOrgId = orgData.OrgId,
                PatientDemographicUpdates = patientDemographicUpdates
            });
        // Audited as a success once the send completes, whatever individual patients failed
        // earlier.
        SendAuditEvent("PatientDemographicSync", true, null);
    }
}
