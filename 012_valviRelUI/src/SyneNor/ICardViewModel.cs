/*
 * Read-only shape of a reason card: its title, its section view models and its edit-suggestion
 * button.
 */
using valviRel.UI.Shared;
using System.Collections.Immutable;

namespace valviRel.UI.SyneNor
{
    public interface ICardViewModel
    {
        string Reason { get; }
        ImmutableArray<valviRel.UI.ReceptionStream.ReasonSectionViewModel> ReasonInfo { get; }

        ButtonDrawingImageViewModel SuggestEditButton { get; }
    }
}
