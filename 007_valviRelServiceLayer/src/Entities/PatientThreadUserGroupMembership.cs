/*
 * Pairs a user group with two independent flags about one user: whether they are a member and
 * whether that membership is confirmed. The flags are not checked against each other.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadUserGroupMembership
    {
        public PatientThreadUserGroupMembership(
            PatientThreadUserGroup userGroup,
            bool userIsMember, 
            bool userHasConfirmedMembership)
        {
            UserGroup = userGroup;
            UserIsMember = userIsMember;
            UserHasConfirmedMembership = userHasConfirmedMembership;
        }

        public PatientThreadUserGroup UserGroup { get; }
        public bool UserIsMember { get; }
        public bool UserHasConfirmedMembership { get; }
    }
}
