using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Xunit;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;

namespace valviRel.Tests
{
    public class PatientThreadUiTests
    {
        private static readonly PatientThreadUser _kim = new PatientThreadUser("u2", "Kim Lee", "kim@example.org");

        // Conversation list: a newer conversation arriving keeps the rows already shown,
        // marking one done turns its button to Re-Open, and in the failed folder the clear button
        // clears only the read conversations; a folder that cannot be cleared hides the button.
        [Fact]
        public void ConversationListKeepsItsRowsAndClearsOnlyReadConversations()
        {
            var cleared = ImmutableArray<PatientTicketIdentity>.Empty;
            var list = new ThreadSummaryListViewModel(() => Task.CompletedTask, (text, folder, ids) =>
            {
                cleared = ids;
                return Task.CompletedTask;
            });
            var folder = PatientThreadFolder.ForFailed();
            var a = _Summary("a", 0);
            var b = _Summary("b", 2);
            list.UpdateState(folder, ImmutableArray.Create(ThreadSummaryListSectionData.ForSingleSection(ImmutableArray.Create(a, b))), false);

            list.UpdateState(folder, ImmutableArray.Create(ThreadSummaryListSectionData.ForSingleSection(
                ImmutableArray.Create(_Summary("c", 1), _Summary("a", 0), _Summary("b", 2)))), false);

            Assert.Equal(new[] { "c", "a", "b" }, list.AllItems.Select(x => x.Identity.TicketIdentity.Id));
            Assert.Same(a, list.AllItems.ElementAt(1));
            list.ChangeItemDoneState(a.Identity, true);
            Assert.Equal("Re-Open", a.ChangeDoneButton.Text);
            Assert.Equal("Clear read conversations", list.ClearTickets.Text);

            list.ClearTickets.Command.Execute(null);

            Assert.Equal(new[] { a.Identity }, cleared);

            list.UpdateState(PatientThreadFolder.TicketCurrentUserOpen(_kim), ImmutableArray.Create(
                ThreadSummaryListSectionData.ForSingleSection(ImmutableArray.Create(_Summary("a", 0)))), false);
            Assert.False(list.ClearTickets.Visible);
        }

        // A patient's key is one instance per patient (it compares by instance), as the service
        // hands it out.
        private readonly Dictionary<string, PatientKey> _patients = new Dictionary<string, PatientKey>();

        private PatientTicketIdentity _Conversation(string id)
        {
            if (!_patients.TryGetValue(id, out var key)) _patients[id] = key = PatientKey.Create(null, "p-" + id);
            return new PatientTicketIdentity(key, new TicketIdentity(TicketIdentity.IdentityType.Conversation, id));
        }

        private ThreadSummaryViewModel _Summary(string ticketId, int unread)
        {
            var identity = _Conversation(ticketId);
            return ThreadSummaryViewModel.Create(PatientThreadPatient.CreateEmptyFromKey(identity.PatientKey), identity, "Patient " + ticketId, unread,
                new DateTimeOffset(2026, 12, 1, 9, 30, 0, TimeSpan.Zero), null, null, false,
                new ButtonSpinnerViewModel(null, true, "Done"), (_, _) => { }, false, false, false, false, false);
        }
    }
}
