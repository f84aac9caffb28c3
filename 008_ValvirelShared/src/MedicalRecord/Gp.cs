/*
 * Immutable pair of a GP's numeric id and full display name.
 */
namespace valviRel.Shared.MedicalRecord
{
    public class Gp
    {
        public Gp(int id, string fullName)
        {
            Id = id;
            FullName = fullName;
        }

        public int Id { get; }
        public string FullName { get; }
    }
}
