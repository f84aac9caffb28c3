/*
 * Extends the read-only app settings with a setter for each mutable value, combined with the web
 * system-call settings and scheduler delay simulation contracts. The values cover feature flags,
 * team member tooling, mock principal system choices, patient advice limits, location and Vision
 * region, artificial delays for requests, scheduling and SignalR pushes, and webview options.
 * Nullable reference checks are turned off for the file by #nullable disable.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Classes;

#nullable disable

namespace valviRel.ServiceLayer.Services
{
    public interface IMutableAppSettings : IReadAppSettings, IWebSystemCallsSettings, ISchedulerDelaySimulator
    {
        void UpdateLoggedInAsValviRelTeamMember(bool isValviRelTeamMember);
        void UpdateEnableInternalValviRelUserTools(bool enabled);
        void UpdateFeatures(ImmutableArray<Feature> features);
        void UpdateIsValidationMode(bool isValidationMode);
        void UpdateOrganisationAltatecCDB(int? organisationAltatecCDB);
        void UpdateUseMockPrincipalSystem(bool useMockPrincipalSystem);
        void UpdateMockPrincipalSystemType(PrincipalSystemType mockPrincipalSystemType);
        void UpdatePatientAdviceMessageLength(int messageLengthLimit);
        void UpdatePatientAdviceSignOff(string patientAdviceSignOff);
        void UpdateLocationType(LocationType locationType);
        void UpdateVisionRegion(VisionRegion visionRegion, bool validatedByLogin);
        /// <summary>
        /// The three artificial delay setters take nullable TimeSpans, so null is a valid argument
        /// for each.
        /// </summary>
        void UpdateArtificialRequestDelay(TimeSpan? artificialRequestDelay);
        void UpdateArtificialSchedulerDelay(TimeSpan? artificialSchedulerDelay);
        void UpdateArtificialSignalRPushDelay(TimeSpan? artificialSignalRPushDelay);
        void UpdateWebViewBaseUrl(string domain);
        void UpdateValvirelPrNumber(int? valvirelPrNumber);
        void UpdatePromptUserToJoinWorkspace(bool promptUserToJoinWorkspace);
        void UpdateTandemLocalTestingMode(bool value);     
        void UpdateUseLeastStableWebView2Version(bool value);          
    }
}
