/*
 * Exposes linked entities for selection as a plain IEnumerable.
 */
using System.Collections.Generic;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface IEntitySelectionViewModel
    {
        IEnumerable<LinkedEntityViewModel> Entities { get; }
    }
}
