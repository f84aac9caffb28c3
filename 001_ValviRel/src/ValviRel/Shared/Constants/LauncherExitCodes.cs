/*
 * Fixes launcher exit codes: zero for success and negative values from -1000 downward for each
 * failure kind.
 */
namespace valviRel.Shared.Constants
{
    public static class LauncherExitCodes
    {
        public const int Success = 0;
        public const int FailedInternal = -1000;
        public const int FailedUAC = -1001;
        public const int ClosedWindowNoAction = -1002;
        public const int FailedMsiExtract = -1003;
    }
}
