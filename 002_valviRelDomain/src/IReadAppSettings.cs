/*
 * Read-only application settings, which also supply web-call settings and scheduler delay
 * simulation through the two base interfaces. The values cover region and location, mock
 * principal-system selection, feature flags, message limits, internal tool switches and test
 * options. GetObservableChanges signals with Unit and carries no detail, so subscribers re-read
 * the properties they need.
 */
using System;
using System.Collections.Immutable;

using Valvirel.Library.Extensions;

using valviRel.Shared.Classes;
using valviRel.Shared.Constants;

namespace valviRel.Domain
{
    public interface IReadAppSettings : IWebSystemCallsSettings, ISchedulerDelaySimulator
    {
        LocationType LocationType { get; }

        VisionRegion VisionRegion { get; }

        /// <summary>
        /// withInitialValue defaults to false here and in GetObservableChanges, so callers must
        /// pass true explicitly to ask for the current value.
        /// </summary>
        IObservable<VisionRegion> GetObservableValidatedVisionRegion(bool withInitialValue = false);

        bool UseMockPrincipalSystem {get;}

        PrincipalSystemType MockPrincipalSystem {get;}

        bool LogVerbose { get; }

        IObservable<Unit> GetObservableChanges(bool withInitialValue = false);

        int? OrganisationAltatecCDB { get; }

        ImmutableArray<Feature> Features { get; }

        /// <summary>
        /// Features holds the loaded list, and IsFeatureEnabled answers for a single name. The two
        /// flags below tell whether the list came from the server and whether it changed during the
        /// app's lifetime.
        /// </summary>
        bool IsFeatureEnabled(FeatureName featureName);

        bool FeaturesHaveChangedInAppLifetime { get; }

        bool FeaturesHaveLoadedFromServer { get; }

        int PatientAdviceMessageLength {get;}

        int MaxPathwayMessageCount { get; }

        string PatientAdviceSignOff {get;}

        bool PromptUserToJoinWorkspace {get;}

        bool ValviRelInternalToolsEnabled {get;}

        bool IsValviRelTeamMember {get; }

        bool CanChangeInternalToolsEnabled {get;}

        bool IsValidationMode { get; }

        bool IsOrgSelectorEnabled { get; }

        bool IsPracticeGroupOrgSelectorEnabled { get; }

        bool IsPracticeGroupsEnabled { get; }

        bool UseRealChainServer { get; }

        bool InstallUpdater { get; }

        bool BlockMultipleChainInstances { get; }

        string UnifiedInboxUrl { get; }

        int? ValvirelPrNumber { get; }

        TimeSpan? ArtificialSignalRPushDelay { get; }

        bool TandemLocalTestingMode { get; }

        bool UseLeastStableWebView2Version {get;}
    }
}
