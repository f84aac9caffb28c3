/*
 * Collects unread thread items together with the patients, users and user groups their notes refer
 * to.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadInitialUnreadItems
    {
        /// <summary>
        /// Sets all four lists to empty arrays instead of leaving them null, so consumers can loop
        /// over them without null checks.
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

        public ImmutableArray<PatientThreadItemTransportPush>? UnreadItems { get; set; }

        public ImmutableArray<PatientThreadPatientId>? ReferencedNotePatients { get; set; }

        public ImmutableArray<PatientThreadUser>? ReferencedNoteUsers { get; set; }

        public ImmutableArray<PatientThreadUserGroup>? ReferencedNoteUserGroups { get; set; }
    }
}
