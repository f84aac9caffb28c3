/*
 * Holds one entity's editable name and type and forwards each edit to callbacks supplied by the
 * owner. The type is exposed as a description string, converted back through a fixed map that
 * omits the Appointment value.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class EntityDefinitionViewModel : ViewModelBase
    {
        private readonly Action<string> _fnUpdateName;
        private readonly Action<ContentEntityType> _fnUpdateEntityType;

        /// <summary>
        /// Building this map throws if two included enum values share a description.
        /// </summary>
        private static readonly ImmutableDictionary<string, ContentEntityType> _mapTypes = EnumExtensions.GetValuesExcluding(ContentEntityType.Appointment).ToImmutableDictionary(x => x.GetDescription());
        private string _name;
        private string _entityType;

        public EntityDefinitionViewModel(string id, string name, ContentEntityType entityType, bool canDelete, Action<string> fnUpdateName, Action<ContentEntityType> fnUpdateEntityType, Action fnDelete)
        {
            Id = id;
            _fnUpdateName = fnUpdateName;
            _fnUpdateEntityType = fnUpdateEntityType;
            _name = name;
            _entityType = entityType.GetDescription();
            CanDelete = canDelete;
            DeleteCommand = new RelayCommand(fnDelete);
        }
        public string Id { get; }
        public string Name
        {
            get => _name;
            // After the name changes, the owner's update runs and a change notification for
            // CanDelete is raised.
            set => this.SetPropertyWithAction(ref _name, value, _ =>
            {
                _fnUpdateName(Name);
                OnPropertyChangedExplicit(nameof(CanDelete));
            });
        }

        public string Type
        {
            get => _entityType;
            set => this.SetPropertyWithAction(ref _entityType, value, _ => _fnUpdateEntityType(GetContentType()));
        }
        /// <summary>
        /// A type string missing from the map makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public ContentEntityType GetContentType() { return _mapTypes[Type]; }
        public ImmutableArray<string> AllTypes => _mapTypes.Keys.ToImmutableArray();

        public System.Windows.Input.ICommand DeleteCommand { get; }
        public bool CanDelete { get; }
    }
}
