/*
 * Writable side of IIdentityProvider. It updates the principal system name, the organisation
 * definition and the user status, and sets or clears a manually selected organisation.
 */
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IMutableIdentityProvider : IIdentityProvider
    {
        void UpdateUserPrincipalSystemName(string principalSystemName);

        void UpdateOrganisationDefinition(OrganisationIdentity identity);

        void UpdateOrganisationUserStatus(int organisationId, OrganisationUserApprovalStatus status, OrganisationUserRole role, bool organisationHasAdmins);

        void SetManuallySelectedOrganisation(ValviRelOrganisation organisation);

        /// <summary>
        /// Counterpart to SetManuallySelectedOrganisation.
        /// </summary>
        void ClearManuallySelectedOrganisation();
    }
}
