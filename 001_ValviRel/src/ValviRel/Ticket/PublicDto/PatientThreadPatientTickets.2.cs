/*
 * Holds one patient's details and tickets, plus the patients, users and user groups those tickets
 * refer to.
 */
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadPatientTickets
    {
        /// <summary>
        /// True only when there is no patient and the ticket list is null or empty.
        /// Tickets?.IsEmpty gives null for a null list, and null != false is true, so a null list
        /// counts as empty.
        /// </summary>
        public bool IsEmpty => Patient == null && Tickets?.IsEmpty != false;

        /// <summary>
        /// Builds an instance whose IsEmpty is true, with empty arrays rather than nulls for every
        /// list.
        /// </summary>
        public static PatientThreadPatientTickets Empty()
        {
            return new PatientThreadPatientTickets
            {
                Patient = null,
                Tickets = ImmutableArray<PatientThreadTicketDetails>.Empty,
                ReferencedPatients = ImmutableArray<PatientThreadPatientDetails>.Empty,
                Users = ImmutableArray<PatientThreadUser>.Empty,
                UserGroups = ImmutableArray<PatientThreadUserGroup>.Empty
            };
        }

        public PatientThreadPatientDetails Patient { get; set; }
        public ImmutableArray<PatientThreadTicketDetails>? Tickets { get; set; }
        public ImmutableArray<PatientThreadPatientDetails>? ReferencedPatients { get; set; }
        public ImmutableArray<PatientThreadUser>? Users { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? UserGroups { get; set; }
    }
}
