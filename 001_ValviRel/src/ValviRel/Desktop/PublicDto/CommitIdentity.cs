/*
 * Immutable record of one commit: its id, the ContentUser who made it, when it happened as a
 * DateTimeOffset, and free-text commit details, all fixed at construction.
 */
using System;

namespace Valvirel.Desktop.PublicDto
{
    public class CommitIdentity
    {
        public CommitIdentity(string id, ContentUser user, DateTimeOffset commitTime, string commitDetails)
        {
            Id = id;
            User = user;
            CommitTime = commitTime;
            CommitDetails = commitDetails;
        }

        public string Id { get; }
        public ContentUser User { get; }
        public DateTimeOffset CommitTime { get; }
        public string CommitDetails { get; }
    }
}
