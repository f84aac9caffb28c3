namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// A constant for the root key in the registry.
    /// </summary>
    public enum RegistryRoot
    {
        /// <summary>
        /// Per-user if the component is installed just for the current user, otherwise per-machine.
        /// </summary>
        UserOrMachine = -1,

        /// <summary>
        /// An HKCR registry entry.
        /// </summary>
        ClassesRoot = 0,

        /// <summary>
        /// An HKCU registry entry.
        /// </summary>
        CurrentUser = 1,

        /// <summary>
        /// An HKLM registry entry.
        /// </summary>
        LocalMachine = 2,

        /// <summary>
        /// An HKU registry entry.
        /// </summary>
        Users = 3
    }
}
