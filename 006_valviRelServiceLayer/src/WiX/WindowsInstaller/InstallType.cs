namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// The installation database type.
    /// </summary>
    public enum InstallType
    {
        /// <summary>
        /// Installation image unknown or default.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Administrative network installation image.
        /// </summary>
        NetworkImage = 1,

        /// <summary>
        /// Installation of a single product instance.
        /// </summary>
        SingleInstance = 2
    }
}
