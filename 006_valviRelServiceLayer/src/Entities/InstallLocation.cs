namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Where an updater is installed: for the current user only, or for the whole machine.
    /// </summary>
    public enum InstallLocation
    {
        None,
        UserLocal,
        Machine
    }
}
