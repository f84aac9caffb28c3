/*
 * Turns a card's change history into display view models. Each change gets three things: an expand
 * button that toggles its command list, an open-version button that calls back with that change's
 * commit id, and a command list. The expand and collapse state lives in a local captured by the
 * button's command. Expanding fills the command list and shows the open-version button; collapsing
 * empties the list and hides the button.
 */
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using DynamicData;
using DynamicData.Binding;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class CardHistoryViewModel : ViewModelBase, ICardHistoryViewModel
    {
        public ImmutableArray<CardChangeViewModel> History { get; }
        public bool AnyLocalChanges { get; }

        public CardHistoryViewModel(
            CardHistory dto,
            Action<string> onLaunchCommitWithId)
        {
            // Each change's callback captures its own CommitId, so the shared onLaunchCommitWithId
            // receives the id of the row whose button was pressed.
            History = dto.History.ToImmutableArray(x => new CardChangeViewModel(x, () => onLaunchCommitWithId(x.CommitId)));
            AnyLocalChanges = dto.AnyLocalChanges;
        }
    }

    public class CardChangeViewModel
    {
        public string CommitId { get; }
        public string User { get; }
        public string Date { get; }
        public ButtonImageViewModel ExpandButton { get; }
        public ButtonViewModel LaunchVersion { get; }

        public LocalCommandsViewModel Commands { get; }

        public CardChangeViewModel(CardChange dto, Action onLaunchVersion)
        {
            CommitId = dto.CommitId;
            User = dto.User;
            Date = dto.Date;

            // Its .Value is read only on the expand path below, so rows that are never expanded
            // never touch it.
            var lazyCommits = LazyHelper.Create(
                () => dto.CommandResults.ToImmutableList(x => new ContentCommandDisplayViewModel(x)));
            var imgCollapsed = "../Resources/icons8-sort-right-32.png";
            var imgExpanded = "../Resources/icons8-sort-down-32.png";
            var ttExpanded = "Expand";
            var ttCollapse = "Collapse";
            // Shared with the command closure; it starts collapsed, matching the initial image,
            // the tooltip and the LaunchVersion button built with false.
            var isCollapsed = true;
            // The command body reads ExpandButton, LaunchVersion and Commands, which are assigned
            // further down. This works because the body only runs on a click, after the
            // constructor has finished.
            ExpandButton =
                new ButtonImageViewModel(new RelayCommand(() =>
                  {
                      isCollapsed = !isCollapsed;
                      ExpandButton.ImageSource = isCollapsed ? imgCollapsed : imgExpanded ;
                      ExpandButton.Tooltip = isCollapsed ? ttCollapse : ttExpanded ;
                      LaunchVersion.Visible = !isCollapsed;
                      // Collapsing passes an empty list rather than dropping the Lazy value, so
                      // expanding again reads the same .Value.
                      var commands = isCollapsed ? ImmutableList<ContentCommandDisplayViewModel>.Empty : lazyCommits.Value;
                      Commands.SetItems(commands);
                  }),
                    true,
                    "",
                    imageSource:imgCollapsed,
                    tooltip:ttCollapse);
            LaunchVersion = new ButtonViewModel( new RelayCommand(onLaunchVersion), false, "Open Version");
            Commands = new LocalCommandsViewModel();
        }
    }
}
