/*
 * Describes record-view work. There is a notice that carries an organisation id, a work item with
 * a request id and a patient to check, and a result. The result returns the raw record snapshot
 * and its format under the same request id. The organisation id, request id, patient and snapshot
 * in the result are all required.
 */
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// Carries only the ValviRelOrgId inherited from SyncWorkDto.
    /// </summary>
    public class PatientRecordViewWorkAvailable : SyncWorkDto { }

    public class PatientRecordViewWork
    {
        public int? OrganisationId { get; set; }
        /// <summary>
        /// Nullable, so false stays distinct from not supplied.
        /// </summary>
        public bool? HasWork { get; set; }
        public string RequestId { get; set; }
        public PatientExternalIdentityDto PatientRecordToCheck { get; set; }
    }

    public class PatientRecordViewWorkResult
    {
        [Required]
        public int? ValviRelOrgId { get; set; }

        [Required]
        public string RequestId { get; set; }

        [Required]
        public PatientExternalIdentityDto Patient { get; set; }

        [Required]
        public PatientRecordSnapshot PatientRecordSnapshot { get; set; }
    }

    public class PatientRecordSnapshot
    {
        public string RawMedicalRecord { get; set; }
        public RecordSnapshotFormat Format { get; set; }
    }
}
