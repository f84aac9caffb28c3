namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// A medical record, or medical record segment, which contains communication consent information.
    /// </summary>
    public interface IConsentRecord
    {
        /// <summary>
        /// The patient SMS communication consent, or null if the information could not be loaded.
        /// </summary>
        CommunicationConsent SmsConsent { get; }
        /// <summary>
        /// The patient Email communication consent, or null if the information could not be loaded.
        /// </summary>
        CommunicationConsent EmailConsent { get; }
    }
}
