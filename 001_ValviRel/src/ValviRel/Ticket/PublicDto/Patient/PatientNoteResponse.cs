/*
 * Immutable reply naming a note by workspace, patient and note id. All three are Required yet
 * nullable, so nulls fail validation, not construction.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto.Patient {
    public class PatientNoteResponse {
        public PatientNoteResponse(int? workspaceId, int? patientId, int? noteId) {
            WorkspaceId = workspaceId;
            PatientId = patientId;
            NoteId = noteId;
        }
        
        [Required]
        public int? WorkspaceId { get; }
        
        [Required]
        public int? PatientId { get; }
        
        [Required]
        public int? NoteId { get; }
    }
}
