/*
 * Identifies a tag target by an id string and a kind key (user, user group or mock), with value
 * equality over both. The constructor is private, so instances come only from the factories, which
 * map service-layer entities to a kind. An assignee maps to a user when it has a user id, and to a
 * group otherwise.
 */
using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class TagIdentity : IEquatable<TagIdentity>
    {
        public const string UserKey = "User";

        public const string UserGroupKey = "UserGroup";

        public string Id { get; }

        public string Type { get; }

        public bool Equals(TagIdentity other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The ids and the kinds are both compared ordinally, so the same id under different
            // kinds is a different identity.
            return string.Equals(Id, other.Id) && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((TagIdentity)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null Id hashes as zero, in line with Equals, which accepts a null
                // Id.
                return ((Id?.GetHashCode() ?? 0) * 397) ^ Type.GetHashCode();
            }
        }

        public static bool operator ==(TagIdentity left, TagIdentity right) => Equals(left, right);
        public static bool operator !=(TagIdentity left, TagIdentity right) => !Equals(left, right);

        /// <summary>
        /// A null UserId picks the group branch with UserGroupId as given, for example (UserId
        /// null, UserGroupId "g1") gives ("g1", "UserGroup").
        /// </summary>
        public static TagIdentity Assignee(Assignee assignee)
        {
            if (assignee.UserId == null)
                return new TagIdentity(assignee.UserGroupId, UserGroupKey);
            else
                return new TagIdentity(assignee.UserId, UserKey);
        }

        public static TagIdentity User(PatientThreadUser user) => new TagIdentity(user.Id, UserKey);
        public static TagIdentity UserGroup(PatientThreadUserGroup group) => new TagIdentity(group.Id, UserGroupKey);
        /// <summary>
        /// Mock ids carry the kind "Mock", so Mock(5) never equals a user whose id is "5".
        /// </summary>
        public static TagIdentity Mock(int id) => new TagIdentity(id.ToString(), "Mock");

        private TagIdentity(string id, string type)
        {
            Id = id;
            Type = type;
        }
    }
}
