/*
 * One row in an entity selection list: a chosen entity, a comment, and a delete command. All of
 * these report back through callbacks from the owner. The selected entity is resolved through the
 * shared manager, so it is the same display instance that appears in every other row's choices.
 * Each row subscribes to the manager's unused-entity list and adds its own current entity to it,
 * so its own selection stays in its dropdown. Setting Entity or Comment reports the change only
 * when the value actually changes.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System;
    using System.Collections.Immutable;
    using System.Windows.Input;

    using Valvirel.Library.Extensions;

    using valviRel.ServiceLayer.Entities;

    public class LinkedEntityViewModel : ViewModelBase
    {
        private readonly AllEntitiesManager _manager;
        private readonly Action<ReasonEntity, ReasonEntity, string> _fnUpdateEntity;
        private readonly Action<ReasonEntity, string> _fnUpdateComment;
        private ImmutableArray<ReasonEntityDisplay> _allEntities;
        private ReasonEntityDisplay _entity;
        private string _comment;

        public LinkedEntityViewModel(
            AllEntitiesManager manager,
            ReasonEntity entity,
            string comment,
            Action<ReasonEntity, ReasonEntity, string> fnUpdateEntity,
            Action<ReasonEntity, string> fnUpdateComment,
            Action<ReasonEntity> fnDelete)
        {
            _manager = manager;
            _fnUpdateEntity = fnUpdateEntity;
            _fnUpdateComment = fnUpdateComment;

            // A null entity or an unknown id gives a null selection, which is how an empty row
            // starts.
            _entity = _manager.FindForEntity(entity?.EntityId);
            _comment = comment;
            // The DTO is read when the command runs, so deleting after a switch passes the entity
            // that is currently selected.
            DeleteCommand = new RelayCommand(() => fnDelete(Entity?.Dto));

            // The list stays empty until the manager publishes an unused list.
            _allEntities = ImmutableArray<ReasonEntityDisplay>.Empty;
            manager.GetObservableAllUnused().Subscribe(unused =>
            {
                // For example, with unused entities {B, C} and this row holding A, the row offers
                // {B, C, A}. A row with no selection offers only {B, C}.
                var combined = _entity != null ? unused.Add(_entity) : unused;
                AllEntities = combined;
            });
        }

        public ImmutableArray<ReasonEntityDisplay> AllEntities
        {
            get => _allEntities;
            private set => SetProperty(ref _allEntities, value);
        }

        public ReasonEntityDisplay Entity
        {
            get => _entity;
            set
            {
                // The old value is captured before SetPropertyWithAction overwrites _entity, so
                // the callback can report both the previous and the new entity.
                var previous = _entity;
                this.SetPropertyWithAction(ref _entity, value, _ =>
                {
                    OnPropertyChangedExplicit(nameof(CanDelete));
                    _manager.RegisterChange();
                    // The current comment goes with the switch, so the service records the new
                    // entity together with the comment already typed.
                    _fnUpdateEntity(previous?.Dto, _entity?.Dto, Comment);
                });
            }
        }

        public string Comment
        {
            get => _comment;
            // Each comment change is reported together with the entity selected at that moment,
            // which may be null on an empty row.
            set => this.SetPropertyWithAction(ref _comment, value, _ => _fnUpdateComment(Entity?.Dto, Comment));
        }

        public ICommand DeleteCommand { get; }

        public bool CanDelete => Entity != null;
    }
}
