namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// What the logs show in place of a patient's identifiers when the conversation has no
    /// matched patient (an unmatched identity is null).
    /// </summary>
    public static class UnmatchedPatient
    {
        public const string LogId = "Unmatched patient";
    }
}
