/*
 * Searches demographics by NHS number and date of birth asynchronously, and returns earlier search
 * results synchronously by patient identity.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.SystemProvider
{
    public interface IPdsDemographicsClient
    {
        Task<WrappedResult<IPatientDemographics>> SearchForDemographics(string nhsNumber, DateTime dateOfBirth);
        WrappedResult<IPatientDemographics> GetPreviouslySearchedDemographics(PatientIdentity patientIdentifier);
    }
}
