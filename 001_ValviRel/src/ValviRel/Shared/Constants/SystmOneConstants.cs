/*
 * Collects names for detecting and running SystmOne: its process and window title, install
 * directory, marker and run files, and preference folder names.
 */
namespace valviRel.Shared.Constants
{
    using System.Collections.Immutable;

    public static class SystmOneConstants
    {
        public const string SystmOneProcessName = "java";

        public const string SystmOneWindowTitle = "SystmOne";

        public const string SystmOneDirectory = "Apps";

        public const string SystmOneIsInstalledFile = "systmone.jaz";

        public const string SystmOneRunFile = "rungen.bat";

        /// <summary>
        /// Three preference folder names, set once when the type initialises.
        /// </summary>
        public static readonly ImmutableArray<string> SystmOnePreferenceDirectoryNames = ImmutableArray.Create("tpp", "tppaccdemo", "tpptest");
    }
}
