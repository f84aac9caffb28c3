namespace valviRel.UI.MessagePatient;

// Used for analytics etc.
public enum ContactMethodSource
{
    /// <summary>
    /// Where the contact method came from, recorded for analytics.
    /// </summary>
    Conversation,
    MedicalRecord,
    PatientSubmission
}
