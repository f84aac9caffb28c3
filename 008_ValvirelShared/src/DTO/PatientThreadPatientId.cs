/*
 * Pairs an internal string id with the patient's external identity.
 */
namespace valviRel.Shared.DTO
{
    public class PatientThreadPatientId
    {
        public string ValviRelId { get; set; }
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
    }
}
