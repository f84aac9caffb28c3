/*
 * Holds a user role's name with an optional numeric id, both stored as given.
 */
namespace valviRel.Domain
{
    public class UserRole
    {
        public UserRole(string role, int? roleId)
        {
            Role = role;
            RoleId = roleId;
        }

        public string Role { get; }
        public int? RoleId { get; }
    }
}
