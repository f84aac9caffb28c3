/*
 * Read-only records of a card's change history. A CardHistory holds an id, an ordered list of
 * CardChange entries and a flag for local changes. Each CardChange holds a commit id, a user, a
 * date that is already text and the display results of its content commands.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class CardHistory
    {
        public CardHistory(string id, ImmutableArray<CardChange> history, bool anyLocalChanges)
        {
            Id = id;
            History = history;
            AnyLocalChanges = anyLocalChanges;
        }

        public string Id { get; }
        public ImmutableArray<CardChange> History { get; }
        public bool AnyLocalChanges { get; }
    }
    
    public class CardChange
    {
        public CardChange(string commitId, string user, string date, ImmutableArray<ContentCommandDisplay> commandResults)
        {
            CommitId = commitId;
            User = user;
            Date = date;
            CommandResults = commandResults;
        }

        public string CommitId { get; }
        public string User { get; }
        public string Date { get; }
        public ImmutableArray<ContentCommandDisplay> CommandResults { get; }
    }
}
