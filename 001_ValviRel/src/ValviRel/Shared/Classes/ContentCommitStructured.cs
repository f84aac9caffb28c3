/*
 * Holds data shapes for content state. A fetched state pairs its commits with an optional latest
 * command id, and the Empty instance has no commits and a null id. A post carries commit detail
 * text with its commands. A commit pairs an identity with the ordered commands that
 * ContentCommitProcessor replays.
 */
using Valvirel.Desktop.PublicDto;
using System.Collections.Immutable;

namespace valviRel.Shared.Classes
{
    public class ContentGetStateStructured 
    {
        public static ContentGetStateStructured Empty { get; } = new ContentGetStateStructured(ImmutableArray<ContentCommitStructured>.Empty, null);

        public ContentGetStateStructured(ImmutableArray<ContentCommitStructured> commits, int? latestCommandId)
        {
            Commits = commits;
            LatestCommandId = latestCommandId;
        }

        public ImmutableArray<ContentCommitStructured> Commits { get; }
        public int? LatestCommandId { get; }
    }

    public class ContentPostStateStructured
    {
        public ContentPostStateStructured(string commitDetails, ImmutableArray<ContentCommandData> commands)
        {
            CommitDetails = commitDetails;
            Commands = commands;
        }
        public string CommitDetails { get; }
        public ImmutableArray<ContentCommandData> Commands { get; }
    }

    public class ContentCommitStructured 
    {
        public ContentCommitStructured(CommitIdentity identity, ImmutableArray<ContentCommandData> commands)
        {
            Identity = identity;
            Commands = commands;
        }
        public CommitIdentity Identity { get; }
        public ImmutableArray<ContentCommandData> Commands { get; }
    }

}
