namespace valviRel.ServiceLayer.Entities
{
    /// <summary>One conversation of one patient's thread.</summary>
    public sealed record PatientTicketIdentity(PatientKey PatientKey, TicketIdentity TicketIdentity)
    {
        public static PatientTicketIdentity LocalEmptyForPatient(PatientKey patientKey)
            => new PatientTicketIdentity(patientKey, TicketIdentity.LocalEmptyForPatient);

        public bool IsLocal => TicketIdentity?.IsLocal ?? false;

        public valviRel.Shared.Patient.PatientIdentity PatientIdentity => PatientKey?.PatientIdentity;

        public string GetLogId() => $"{PatientKey?.GetLogId()}|{TicketIdentity?.GetLogDisplay()}";
    }
}
