using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using valviRel.Portal.PublicDto;
using valviRel.Shared.Classes;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Conversations;
using Valvirel.Ticket.PublicDto.Conversations.Contents;
using Xunit;

namespace valviRel.Tests
{
    public class PublicDtoTests
    {
        [Fact]
        public void ServerConversationReadsIntoItsDerivedTypesAndNamedEnums()
        {
            const string json = @"{""Id"":""c1"",""Status"":""Done"",""Assignee"":{""$type"":""TeamAssignee"",""Id"":""t1""},
                ""IsUrgent"":true,""PatientId"":null,""Members"":[],""ConversationItems"":[{""$type"":""MessageConversationItem"",
                ""Id"":""i1"",""CreatedAt"":""2024-01-02T03:04:05+00:00"",
                ""CreatedBy"":{""$type"":""UserCreator"",""Id"":""u1"",""WorkspaceId"":""w1""},""Notifications"":[],
                ""Content"":{""$type"":""SimpleMessageContent"",""Message"":""Hello""},""ReadBy"":[],""IntegrationActions"":[]}]}";

            var conversation = JsonSerializer.Deserialize<Conversation>(json);

            Assert.Equal(ConversationStatus.Done, conversation.Status);
            Assert.Equal("t1", Assert.IsType<TeamAssignee>(conversation.Assignee).Id);
            var item = Assert.IsType<MessageConversationItem>(conversation.ConversationItems.Single());
            Assert.Equal("w1", Assert.IsType<UserCreator>(item.CreatedBy).WorkspaceId);
            Assert.Equal("Hello", Assert.IsType<SimpleMessageContent>(item.Content).Message);
            Assert.Contains(@"""Status"":""Done""", JsonSerializer.Serialize(conversation));
        }

        [Fact]
        public void PatientNotificationChannelsUseTheirFixedDiscriminators()
        {
            Recipient recipient = new PatientRecipient { Id = "p1", PatientNotificationChannel = new NhsAppPatientNotificationChannel() };
            var json = JsonSerializer.Serialize(recipient);
            Assert.Contains(@"""$type"":""PatientRecipient""", json);
            Assert.Contains(@"""$type"":""NhsApp""", json);

            var channel = JsonSerializer.Deserialize<PatientNotificationChannel>(@"{""$type"":""SMS"",""MobileNumber"":""07700900000""}");
            Assert.Equal("07700900000", Assert.IsType<SmsPatientNotificationChannel>(channel).MobileNumber);
        }

        [Fact]
        public void PatientConversationMessageWritesItsTypeByNameAndOnlyTheSetPayload()
        {
            var json = JsonSerializer.Serialize(PatientConversationMessage.FromSms("u1", "See you at 10", new System.DateTimeOffset(2024, 1, 2, 9, 0, 0, System.TimeSpan.Zero)));

            using var doc = JsonDocument.Parse(json);
            Assert.Equal("Sms", doc.RootElement.GetProperty("Type").GetString());
            Assert.Equal("See you at 10", doc.RootElement.GetProperty("Sms").GetProperty("MessageBody").GetString());
            Assert.False(doc.RootElement.TryGetProperty("Email", out _));
            Assert.False(doc.RootElement.TryGetProperty("NhsAppMessage", out _));
        }

        [Fact]
        public void WorkingHoursScheduleTypeTravelsByName()
        {
            var hours = JsonSerializer.Deserialize<AvailableHours>(@"{""ScheduleType"":""WorkingHours"",""Schedule"":{""OpenAt"":""08:00"",""CloseAt"":""18:30""}}");

            Assert.Equal(new AvailableHours(DayScheduleType.WorkingHours, new Schedule("08:00", "18:30")), hours);
            Assert.Contains(@"""ScheduleType"":""Closed""", JsonSerializer.Serialize(new AvailableHours(DayScheduleType.Closed, null)));
        }

        [Fact]
        public void ConversationIdNamesTheTicketTypeThenItsId()
        {
            var identity = new TicketIdentity { Type = TicketIdentityType.Sms, Id = "42" };

            Assert.Equal("Sms : 42", identity.GetConversationId());
        }

        // The server's content snapshot, read with the JSON helpers as WebContentManager reads it, becomes
        // typed commands chosen by each blob's CommandType; a command type with no mapping is dropped.
        [Fact]
        public void ContentSnapshotCommandsAreTypedByTheirCommandTypeAndUnmappedOnesDropped()
        {
            var json = "{\"LatestCommandId\":9,\"Commits\":[{\"Identity\":{\"Id\":\"c4\",\"CommitDetails\":\"Titles\"},"
                       + "\"Commands\":[{\"CommandType\":3,\"Id\":\"card-1\",\"Title\":\"Asthma review\"},{\"CommandType\":7}]}]}";

            var state = ContentCommandDeserialiser.ToStructured(JSONHelpers.Deserialize<ContentGetObject>(json));

            Assert.Equal(9, state.LatestCommandId);
            var commit = Assert.Single(state.Commits);
            Assert.Equal("c4", commit.Identity.Id);
            var title = Assert.IsType<UpdateTitleContentCommand>(Assert.Single(commit.Commands));
            Assert.Equal("card-1", title.Id);
            Assert.Equal("Asthma review", title.Title);
        }

        // Local card edits sit on the server's model: a second edit of the same title replaces the first as one
        // undo step, undo/redo replay from the server model, and a server update keeps the local edit on top of it.
        [Fact]
        public void ContentStackKeepsLocalEditsOverTheServerModelThroughUndoRedoAndServerUpdates()
        {
            ImmutableArray<ContentCommitStructured> Server(string commands) => ContentCommandDeserialiser.ToStructured(
                JSONHelpers.Deserialize<ContentGetObject>("{\"Commits\":[" + commands + "]}")).Commits;
            const string create = "{\"Identity\":{\"Id\":\"c1\"},\"Commands\":[{\"CommandType\":1,\"Id\":\"card-1\",\"Title\":\"Asthma\",\"Visible\":true}]}";
            string Title(IContentCommandStackState s) => s.LatestModel.Entries.Single(x => x.Id == "card-1").Title;

            var state = ContentCommandStackState.Empty.WithServerUpdate(Server(create))
                .AddLocalCommands(new UpdateTitleContentCommand("card-1", "Asthma review"))
                .AddLocalCommands(new UpdateTitleContentCommand("card-1", "Asthma annual review"));
            Assert.Equal("Asthma annual review", Title(state));
            Assert.Equal("Asthma", state.ServerModel.Entries.Single().Title);

            state = state.WithUndo();
            Assert.Equal("Asthma", Title(state));
            Assert.False(state.CanUndo());
            state = state.WithRedo();
            Assert.Equal("Asthma annual review", Title(state));

            state = state.WithServerUpdate(Server(create + ",{\"Identity\":{\"Id\":\"c2\"},\"Commands\":[{\"CommandType\":2,\"Id\":\"card-1\"},"
                + "{\"CommandType\":1,\"Id\":\"card-1\",\"Title\":\"Asthma clinic\",\"Visible\":false}]}"));
            Assert.Equal("Asthma clinic", state.ServerModel.Entries.Single().Title);
            Assert.Equal("Asthma annual review", Title(state));
        }

        // A card's linked entity removed, added again and removed again leaves the removal to send, so the
        // entity linked on the server goes.
        [Fact]
        public void EntityRemovedAddedAndRemovedAgainIsSentAsOneRemoval()
        {
            var server = ImmutableArray.Create(new ContentCommitStructured(new CommitIdentity("c1", new ContentUser("u1", "Dr Jones"), System.DateTimeOffset.Now, null),
                ImmutableArray.Create<ContentCommandData>(new CreateItemContentCommand("card-1", "Asthma", true),
                    new CreateEntityDetailContentCommand("card-1", "S1", true, ImmutableArray<string>.Empty))));

            var state = ContentCommandStackState.Empty.WithServerUpdate(server)
                .AddLocalCommands(new DeleteEntityDetailContentCommand("card-1", "S1"))
                .AddLocalCommands(new CreateEntityDetailContentCommand("card-1", "S1", true, ImmutableArray<string>.Empty))
                .AddLocalCommands(new DeleteEntityDetailContentCommand("card-1", "S1"));

            Assert.IsType<DeleteEntityDetailContentCommand>(Assert.Single(state.NetLocalCommands));
            Assert.Empty(state.LatestModel.Entries.Single().EntityDetails.Entities);
        }
    }
}
