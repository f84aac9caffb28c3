/*
 * AuthorisedUserState is an immutable snapshot of who the signed-in user is, which organisation
 * they are working in and their standing in that organisation. The three static members create the
 * starting states, and every With* method either returns the same instance when nothing would
 * change or returns a new one. Only WithAuthorisedUserIdentity can move a state into
 * AuthorisedIdentity. The other setters go through _WithExistingAuth, so calls on an Unknown or
 * UnAuthorised state are ignored. A change of user Id drops the organisation data, and a change of
 * organisation ValviRelId drops the organisation user state.
 */
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;

namespace valviRel.Shared.Classes
{
    public class AuthorisedUserState
    {
        public static AuthorisedUserState Unknown { get; } = new AuthorisedUserState(AuthorisedStatus.Unknown, null, null, null);
        public static AuthorisedUserState UnAuthorised { get; } = new AuthorisedUserState(AuthorisedStatus.UnAuthorised, null, null, null);
        public static AuthorisedUserState AuthorisedIdentity(UserIdentity identity, OrganisationIdentity organisationIdentity,
            OrganisationUserState organisationUserState)
            => new AuthorisedUserState(AuthorisedStatus.AuthorisedIdentity, identity, organisationIdentity, organisationUserState);

        private AuthorisedUserState(AuthorisedStatus authorisedStatus, UserIdentity userIdentity, OrganisationIdentity organisationIdentity, OrganisationUserState organisationUserState)
        {
            AuthorisedStatus = authorisedStatus;
            UserIdentity = userIdentity;
            OrganisationIdentity = organisationIdentity;
            OrganisationUserState = organisationUserState;
        }

        public AuthorisedStatus AuthorisedStatus { get; }
        public UserIdentity UserIdentity { get; }
        public OrganisationIdentity OrganisationIdentity { get; }
        public OrganisationUserState OrganisationUserState { get; }

        public AuthorisedUserState WithAuthorisedUserIdentity(UserIdentity user)
        {
            if (_AreSame(UserIdentity, user))
                return this;

            // When there is no current user, this is true unless the new user's Id is also null,
            // so a first sign-in starts with no organisation data.
            var differentUser = user.Id != UserIdentity?.Id;
            return new AuthorisedUserState(AuthorisedStatus.AuthorisedIdentity, user,
                differentUser ? null : OrganisationIdentity,
                differentUser ? null : OrganisationUserState);
        }

        public AuthorisedUserState WithOrganisationIdentity(OrganisationIdentity organisationIdentity)
        {
            if (_AreSame(OrganisationIdentity, organisationIdentity))
                return this;

            // The organisation state survives only when the new organisation has the same
            // ValviRelId, including when both are null.
            var currentAlreadyCorrectOrg = OrganisationIdentity?.ValviRelId == organisationIdentity?.ValviRelId ? OrganisationUserState : null;
            return _WithExistingAuth(UserIdentity, organisationIdentity, currentAlreadyCorrectOrg);
        }

        public AuthorisedUserState WithUserPrincipalSystemName(string principalSystemName)
        {
            // Comparing with a null UserIdentity lets a null name count as no change when there is
            // no user yet.
            if (principalSystemName == UserIdentity?.PrincipalSystemName)
                return this;

            // With no current user, the new identity is built from UserIdentity.Empty, so only its
            // principal system name is set.
            return _WithExistingAuth((UserIdentity ?? UserIdentity.Empty).WithPrincipalSystemName(principalSystemName), OrganisationIdentity, OrganisationUserState);
        }

        /// <summary>
        /// Status is applied only to the organisation already held. For example, with current
        /// ValviRelId 5 a call for organisation 7 produces a null state and so clears any existing
        /// status instead of setting one.
        /// </summary>
        public AuthorisedUserState WithOrganisationStatus(int organisationId, OrganisationUserApprovalStatus status, OrganisationUserRole role, bool organisationHasAdmins)
        {
            var orgUserState = OrganisationIdentity?.ValviRelId == organisationId
                ? new OrganisationUserState(status, role, organisationHasAdmins)
                : null;
            if (_AreSame(OrganisationUserState, orgUserState))
                return this;

            return _WithExistingAuth(UserIdentity, OrganisationIdentity, orgUserState);
        }

        /// <summary>
        /// Keeps Unknown and UnAuthorised states unchanged, so organisation or name updates
        /// received before sign-in have no effect.
        /// </summary>
        private AuthorisedUserState _WithExistingAuth(UserIdentity userIdentity, OrganisationIdentity organisationIdentity, OrganisationUserState orgUserState)
        {
            if (AuthorisedStatus != AuthorisedStatus.AuthorisedIdentity)
                return this;

            return new AuthorisedUserState(AuthorisedStatus.AuthorisedIdentity, userIdentity, organisationIdentity, orgUserState);
        }

        /// <summary>
        /// Each _AreSame overload treats two nulls as equal and one null as different. For two
        /// non-null values it checks the key fields first and then the library's serialized
        /// comparison, so a change to any other field also counts as a change.
        /// </summary>
        private static bool _AreSame(UserIdentity id1, UserIdentity id2)
        {
            if (id1 != null && id2 != null)
                return id1.Id == id2.Id && Valvirel.Library.Extensions.JSONHelpers.SerializeAreSame(id1, id2);

            return id1 == null && id2 == null;
        }

        private static bool _AreSame(OrganisationIdentity id1, OrganisationIdentity id2)
        {
            if (id1 != null && id2 != null)
                return id1.ValviRelId == id2.ValviRelId && Valvirel.Library.Extensions.JSONHelpers.SerializeAreSame(id1, id2);

            return id1 == null && id2 == null;
        }

        private static bool _AreSame(OrganisationUserState id1, OrganisationUserState id2)
        {
            if (id1 != null && id2 != null)
                return id1.Status == id2.Status
                       && id1.Role == id2.Role
                       && Valvirel.Library.Extensions.JSONHelpers.SerializeAreSame(id1, id2);

            return id1 == null && id2 == null;
        }
    }
}
