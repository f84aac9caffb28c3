namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Determines the minimum action needed for a component.
    /// </summary>
    public enum InstallMode
    {
        /// <summary>
        /// No resolution for source features.
        /// </summary>
        NoSourceResolution = -3,

        /// <summary>
        /// No detection for applications and components.
        /// </summary>
        NoDetection = -2,

        /// <summary>
        /// Provide the component only if it is already available.
        /// </summary>
        Existing = -1,

        /// <summary>
        /// Default action.
        /// </summary>
        Default = 0,
    }
}
