/*
 * Immutable record of a user's Id and profile fields. Empty and FromValviRelId build partial
 * identities, and WithPrincipalSystemName returns a copy with only that field changed.
 */
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public class UserIdentity
    {
        /// <summary>
        /// All fields are null; AuthorisedUserState uses it as the base when setting a principal
        /// system name with no current user.
        /// </summary>
        public static UserIdentity Empty { get; } = new UserIdentity(null, null, null, null, null);

        public static UserIdentity FromValviRelId(string valviRelId)
        {
            return new UserIdentity(valviRelId, null, null, null, null);
        }

        public UserIdentity(string id, string analyticsUserIdentifier, string fullName, string email, string principalSystemName)
        {
            Id = id;
            AnalyticsUserIdentifier = analyticsUserIdentifier;
            FullName = fullName;
            Email = email;
            PrincipalSystemName = principalSystemName;
        }

        public string Id { get; }
        public string AnalyticsUserIdentifier { get; }
        public string FullName { get; }
        public string Email { get; }
        public string PrincipalSystemName { get; }

        /// <summary>
        /// Falls back to PrincipalSystemName when FullName is null, empty or whitespace only, so
        /// the result can itself be null.
        /// </summary>
        public string GetPreferredName() => FullName.IsNullEmptyOrWhiteSpace() ? PrincipalSystemName : FullName;

        public bool IsValvirelTeamMember()
        {
            return TeamMember.IsValvirelTeamMemberFromEmail(Email);
        }

        public UserIdentity WithPrincipalSystemName(string principalSystemName)
        {
            return new UserIdentity(Id, AnalyticsUserIdentifier, FullName, Email, principalSystemName);
        }
    }
}
