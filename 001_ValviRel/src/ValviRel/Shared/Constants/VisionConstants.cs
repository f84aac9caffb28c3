/*
 * Holds the process, executable, window-title and directory strings for the Vision program.
 */
namespace valviRel.Shared.Constants
{
    public static class VisionConstants
    {
        public const string VisionProcessName = "Vision32";
        public const string VisionExeFileName = "Vision32.exe";
        public const string VisionWindowTitle = "Vision";
        /// <summary>
        /// The base title "Vision" followed by " - Live System".
        /// </summary>
        public const string VisionLoggedInTitle = "Vision - Live System";
        /// <summary>
        /// Verbatim string, so each backslash is a literal path separator.
        /// </summary>
        public const string VisionDirectory = @"V:\Apps\Vision\PROGRAM";
    }
}
