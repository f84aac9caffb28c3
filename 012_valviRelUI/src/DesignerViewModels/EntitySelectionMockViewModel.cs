/*
 * Builds four LinkedEntityViewModel rows that all share one AllEntitiesManager over four user
 * entities. The rows cover plain text, an empty string, and multi-line text that mixes \r\n and \n
 * with a blank line. The last row has a null entity and null text.
 */
using System.Collections.Generic;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;

namespace valviRel.UI.DesignerViewModels
{
    public class EntitySelectionMockViewModel : IEntitySelectionViewModel
    {
        public EntitySelectionMockViewModel()
        {
            // Each name is used as both the first and the last ReasonEntity argument.
            var entities = new[] {"Bob", "Charlie", "Alice", "Steve"}.ToImmutableArray(x => new ReasonEntity(x, ContentEntityType.User, x));
            // The rows reuse entities[0], [2] and [3], the same instances the manager holds.
            var manager = new AllEntitiesManager(entities, null);
            Entities = new[]
            {
                _Create(manager, entities[0], "Hello"),
                _Create(manager, entities[2], ""),
                _Create(manager, entities[3], "More\r\nSome\n\nExtra"),
                _Create(manager, null, null)
            };
        }

        LinkedEntityViewModel _Create(AllEntitiesManager manager, ReasonEntity entity, string text) =>
            new(manager, entity, text, null, null, null);

        public IEnumerable<LinkedEntityViewModel> Entities { get; }
    }
}
