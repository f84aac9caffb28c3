/*
 * Request to soft-delete one attachment of a note. Organisation, note and attachment ids are
 * Required, while patient id and deletion reason may be left null.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto {
    public class PatientUploadSoftDelete {
        [Required]
        public int? OrganisationId { get; set; }
        
        [Required]
        public string NoteId { get; set; }
        
        [Required]
        public string AttachmentId { get; set; }
        public string PatientId { get; set; }
        
        public string ReasonForDeletion { get; set; }
    }
}
