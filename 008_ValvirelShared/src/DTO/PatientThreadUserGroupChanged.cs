using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// Updating the members for a given user group
    /// </summary>
    public class PatientThreadUserGroupChanged
    {
        public class Membership
        {
            public string UserId { get; set; }
            /// <summary>
            /// Omitted when writing if false, so a missing field on read also means false.
            /// </summary>
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
            public bool UserHasConfirmedMemberShip { get; set; }
        }

        public int? OrganisationId { get; set; }
        public PatientThreadUserGroup UserGroup { get; set; }
        /// <summary>
        /// A null UserMembership means no list was supplied, which is distinct from an empty array.
        /// </summary>
        public ImmutableArray<Membership>? UserMembership { get; set; }
    }

    /// <summary>
    /// A null UpdatedMembership means no value was given, which is distinct from true or false.
    /// </summary>
    public class PatientThreadUserGroupMembershipUpdate
    {
        /// <summary>
        /// Organisation of the users
        /// </summary>
        public int? OrganisationId { get; set; }
        /// <summary>
        /// User group we are checking
        /// </summary>
        public string UserGroupId { get; set; }
        /// <summary>
        /// If <see cref="true"/> has membership. If <see cref="false"/> not in the group
        /// </summary>
        public bool? UpdatedMembership { get; set; }
    }
}
