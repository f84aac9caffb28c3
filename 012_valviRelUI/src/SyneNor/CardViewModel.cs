/*
 * Builds a card from one ReasonForCalling: the reason text, one section view model per section in
 * the same order, and a pencil button for suggesting edits.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.UI.ReceptionStream;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.UI.SyneNor
{
    public class CardViewModel : ViewModelBase, ICardViewModel
    {
        public CardViewModel(ReasonForCalling reason, Func<ReasonForCalling, Task> onSuggestEdit, bool editButtonVisible = true)
        {
            Reason = reason.Reason;
            ReasonInfo = reason.Sections.ToImmutableArray(_ToReasonSectionViewModel);
            
            // The command first records the start of an edit with analytics, using the reason and
            // a fixed source label, then returns the task from onSuggestEdit for the same reason
            // object.
            SuggestEditButton = new ButtonDrawingImageViewModel(
                new AsyncRelayCommand(
                    () =>
                    {
                        DesktopAnalytics.Tracker.Content().TrackStartedEditCard(reason.Reason, "Pencil icon on card");
                        return onSuggestEdit(reason);
                    }),
                editButtonVisible, "Edit", SvgIconsHelper.GetIcon("Line.Pencil", BrushesHelper.GreyScale.Stone), "", true, false);
        }

        public string Reason { get; }
        public ImmutableArray<ReasonSectionViewModel> ReasonInfo { get; }

        public ButtonDrawingImageViewModel SuggestEditButton { get; }

        /// <summary>
        /// Used as a method group by ToImmutableArray in the constructor.
        /// </summary>
        private ReasonSectionViewModel _ToReasonSectionViewModel(ReasonSectionInfo section) => new ReasonSectionViewModel(section);
    }
}
