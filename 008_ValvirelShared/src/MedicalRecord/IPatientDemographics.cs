/*
 * Adds contact details to the basic demographics and the patient's name and identity.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface IPatientDemographics : IPatientDemographicsBasic, IPatientIdentityData
    {
        ContactDetails Contact { get; }
    }
}
