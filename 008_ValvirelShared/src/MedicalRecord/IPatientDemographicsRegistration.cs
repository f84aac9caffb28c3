/*
 * Full demographics plus a nullable IsRegistered, which allows a third state besides true and
 * false.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface IPatientDemographicsRegistration : IPatientDemographics, IPatientDemographicsBasic, IPatientIdentityData
    {
        bool? IsRegistered { get; }
    }
}
