/*
 * Reports the write-to-record outcome for one patient's communication items, by communication
 * method; every field is Required.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto {
    public class WriteCommunicationToRecordUpdate {
        
        [Required]
        public int? OrganisationId { get; set; }

        [Required]
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }

        [Required]
        public ImmutableArray<string>? CommunicationItemServerIds { get; set; }
        
        [Required]
        public bool? WriteToRecordSuccess { get; set; }
        
        [Required]
        public CommunicationMethod? CommunicationType { get; set; }

        /// <summary>
        /// Members take the default values SMS 0, Email 1 and NhsAppMessage 2, so reordering them
        /// changes their numeric values.
        /// </summary>
        public enum CommunicationMethod {
            SMS,
            Email,
            NhsAppMessage
        }
    }
}
