/*
 * Reports whether the current user is an admin and which users still await approval. The
 * constructor is private, so instances come only from WithUsers or the shared NotAdmin value.
 */
using System.Collections.Immutable;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace valviRel.ServiceLayer.Entities
{
    public class OrganisationUsersApproval
    {
        public static OrganisationUsersApproval WithUsers(ImmutableArray<string> users)
        {
            return new OrganisationUsersApproval(true, users);
        }

        public static OrganisationUsersApproval NotAdmin { get; } = new OrganisationUsersApproval(
            false,
            ImmutableArray<string>.Empty
        );

        private OrganisationUsersApproval(bool isUserAdmin, ImmutableArray<string> unapprovedUsers)
        {
            IsUserAdmin = isUserAdmin;
            UnapprovedUsers = unapprovedUsers;
        }

        public bool IsUserAdmin { get; }
        public ImmutableArray<string> UnapprovedUsers { get; }
        /// <summary>
        /// True only for an admin with at least one unapproved user, so NotAdmin always gives
        /// false.
        /// </summary>
        public bool ShowBadge => IsUserAdmin && UnapprovedUsers.Any();
    }
}
