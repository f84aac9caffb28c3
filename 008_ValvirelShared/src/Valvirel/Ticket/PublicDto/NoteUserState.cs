/*
 * Per-user and per-group read and archive state for a note, shaped for System.Text.Json so that
 * unset flags and null timestamps are left out of the written JSON.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;
namespace Valvirel.Ticket.PublicDto
{
    public class NoteUserState
    {
        public string UserId { get; set; }

        /// <summary>
        /// WhenWritingDefault drops HasRead when it is false, so an unread user is written as
        /// little more than UserId; a missing field reads back as false.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool HasRead { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTimeOffset? ReadAt { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool IsArchived { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTimeOffset? ArchivedAt { get; set; }
    }

    public class NoteUserGroupState
    {
        public string UserGroupId { get; set; }

        /// <summary>
        /// Unlike NoteUserState.IsArchived, this has no ignore attribute, so false is still
        /// written.
        /// </summary>
        public bool IsArchived { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTimeOffset? ArchivedAt { get; set; }
        
        /// <summary>
        /// Omitted when null; an empty array is not null and is written as [].
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableArray<string>? UserIdsInGroupAtNoteCreate { get; set; }
    }
}
