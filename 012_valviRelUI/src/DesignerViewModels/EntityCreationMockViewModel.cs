/*
 * Supplies an IEntityCreationViewModel whose Entities holds six fixed EntityDefinitionViewModel
 * entries, all built once in the constructor through _Create.
 */
using Valvirel.Desktop.PublicDto;
using valviRel.UI.Internals.Messages;
using valviRel.UI.ReceptionStreamManagement;
using System.Collections.Generic;
using System.Reactive;

namespace valviRel.UI.DesignerViewModels
{
    public class EntityCreationMockViewModel: IEntityCreationViewModel
    {

        public EntityCreationMockViewModel()
        {
            // Only the last entry, which has an empty name, passes canDelete as false; the other
            // five take the default true.
            Entities = new[]
            {
                _Create("Nurse Susan Boddington", ContentEntityType.Nurse),
                _Create("Dr Kieth Wreath", ContentEntityType.Nurse),
                _Create("Any GP", ContentEntityType.PracticeAny),
                _Create("General Practiconer", ContentEntityType.Staff),
                _Create("_KK Morning Gopher", ContentEntityType.Doctor),
                _Create("", ContentEntityType.Nurse, false)
            };
        }


        public IEnumerable<EntityDefinitionViewModel> Entities { get; }

        /// <summary>
        /// The name is passed as both of the first two constructor arguments, so each entry's two
        /// text values match.
        /// </summary>
        private static EntityDefinitionViewModel _Create(string name, ContentEntityType entityType, bool canDelete = true)
            => new EntityDefinitionViewModel(name, name, entityType, canDelete);


    }
}
