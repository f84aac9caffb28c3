/*
 * Declares the application settings service. It reads and observes AppSettings, gives lookup lists
 * for location types and Vision regions, and has one setter per setting, including mock principal
 * system, validation mode and artificial delays. It also refreshes from the server, reads and
 * updates machine details, and publishes hub state and forced logout.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using MachineDetails = valviRel.ServiceLayer.Entities.MachineDetails;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;

namespace valviRel.ServiceLayer.Interfaces
{
  public interface ISettingsService
  {
    AppSettings GetAppSettings();
    IWebViewPlaywrightEnvSettings GetUnifiedInboxPlaywrightEnvSettings();
    ImmutableArray<LocationType> GetLocationTypes();
    ImmutableArray<VisionRegion> GetVisionRegions();
    /// <summary>
    /// withInitialValue defaults to true.
    /// </summary>
    IObservable<AppSettings> GetObservableAppSettings(bool withInitialValue = true);
    IObservable<OrganisationUsersApproval> GetObservableOrganisationUserStatus();

    /// <summary>
    /// The disclaimer flag is a nullable bool, so null can be read and written beside true and
    /// false.
    /// </summary>
    bool? GetIsDisclaimerTicked();

    void UpdateIsDisclaimerTicked(bool? hasTickedDisclaimer);
    void UpdateOrganisationAltatecCDB(int? cdb);
    void UpdateWebViewBaseUrl(string url);
    void UpdateValvirelPrNumber(int? valvirelPrNumber);
    void IncludeUpdaterInLocalUserStartupPrograms(string filePath);
    void UpdateIsValidationMode(bool isValidationMode);
    void UpdateUseMockPrincipalSystem(bool useMockPrincipalSystem);
    void UpdateFeatureEnabled(FeatureName featureName, bool isEnabled);
    void UpdateLocationType(LocationType locationType);
    void UpdateVisionRegion(VisionRegion visionRegion);
    /// <summary>
    /// Each artificial delay is a nullable TimeSpan, so these setters accept null.
    /// </summary>
    void UpdateArtificialRequestDelay(TimeSpan? artificialRequestDelay);
    void UpdateArtificialSchedulerDelay(TimeSpan? artificialSchedulerDelay);
    void UpdateArtificialSignalRPushDelay(TimeSpan? artificialSignalRPushDelay);
    Task RefreshFromServer();
    IObservable<MachineDetails> GetObservableRequestMachineDetails();
    /// <summary>
    /// Returns machine details once as a WrappedResult, separate from the machine details
    /// observable above.
    /// </summary>
    Task<WrappedResult<MachineDetails>> GetMachineDetails();
    Task<Result> UpdateMachineDetails(MachineDetails machineDetails);
    IObservable<HubConnectionState> GetObservableHubState();
    /// <summary>
    /// Forced logout carries no data, so the stream is of Unit.
    /// </summary>
    IObservable<Unit> GetObservableForceLogout();
    void ChangeValviRelTeamMemberToolsEnabled(bool isEnabled);
    void UpdateMockPrincipalSystemType(PrincipalSystemType mockPrincipalSystemType);
    void UpdatePromptUserToJoinWorkspace(bool promptUserToJoinWorkspace);
    void UpdateTandemLocalTestingMode(bool value);
    void UpdateUseLeastStableWebView2Version(bool useLeastStableWebView2Version);
  }
}
