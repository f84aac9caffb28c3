/*
 * Bundles the unread thread items pushed to a client together with the patients, users and user
 * groups that those items' notes reference.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadInitialUnreadItems
    {
        public ImmutableArray<PatientThreadItemTransportPush>? UnreadItems { get; set;}

        public ImmutableArray<PatientThreadPatientId>? ReferencedNotePatients { get; set;}

        public ImmutableArray<PatientThreadUser>? ReferencedNoteUsers { get; set; }

        public ImmutableArray<PatientThreadUserGroup>? ReferencedNoteUserGroups { get; set; }

        /// <summary>
        /// Returns a new instance with all four arrays empty rather than null, so callers can
        /// enumerate them without null checks.
        /// </summary>
        public static PatientThreadInitialUnreadItems Empty()
        {
            return new PatientThreadInitialUnreadItems
            {
                UnreadItems = ImmutableArray<PatientThreadItemTransportPush>.Empty,
                ReferencedNotePatients = ImmutableArray<PatientThreadPatientId>.Empty,
                ReferencedNoteUsers = ImmutableArray<PatientThreadUser>.Empty,
                ReferencedNoteUserGroups = ImmutableArray<PatientThreadUserGroup>.Empty
            };
        }
    }
}
