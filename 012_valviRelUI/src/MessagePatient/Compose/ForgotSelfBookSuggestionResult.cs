namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// The choice made on the reminder to add a booking link before sending.
    /// </summary>
    public enum ForgotSelfBookSuggestionResult
    {
        AddBookingLink,
        Send,
    }
}
