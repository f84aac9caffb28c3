namespace valviRel.UI.ReceptionStreamManagement
{
    using System.Collections.Immutable;
    using System.Linq;

    using Valvirel.Library.Extensions;

    public partial class AllEntitiesManager
    {
        /// <summary>
        /// Called whenever a card's entity selection changes: the entities that no selection uses
        /// any more are published again, so every selection offers only those.
        /// </summary>
        public void RegisterChange()
        {
            var usedIds = System.Collections.Immutable.ImmutableHashSet.CreateRange(_fnGetAllUsed().Select(x => x.Dto.EntityId));
            _subjectAllUnused.Update(AllDisplayEntities.Where(x => !usedIds.Contains(x.Dto.EntityId)).ToImmutableArray());
        }
    }
}
