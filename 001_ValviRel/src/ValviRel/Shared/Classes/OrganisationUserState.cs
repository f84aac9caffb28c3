/*
 * Immutable record of a user's approval status, role and whether their organisation has admins,
 * compared by AuthorisedUserState when deciding whether a status update changes anything.
 */
using valviRel.Shared.DTO;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Holds users state within an organisation
    /// </summary>
    public class OrganisationUserState
    {
        public OrganisationUserState(OrganisationUserApprovalStatus status, OrganisationUserRole role, bool organisationHasAdmins)
        {
            Status = status;
            Role = role;
            OrganisationHasAdmins = organisationHasAdmins;
        }

        public OrganisationUserApprovalStatus Status { get; }
        public OrganisationUserRole Role { get; }
        public bool OrganisationHasAdmins { get; }
    }
}
