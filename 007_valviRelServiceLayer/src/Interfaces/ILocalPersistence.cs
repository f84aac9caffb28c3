/*
 * Declares the local store for install-level and per-user settings and extends
 * ILocalPersistenceShared. Most entries pair a Load or Get with a Set, Update or Increment. They
 * cover counters, timestamps, feature lists, location and region, preference objects, login
 * details and one-off UI flags. Nullable return types such as int?, DateTime? and bool? can carry
 * an absent value that is distinct from zero, false or a default date.
 */
using System;
using System.Collections.Immutable;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using LocationType = valviRel.Domain.LocationType;
using VisionRegion = valviRel.Domain.VisionRegion;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface ILocalPersistence : ILocalPersistenceShared
    {
        DateTime? GetLastFeedbackSummary();

        void SetFeedbackSummaryTime(DateTime dateTime);
        /// <summary>
        /// No setter exists for this count; IncrementWorkflowCount, which takes no argument, is the
        /// only way to change it through this interface. The tooltip count works the same way.
        /// </summary>
        int? GetWorkflowCount();
        void IncrementWorkflowCount();
        /// <summary>
        /// Registration success is keyed on both the user id and the connection details string, so
        /// each pair is tracked separately.
        /// </summary>
        bool GetRegisteredSuccessForUser(string valviRelUserId, string connectionDetails);
        void SetRegisteredSuccessForUser(string valviRelUserId, string connectionDetails);
        int? GetCurrentToolTipCount();
        void IncrementToolTipCount();
        DateTime? GetAcceptedTermsServiceTimestamp();
        void SetAcceptedTermsServiceTimestamp(DateTime timestamp);
        string LoadValidationData();
        void SetValidationData(string data);
        string LastReceptionContentVersion();
        void UpdateReceptionContentVersion(string receptionContentId);
        ImmutableArray<valviRel.Shared.Classes.Feature> LoadFeatures();
        void SetFeatures(ImmutableArray<valviRel.Shared.Classes.Feature> features);
        LocationType? LoadLocationType();
        void SetLocationType(LocationType? locationType);

        VisionRegion? LoadVisionRegion();
        void SetVisionRegion(VisionRegion? visionRegion);

        WorkflowPreferences GetWorkflowPreferences();
        void SetWorkflowPreferences(WorkflowPreferences preferences);

        UserPreferences GetUserPreferences();
        void SetUserPreferences(UserPreferences preferences);

        EventsBrowserPreferences GetEventsBrowserPreferences();
        void SetEventsBrowserPreferences(EventsBrowserPreferences value);

        (string valviRelUserId, string principalSystemId) LoadUserLoginDetails();
        /// <summary>
        /// The arguments are the valviRel id and the principal system id, in the same order as the
        /// tuple that LoadUserLoginDetails returns.
        /// </summary>
        void UpdateUserLoginDetails(string valviRelId, string principalSystemId);

        /// <summary>
        /// The nullable parameter lets callers store null. SetLocationType, SetVisionRegion,
        /// SetInstallUpdater and SetUserExternalEmailFeatureUsed accept null in the same way.
        /// </summary>
        void SetOverrideUseWebProxy(bool? useWebProxy);
        bool? LoadOverrideUseWebProxy();

        void SetOpenEventsBrowserWindowOnToolOpen(bool? openEventsBrowserWindowOnToolOpen);
        bool? GetOpenEventsBrowserWindowOnToolOpen();

        // Stores preferences for each user
        void SetClinicianVideoConsultPreference(string userId, bool useDesktopVideoConsult, string clinicianMobileNumber);

        /// <summary>
        /// Reads back the per-user data keyed by userId that SetClinicianVideoConsultPreference
        /// stores.
        /// </summary>
        ClinicianPreferences TryLoadClinicianPreferences(string userId);

        void SetUserExternalEmailFeatureUsed(bool? hasUsedExternalEmailFeature);

        bool? GetUserExternalEmailFeatureUsed();

        bool LoadIsOrgSelectorEnabled();

        bool LoadIsPracticeGroupOrgSelectorEnabled();

        bool LoadIsPracticeGroupsEnabled();

        void SetIsOrgSelectorEnabled(bool isOrgSelectorEnabled);

        void SetIsPracticeGroupOrgSelectorEnabled(bool isDropdownEnabled);

        void SetIsPracticeGroupsEnabled(bool isPracticeGroupsEnabled);
        /// <summary>
        /// These banner, opened and dismissed setters take no argument, so through this interface
        /// the flags can only be turned on, never cleared.
        /// </summary>
        void SetUserHasClosedSolvelinUnassignedBanner();
        bool GetUserHasClosedSolvelinUnassignedBanner();
        void SetUserHasOpenedSolvelin();
        bool GetUserHasOpenedSolvelin();
        void SetUserHasOpenedDirectory();
        bool GetUserHasOpenedDirectory();
        /// <summary>
        /// The time the directory was first opened is stored separately from the boolean
        /// opened-directory flag.
        /// </summary>
        void SetUserFirstOpenedDirectory(DateTime dateTime);
        DateTime? GetUserFirstOpenedDirectory();
        void SetUserHasDismissedDirectoryWelcome();
        bool GetUserHasDismissedDirectoryWelcome();
        void SetHasDismissedBadgeOnPatientContactDropdown();
        bool GetHasDismissedBadgeOnPatientContactDropdown();
        void SetHasDismissedBadgeOnPatientContactSolvelinEntryPoint();
        bool GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint();
        void SetWebViewBaseUrl(string url);
        string GetWebViewBaseUrl();
        bool? GetInstallUpdater();
        void SetInstallUpdater(bool? installUpdater);
        DateTime? GetLastUsedAttachments();
        /// <summary>
        /// Pairs with GetLastUsedAttachments, and both use a nullable DateTime.
        /// </summary>
        void SetHasUsedAttachmentsAt(DateTime? dateTime);
        void SetTandemLocalTestingMode(bool value);
        bool GetTandemLocalTestingMode();
        /// <summary>
        /// Hotkey configurations are read and written as a whole array rather than one entry at a
        /// time.
        /// </summary>
        HotkeyConfiguration[] GetHotkeyConfigurations();
        void SetHotkeyConfigurations(HotkeyConfiguration[] hotkeyConfigurations);
    }

}
