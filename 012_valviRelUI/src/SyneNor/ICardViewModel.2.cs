using System.Collections.Immutable;
using valviRel.UI.ReceptionStream;
using valviRel.UI.Shared;

namespace valviRel.UI.SyneNor;

/// <summary>
/// UI representation of a card. Consists mostly of <see cref="Reason"/> and <see cref="ReasonInfo"/>,
/// plus some static configuration for the UI.
/// </summary>
public interface ICardViewModel
{
    /// <summary>
    /// Card title text; the view shows it alongside the sections in ReasonInfo.
    /// </summary>
    string Reason { get; }

    /// <summary>
    /// Immutable, so the view can bind to it without tracking changes to single items.
    /// </summary>
    ImmutableArray<ReasonSectionViewModel> ReasonInfo { get; }

    /* To stop lots of bindings to display properties, and to ease the work of the XAML
     * designer, we push static stuff here too. Interactable stuff lives in other properties,
     * e.g. for click actions. Static stuff lives here.
     */
    ButtonDrawingImageViewModel SuggestEditButton { get; }
}
