/*
 * Gathers fixed names and paths for finding ALTATEC: its process name, config file, program data
 * directory, expected window title start and a list of directories to search. The search list is
 * rebuilt on each read and runs from the deepest directory up to the program data root.
 */
namespace valviRel.Shared.Constants
{
    using System.Collections.Immutable;

    public static class ALTATECConstants
    {
        /// <summary>
        /// Shared by the public directory constant and the search list; its trailing backslash lets
        /// subfolders be appended directly.
        /// </summary>
        private const string _altatecProgramDataDirectory = @"C:\ProgramData\SDS\";

        public const string ALTATECProcessName = "AltatecWeb";

        public const string AppConfigName = "AltatecWeb.exe.config";

        public const string AltatecProgramDataDirectory = _altatecProgramDataDirectory;

        public const string ExpectedWindowTitleStart = "ALTATEC Web Health Care System";

        // Includes trailing '\' otherwise Path.GetFullPath is ambiguous Z:\ProgramData\SDS, vs, Z:\ProgramData\SDSv6\
        public static ImmutableArray<string> AltatecExeSearchDirectories =>
            ImmutableArray
                .ToImmutableArray(new[]
                {
                    $@"{_altatecProgramDataDirectory}Version6\Applications\AltatecWeb Client\",
                    $@"{_altatecProgramDataDirectory}Version6\Applications\",
                    $@"{_altatecProgramDataDirectory}"
                });
    }
}
