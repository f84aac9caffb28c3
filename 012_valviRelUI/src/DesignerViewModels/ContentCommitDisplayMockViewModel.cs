/*
 * Gives the designer a commit view model for the first sample server commit from
 * ContentCommitsMockViewModel, with the two sample local commands as its commands. The constructor
 * runs ToggleCommands once, so the command list starts in its toggled state.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ContentCommitDisplayMockViewModel : ContentCommitDisplayViewModel
    {
        /// <summary>
        /// _GetCommands is passed as a method group, not called, so the base class decides when the
        /// command list is built.
        /// </summary>
        public ContentCommitDisplayMockViewModel() : base(_GetDto(),_GetCommands)
        {
            ToggleCommands.Command.Execute(null);
        }

        static ContentCommitDisplay _GetDto() => ContentCommitsMockViewModel.CreateServerCommits()[0];

        static ImmutableList<ContentCommandDisplayViewModel> _GetCommands()
        {
            return ContentCommitsMockViewModel.CreateLocalCommands()
                .ToImmutableList(x=>new ContentCommandDisplayViewModel(x));
        }
    }
}
