/*
 * Declares an editable reason string, its read-only sections as an immutable array, and a
 * suggest-edit button.
 */
using System.Collections.Immutable;
using valviRel.Shared.Patient;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStream
{
    public interface IReasonViewModel
    {
        string Reason { get; set; }
        ImmutableArray<ReasonSectionViewModel> ReasonInfo { get; }
        ButtonViewModel SuggestEditButton { get; }
    }
}
