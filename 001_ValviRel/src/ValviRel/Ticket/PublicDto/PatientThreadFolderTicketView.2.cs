/*
 * Holds one page of tickets for a folder, with the patients, users and user groups those tickets
 * refer to, and a continuation token.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadFolderTicketView
    {
        /// <summary>
        /// Sets every list to an empty array rather than null and leaves the continuation token
        /// null, so callers get a valid view of the given folder with nothing in it and no further
        /// page.
        /// </summary>
        public static PatientThreadFolderTicketView Empty(PatientThreadTicketFolder folder)
        {
            return new PatientThreadFolderTicketView
            {
                Folder = folder,
                Tickets = ImmutableArray<PatientThreadTicketDetails>.Empty,
                ReferencedPatients = ImmutableArray<PatientThreadPatientDetails>.Empty,
                Users = ImmutableArray<PatientThreadUser>.Empty,
                UserGroups = ImmutableArray<PatientThreadUserGroup>.Empty,
                ContinuationToken = null
            };
        }

        public PatientThreadTicketFolder Folder { get; set; }
        public ImmutableArray<PatientThreadTicketDetails>? Tickets { get; set; }
        public ImmutableArray<PatientThreadPatientDetails>? ReferencedPatients { get; set; }
        public ImmutableArray<PatientThreadUser>? Users { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? UserGroups { get; set; }
        public string ContinuationToken { get; set; }
    }
}
