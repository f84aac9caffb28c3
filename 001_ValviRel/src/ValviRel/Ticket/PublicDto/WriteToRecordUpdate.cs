/*
 * Reports the write-to-record outcome for one patient thread item. Unlike the communication
 * update, WriteToRecordSuccess is not Required and may be null.
 */
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto {
    public class WriteToRecordUpdate {
        
        [Required]
        public int? OrganisationId { get; set; }

        [Required]
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }

        [Required]
        public string PatientThreadItemId { get; set; }
        
        public bool? WriteToRecordSuccess { get; set; }
    }
}
