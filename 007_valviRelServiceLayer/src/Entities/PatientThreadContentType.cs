namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Explicit numbers; keep them fixed when adding content types.
    /// </summary>
    public enum PatientThreadContentType
    {
        None = 0,
        Note = 1,
        SMS = 2,
        MessageNoteLink = 3,
        Florey = 4,
        TicketEvent = 5,
        PatientEmail = 6,
        PatientInitiated = 7,
        GenericNote = 8,
        NhsAppMessage = 9
    }

    public static class PatientThreadContentTypeExtensions
    {
        /// <summary>
        /// The outbound single-message types (SMS, patient email, NHS App message) are user-to-patient messages.
        /// </summary>
        public static bool IsNotUserToPatientMessage(this PatientThreadContentType type)
            => type != PatientThreadContentType.SMS && type != PatientThreadContentType.PatientEmail && type != PatientThreadContentType.NhsAppMessage;
    }
}
