/*
 * Manages the rows of entities linked to one reason for calling. Each row stands for a saved link,
 * and the list always ends with a single empty row used to add a new link. Every edit a row
 * reports (switching entity, changing comment, creating, deleting) goes to the reception stream
 * service straight away. Comment text is split into lines before it is sent. After every create or
 * delete, and once at construction, _OnEntitiesChange calls RegisterChange on the manager and
 * appends a new empty row if one is missing.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Valvirel.Library.Extensions;

    using valviRel.ServiceLayer.Entities;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.ServiceLayer.Services;

    public class EntitySelectionViewModel : IEntitySelectionViewModel
    {
        private readonly IReasonForCalling _reasonForCalling;
        private readonly IReceptionStreamContentService _receptionStreamService;
        private readonly bool _canBeUsed;
        private readonly ObservableCollection<LinkedEntityViewModel> _entities;
        private readonly AllEntitiesManager _manager;

        public EntitySelectionViewModel(IReasonForCalling reasonForCalling, AllEntitiesManager manager, ImmutableArray<ReasonEntityData> entityData, IReceptionStreamContentService receptionStreamService, bool canBeUsed)
        {
            _reasonForCalling = reasonForCalling;
            _receptionStreamService = receptionStreamService;
            _canBeUsed = canBeUsed;
            _manager = manager;

            // Rows for saved data are built first, and then _OnEntitiesChange appends the empty
            // row. Two saved entities therefore give three rows.
            _entities = entityData.Select(_CreateViewModel).ToObservableCollection();
            _OnEntitiesChange();
        }

        public IEnumerable<LinkedEntityViewModel> Entities => _entities;

        /// <summary>
        /// Builds a row for a saved link. Stored comment lines are joined into one text for
        /// editing, and the edited text is split back into lines before it reaches the service.
        /// </summary>
        private LinkedEntityViewModel _CreateViewModel(ReasonEntityData entityData)
        {
            return new LinkedEntityViewModel(
                _manager,
                entityData,
                ReceptionStreamItemEditViewModel.TextFromLines(entityData.Comments),
                (prev, next, comment) =>
                {
                    var newComments = ReceptionStreamItemEditViewModel.SplitNewLines(comment);
                    // A cleared selection passes a null id. For example, switching from A to
                    // nothing sends A's id as the previous id and null as the next id.
                    _receptionStreamService.SwitchEntityDetailEntity(_reasonForCalling, prev?.EntityId, next?.EntityId, _canBeUsed, newComments);
                },
                (ent, comment) =>
                {
                    var newComments = ReceptionStreamItemEditViewModel.SplitNewLines(comment);
                    _receptionStreamService.UpdateEntityDetailComment(_reasonForCalling, ent?.EntityId, newComments);
                },
                _DeleteEntity);
        }

        /// <summary>
        /// RegisterChange is called on every pass, even when no row is added. The early return
        /// prevents a second empty row when the last row is already empty.
        /// </summary>
        private void _OnEntitiesChange()
        {
            _manager.RegisterChange();
            if (_entities.Any() && _entities.Last().Entity == null)
            {
                return;
            }

            var empty = new LinkedEntityViewModel(
                _manager,
                null,
                null,
                (prev, entity, comment) =>
                {
                    // Only the newly chosen entity and the comment matter here. The empty row has
                    // no previous entity to replace.
                    _CreateNewEntityItem(entity, comment);
                },
                Actions.Empty<ReasonEntity, string>,
                Actions.Empty<ReasonEntity>);
            _entities.Add(empty);
        }

        private void _CreateNewEntityItem(ReasonEntity entity, string comment)
        {
            // Finds the row by the reference of its entity DTO. This works because every row
            // shares the manager's display wrappers.
            var vm = _entities.FirstOrDefault(x => ReferenceEquals(x.Entity?.Dto, entity));
            // Clearing the selection on the empty row passes a null entity, which is ignored, and
            // the row stays empty.
            if (entity == null || vm == null)
            {
                return;
            }

            var newComments = ReceptionStreamItemEditViewModel.SplitNewLines(comment);
            var entityData = new ReasonEntityData(entity.EntityId, entity.EntityType, entity.EntityName, null, newComments);
            _receptionStreamService.CreateEntityDetail(_reasonForCalling, entity.EntityId, _canBeUsed, newComments);
            // The empty row is replaced by a real row appended at the end. _OnEntitiesChange then
            // appends a fresh empty row after it, which keeps the order: saved rows first, then
            // the empty row.
            _entities.Remove(vm);
            _entities.Add(_CreateViewModel(entityData));
            _OnEntitiesChange();
        }

        private void _DeleteEntity(ReasonEntity entity)
        {
            var vm = _entities.FirstOrDefault(x => ReferenceEquals(x.Entity?.Dto, entity));

            if (entity == null || vm == null)
            {
                return;
            }

            // The service call comes before the row is removed. _OnEntitiesChange then
            // re-registers the change and keeps the trailing empty row in place.
            _receptionStreamService.DeleteEntityDetail(_reasonForCalling, entity.EntityId);
            _entities.Remove(vm);
            _OnEntitiesChange();
        }
    }
}
