namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Default button configuration.
    /// </summary>
    public enum MessageDefaultButton
    {
        /// <summary>
        /// The first button is the default button.
        /// </summary>
        Button1 = 0,

        /// <summary>
        /// The second button is the default button.
        /// </summary>
        Button2 = 0x0100,

        /// <summary>
        /// The third button is the default button.
        /// </summary>
        Button3 = 0x0200
    }
}
