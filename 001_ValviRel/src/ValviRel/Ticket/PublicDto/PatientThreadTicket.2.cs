/*
 * A full ticket: the inherited ticket details plus the patients, users and user groups the ticket
 * refers to.
 */
namespace Valvirel.Ticket.PublicDto
{
    using valviRel.Shared.DTO;
    using System.Collections.Immutable;

    public class PatientThreadTicket : PatientThreadTicketDetails
    {
        public ImmutableArray<PatientThreadPatientDetails>? ReferencedPatients { get; set; }
        public ImmutableArray<PatientThreadUser>? Users { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? UserGroups { get; set; }
    }
}
