/*
 * Shows one server commit, with a button that expands or collapses that commit's list of commands.
 * The command view models come from the supplied function, which is wrapped in LazyHelper.Create
 * and read through Value only when the list is expanded. Collapsing fills the shared command list
 * with an empty list. The button is hidden when the commit has no commands.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System;
    using System.Collections.Immutable;

    using Valvirel.Library.Extensions;

    using valviRel.ServiceLayer.Entities;
    using valviRel.UI.Shared;

    public class ContentCommitDisplayViewModel : ViewModelBase
    {
        private readonly ContentCommitDisplay _dto;

        private bool _isExpanded;

        public ContentCommitDisplayViewModel(ContentCommitDisplay dto, Func<ImmutableList<ContentCommandDisplayViewModel>> fnGetCommands)
        {
            _dto = dto;
            // Every commit starts collapsed, so the initial button text is "Show Details" and the
            // command list starts empty.
            _isExpanded = false;

            Commands = new LocalCommandsViewModel();
            var commands = LazyHelper.Create(fnGetCommands);
            // IsExpanded is flipped first so that _GetButtonText and the ternary below both read
            // the new state. The lambda can use ToggleCommands because it runs only on a click,
            // after the property has been assigned.
            ToggleCommands = new ButtonViewModel(new RelayCommand(() =>
            {
                IsExpanded = !IsExpanded;
                ToggleCommands.Text = _GetButtonText();
                Commands.SetItems(IsExpanded ? commands.Value : ImmutableList<ContentCommandDisplayViewModel>.Empty);
            }), _GetButtonText(), visible: dto.CommandCount > 0);
        }

        private string _GetButtonText()
        {
            // The text describes the action the next click will take, not the current state. When
            // the list is collapsed, the button offers to show it.
            return !IsExpanded ? "Show Details" : "Hide Details";
        }

        public string User => _dto.User;

        public string Date => _dto.Date;

        public string CommitDetails => _dto.CommitDetails;

        public int CommandCount => _dto.CommandCount;

        public ButtonViewModel ToggleCommands { get; }

        public bool IsExpanded
        {
            get => _isExpanded;
            private set => SetProperty(ref _isExpanded, value);
        }

        public LocalCommandsViewModel Commands { get; }
    }
}
