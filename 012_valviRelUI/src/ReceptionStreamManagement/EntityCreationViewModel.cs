/*
 * Keeps an ordered list of entity row models in sync with the service's entity stream, always
 * ending with a blank row for adding an entity. Each service list is handled on the dispatcher.
 * Entities already shown keep their current positions, and the rest follow sorted by type, then
 * name. The rows are then merged into the collection, and the blank row is appended when needed.
 * Renames, type changes and deletes go straight to the service, and the first edit of the blank
 * row creates its entity.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.ReceptionStreamManagement;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class EntityCreationViewModel : ViewModelBase, IEntityCreationViewModel
    {
        private readonly IReceptionStreamContentService _service;
        private readonly ObservableCollection<EntityDefinitionViewModel> _entities = new ObservableCollection<EntityDefinitionViewModel>();
        public EntityCreationViewModel(IDesktopSchedulerProvider schedulerProvider, IReceptionStreamContentService service)
        {
            _service = service;
            service.GetObservableEntities()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Select(list =>
                {
                    // Maps each currently displayed entity id to its position, so a refresh does
                    // not reshuffle rows the user can see.
                    var existingOrder = _entities.SelectWithIndexes().ToImmutableDictionaryOnKey(
                        x => x.Item.Id,
                        x => x.Index
                    );
                    // Example: shown ids A at 0 and B at 1, incoming B, C, A gives keys 1,
                    // MaxValue, 0, so the order is A, B, C; ties fall back to type, then name.
                    return list.OrderBySafe(x => existingOrder.TryGetStruct(x.EntityId) ?? int.MaxValue)
                                .ThenBySafe(x => x.EntityType)
                                .ThenBySafe(x => x.EntityName).Select(x =>
                                CreateModel(x.EntityId, x.EntityName, x.EntityType, true, Actions.Empty))
                                .ToImmutableList();
                })
                .Subscribe(models =>
                {
                    // Models count as unchanged when id, name, type and deletability all match.
                    _entities.SetState(models, (a, b) => a.Id == b.Id && a.Name == b.Name && a.Type == b.Type && a.CanDelete == b.CanDelete);
                    _OnEntitiesChange();
                });
        }
        public IEnumerable<EntityDefinitionViewModel> Entities => _entities;

        /// <summary>
        /// The ensure callback reads the model's current type and name when evaluated, not the
        /// values passed in here; it is evaluated before every rename or retype so the service
        /// update targets an existing entity.
        /// </summary>
        private EntityDefinitionViewModel CreateModel(string entityId, string name, ContentEntityType type, bool canDelete, Action<string, ContentEntityType, string> fnEnsureCreated)
        {
            EntityDefinitionViewModel model = null;
            var lazyEnsure = LazyHelper.CreateUnit(() => fnEnsureCreated(entityId, model.GetContentType(), model.Name));
            model = new EntityDefinitionViewModel(entityId, name, type, canDelete,
                n =>
                {
                    lazyEnsure.Evaluate();
                    _service.UpdateEntityName(entityId, n);
                    _OnEntitiesChange();

                }, ct =>
                {
                    lazyEnsure.Evaluate();
                    _service.UpdateEntityType(entityId, ct);
                    _OnEntitiesChange();

                }, () =>
                    {
                        _service.DeleteEntity(entityId);
                        _entities.Remove(model);
                        _OnEntitiesChange();

                    });
            return model;
        }

        private void _OnEntitiesChange()
        {
            // A blank row is appended when the list is empty or its last row has a name, so typing
            // into the blank row adds another one.
            if (_entities.None() || !_entities.Last().Name.IsNullOrEmpty())
            {
                _entities.Add(_CreateModelFromNew());
            }
        }
        private EntityDefinitionViewModel _CreateModelFromNew()
        {
            // New rows get a fresh GUID id and User type, cannot be deleted, and carry the service
            // create call as their ensure action.
            return CreateModel(System.Guid.NewGuid().ToString(), "", ContentEntityType.User, false, (entityId, type, name) => _service.CreateEntity(entityId, type, name));
        }
    }
}
