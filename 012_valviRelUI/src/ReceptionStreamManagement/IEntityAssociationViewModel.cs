/*
 * Declares a filterable table: header cells and rows as immutable arrays, with settable user and
 * card filter strings.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface IEntityAssociationViewModel
    {
        ImmutableArray<string> Header { get; }
        ImmutableArray<ReasonEntityRow> Rows { get; }
        string UserFilter { get; set; }
        string CardFilter { get; set; }
    }
}
