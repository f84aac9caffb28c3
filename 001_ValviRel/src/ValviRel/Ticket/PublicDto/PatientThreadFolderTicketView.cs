/*
 * Folder view of tickets together with the patients, users, user groups and workspaces they refer
 * to, plus a continuation token.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadFolderTicketView
    {
        /// <summary>
        /// Empty sets every collection to an empty array and the token to null; a view built with
        /// new instead leaves the nullable collections null, so readers must handle both cases.
        /// </summary>
        public static PatientThreadFolderTicketView Empty(PatientThreadTicketFolder folder) => new PatientThreadFolderTicketView
        {
            Folder = folder,
            Tickets = ImmutableArray<PatientThreadTicketDetails>.Empty,
            ReferencedPatients = ImmutableArray<PatientThreadPatientDetails>.Empty,
            Users = ImmutableArray<PatientThreadUser>.Empty,
            UserGroups = ImmutableArray<PatientThreadUserGroup>.Empty,
            Workspaces = ImmutableArray<ProfessionalWorkspace>.Empty,
            ContinuationToken = null,
        }; 
        public PatientThreadTicketFolder Folder { get; set; }
        public ImmutableArray<PatientThreadTicketDetails>? Tickets { get; set; }
        public ImmutableArray<PatientThreadPatientDetails>? ReferencedPatients { get; set; }
        public ImmutableArray<PatientThreadUser>? Users { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? UserGroups { get; set; }
        public ImmutableArray<ProfessionalWorkspace>? Workspaces { get; set; }
        public string ContinuationToken { get; set; }
    }
}
