/*
 * Builds one fixed section of thread summaries for the thread list view, with varied names, dates,
 * senders, unread counts and note content. The constructor builds segment arrays and turns five
 * rows into summary view models through _Create. It then wraps them in a single OPEN header
 * section and marks the second row selected. For each row, _Create builds a note and a patient and
 * passes them to ThreadSummaryViewModel.Create with a no-op callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ThreadSummaryListMockViewModel : IThreadSummaryListViewModel
    {        
        /// <summary>
        /// Shared by every row, because each summary is placed in this user's open-ticket folder.
        /// </summary>
        private static readonly PatientThreadUser _currentUser = new PatientThreadUser("1", "Dev Mc Dev", "a@b.com");

        /// <summary>
        /// Both buttons use a no-op command and start with the spinner running, so the spinner
        /// state is what shows.
        /// </summary>
        public ButtonSpinnerViewModel GetMoreTickets { get; } = new ButtonSpinnerViewModel(new RelayCommand(Actions.Empty), true, "Get more conversations", "")
        {
            IsSpinnerActive = true
        };

        public ButtonSpinnerViewModel ClearTickets { get; } = new ButtonSpinnerViewModel(new RelayCommand(Actions.Empty), true, "Clear conversations", "")
        {
            IsSpinnerActive = true
        };

        public System.Windows.Media.SolidColorBrush HighlightBrush { get; } = BrushesHelper.AccentColourBrush;

        public ThreadSummaryListMockViewModel()
        {
            // Despite its name, this holds one text segment with line breaks, and two rows use it.
            var emptySegments = _CreateSegments(new NoteSegment[]
            {
                _CreateText("Hey,\nPlease help.\nNow.")
            });

            // Mixes tags placed before and inside the text with a long trailing sentence.
            var segmentsWithUserTags = _CreateSegments(new NoteSegment[]
            {
                _CreateTag("Sam Porter"),
                _CreateTag("Nina"),
                _CreateText("Hey,\noi oi "),
                _CreateTag("Kiki Pickle"),
                _CreateText(" that's a\nsilly name. This is a much longer message which should get truncated please blah")
            });

            var segmentsWithSingleLine = _CreateSegments(new NoteSegment[]
            {
                _CreateText("Single line. No more")
            });

            // Dates are offsets from today's midnight. With today as day D, the rows fall at D
            // 10:01:30, D-1 09:00, D-3 23:45, noon on the day before one month back, and two years
            // back.
            var now = DateTime.Now.Date;

            // The first row has no date, so _Create gives it no last note. It is also the only
            // current row.
            var summaryViewModels = new ThreadSummaryViewModel[]
            {
                _Create("Morse, Suzi", now.AddHours(10).AddMinutes(1.5), null, ImmutableArray<NoteSegment>.Empty, isCurrent: true),
                _Create("Mr Jones", now.AddHours(-15), "Jimmy DeSink", emptySegments, unread: 3, hasDraft: true),
                _Create("Mr Flog", now.AddDays(-2).AddMinutes(-15), "Fring the biscuit", emptySegments, unread: 3),
                _Create("Mrs Miggins", now.AddMonths(-1).AddHours(-12), "Tim", segmentsWithUserTags, isDone: true),
                _Create("Sir Blobson of longest name in the world what happens here - no idea!", now.AddYears(-2), "Dr Bob", segmentsWithSingleLine),
            };

            var section = ThreadSummaryListSection.FromData(ThreadSummaryListSectionData.ForHeaderSection(
                "OPEN",
                summaryViewModels.ToImmutableArray()
            ));

            Sections = ImmutableArray.Create(section);

            // Selection is set on both sides: the list records the summary, and the summary is
            // told it was selected without a user click.
            var selected = summaryViewModels[1];
            SelectedSummary = selected;
            selected.MarkSelected(fromUserClick: false);
        }

        private ImmutableArray<NoteSegment> _CreateSegments(params NoteSegment[] segments)
        {
            return segments.ToImmutableArray();
        }

        public PatientThreadFolder SelectedFolder => null;
        public ImmutableArray<ThreadSummaryListSection> Sections { get; }
        /// <summary>
        /// Flattens the items of all sections into one sequence, which here is the five rows.
        /// </summary>
        public IEnumerable<ThreadSummaryViewModel> AllItems => Sections.ToImmutableArrayMany(x => x.Items);
        public ThreadSummaryViewModel SelectedSummary { get; set; }

        private static NoteTextSegment _CreateText(string text) => new NoteTextSegment(text);
        /// <summary>
        /// Every tag user shares id 1 and uses the name for both remaining fields.
        /// </summary>
        private static NoteTagSegment _CreateTag(string name) { return new NoteTagSegment(new PatientThreadUser("1", name, name)); }
        private ThreadSummaryViewModel _Create(
            string patientName,
            DateTimeOffset? date,
            string sender,
            ImmutableArray<NoteSegment> segments,
            int? unread = null,
            bool isCurrent = false,
            bool hasDraft = false,
            bool isDone = false,
            bool isUrgent = false)
        {
            // The Done button has no command, so it is visible but wired to nothing.
            var doneButtonViewModel = new ButtonSpinnerViewModel(null, visible: true, text: "Done", tooltip: "");

            var contentNote = new PatientThreadContentNote(new PatientThreadUser("5", sender, sender), 
                isFromCurrentUser: false, segments, 
                currentUserIsDirectlyNoteTagged: false, noteUserStates: ImmutableArray<NoteUserState>.Empty, noteUserGroupStates: ImmutableArray<NoteUserGroupState>.Empty);

            // A new GUID per call gives each note its own server id.
            string threadId = Guid.NewGuid().ToString();
            // Without a date there is no note, so lastNote?.CreatedAt also passes null as the
            // timestamp.
            var lastNote = date.HasValue
                ? new PatientThreadNote(serverId: threadId, createdAt: date.Value, message: contentNote)  
                : null;
            
            var patient = PatientThreadMockHelpers.CreateMockPatientThreadPatient();

            var result = ThreadSummaryViewModel.Create(
                patient,
                PatientTicketIdentity.LocalEmptyForPatient(patient.Key),
                patientName,
                unread,
                lastNote?.CreatedAt,
                lastNote,
                PatientThreadFolder.TicketCurrentUserOpen(_currentUser),
                isPrivacyModeEnabled: false,
                doneButtonViewModel,
                Actions.Empty<ThreadSummaryViewModel, bool>,
                isCurrent,
                hasDraft,
                isSelected: false,
                isDone,
                isUrgent
            );

            // Visibility is updated once with both hover flags true, and nothing in this class
            // updates it again.
            result.UpdateVisibility(isContextOverTile: true, isMouseOverButton: true);

            return result;
        }
    }
}
