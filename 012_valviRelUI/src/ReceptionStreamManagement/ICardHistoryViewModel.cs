/*
 * Declares a card's change history as an immutable array, plus a flag for local changes.
 */
using System.Collections.Immutable;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface ICardHistoryViewModel
    {
        ImmutableArray<CardChangeViewModel> History { get; }
        bool AnyLocalChanges { get; }
    }
}
