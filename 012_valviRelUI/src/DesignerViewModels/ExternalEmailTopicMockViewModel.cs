/*
 * Supplies fixed sample data for an external email topic view: two generated emails, a thread
 * holding two emails and an assignment event, a reply button, and commands whose actions finish at
 * once and do nothing. One helper builds every email, and its flags pick the direction, the age,
 * any attachment and whether the email was written to the record. Each instance calls the helpers
 * again, so timestamps are relative to when it was built.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail;
using valviRel.UI.Shared;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace valviRel.UI.DesignerViewModels
{
    public class ExternalEmailTopicMockViewModel : IExternalEmailTopicViewModel
    {
        /// <summary>
        /// The static helper runs for each new instance, so every instance gets new emails with new
        /// Guid ids.
        /// </summary>
        public ImmutableArray<EmailViewModel> Emails { get; } = _GetMockEmails();
        public ImmutableArray<IThreadItem> ThreadItems { get; } = _GetMockThreadItems();
        public ButtonViewModel Reply { get; } = new ButtonViewModel(null,"Reply","",true,true);

        /// <summary>
        /// Each command wraps an already completed task, so running it has no effect and finishes
        /// synchronously.
        /// </summary>
        public AsyncRelayCommand SaveToRecordCommand { get; } = new AsyncRelayCommand(() => Task.CompletedTask);

        public AsyncRelayCommand ArchiveCommand { get; } = new AsyncRelayCommand(() => Task.CompletedTask);

        public AsyncRelayCommand UnarchiveCommand { get; } = new AsyncRelayCommand(() => Task.CompletedTask);

        public AsyncRelayCommand AssignCommand { get; } = new AsyncRelayCommand(() => Task.CompletedTask);

        public RelayCommand ToggleAssignDropdownCommand { get; } = new RelayCommand(() => { });

        public bool SaveAttachmentsToRecord { get; set; } = true;

        /// <summary>
        /// These three have no setter or initializer, so they stay false.
        /// </summary>
        public bool HasUnsavedMessages { get; }
        public bool HasUnsavedAttachments { get; }
        public bool IsSaving { get; }
        public bool ArchiveInProgress { get; set; }
        public bool UnarchiveInProgress { get; set; }
        public bool AssignInProgress { get; set; }
        public bool ShowAssignDropdown { get; set; }
        public string AssignmentNotes { get; set; } = "Here are some notes";

        /// <summary>
        /// One outgoing email is four days old and already written to the record; one incoming
        /// email is two hours old, has one attachment and is not yet written.
        /// </summary>
        private static ImmutableArray<EmailViewModel> _GetMockEmails() => ImmutableArray.Create(_GetMockEmail(isOutgoing: true, hasAttachments: false, timeInPast: TimeSpan.FromDays(4), hasWrittenToRecord: true), _GetMockEmail(isOutgoing: false, hasAttachments: true, timeInPast: TimeSpan.FromHours(2),hasWrittenToRecord: false));

        private static EmailViewModel _GetMockEmail(bool isOutgoing, bool hasAttachments, TimeSpan timeInPast, bool hasWrittenToRecord)
        {
            // The flag only swaps the two addresses, so outgoing mail runs from the test address
            // to the hospital address and incoming mail runs the other way.
            var from = isOutgoing ? "test@mail.example" : "hospital@mail.example";
            var to = isOutgoing ? "hospital@mail.example" :"test@mail.example";
            // Repeating the word 50 times makes one very long line, which the body's text says is
            // there to exercise word wrapping.
            var body = $"Hi,\n Please review these meds\n\nsome meds\n\nthis is a {Enumerable.Repeat("really ", 50).ToJoinedString()}long paragraph in order to make sure that we are properly doing word wrapping in the topic view\n\nThanks,\nDr. ValviRel";
            var attachments = hasAttachments
                ? ImmutableArray.Create(new EmailAttachmentViewModel(null, "id", fileName: "X-Rays-From-Hospital.pdf") { })
                : ImmutableArray.Create<EmailAttachmentViewModel>();
            // The sent time is the current time minus timeInPast; for example, FromHours(2) at
            // 10:00 gives 08:00.
            return new EmailViewModel(Guid.NewGuid().ToString(), to, from, DateTimeOffset.Now.Subtract(timeInPast), attachments, true, body,
                null, null, hasWrittenToRecord, DateTimeOffset.Now.AddDays(-1), "Dr. ValviRel");
        }

        private static ImmutableArray<IThreadItem> _GetMockThreadItems()
        {
            // These emails are built fresh, not taken from Emails, so their ids differ from the
            // ones in Emails.
            var outgoingEmail = _GetMockEmail(isOutgoing: true, hasAttachments: false, timeInPast: TimeSpan.FromDays(4), hasWrittenToRecord: true);
                var incomingEmail = _GetMockEmail(isOutgoing: false, hasAttachments: true, timeInPast: TimeSpan.FromHours(2), hasWrittenToRecord: false);
                var assignedEvent = new AssignedEventViewModel("unique-Id",DateTimeOffset.Now,new UserAssignee(new PatientThreadUser("1","Minnie Mouse","minnie@mail.example")), new PatientThreadUser("2","Micky Mouse","micky@mail.example"), "Some notes");

                return ImmutableArray.Create<IThreadItem>(outgoingEmail, incomingEmail, assignedEvent);
        }
    }
}
