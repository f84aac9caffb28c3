namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The organisation, user and machine the patient thread is used from.</summary>
    public readonly record struct PatientThreadContext(PatientThreadOrganisation Organisation, PatientThreadUser CurrentUser, MachineContext Location);

    public sealed record PatientThreadOrganisation(string Name, string NationalCode);
}
