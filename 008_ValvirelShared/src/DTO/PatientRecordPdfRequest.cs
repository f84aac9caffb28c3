/*
 * Requests a PDF of a patient record. The request holds the organisation id, practice contact
 * details, the patient identity, a record snapshot and the sections to include, and all of these
 * are required.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO
{
    public class PatientRecordPdfRequest
    {
        [Required]
        public int? ValviRelOrgId { get; set; }

        [Required]
        public PatientRecordGpDetails OrganisationDetails { get; set; }

        [Required]
        public PatientExternalIdentityDto Patient { get; set; }

        [Required]
        public PatientRecordSnapshot PatientRecordSnapshot { get; set; }

        /// <summary>
        /// Nullable, so Required rejects a missing list; an empty list still passes.
        /// </summary>
        [Required]
        public ImmutableArray<PatientRecordSection>? IncludedSections { get; set; }
    }

    public class PatientRecordGpDetails
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
    }
}
