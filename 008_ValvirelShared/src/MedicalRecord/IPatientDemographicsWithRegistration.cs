/*
 * Pairs patient demographics with a PatientRegistration and carries none of the consent members.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface IPatientDemographicsWithRegistration
    {
        IPatientDemographics PatientDemographics { get; }
        PatientRegistration PatientRegistration { get; }
    }
}
