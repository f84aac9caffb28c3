/*
 * Identifies a user by internal id, email and display name.
 */
namespace valviRel.Shared.DTO
{
    public class PatientThreadUser
    {
        public string ValviRelId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
