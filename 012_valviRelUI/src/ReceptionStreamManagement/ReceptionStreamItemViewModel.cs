/*
 * Read-only view model for a single reason-for-calling entry, with every value copied from the DTO
 * in the constructor. Visibility is converted with ContentVisibleOption and the search terms are
 * joined into one comma-separated string. The info summaries come in already built. The preview
 * callback is wrapped as a command, and Mode is always Readonly.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System.Collections.Immutable;
    using System.Linq;
    using System.Windows.Input;
    using Valvirel.Library.Extensions;
    using ServiceLayer.Entities;

    public class ReceptionStreamItemViewModel : ReceptionStreamItemBaseViewModel, IReceptionStreamItemViewModel
    {
        public ReceptionStreamItemViewModel(
            bool userCanEdit,
            IReasonForCalling dto,
            ImmutableArray<ReasonInfoSummaryViewModel> topLevelInfos,
            System.Action onPreview
        )
        {
            UserCanEdit = userCanEdit;
            Id = dto.Id;
            Reason = dto.Reason;
            WhoCanSee = ContentVisibleOption.FromVisible(dto.IsVisible);
            SearchTerms = dto.SearchTerms.ToCommaSeperated();
            TopLevelInfos = topLevelInfos;
            PreviewCommand = new RelayCommand(onPreview);
        }

        public override ReasonItemModelMode Mode { get; } = ReasonItemModelMode.Readonly;
        public override string Id { get; }
        public override string GetTitle() => Reason;
        public bool UserCanEdit { get; }
        public string Reason { get; }
        public ContentVisibleOption WhoCanSee { get; }
        public string SearchTerms { get; }
        public ImmutableArray<ReasonInfoSummaryViewModel> TopLevelInfos { get; }
        /// <summary>
        /// Evaluated on each read, but the array is fixed at construction, so the result never
        /// changes for a given item.
        /// </summary>
        public bool TopLevelInfosVisible => TopLevelInfos.Any();
        public ICommand PreviewCommand { get; }
    }
}
