namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Describes an action result.
    /// </summary>
    public enum ActionResult
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Indicates that all remaining actions should be skipped without error or warning.
        /// </summary>
        SkipRemainingActions = 259,

        /// <summary>
        /// The user terminated the install from the user interface.
        /// </summary>
        UserExit = 1602,

        /// <summary>
        /// Fatal error during installation.
        /// </summary>
        Failure = 1603,

        /// <summary>
        /// The action was not executed.
        /// </summary>
        NotExecuted = 1626
    }
}
