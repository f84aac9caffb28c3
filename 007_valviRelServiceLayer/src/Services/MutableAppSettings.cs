/*
 * Holds the app's runtime settings and announces each change to subscribers. Every Update method
 * compares the new value with the stored one and returns early when they match. Otherwise it
 * stores the value and calls _OnNextChange. That call first recomputes the three
 * organisation-selector and practice-group flags from the feature list and team-member status, and
 * then ticks the shared change subject that GetObservableChanges exposes. The vision region
 * confirmed by login is tracked in its own latest-value observable, and Dispose releases both
 * streams.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
namespace valviRel.ServiceLayer.Services
{
    public class MutableAppSettings : IMutableAppSettings
    {
        private readonly LatestValueObservable<VisionRegion> _lvoValidatedVisionRegion;

        public MutableAppSettings(
            LocationType locationType,
            VisionRegion visionRegion,
            bool useMockPrincipalSystem,
            int? organisationAltatecCDB,
            bool isValidationMode,
            bool defaultEnableInternalValviRelUserTool,
            ImmutableArray<Feature> features,
            bool isOrgSelectorEnabled,
            TimeSpan? artificialRequestDelay,
            bool useRealChainServer,
            bool installUpdater,
            bool blockMultipleChainInstances,
            bool isPracticeGroupsEnabled,
            bool isPracticeGroupOrgSelectorEnabled,
            string unifiedInboxUrl,
            int? valvirelPrNumber,
            PrincipalSystemType mockPrincipalSystem,
            bool enableTandemLocalTestingMode,
            bool useLeastStableWebView2Version)
        {
            LocationType = locationType;
            VisionRegion = visionRegion;
            // The validated region always starts as None, whatever region is passed in. Only
            // UpdateVisionRegion with validatedByLogin set moves it on.
            _lvoValidatedVisionRegion = LatestValueObservable.Create(VisionRegion.None);
            UseMockPrincipalSystem = useMockPrincipalSystem;
            MockPrincipalSystem = mockPrincipalSystem;
            OrganisationAltatecCDB = organisationAltatecCDB;
            // The feature list is sorted by name here and in UpdateFeatures, so the
            // order-sensitive comparisons against _initialFeatures and Features compare like with
            // like.
            _initialFeatures = features.ToArray()
                .OrderBySafe(x => x.FeatureName)
                .ToImmutableArray();
            Features = _initialFeatures;
            IsOrgSelectorEnabled = isOrgSelectorEnabled;
            IsPracticeGroupsEnabled = isPracticeGroupsEnabled;
            IsPracticeGroupOrgSelectorEnabled = isPracticeGroupOrgSelectorEnabled;
            UnifiedInboxUrl = unifiedInboxUrl;
            ArtificialRequestDelay = artificialRequestDelay;
            // The constructor does not run _OnChangeHandleCrossOrgFeatures, so
            // IsOrgSelectorEnabled and the two practice-group flags keep their constructor
            // arguments until the first change notification recomputes them.
            PatientAdviceMessageLength = SmsConstants.DefaultMessageLengthLimit;
            MaxPathwayMessageCount = 20;

            _loggedInAsValviRelTeamMember = false;
            _enableInternalValviRelUserTool = defaultEnableInternalValviRelUserTool;
            IsValidationMode = isValidationMode;
            TandemLocalTestingMode = enableTandemLocalTestingMode;
            UseRealChainServer = useRealChainServer;
            InstallUpdater = installUpdater;
            BlockMultipleChainInstances = blockMultipleChainInstances;
            ValvirelPrNumber = valvirelPrNumber;
            UseLeastStableWebView2Version = useLeastStableWebView2Version;
        }

        public LocationType LocationType { get; private set; }
        public VisionRegion VisionRegion { get; private set; }
        public bool UseMockPrincipalSystem { get; private set; }
        public PrincipalSystemType MockPrincipalSystem  { get; private set; }
        
        public int? OrganisationAltatecCDB { get; private set; }
        
        public int PatientAdviceMessageLength
        {
            get; private set; 
        }

        public int MaxPathwayMessageCount { get; private set; }

        public string PatientAdviceSignOff { get; private set; }
        
        public bool PromptUserToJoinWorkspace { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one has a public setter. Assigning it directly raises
        /// no change notification; UpdateTandemLocalTestingMode does.
        /// </summary>
        public bool TandemLocalTestingMode { get; set; }

        /// <summary>
        /// This is evaluated on each read, so it follows UpdateFeatures without any caching.
        /// </summary>
        public bool LogVerbose => IsFeatureEnabled(FeatureName.EnableVerboseLogs);
        public TimeSpan? ArtificialRequestDelay { get; private set; }
        
        public TimeSpan? ArtificialSchedulerDelay { get; private set; }
        
        public TimeSpan? ArtificialSignalRPushDelay { get; private set; }

        public string UnifiedInboxUrl { get; private set; }
        public int? ValvirelPrNumber { get; private set; }

        /// <summary>
        /// Both flags must be set. For example, when a team member logs out, this becomes false,
        /// but the stored tool preference is kept and applies again if they log back in.
        /// </summary>
        public bool ValviRelInternalToolsEnabled => _loggedInAsValviRelTeamMember && _enableInternalValviRelUserTool;

        public bool IsValviRelTeamMember => _loggedInAsValviRelTeamMember;
        public bool CanChangeInternalToolsEnabled => _loggedInAsValviRelTeamMember;
        
        public bool IsValidationMode { get; private set; }
        /// <summary>
        /// These three are get-only and never assigned outside the constructor, so they stay fixed
        /// for the object's lifetime.
        /// </summary>
        public bool UseRealChainServer { get; }
        public bool InstallUpdater { get; }

        public bool BlockMultipleChainInstances { get; }

        public IObservable<Unit> GetObservableChanges(bool withInitialValue = false)
        {
            // With withInitialValue true, one Unit is emitted at subscription, so a subscriber can
            // read the current settings at once without waiting for a change.
            var observable = _subjectChanges.SafeObservable();

            return
                withInitialValue
                    ? observable.StartWith(Unit.Instance)
                    : observable;
        }

        public IObservable<VisionRegion> GetObservableValidatedVisionRegion(bool withInitialValue = false)
        {
            return _lvoValidatedVisionRegion.GetObservable(withInitialValue);
        }

        // Make sure this list is sorted by feature name
        public ImmutableArray<Feature> Features { get; private set; }
        
        public bool IsOrgSelectorEnabled { get; private set; }
        public bool IsPracticeGroupOrgSelectorEnabled { get; private set; }
        public bool IsPracticeGroupsEnabled { get; private set; }

        /// <summary>
        /// Any enabled entry with the name gives true, so a duplicated name counts as enabled if
        /// any copy is enabled. IsFeatureEnabledTriState, by contrast, reads only the first match.
        /// </summary>
        public bool IsFeatureEnabled(FeatureName featureName)
        {
            return Features
                .Where(x => x.IsEnabled)
                .Any(x => x.FeatureName == featureName);
        }

        /// <summary>
        /// This compares the sorted constructor list with the current list, using
        /// JSONHelpers.SerializeAreSame as the element comparer.
        /// </summary>
        public bool FeaturesHaveChangedInAppLifetime => 
            !_initialFeatures.SequenceEqualsByFunction(Features, JSONHelpers.SerializeAreSame);

        public bool FeaturesHaveLoadedFromServer => _featuresHaveRefreshed;

        private bool _featuresHaveRefreshed = false;
        private bool _loggedInAsValviRelTeamMember = false;
        private bool _enableInternalValviRelUserTool;
        private readonly DisposeSafeSubject<Unit> _subjectChanges = DisposeSafe.CreateSubject<Unit>();

        private readonly ImmutableArray<Feature> _initialFeatures;

        public void UpdateLoggedInAsValviRelTeamMember(bool isValviRelTeamMember)
        {
            // The same equality guard appears in every Update method, so repeated calls with an
            // unchanged value notify no subscribers.
            if (_loggedInAsValviRelTeamMember == isValviRelTeamMember)
                return;

            _loggedInAsValviRelTeamMember = isValviRelTeamMember;
            _OnNextChange();
        }

        public void UpdateEnableInternalValviRelUserTools(bool enabled)
        {
            if (_enableInternalValviRelUserTool == enabled)
                return;

            _enableInternalValviRelUserTool = enabled;
            _OnNextChange();
        }

        public void UpdateLocationType(LocationType locationType)
        {
            if (locationType == LocationType)
                return;

            LocationType = locationType;
            _OnNextChange();
        }

        public void UpdateVisionRegion(VisionRegion visionRegion, bool validatedByLogin)
        {
            // The method returns early only when both the current region and the validated region
            // already equal the new value. For example, with VisionRegion X and validated None,
            // calling (X, false) passes the guard, leaves the validated region at None and still
            // fires a change each time.
            if (visionRegion == VisionRegion
                && _lvoValidatedVisionRegion.LatestValue == visionRegion)
            {
                return;
            }

            VisionRegion = visionRegion;

            // Only a login-validated update moves the validated region, so
            // GetObservableValidatedVisionRegion stays at None until a call with validatedByLogin
            // set.
            if(validatedByLogin)
            {
                _lvoValidatedVisionRegion.Update(visionRegion);
            }

            _OnNextChange();
        }

        public void UpdateOrganisationAltatecCDB(int? organisationAltatecCDB)
        {
            if (organisationAltatecCDB == OrganisationAltatecCDB)
                return;

            OrganisationAltatecCDB = organisationAltatecCDB;
            _OnNextChange();
        }

        public void UpdateIsValidationMode(bool isValidationMode)
        {
            if (IsValidationMode == isValidationMode)
                return;

            IsValidationMode = isValidationMode;
            _OnNextChange();
        }

        public void UpdateValvirelPrNumber(int? valvirelPrNumber)
        {
            if (ValvirelPrNumber == valvirelPrNumber)
                return;

            ValvirelPrNumber = valvirelPrNumber;

            _OnNextChange();
        }

        public void UpdatePromptUserToJoinWorkspace(bool promptUserToJoinWorkspace)
        {
            if (PromptUserToJoinWorkspace == promptUserToJoinWorkspace)
                return;

            PromptUserToJoinWorkspace = promptUserToJoinWorkspace;
            _OnNextChange();
        }

        public void UpdateTandemLocalTestingMode(bool value)
        {
            if (TandemLocalTestingMode == value)
                return;

            TandemLocalTestingMode = value;
            _OnNextChange();
        }

        public bool UseLeastStableWebView2Version { get; private set; }

        public void UpdateUseLeastStableWebView2Version(bool useLeastStableWebView2Version)
        {
            if (UseLeastStableWebView2Version == useLeastStableWebView2Version)
                return;

            UseLeastStableWebView2Version = useLeastStableWebView2Version;
            _OnNextChange();
        }

        #region Resetting App Settings upon Signing Out

        public void UpdateUseMockPrincipalSystem(bool useMockPrincipalSystem)
        {
            if (UseMockPrincipalSystem == useMockPrincipalSystem)
                return;

            UseMockPrincipalSystem = useMockPrincipalSystem;
            _OnNextChange();
        }
        
        public void UpdateMockPrincipalSystemType(PrincipalSystemType mockPrincipalSystemType)
        {
            if (MockPrincipalSystem == mockPrincipalSystemType)
                return;

            MockPrincipalSystem = mockPrincipalSystemType;
            _OnNextChange();
        }

        public void UpdateFeatures(ImmutableArray<Feature> features)
        {
            var newFeatures = features.ToArray()
                .OrderBySafe(x => x.FeatureName)
                .ToImmutableArray();
            
            // Until _featuresHaveRefreshed is set, the guard cannot return. The first call
            // therefore always stores the list and fires a change, even when it matches the
            // constructor features, and FeaturesHaveLoadedFromServer then turns true.
            if (Features.SequenceEqualsByFunction(newFeatures, JSONHelpers.SerializeAreSame)
                && _featuresHaveRefreshed)
            {
                return;
            }

            Features = newFeatures;
            _featuresHaveRefreshed = true;
            _OnNextChange();
        }

        public void UpdatePatientAdviceMessageLength(int messageLengthLimit)
        {
            if (PatientAdviceMessageLength.Equals(messageLengthLimit))
            {
                return;
            }

            PatientAdviceMessageLength = messageLengthLimit;
            _OnNextChange();
        }
        
        public void UpdateMaxPathwayMessageCount(int maxPathwayMessageCount)
        {
            if (MaxPathwayMessageCount.Equals(maxPathwayMessageCount))
            {
                return;
            }

            MaxPathwayMessageCount = maxPathwayMessageCount;
            _OnNextChange();
        }

        public void UpdatePatientAdviceSignOff(string patientAdviceSignOff)
        {
            // object.Equals treats two nulls as equal, and PatientAdviceSignOff starts null.
            // Passing null first does nothing, while any non-null string is stored and notified.
            if (Equals(PatientAdviceSignOff, patientAdviceSignOff))
            {
                return;
            }

            PatientAdviceSignOff = patientAdviceSignOff;
            _OnNextChange();
        }

        public void UpdateArtificialRequestDelay(TimeSpan? artificialRequestDelay)
        {
            // Nullable TimeSpans are compared through object.Equals, so null against null counts
            // as unchanged, and null against any TimeSpan counts as a change.
            if(Equals(artificialRequestDelay, ArtificialRequestDelay))
            {
                return;
            }

            ArtificialRequestDelay = artificialRequestDelay;
            _OnNextChange();
        }

        public void UpdateArtificialSchedulerDelay(TimeSpan? artificialSchedulerDelay)
        {
            if(Equals(artificialSchedulerDelay, ArtificialSchedulerDelay))
            {
                return;
            }

            ArtificialSchedulerDelay = artificialSchedulerDelay;
            _OnNextChange();
        }

        public void UpdateArtificialSignalRPushDelay(TimeSpan? artificialSignalRPushDelay)
        {
            if(Equals(artificialSignalRPushDelay, ArtificialSignalRPushDelay))
            {
                return;
            }

            ArtificialSignalRPushDelay = artificialSignalRPushDelay;
            _OnNextChange();
        }
        
        public void UpdateWebViewBaseUrl(string domain)
        {
            // This method writes UnifiedInboxUrl; no property of its own backs it.
            if (Equals(domain, UnifiedInboxUrl))
            {
                return;
            }

            UnifiedInboxUrl = domain;
            _OnNextChange();
        }

        #endregion

        public void Dispose()
        {
            _subjectChanges.Dispose();
            _lvoValidatedVisionRegion.Dispose();
        }

        private void _OnNextChange()
        {
            // The flags are recomputed before the tick, so subscribers that react to the change
            // already see the updated selector and practice-group values.
            _OnChangeHandleCrossOrgFeatures();
            _subjectChanges.TickUnit();
        }

        private void _OnChangeHandleCrossOrgFeatures()
        {
            // This runs on every change, not only feature updates, because the fallback for an
            // unlisted feature depends on team-member status. For example, logging in as a team
            // member can switch these flags on.
            _OnChangeHandleFeature(FeatureName.DesktopOrganisationSelector, isEnabled => IsOrgSelectorEnabled = isEnabled);
            _OnChangeHandleFeature(FeatureName.DesktopInboxOrganisationSelector,
                isEnabled => IsPracticeGroupOrgSelectorEnabled = isEnabled);
            _OnChangeHandleFeature(FeatureName.PracticeGroups, isEnabled => IsPracticeGroupsEnabled = isEnabled);
        }

        private void _OnChangeHandleFeature(FeatureName feature, Func<bool, bool> setProp)
        {
            // There are three cases. If the feature is listed, its IsEnabled is applied, whether
            // true or false. If it is unlisted and the user is a team member, true is applied. If
            // it is unlisted and the user is not a team member, the property keeps its previous
            // value. For example, with PracticeGroups absent and a non-team user,
            // IsPracticeGroupsEnabled stays at its constructor value.
            var isFeatureEnabledTriState = this.IsFeatureEnabledTriState(feature);
            if (isFeatureEnabledTriState.HasValue)
            {
                setProp(isFeatureEnabledTriState.Value);
            }
            else
            {
                if (IsValviRelTeamMember)
                {
                    setProp(true);
                }
            }
        }
    }
}
