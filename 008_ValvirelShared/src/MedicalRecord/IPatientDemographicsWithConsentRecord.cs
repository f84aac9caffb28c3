namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// A medical record, or medical record segment, which contains both patient demographics and patient communication consent information.
    /// </summary>
    public interface IPatientDemographicsWithConsentRecord : IConsentRecord
    {
        /// <inheritdoc cref="IPatientDemographics"/>
        IPatientDemographics PatientDemographics { get; }
    }
}
