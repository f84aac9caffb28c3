namespace valviRel.Host
{
    /// <summary>
    ///     Startup args specific to the Host. Other chains may share these.
    /// </summary>
    public static class ChainStartupArgs
    {
        /// <summary>
        /// Each value is its own name, except MagicLink, which keeps an older name so existing
        /// launchers still match.
        /// </summary>
        public const string RestartNormal = nameof(RestartNormal);
        public const string MachineAltatecOrgDetails = nameof(MachineAltatecOrgDetails);
        public const string MagicLink = "protocolLauncher"; // Legacy argument name
        public const string PreviousChainCrashed = nameof(PreviousChainCrashed);
        public const string ResetScreenPosition = nameof(ResetScreenPosition);
    }
}
