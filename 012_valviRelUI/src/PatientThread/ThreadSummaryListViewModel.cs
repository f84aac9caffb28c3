/*
 * Presents the summaries of the selected folder as a list of sections, tracks one selected
 * summary, and drives two spinner buttons for fetching more conversations and clearing read ones.
 * UpdateState is the entry for new data: it records a folder change, then either rebuilds all
 * sections or merges items section by section, re-resolves the selection by identity, and
 * refreshes the buttons. Item-level calls find a summary by identity and route the change to the
 * section holding it. Summaries are disposed when the sections are rebuilt or the view model is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Patient;
using valviRel.UI.Shared;
using Serilog;

namespace valviRel.UI.PatientThread
{
    public class ThreadSummaryListViewModel : ViewModelBase, IThreadSummaryListViewModel, IDisposable
    {
        private ImmutableArray<ThreadSummaryListSection> _sections =
            ImmutableArray<ThreadSummaryListSection>.Empty;

        private ThreadSummaryViewModel _selected;

        public ImmutableArray<ThreadSummaryListSection> Sections
        {
            get => _sections;
            private set => _sections = value;
        }

        public ThreadSummaryListViewModel(
            Func<Task> fnGetMoreTickets,
            Func<string, PatientThreadFolder, ImmutableArray<PatientTicketIdentity>, Task> fnClearTickets)
        {
           GetMoreTickets = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
                fnGetMoreTickets,
                false,
                "Get more conversations",
                "",
                true,
                "Fetching more notes..."
            );

            ClearTickets = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
                async () =>
                {
                    // The state is recomputed at click time, so the read items passed on are those
                    // present when clicked, not when the button was last shown.
                    var clearTicketsState = _GetClearTicketsButtonState(SelectedFolder);
                    if (clearTicketsState.permitted)
                    {
                        await fnClearTickets(clearTicketsState.text, SelectedFolder, clearTicketsState.readItems);
                    }
                    else {
                        // Only logs; nothing is cleared when the state at click time does not
                        // permit it.
                        Log.Warning("ClearTickets: Button enabled but not permitted. {folder} {folderId} {isMember} {anyReadItems}",
                            SelectedFolder?.ViewType, SelectedFolder?.EntityId, SelectedFolder?.IsUserMember, _GetAllItems().Any(x => x.IsRead));
                    }
                },
                false,
                "",
                "",
                true,
                "Clearing conversations..."
            );
        }

        public void Dispose()
        {
            _DisposeAllSections();
        }

        public PatientThreadFolder SelectedFolder { get; private set; }

        public IEnumerable<ThreadSummaryViewModel> AllItems => _GetAllItems();

        public ThreadSummaryViewModel SelectedSummary
        {
            get => _selected;
            set => SetPropertyWithAction(ref _selected, value, x => _PerformSelection(x, true));
        }

        public ButtonSpinnerViewModel GetMoreTickets { get; }
        public ButtonSpinnerViewModel ClearTickets { get; }

        /// <summary>
        /// Writes the backing field instead of the setter so items are marked with fromUserClick
        /// false; if nothing matches, the selection becomes null and every item is deselected.
        /// </summary>
        public void SelectConversationNoAction(PatientIdentity patient, TicketIdentity identity)
        {
            var found = _GetAllItems().FirstOrDefault(x => x.Matches(patient, identity));
            _selected = found;
            _PerformSelection(found, false);
            OnPropertyChangedExplicit(nameof(SelectedSummary));
        }

        public void UpdateStateEmpty(PatientThreadFolder selectedFolder)
        {
            UpdateState(selectedFolder, ImmutableArray<ThreadSummaryListSectionData>.Empty, false);
        }

        public void UpdateState(
            PatientThreadFolder selectedFolder,
            ImmutableArray<ThreadSummaryListSectionData> updatedSections,
            bool canRequestMoreNotes)
        {
            // A changed folder forces _UpdateWith to rebuild every section instead of merging.
            var didFolderChange = SelectedFolder.NotEqualsSafe(selectedFolder);
            if (didFolderChange) SelectedFolder = selectedFolder;
            _UpdateWith(didFolderChange, updatedSections);

            GetMoreTickets.Visible = canRequestMoreNotes;

            // Computed after the update, so the button reflects the items just applied.
            var clearTicketsState = _GetClearTicketsButtonState(selectedFolder);
            ClearTickets.Visible = clearTicketsState.permitted;
            ClearTickets.Text = clearTicketsState.text;
        }

        public void RemoveItem(PatientTicketIdentity identity)
        {
            // Each item is paired with its section so the removal goes straight to the section
            // that owns it.
            var found = Sections
                .SelectPairwiseChildren(x => x.Items)
                .FirstOrDefault(x => x.Child.Identity.EqualsSafe(identity));

            if (found == null) return;
            found.Parent.WithRemoved(found.Child);
        }

        public void ChangeItemDoneState(PatientTicketIdentity identity, bool isDone)
        {
            var found = _GetAllItems().FirstOrDefault(x => x.Identity.EqualsSafe(identity));
            if (found == null) return;
            // Every section is called, but only the one holding this instance acts, because
            // sections match by reference.
            Sections.ForEach(x => x.WithChangeDoneState(found, isDone));
        }

        public void ChangeItemUrgency(PatientTicketIdentity identity, bool isUrgent)
        {
            var found = _GetAllItems().FirstOrDefault(x => x.Identity.EqualsSafe(identity));
            if (found == null) return;
            Sections.ForEach(x => x.WithChangeUrgentState(found, isUrgent));
        }

        /// <summary>
        /// Example: 3 read and 1 unread item gives permitted true, "Clear read conversations" and 3
        /// identities; all read gives "Clear conversations"; no read items or a folder that does
        /// not allow bulk clearing gives the empty default.
        /// </summary>
        private (bool permitted, string text, ImmutableArray<PatientTicketIdentity> readItems) 
            _GetClearTicketsButtonState(PatientThreadFolder selectedFolder)
        {
            var def = FuncCreator.Build(
                () => (permitted: false, text: "", readItems: ImmutableArray<PatientTicketIdentity>.Empty));
            if (selectedFolder?.CanBulkClearTickets() != true) return def();

            var filteredItems = _GetAllItems().ToFiltered(x => x.IsRead);
            if (filteredItems.Included.IsEmpty) return def();

            return (
                permitted: true,
                text: filteredItems.Excluded.Any() ? "Clear read conversations" : "Clear conversations",
                readItems: filteredItems.Included.ToImmutableArray(x => x.Identity)
            );
        }

        private void _UpdateWith(bool didFolderChange, ImmutableArray<ThreadSummaryListSectionData> updated)
        {
            var changed = false;
            // Sections are rebuilt when the folder changed or the header sequences differ;
            // otherwise updated[nx] is merged into Sections[nx] position by position.
            if (didFolderChange || !Sections.SequenceEqualsByFunctionDifferentTypes(updated, (a,b) => a.AreSameSectionIdentity(b)))
            {
                // The old summaries are disposed before the sections holding them are replaced by
                // new ones built from the incoming data.
                _DisposeAllSections();

                Sections = updated.ToImmutableArray(ThreadSummaryListSection.FromData);
                OnPropertyChangedExplicit(nameof(Sections));
                changed = true;
            }
            else {
                for (var nx = 0; nx < Sections.Length; nx++)
                {
                    // The merge runs before the || so every section is updated even after an
                    // earlier one reported a change.
                    var itemsChanged = Sections[nx].UpdateItemsAssumeNewAtStart(updated[nx].Items);
                    changed = changed || itemsChanged;
                }
            }
            if (!changed) return;

            // Check after changes to see if SelectedSummary needs nulled
            var selected = _selected?.Identity;
            var found = selected != null ? _GetAllItems().FirstOrDefault(x => selected.EqualsSafe(x.Identity)) : null;
            _selected = found;
            _PerformSelection(found, false);
            OnPropertyChangedExplicit(nameof(SelectedSummary));
        }

        private void _DisposeAllSections()
        {
            _GetAllItems().ForEach(x => x.Dispose());
        }

        private void _PerformSelection(ThreadSummaryViewModel selected, bool fromUserClick)
        {
            // Every other item is deselected, so with a null selection all items end up
            // deselected.
            _GetAllItems()
                .Where(x => x != selected)
                .ForEach(x => x.MarkDeselected());

            selected?.MarkSelected(fromUserClick);
        }

        private IEnumerable<ThreadSummaryViewModel> _GetAllItems()
        {
            // Enumerated lazily over the current _sections, so each use sees the sections present
            // at that moment.
            return _sections.SelectMany(x => x.Items);
        }
    }
}
