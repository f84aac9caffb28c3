/*
 * Pairs a nullable organisation id with the kind of change.
 */
namespace valviRel.Shared.DTO
{
    public class OrganisationChange
    {
        public int? OrganisationId { get; set; }
        public OrganisationChangeType Type { get; set; }
    }
}
