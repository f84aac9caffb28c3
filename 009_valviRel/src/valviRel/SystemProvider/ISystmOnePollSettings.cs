namespace valviRel.SystemProvider
{
    /// <summary>
    /// How often the SystmOne integration polls for the current patient.
    /// </summary>
    public interface ISystmOnePollSettings : IPrincipalSystemPollSettingsBase
    {
    }
}
