/*
 * Asks for the ticket holding one conversation item of a patient in a workspace. Values are set
 * only by the constructor, and the Required attributes act only when the object is validated, so
 * construction itself accepts nulls.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto.Patient {
    public class GetTicketContainingItemForPatientRequest {
        public GetTicketContainingItemForPatientRequest(int? workspaceId, int? patientId, PatientConversationSourceItem patientConversationSourceItem) {
            WorkspaceId = workspaceId;
            PatientId = patientId;
            PatientConversationSourceItem = patientConversationSourceItem;
        }
        
        [Required]
        public int? WorkspaceId { get; }
        
        [Required]
        public int? PatientId { get; }
        
        [Required]
        public PatientConversationSourceItem PatientConversationSourceItem { get; }
    }
}
