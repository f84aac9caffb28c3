namespace valviRel.SystemProvider
{
    /// <summary>
    /// How often the Vision integrations poll for the current patient.
    /// </summary>
    public interface IVisionPollSettings : IPrincipalSystemPollSettingsBase
    {
    }
}
