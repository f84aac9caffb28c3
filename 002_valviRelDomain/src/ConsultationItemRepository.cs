/*
 * Keeps consultation items in immutable repositories, one per group key, where every change yields
 * a new object instead of altering the old one. ConsultationItemRepository keys items by their Id
 * through a generic base and builds from the shared Empty instance. ConsultationItemRepositories
 * maps each group key to a repository plus an integer Id that fixes the order in which groups are
 * listed.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public class ConsultationItemRepository : Repository<ConsultationItemRepository, ConsultationItem, System.Guid>
    {
        public static ConsultationItemRepository Empty { get; } = new ConsultationItemRepository();

        /// <summary>
        /// Adds each item to Empty in array order, so an empty array yields Empty itself.
        /// </summary>
        public static ConsultationItemRepository Create(ImmutableArray<ConsultationItem> consultationItems)
            => consultationItems.Aggregate(ConsultationItemRepository.Empty,
                (repo, x) => repo.Add(x));

        private ConsultationItemRepository()
        {
        }

        private ConsultationItemRepository(
            ImmutableDictionary<System.Guid, System.Tuple<long, ConsultationItem>> items,
            long nextNumber) : base(items, nextNumber) { }

        protected override System.Guid _GetKey(ConsultationItem item) => item.Id;

        protected override ConsultationItemRepository _Create(
            ImmutableDictionary<System.Guid,
                System.Tuple<long, ConsultationItem>> map,
            long nextNumber)
        {
            // Returns the same instance when neither the map object nor the counter changed, so an
            // operation that changes nothing gives back the original object.
            if (ReferenceEquals(map, _items) && nextNumber == _nextNumber) return this;
            return new ConsultationItemRepository(map, nextNumber);
        }
    }

    public class ConsultationItemRepositories
    {
        public static ConsultationItemRepositories Default { get; } =
            new ConsultationItemRepositories(ImmutableDictionary<RepositoryGroupKey, (int Id, ConsultationItemRepository)>.Empty);

        private readonly ImmutableDictionary<RepositoryGroupKey, (int Id, ConsultationItemRepository Repository)> _mapRepositories;

        private ConsultationItemRepositories(ImmutableDictionary<RepositoryGroupKey, (int Id, ConsultationItemRepository)> mapRepositories)
        {
            _mapRepositories = mapRepositories;
        }

        /// <summary>
        /// Groups come out in ascending Id order, which is the order their keys were first added,
        /// and each item is paired with its group key.
        /// </summary>
        public ImmutableArray<(RepositoryGroupKey Key, ConsultationItem Value)> AllItems =>
            _mapRepositories.OrderBySafe(x => x.Value.Id).ToImmutableArrayMany(x => x.Value.Repository.GetAll().Select(ci => (x.Key, ci)));

        public ImmutableArray<ConsultationItem> GetItemsForKeys(ImmutableHashSet<RepositoryGroupKey> keys)
        {
            return _mapRepositories
                .Where(x => keys.Contains(x.Key))
                .Select(x => x.Value)
                .OrderBySafe(x => x.Id)
                .ToImmutableArrayMany(
                    x => x.Repository.GetAll());
        }

        /// <summary>
        /// A key with no entry gives the shared Empty repository rather than null.
        /// </summary>
        public ConsultationItemRepository GetForType(RepositoryGroupKey groupKey) => _mapRepositories.TryGetStruct(groupKey)?.Repository ?? ConsultationItemRepository.Empty;

        public ConsultationItemRepositories WithRepository(RepositoryGroupKey key, ConsultationItemRepository updatedRepository)
        {
            // Replacing an existing key keeps its Id, so its place in the ordering stays, while a
            // new key gets the next Id.
            return new ConsultationItemRepositories(_mapRepositories.SetItem(key,
                (_mapRepositories.TryGetStruct(key)?.Id ?? GetNextId(), updatedRepository)));
        }

        /// <summary>
        /// Ids start at 0 and continue from the highest one: with Ids 0 and 2 present, the next is
        /// 3.
        /// </summary>
        private int GetNextId() =>
            _mapRepositories.None() ? 0 : _mapRepositories.Max(x => x.Value.Id) + 1;
    }
}
