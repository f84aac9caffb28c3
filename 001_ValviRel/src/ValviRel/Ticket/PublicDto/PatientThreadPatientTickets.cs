/*
 * Groups one patient with their tickets and with the patients, users and user groups those tickets
 * reference.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadPatientTickets
    {
        public PatientThreadPatientDetails Patient { get; set; }
        /// <summary>
        /// True only when there is no patient and Tickets is null or empty. The referenced arrays
        /// are not checked, so an instance with only Users filled in still reports empty. Empty()
        /// always yields true.
        /// </summary>
        public bool IsEmpty => Patient == null && (Tickets?.IsEmpty ?? true);
        public ImmutableArray<PatientThreadTicketDetails>? Tickets { get; set; }
        public ImmutableArray<PatientThreadPatientDetails>? ReferencedPatients { get; set; }

        public static PatientThreadPatientTickets Empty() => new PatientThreadPatientTickets()
        {
            Patient = null,
            Tickets = ImmutableArray<PatientThreadTicketDetails>.Empty,
            ReferencedPatients = ImmutableArray<PatientThreadPatientDetails>.Empty,
            Users = ImmutableArray<PatientThreadUser>.Empty,
            UserGroups = ImmutableArray<PatientThreadUserGroup>.Empty
        };

        public ImmutableArray<PatientThreadUser>? Users { get; set; }

        public ImmutableArray<PatientThreadUserGroup>? UserGroups { get; set; }
    }
}
