namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Button configuration.
    /// </summary>
    public enum MessageButtons
    {
        /// <summary>
        /// The message box contains an OK button.
        /// </summary>
        OK = 0,

        /// <summary>
        /// The message box contains OK and Cancel buttons.
        /// </summary>
        OKCancel = 1,

        /// <summary>
        /// The message box contains Abort, Retry, and Ignore buttons.
        /// </summary>
        AbortRetryIgnore = 2,

        /// <summary>
        /// The message box contains Yes, No, and Cancel buttons.
        /// </summary>
        YesNoCancel = 3,

        /// <summary>
        /// The message box contains Yes and No buttons.
        /// </summary>
        YesNo = 4,

        /// <summary>
        /// The message box contains Retry and Cancel buttons.
        /// </summary>
        RetryCancel = 5
    }
}
