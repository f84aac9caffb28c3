/*
 * Supplies design-time data for the commits view. CreateServerCommits returns three sample
 * commits, and CreateLocalCommands returns two commands, one Success and one NoChange. The
 * constructor fills ServerCommits with one view model per commit and gives each _GetMockCommands
 * as its command source. It fills LocalCommands from the same factory, then toggles the second
 * commit's commands. The remaining properties are fixed values: the submit spinner is active and
 * an error is shown.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.DesignerViewModels
{
    public class ContentCommitsMockViewModel : IContentCommitsViewModel
    {
        public static ImmutableArray<ContentCommitDisplay> CreateServerCommits()
        {
            // These timestamps use DateTime.ToString() with the current culture, so their text
            // varies by machine locale. The card history data uses a fixed pattern instead.
            return new[]
            {
                new ContentCommitDisplay("1", "Dr Jimmy Jones", DateTime.Now.AddMonths(-1).ToString(), "Fixing the world yeah.", 3),
                new ContentCommitDisplay("2", "user@practice.example", DateTime.Now.AddDays(-1).ToString(), "Loads of commits.", 300),
                new ContentCommitDisplay("3", "boss man", DateTime.Now.ToString(), "Test\nTest\nYeah", 1)
            }.ToImmutableArray();
        }

        public static ImmutableArray<ContentCommandDisplay> CreateLocalCommands()
        {
            return new[]
            {
                new ContentCommandDisplay(default(ContentCommandData), ContentResultType.Success, "",
                    new ContentCommandDescription("Edit Cough Title", ImmutableArray.Create("Cough"), ImmutableArray.Create("Cough2"))),
                new ContentCommandDisplay(default(ContentCommandData), ContentResultType.NoChange, "No change blah",
                    new ContentCommandDescription("Edit Cough2 Search Terms", ImmutableArray.Create("Search 1"), ImmutableArray.Create("Search1")))
            }.ToImmutableArray();
        }

        public string CommitComment { get; set; } = "Some comment";

        public ContentCommitsMockViewModel()
        {
            ServerCommits = new ServerCommitsViewModel();
            // Each call of _GetMockCommands builds new view models, so the commits and
            // LocalCommands never share command instances.
            ServerCommits.SetItems(CreateServerCommits()
                .ToImmutableList(x=>new ContentCommitDisplayViewModel(x, _GetMockCommands)));

            LocalCommands = new LocalCommandsViewModel();
            LocalCommands.SetItems(_GetMockCommands());
            // ElementAt(1) needs at least two items, which the three sample commits provide.
            ServerCommits.Items.ElementAt(1).ToggleCommands.Command.Execute(null);
        }

        private ImmutableList<ContentCommandDisplayViewModel> _GetMockCommands() =>
            CreateLocalCommands().ToImmutableList(x =>
                new ContentCommandDisplayViewModel(x));

        public ServerCommitsViewModel ServerCommits { get; }

        public LocalCommandsViewModel LocalCommands { get; }
        /// <summary>
        /// The command is null and IsSpinnerActive is set in the initializer, so the button is in
        /// its busy state from construction.
        /// </summary>
        public ButtonSpinnerViewModel SubmitChanges { get; } = new(null, true, "Submit Changes")
        {
            IsSpinnerActive = true
        };
        public ButtonViewModel DiscardChangesButton { get; }
        public bool ShowSubmitError { get; } = true;
        public string SubmitError { get; } = "Some error";
    }
}
