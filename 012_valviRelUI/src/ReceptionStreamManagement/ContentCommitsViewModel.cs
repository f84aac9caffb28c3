/*
 * Backs the content commit panel. It holds a list of commits already on the server and a list of
 * local commands that are not yet submitted. The list contents are pushed from two observables
 * that the caller supplies. Each server commit gets its own function for loading commands, keyed
 * by the commit id. The Discard button is visible only while local commands exist. Submitting
 * passes the commit comment to the save callback: success clears the comment, and failure shows
 * the returned error. Dispose ends both subscriptions.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;

    using Valvirel.Library.Extensions;

    using valviRel.ServiceLayer.Entities;
    using valviRel.UI.Shared;

    public class ContentCommitsViewModel : ViewModelBase, IContentCommitsViewModel, IDisposable
    {
        private readonly IDisposable _dispose;

        private string _commitComment;
        private string _submitError;

        public ContentCommitsViewModel(IObservable<ImmutableArray<ContentCommitDisplay>> obsServerCommits, IObservable<ImmutableArray<ContentCommandDisplay>> obsLocalCommands, Func<string, ImmutableArray<ContentCommandDisplay>> fnGetCommands, Func<Task> onDiscard, Func<string, Task<Result>> onSaveChanges)
        {
            // Starts hidden. The local commands subscription below switches it on as soon as any
            // command exists.
            DiscardChangesButton = new ButtonViewModel(new AsyncRelayCommand(onDiscard), false, "", "Discard changes");
            SubmitChanges = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
                async () =>
                {
                    // Any earlier error is cleared before each attempt, so a retry that succeeds
                    // leaves no stale message on screen.
                    SubmitError = null;
                    var result = await onSaveChanges.Invoke(CommitComment);
                    if (result.Success)
                    {
                        // The comment is cleared only after a successful save. On failure the text
                        // the user typed is kept so they can submit again.
                        CommitComment = null;
                    }
                    else
                    {
                        SubmitError = result.Error;
                    }
                },
                "Submit Changes");

            ServerCommits = new ServerCommitsViewModel();
            LocalCommands = new LocalCommandsViewModel();

            // Every emission rebuilds the whole server commit list. That creates new commit view
            // models, so each commit goes back to collapsed.
            var subServer = obsServerCommits.Subscribe(serverCommits =>
            {
                // Each commit's command loader captures that commit's own Id. The loader runs only
                // when that commit is expanded.
                ServerCommits.SetItems(serverCommits.ToImmutableList(x => new ContentCommitDisplayViewModel(x, () => fnGetCommands.Invoke(x.Id).ToImmutableList(a => new ContentCommandDisplayViewModel(a)))));
            });

            var subLocal = obsLocalCommands.Subscribe(localCommands =>
            {
                // For example, an emission with zero commands hides the Discard button and clears
                // the list.
                DiscardChangesButton.Visible = localCommands.Any();
                LocalCommands.SetItems(localCommands.ToImmutableList(x => new ContentCommandDisplayViewModel(x)));
            });

            // Both subscriptions are collected into one disposable, so the single Dispose call
            // stops updates from both sources.
            _dispose = Disposable.Create(
                () =>
                {
                    subServer.Dispose();
                    subLocal.Dispose();
                });
        }

        public ServerCommitsViewModel ServerCommits { get; }

        public LocalCommandsViewModel LocalCommands { get; }

        public ButtonViewModel DiscardChangesButton { get; }

        public string CommitComment
        {
            get => _commitComment;
            set => SetProperty(ref _commitComment, value);
        }

        public ButtonSpinnerViewModel SubmitChanges { get; }

        public bool ShowSubmitError => !SubmitError.IsNullEmptyOrWhiteSpace();

        public string SubmitError
        {
            get => _submitError;
            // ShowSubmitError is derived from SubmitError, so it gets its own change notification
            // each time the error changes.
            private set => this.SetPropertyWithAction(ref _submitError, value, _ => OnPropertyChangedExplicit(nameof(ShowSubmitError)));
        }

        public void Dispose()
        {
            _dispose.Dispose();
        }
    }
}
