/*
 * Exposes the entity definitions being created as a plain IEnumerable rather than an immutable
 * array.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface IEntityCreationViewModel
    {
        IEnumerable<EntityDefinitionViewModel> Entities { get; }
    }
}
