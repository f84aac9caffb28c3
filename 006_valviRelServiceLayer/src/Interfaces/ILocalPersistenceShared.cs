/*
 * Load and set pairs for locally persisted settings. These cover user and organisation ids, the
 * Altatec cdb, several flags and the mock principal system. They also cover the latest attempted
 * install versions for the chain and for the local and machine updaters.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface ILocalPersistenceShared
    {
        string LoadValviRelUserId();
        void SetValviRelUserId(string updatedUserId);

        /// <summary>
        /// Returns a nullable id, so callers must handle a missing value.
        /// </summary>
        int? LoadValviRelOrgId();
        /// <summary>
        /// Stores the organisation id together with the national code in a single call.
        /// </summary>
        void SetValviRelOrgDetails(int? orgId, string nationalCode);

        RegistryOrganisationDetails LoadOrganisationDetails();

        int? LoadAltatecCdb();
        RegistryLocationType GetAltatecCdbLocation();
        bool HasUserEverConnectedToPrincipalSystem();
        void SetAltatecOrganisationCdb(int? altatecCdb);
        void PropogateAltatecDetails();

        /// <summary>
        /// These bool? getters and setters use null as a third state, distinct from true and false.
        /// </summary>
        bool? LoadDisclaimerIsTicked();
        void SetDisclaimerIsTicked(bool? hasTickedDisclaimer);

        void IncludeUpdaterInLocalUserStartupPrograms(string filePath);

        bool? LoadIsValidationMode();
        void SetIsValidationMode(bool? isValidationMode);

        bool? LoadUseMockPrincipalSystem();
        void SetUseMockPrincipalSystem(bool? useMockPrincipalSystem);

        string LoadMockPrincipalSystemType();
        void SetMockPrincipalSystemType(string mockPrincipalSystemType);

        /// <summary>
        /// Flags such as this one have only an argument-less setter, so this API can set them but
        /// never clear them.
        /// </summary>
        bool HasAnyUserInstalledChain();
        void SetAnyUserHasInstalledChain();

        VersionCount GetLatestAttemptedChainInstall();
        void SetLatestAttemptedChainInstall(VersionCount versionCount);

        VersionCount GetLatestAttemptedLocalUpdaterInstall();
        void SetLatestAttemptedLocalUpdaterInstall(VersionCount versionCount);

        VersionCount GetLatestAttemptedMachineUpdaterInstall();
        void SetLatestAttemptedMachineUpdaterInstall(VersionCount versionCount);

        bool HasUserEverLoggedIn();
        void SetUserHasEverLoggedIn();
    }

    /// <summary>
    /// Values are explicit so that stored or compared numbers stay fixed; None is 0, which is also
    /// the enum default.
    /// </summary>
    public enum RegistryLocationType
    {
        None = 0,
        MachineAndCurrentUser = 1,
        CurrentUserOnly = 2,
        MachineOnly = 3
    }
}
