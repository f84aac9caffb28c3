/*
 * Holds the application's configuration values in one record, plus extension methods that answer
 * feature-flag questions from its EnabledFeatures array. The record is built once through a
 * 23-argument constructor and read through getter properties. A changed copy can be made with a
 * with expression, as WithEmptyFeatures does. Only WebViewBaseUrl can change after construction,
 * and it changes the instance in place, so every holder of that reference sees the new value.
 * Every extension method comes down to a Contains test on the feature array.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Constants;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// As a record it gets compiler-generated value equality, GetHashCode, ToString and a copy
    /// constructor over every instance field, private ones included. EnabledFeatures is compared
    /// with ImmutableArray's own equality, which checks the underlying array reference. So two
    /// settings that list the same features in separately built arrays are not equal.
    /// </summary>
    public record AppSettings
    {
        /// <summary>
        /// Stores each argument as given, with no validation or defaulting. Parameter names match
        /// the property names, so callers can use named arguments, and Deconstruct returns the
        /// values in this same order.
        /// </summary>
        public AppSettings(
            int?           OrganisationCDB,
            LocationType   LocationType,
            VisionRegion   VisionRegion,
            bool           IsValviRelTeamMember,
            bool           ValviRelInternalToolsEnabled,
            bool           CanChangeInternalToolsEnabled,
            bool           IsValidationMode,
            bool           UseMockPrincipalSystem,
            PrincipalSystemType   MockPrincipalSystemType,
            ImmutableArray<FeatureName> EnabledFeatures,
            bool IsOrgSelectorEnabled,
            TimeSpan? RequestDelay,
            TimeSpan? SchedulerDelay,
            TimeSpan? SignalRPushDelay,
            bool FeaturesHaveChangedInAppLifetime,
            int    MaxMessageCount,
            bool   IsPracticeGroupsEnabled,
            bool IsPracticeGroupOrgSelectorEnabled,
            string WebViewBaseUrl,
            int?                  ValvirelPrNumber,
            bool   PromptUserToJoinWorkspace,
            bool   TandemLocalTestingMode,
            bool   UseLeastStableWebView2Version
        )
        {
            organisationCDB    = OrganisationCDB;
            locationType       = LocationType;
            visionRegion       = VisionRegion;
            isValviRelTeamMember = IsValviRelTeamMember;
            valviRelInternalToolsEnabled = ValviRelInternalToolsEnabled;
            canChangeInternalToolsEnabled = CanChangeInternalToolsEnabled;
            isValidationMode   = IsValidationMode;
            tandemLocalTestingMode = TandemLocalTestingMode;
            useMockPrincipalSystem = UseMockPrincipalSystem;
            mockPrincipalSystemType = MockPrincipalSystemType;
            // The this. prefix is required because the parameter has the property's name; a bare
            // assignment would write the parameter to itself and leave the property at its
            // default.
            this.EnabledFeatures = EnabledFeatures;
            isOrgSelectorEnabled = IsOrgSelectorEnabled;
            isPracticeGroupOrgSelectorEnabled = IsPracticeGroupOrgSelectorEnabled;
            isPracticeGroupsEnabled = IsPracticeGroupsEnabled;
            requestDelay       = RequestDelay;
            schedulerDelay     = SchedulerDelay;
            signalRPushDelay   = SignalRPushDelay;
            featuresHaveChangedInAppLifetime = FeaturesHaveChangedInAppLifetime;
            maxMessageCount    = MaxMessageCount;
            this.WebViewBaseUrl = WebViewBaseUrl;
            valvirelPrNumber = ValvirelPrNumber;
            promptUserToJoinWorkspace = PromptUserToJoinWorkspace;
            useLeastStableWebView2Version = UseLeastStableWebView2Version;
        }

        private readonly int?       organisationCDB;
        private readonly LocationType   locationType;
        private readonly VisionRegion   visionRegion;
        private readonly bool           isValviRelTeamMember;
        private readonly bool           valviRelInternalToolsEnabled;
        private readonly bool           canChangeInternalToolsEnabled;
        private readonly bool           isValidationMode;
        private readonly bool           tandemLocalTestingMode;
        private readonly bool           useMockPrincipalSystem;
        private readonly PrincipalSystemType   mockPrincipalSystemType;
        private readonly bool   isOrgSelectorEnabled;
        private readonly bool   isPracticeGroupOrgSelectorEnabled;
        private readonly bool   isPracticeGroupsEnabled;
        private readonly TimeSpan? requestDelay;
        private readonly TimeSpan? schedulerDelay;
        private readonly TimeSpan? signalRPushDelay;
        private readonly bool featuresHaveChangedInAppLifetime;
        private readonly int    maxMessageCount;
        /// <summary>
        /// This is the only field without readonly, because the public WebViewBaseUrl setter writes
        /// it after construction.
        /// </summary>
        private string webViewBaseUrl;
        private readonly int? valvirelPrNumber;
        private readonly bool promptUserToJoinWorkspace;
        private readonly bool useLeastStableWebView2Version;

        /// <summary>
        /// Returns a copy that matches in every other field but has an empty feature list, so every
        /// feature check on it gives false; the original instance is unchanged.
        /// </summary>
        public AppSettings WithEmptyFeatures()
        {
            var emptyFeatures = ImmutableArray<FeatureName>.Empty;
            // The with expression runs the generated copy constructor, which copies every field,
            // then calls the private setter; that setter can be reached here because the code is
            // inside the record.
            return this with {  EnabledFeatures = emptyFeatures };
        }

        public int?             OrganisationCDB    => organisationCDB;
        public LocationType     LocationType       => locationType;
        public VisionRegion     VisionRegion       => visionRegion;
        public bool             IsValviRelTeamMember => isValviRelTeamMember;
        public bool             ValviRelInternalToolsEnabled => valviRelInternalToolsEnabled;
        public bool             CanChangeInternalToolsEnabled => canChangeInternalToolsEnabled;
        public bool             IsValidationMode   => isValidationMode;
        public bool             TandemLocalTestingMode => tandemLocalTestingMode;
        public bool             UseMockPrincipalSystem => useMockPrincipalSystem;
        public PrincipalSystemType     MockPrincipalSystemType => mockPrincipalSystemType;

        /// <summary>
        /// The private setter lets the constructor and WithEmptyFeatures assign this property while
        /// other code can only read it.
        /// </summary>
        public ImmutableArray<FeatureName> EnabledFeatures { get;  private set; }
        public bool IsOrgSelectorEnabled => isOrgSelectorEnabled;
        public bool IsPracticeGroupOrgSelectorEnabled => isPracticeGroupOrgSelectorEnabled;
        public bool IsPracticeGroupsEnabled => isPracticeGroupsEnabled;
        public TimeSpan? RequestDelay => requestDelay;
        public TimeSpan? SchedulerDelay => schedulerDelay;
        public TimeSpan? SignalRPushDelay => signalRPushDelay;
        public bool FeaturesHaveChangedInAppLifetime => featuresHaveChangedInAppLifetime;
        public int    MaxMessageCount    => maxMessageCount;
        /// <summary>
        /// Setting this changes the instance in place instead of making a copy. Record equality and
        /// GetHashCode include webViewBaseUrl, so an instance changed while it is stored as a
        /// dictionary key or set entry hashes differently afterwards.
        /// </summary>
        public string WebViewBaseUrl
        {
            get => webViewBaseUrl;
            set => webViewBaseUrl = value;
        }
        public int? ValvirelPrNumber => valvirelPrNumber;
        public bool PromptUserToJoinWorkspace => promptUserToJoinWorkspace;
        public bool UseLeastStableWebView2Version => useLeastStableWebView2Version;

        /// <summary>
        /// Returns all 23 values in the constructor's parameter order, so a deconstruction such as
        /// var (org, location, ...) = settings needs a variable or a discard for each one.
        /// </summary>
        public void Deconstruct(out int? OrganisationCDB, out LocationType LocationType, out VisionRegion VisionRegion, out bool IsValviRelTeamMember, out bool ValviRelInternalToolsEnabled, out bool CanChangeInternalToolsEnabled, out bool IsValidationMode, out bool UseMockPrincipalSystem, out PrincipalSystemType MockPrincipalSystemType, out ImmutableArray<FeatureName> EnabledFeatures, out bool IsOrgSelectorEnabled, out TimeSpan? RequestDelay, out TimeSpan? SchedulerDelay, out TimeSpan? SignalRPushDelay, out bool FeaturesHaveChangedInAppLifetime, out int MaxMessageCount, out bool IsPracticeGroupsEnabled, out bool IsPracticeGroupOrgSelectorEnabled, out string WebViewBaseUrl, out int? ValvirelPrNumber, out bool PromptUserToJoinWorkspace, out bool TandemLocalTestingMode, out bool UseLeastStableWebView2Version)
        {
            OrganisationCDB = this.OrganisationCDB;
            LocationType = this.LocationType;
            VisionRegion = this.VisionRegion;
            IsValviRelTeamMember = this.IsValviRelTeamMember;
            ValviRelInternalToolsEnabled = this.ValviRelInternalToolsEnabled;
            CanChangeInternalToolsEnabled = this.CanChangeInternalToolsEnabled;
            IsValidationMode = this.IsValidationMode;
            UseMockPrincipalSystem = this.UseMockPrincipalSystem;
            MockPrincipalSystemType = this.MockPrincipalSystemType;
            EnabledFeatures = this.EnabledFeatures;
            IsOrgSelectorEnabled = this.IsOrgSelectorEnabled;
            RequestDelay = this.RequestDelay;
            SchedulerDelay = this.SchedulerDelay;
            SignalRPushDelay = this.SignalRPushDelay;
            FeaturesHaveChangedInAppLifetime = this.FeaturesHaveChangedInAppLifetime;
            MaxMessageCount = this.MaxMessageCount;
            IsPracticeGroupsEnabled = this.IsPracticeGroupsEnabled;
            IsPracticeGroupOrgSelectorEnabled = this.IsPracticeGroupOrgSelectorEnabled;
            WebViewBaseUrl = this.WebViewBaseUrl;
            ValvirelPrNumber = this.ValvirelPrNumber;
            PromptUserToJoinWorkspace = this.PromptUserToJoinWorkspace;
            TandemLocalTestingMode = this.TandemLocalTestingMode;
            UseLeastStableWebView2Version = this.UseLeastStableWebView2Version;
        }
    }

    public static class AppSettingExtensions
    {
        public static bool IsFeatureEnabled(this AppSettings settings, FeatureName featureName) => settings.EnabledFeatures.IsFeatureEnabled(featureName);

        /// <summary>
        /// Puts feature1 ahead of the params array, drops repeats and returns true as soon as one
        /// feature is enabled. With [A, B] enabled, (C, A) gives true, and with no extra arguments
        /// the result equals IsFeatureEnabled(feature1). Passing null as the params array makes
        /// Concat throw.
        /// </summary>
        public static bool AreAnyFeaturesEnabled(this AppSettings settings, FeatureName feature1, params FeatureName[] additional) =>
            new[] { feature1, }.Concat(additional).Distinct().Any(x => settings.EnabledFeatures.IsFeatureEnabled(x));

        /// <summary>
        /// Uses the same sequence as AreAnyFeaturesEnabled but needs every feature enabled. With
        /// [A, B] enabled, (A, B) gives true and (C, A) gives false, stopping at C. Because
        /// feature1 is always in the sequence, an empty EnabledFeatures always gives false.
        /// </summary>
        public static bool AreFeaturesEnabled(this AppSettings settings, FeatureName feature1, params FeatureName[] additional) =>
            new[] { feature1, }.Concat(additional).Distinct().All(x => settings.EnabledFeatures.IsFeatureEnabled(x));

        /// <summary>
        /// A linear Contains using FeatureName's default equality, so each check makes one pass
        /// over the enabled list.
        /// </summary>
        public static bool IsFeatureEnabled(this ImmutableArray<FeatureName> enabledFeatures, FeatureName featureName) => enabledFeatures.Contains(featureName);
    }
}
