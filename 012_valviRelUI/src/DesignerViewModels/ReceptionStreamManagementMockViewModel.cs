/*
 * Fills the reception stream management screen with fixed sample data at design time: layout
 * widths, buttons, a three-item list with one item selected, a reception reason item and a card
 * history. The constructor builds the list first and then selects from it. It assembles the reason
 * item from search terms, one Comment summary and a ReasonForCalling with no sections. Properties
 * with no initialiser and no constructor assignment stay at their default values.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ReceptionStreamManagementMockViewModel :
        ReceptionStreamItemBaseViewModel,
        IReceptionStreamManagmentViewModel
    {
        /// <summary>
        /// If these are bound as WPF grid lengths, the three star values share whatever the two
        /// 5-unit splitters leave, in a 20:50:30 ratio. For example, a total width of 1010 leaves
        /// 1000, which gives 200, 500 and 300.
        /// </summary>
        public string CardListWidth { get; set; } = "20*";
        public string CardListSplitterWidth { get; set; } = "5";
        public string SelectCardWidth { get; set; } = "50*";
        public string CardHistorySplitterWidth { get; set; } = "5";
        public string CardHistoryWidth { get; set; } = "30*";
        public bool UserCanEdit { get; } = true;
        public ICommand ExportCommand { get; } = new RelayCommand(Actions.Empty);
        public ButtonImageViewModel HistoryButton { get; } = new ButtonImageViewModel(null, true, "Card History", "../Resources/icons8-time-machine-50.png");
        public ButtonImageViewModel ToggleCreateSection { get; }
        public ButtonViewModel CardListButton { get; } = new ButtonViewModel(null, true, "Card History");
        public ButtonViewModel EditButton { get; }
        public ButtonViewModel DeleteButton { get; }
        public ButtonViewModel CreateButton { get; } = new ButtonViewModel(null, "Create");
        public FocusManager CreateSectionFocusManager { get; } = new FocusManager();

        public int CardListImageDirection { get; }

        public string SelectedCardTitle => "Selected Card: Cough";

        public string Search { get; set; }
        public ImmutableArray<ReceptionStreamListItem> Items { get; }
        public ReceptionStreamListItem SelectedItem { get; set; }
        public string CreateReasonTitle { get; set; }
        public ReceptionStreamItemBaseViewModel ReceptionReasonItem { get; }
        public CardHistoryViewModel CardHistory { get; }

        public ReceptionStreamManagementMockViewModel()
        {
            Search = "Foo";
            // The selector receives each name and an integer nx. It uses nx as the item id in text
            // form. Only the entry for which nx equals 2 gets the Metal brush, and the others get
            // Night.
            Items = new[]
                    {
                                "Cough",
                                "Sore Throat",
                                "Hospital Numbers",
                            }.ToImmutableArray((x, nx) => new ReceptionStreamListItem(nx.ToString(), x, nx != 2 ? 
                                         BrushesHelper.GreyScale.Night : BrushesHelper.GreyScale.Metal))
                            ;
            // Items[1] is the second entry, so the list must hold at least two items or the
            // indexer throws while the constructor runs.
            SelectedItem = Items[1];

            var searchTerms = new[]
                              {
                                  "Search 1",
                                  "Search 2",
                              }.ToImmutableArray();
            var topLevelInfos = ImmutableArray.Create(ReasonInfoSummaryViewModel.Create(
                    new ReasonSectionInfo(
                        "1",
                        ReasonInfoType.Text,
                        "Comment",
                        ImmutableArray<ReasonEntityData>.Empty,
                        new[]
                        {
                            ImmutableArray.Create(TextSegment.CreateTextOnly("Comment 1")),
                            ImmutableArray.Create(TextSegment.CreateTextOnly("Comment 2"))
                        }.ToImmutableArray())));

            // The reason carries the two search terms but an empty section array. The summary that
            // is shown arrives separately through topLevelInfos.
            var reasonForCalling = new ReasonForCalling(
                "1",
                true,
                "",
                "Reason foo",
                searchTerms,
                ImmutableArray<ReasonSectionInfo>.Empty,
                false);

            ReceptionReasonItem = new ReceptionStreamItemViewModel(true, reasonForCalling, topLevelInfos, null);
            // The card history takes its card from CardHistoryMockViewModel and an empty string
            // action as its callback.
            CardHistory = new CardHistoryViewModel(CardHistoryMockViewModel.CreateCard(), Actions.Empty<string>);
        }

        public void SetCreateSectionVisibility(bool isVisible)
        {
        }

        public override string Id { get; }
        public override ReasonItemModelMode Mode { get; }

        public override string GetTitle()
        {
            return "Title";
        }
    }
}
