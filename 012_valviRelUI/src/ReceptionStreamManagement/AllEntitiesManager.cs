/*
 * Wraps each reason entity in a display object once, looks those wrappers up by entity id, and
 * publishes an observable list of unused entities. The unused list starts empty and is held in a
 * LatestValueObservable created with a sequence-equality comparer, so two arrays with the same
 * elements in the same order count as equal.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;

    using Valvirel.Library.Extensions;

    using valviRel.ServiceLayer.Entities;

    public partial class AllEntitiesManager
    {
        /// <summary>
        /// Function that supplies the display entities currently in use. It is taken from the
        /// constructor and kept for the lifetime of the manager.
        /// </summary>
        private readonly Func<ImmutableArray<ReasonEntityDisplay>> _fnGetAllUsed;

        private readonly LatestValueObservable<ImmutableArray<ReasonEntityDisplay>> _subjectAllUnused =
            LatestValueObservable.Create<ImmutableArray<ReasonEntityDisplay>>(ImmutableArray<ReasonEntityDisplay>.Empty, (a, b) => a.SequenceEqual(b));

        public AllEntitiesManager(ImmutableArray<ReasonEntity> allEntities, Func<ImmutableArray<ReasonEntityDisplay>> fnGetAllUsed)
        {
            _fnGetAllUsed = fnGetAllUsed;

            // Each entity is wrapped exactly once here, so every lookup through FindForEntity
            // returns the same wrapper instance for a given entity.
            AllDisplayEntities = allEntities
                .ToImmutableArray(ReasonEntityDisplay.Create);
        }

        public ImmutableArray<ReasonEntityDisplay> AllDisplayEntities { get; }

        public IObservable<ImmutableArray<ReasonEntityDisplay>> GetObservableAllUnused()
        {
            return _subjectAllUnused.GetObservable();
        }

        /// <summary>
        /// Does a linear search on EntityId with ordinal string equality and returns the first
        /// match, or null when nothing matches. A null id, which is what an empty row passes, finds
        /// nothing unless some entity has a null EntityId.
        /// </summary>
        public ReasonEntityDisplay FindForEntity(string entityId)
        {
            return AllDisplayEntities.FirstOrDefault(x => x.Dto.EntityId == entityId);
        }
    }
}
