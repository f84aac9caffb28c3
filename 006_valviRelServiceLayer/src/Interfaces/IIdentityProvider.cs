/*
 * Exposes the user, the organisation and the organisation status both as current values and as
 * observables.
 */
using valviRel.Shared.Classes;
using System;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IIdentityProvider
    {
        IObservable<AuthorisedUserState> GetObservableUserState();

        IObservable<AuthorisedStatus> PollAuthStatus();

        UserIdentity GetUser();

        OrganisationIdentity GetOrganisation();

        OrganisationStatus GetOrganisationStatus();

        /// <summary>
        /// The role is nullable, so callers must handle the case where no role is available.
        /// </summary>
        valviRel.Shared.DTO.OrganisationUserRole? GetOrganisationUserRole();

        valviRel.Shared.DTO.ValviRelOrganisation GetManuallySelectedOrganisation();

        /// <summary>
        /// All three observable getters share a withInitialValue flag that defaults to true.
        /// </summary>
        IObservable<UserIdentity> GetObservableUser(bool withInitialValue = true);

        IObservable<OrganisationIdentity> GetObservableOrganisation(bool withInitialValue = true);

        IObservable<OrganisationStatus> GetObservableOrganisationStatus(bool withInitialValue = true);

        bool IsUserApproved();
    }
}
