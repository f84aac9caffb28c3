/*
 * Adds an optional rank, which is null when absent, and a list of comment strings to a
 * ReasonEntity, passing the identifying fields to the base constructor.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Entities
{
    public class ReasonEntityData : ReasonEntity
    {
        public ReasonEntityData(string entityId, ContentEntityType entityType, string entityName, int? rank, ImmutableArray<string> comments) : base(entityId, entityType, entityName)
        {
            Rank = rank;
            Comments = comments;
        }

        public int? Rank { get; }
        public ImmutableArray<string> Comments { get; }
    }
}
