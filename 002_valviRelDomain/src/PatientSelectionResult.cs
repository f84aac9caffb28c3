/*
 * Pairs the outcome of selecting a patient with the outcome of loading their demographics. Each
 * sits in its own WrappedResult, so the two are stored and read separately.
 */
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class PatientSelectionResult
    {
        public PatientSelectionResult(
            WrappedResult<PatientSelection> patientSelection,
            WrappedResult<IPatientDemographics> patientDemographics)
        {
            PatientSelection = patientSelection;
            PatientDemographics = patientDemographics;
        }

        public WrappedResult<PatientSelection> PatientSelection { get; }
        public WrappedResult<IPatientDemographics> PatientDemographics { get; }
    }
}
