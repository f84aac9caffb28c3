/*
 * Extends ticket details with the patients, users, user groups and workspaces that the ticket's
 * items reference.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicket : PatientThreadTicketDetails
    {
        public ImmutableArray<PatientThreadPatientDetails>? ReferencedPatients { get; set; }
        public ImmutableArray<PatientThreadUser>? Users { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? UserGroups { get; set; }
        public ImmutableArray<ProfessionalWorkspace>? Workspaces { get; set; }
    }
}
