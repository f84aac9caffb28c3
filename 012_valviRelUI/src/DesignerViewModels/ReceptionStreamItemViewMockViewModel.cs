/*
 * Gives a reception stream item view fixed values to render without a service: a reason,
 * comma-joined search terms, a visibility option and two summary sections. The constructor sets
 * all of these once, so the get-only properties never change afterwards. TopLevelInfosVisible is
 * recomputed from TopLevelInfos on each read.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ReceptionStreamItemViewMockViewModel :
        ReceptionStreamItemBaseViewModel,
        IReceptionStreamItemViewModel
    {
        public ReceptionStreamItemViewMockViewModel()
        {
            Reason = "Massive Elbow Syndrome";
            // The library's ToCommaSeperated extension joins the four terms into the single string
            // that SearchTerms holds.
            SearchTerms = new[] {"Massive", "Elbow", "Syndrome", "Joke Condition"}.ToCommaSeperated();
            WhoCanSee = ContentVisibleOption.Visible;

            // Builds two summaries, a Text section and an Appropriate section, each from a
            // ReasonSectionInfo with no entity data and two lines of one segment each.
            TopLevelInfos = ImmutableArray.ToImmutableArray(new[] {
                    ReasonInfoSummaryViewModel.Create(
                        new ReasonSectionInfo(
                        "1",
                        ReasonInfoType.Text,
                        "Comment",
                        ImmutableArray<ReasonEntityData>.Empty,
                        new[]
                        {
                            ImmutableArray.Create(TextSegment.CreateTextOnly("Comment 1")),
                            ImmutableArray.Create(TextSegment.CreateTextOnly("Comment 2"))
                        }.ToImmutableArray())),
                    ReasonInfoSummaryViewModel.Create(
                        new ReasonSectionInfo(
                        "2",
                        ReasonInfoType.Appropriate,
                        "Appropriate Staff or Service",
                        ImmutableArray<ReasonEntityData>.Empty,
                        new[]
                        {
                            ImmutableArray.Create(TextSegment.CreateTextOnly("Barbra Muggins")),
                            ImmutableArray.Create(TextSegment.CreateTextOnly("Sgt. Gary")),
                        }.ToImmutableArray()))
                    });
        }

        public bool UserCanEdit => true;
        public string Reason { get; }
        public string SearchTerms { get; }
        public ContentVisibleOption WhoCanSee { get; }
        public ImmutableArray<ReasonInfoSummaryViewModel> TopLevelInfos { get; }
        /// <summary>
        /// Any() returns true here because the constructor sets two summaries. An empty
        /// TopLevelInfos would make it false.
        /// </summary>
        public bool TopLevelInfosVisible => TopLevelInfos.Any();

        public ICommand PreviewCommand { get; }

        public override string Id { get; }
        public override ReasonItemModelMode Mode { get; }

        public override string GetTitle()
        {
            return "Title";
        }
    }
}
