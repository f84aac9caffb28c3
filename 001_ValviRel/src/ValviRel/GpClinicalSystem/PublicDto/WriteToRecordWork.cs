/*
 * A unit of write-to-record work: the consultation to create, the patient it is for, the
 * organisation and a request id.
 */
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;

namespace valviRel.GpClinicalSystem.PublicDto
{
	public class WriteToRecordWork
	{
        public int? OrganisationId { get; set; }

        // Request guid
        public string RequestId { get; set; }

		public PatientExternalIdentityDto Patient { get; set; }

		public CreateConsultation Consultation { get; set; }
	}
}
