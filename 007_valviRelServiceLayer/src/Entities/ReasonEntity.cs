/*
 * Identifies a content entity by id, entity type and name; ReasonEntityData extends it with a rank
 * and comments.
 */
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Entities
{
    public class ReasonEntity
    {
        public ReasonEntity(string entityId, ContentEntityType entityType, string entityName)
        {
            EntityId = entityId;
            EntityType = entityType;
            EntityName = entityName;
        }
        
        public string EntityId { get; }
        public ContentEntityType EntityType { get; }
        public string EntityName { get; }
    }
}
