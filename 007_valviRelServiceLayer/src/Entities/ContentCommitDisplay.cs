/*
 * Display form of a content commit, holding an id, a user, a date that is already text, free-text
 * commit details and the number of commands in the commit.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class ContentCommitDisplay
    {
        public ContentCommitDisplay(string id, string user, string date, string commitDetails, int commandCount)
        {
            Id = id;
            User = user;
            Date = date;
            CommitDetails = commitDetails;
            CommandCount = commandCount;
        }

        public string Id { get; }
        public string User { get; }
        public string Date { get; }
        public string CommitDetails { get; }
        public int CommandCount { get; }
        
    }
}
