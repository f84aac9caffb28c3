using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// A changed thread item pushed to the organisation's desktops, with the patient, users, groups
    /// and workspaces that it refers to.
    /// </summary>
    public class PatientThreadItemUpdate : PatientThreadItemTransportPush
    {
        public int OrganisationId { get; set; }
        public PatientThreadPatientDetails Patient { get; set; }
        public ImmutableArray<PatientThreadPatientDetails> ReferencedPatients { get; set; }
        public ImmutableArray<PatientThreadUser> ReferencedUsers { get; set; }
        public ImmutableArray<PatientThreadUserGroup> ReferencedUserGroups { get; set; }
        public ImmutableArray<ProfessionalWorkspace> Workspaces { get; set; }
        public DateTime UpdateCreatedTime { get; set; }

        public static PatientThreadItemUpdate Create(
            int organisationId,
            PatientThreadItemTransport transport,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadPatientDetails> referencedPatients,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            ImmutableArray<ProfessionalWorkspace> workspaces,
            TicketSummary summary)
        {
            var update = new PatientThreadItemUpdate
            {
                OrganisationId = organisationId,
                Patient = patient,
                ReferencedPatients = referencedPatients,
                ReferencedUsers = referencedUsers,
                ReferencedUserGroups = referencedUserGroups,
                Workspaces = workspaces,
                TicketSummary = summary,
                UpdateCreatedTime = DateTime.UtcNow
            };
            update.CopyItemFrom(transport);
            return update;
        }
    }
}
