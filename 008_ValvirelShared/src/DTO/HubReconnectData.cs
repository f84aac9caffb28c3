/*
 * Describes reconnect state for a client. One full payload combines settings, content version,
 * active users, unread note ids, user group ids, messaging notification state and latest email
 * conversation summaries. Five narrower payloads each carry one slice of that state. Every payload
 * inherits the nullable OrganisationId from the abstract base, so any of them can be tagged with
 * its organisation.
 */
using valviRel.Shared.DTO.ClinicianMessaging;
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
    public abstract class HubReconnectDataBase
    {
        public int? OrganisationId { get; set; }
    }

    /// <summary>
    /// Repeats every field of the narrower payloads; a field added to a slice must also be added
    /// here for the two shapes to match.
    /// </summary>
    public class HubReconnectData : HubReconnectDataBase
    {
        public ChainSettings Settings { get; set; }
        public string ContentVersion { get; set; }
        /// <summary>
        /// The nullable arrays keep "not supplied" (null) distinct from "none" (empty).
        /// </summary>
        public ImmutableArray<OrganisationUserStatus>? Users { get; set; } // the current active users
        public ImmutableArray<string>? UnreadPatientThreadNoteIds { get; set; }    // Unread patient thread notes ids
        public ImmutableArray<string>? PatientThreadUserUserGroupIds { get; set; }    // User ids of the current user groups
        public NotificationState ClinicianMessagingNotificationState { get; set; }
        public ImmutableArray<LatestEmailConversationSummary>? LatestEmailConversationSummaries { get; set; }
    }

    public class HubReconnectDataSettings: HubReconnectDataBase
    {
        public ChainSettings Settings { get; set; }
    }
    
    public class HubReconnectDataContentVersion: HubReconnectDataBase
    {
        public string ContentVersion { get; set; }
    }

    public class HubReconnectDataUsers: HubReconnectDataBase
    {
        public ImmutableArray<OrganisationUserStatus>? Users { get; set; } // the current active users
    }

    public class HubReconnectDataInbox: HubReconnectDataBase
    {
        public ImmutableArray<string>? UnreadPatientThreadNoteIds { get; set; }    // Unread patient thread notes ids
        public ImmutableArray<string>? PatientThreadUserUserGroupIds { get; set; }    // User ids of the current user groups
    }

    /// <summary>
    /// Pairs the messaging notification state with the email summaries, the same two fields the
    /// full payload carries.
    /// </summary>
    public class HubReconnectDataSolvelin: HubReconnectDataBase
    {
        public NotificationState ClinicianMessagingNotificationState { get; set; }

        public ImmutableArray<LatestEmailConversationSummary>? LatestEmailConversationSummaries { get; set; }
    }
}
