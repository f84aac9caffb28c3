/*
 * One patient conversation: its ticket identity, workspace details and messages, all set at
 * construction. The Required attributes mark each of them for validation, but the constructor
 * itself accepts nulls and default arrays without any check.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientConversation
    {
        public PatientConversation(
            TicketIdentity identity,
            PatientTicketWorkspaceDetails patientTicketWorkspace,
            ImmutableArray<PatientConversationMessage> messages)
        {
            Identity = identity;
            PatientTicketWorkspace = patientTicketWorkspace;
            Messages = messages;
        }

        [Required]
        public TicketIdentity Identity { get; }
        [Required]
        public PatientTicketWorkspaceDetails PatientTicketWorkspace { get; }
        [Required]
        public ImmutableArray<PatientConversationMessage> Messages { get; }
    }
}
