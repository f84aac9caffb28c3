/*
 * Describes a desktop machine's state for status reporting. It covers the machine and process
 * identity, updater and chain versions with their file paths, the user and organisation approval,
 * runtime and OS details, and network and terminal server flags. It also reports resource figures,
 * microphones and browsers. VersionPath pairs a file path with a shared version object. Nullable
 * flags and counts let an unknown value stay null instead of reading as false or zero.
 */
using valviRel.Shared.DTO;
using System;
using System.Collections.Immutable;

namespace Valvirel.Desktop.PublicDto
{
    public class MachineStatus
    {
        public string MachineIdentifier { get; set; }
        public string ProcessKey { get; set; }
        public string ApplicationName { get; set; }

        public VersionPath LocalUpdaterVersionPath { get; set; }
        public VersionPath MachineUpdaterVersionPath { get; set; }
        /// <summary>
        /// Chain reuses VersionPath, so like the two updaters it carries a file path and a version.
        /// </summary>
        public VersionPath Chain { get; set; }

        public string UserPersistenceId { get; set; }
        public int? OrganisationId { get; set; }
        public string UserApprovalStatus { get; set; }

        public string MachineName { get; set; }
        public string MachineArchitecture { get; set; }

        public int? NetFrameworkRelease { get; set; }
        public string NetFrameworkVersion { get; set; }
        public string[] NetCoreVersions { get; set; }

        public string WindowsVersion { get; set; }

        public string TimeZone { get; set; }

        public bool? IsTerminalServer { get; set; }
        public bool? IsNetworkAvailable { get; set; }

        public string AltatecVersion { get; set; }

        public string WebView2Runtime { get; set; }
        /// <summary>
        /// This flag is not nullable, so an unset value reads the same as false.
        /// </summary>
        public bool IsWebView2MachineInstall { get; set; }


        public string MachineOs { get; set; }
        public DateTime? LastBootUpTime { get; set; }

        public MachineAndProcessResourceReport MachineProcessResourceReport { get; set; }

        /// <summary>
        /// An unset ImmutableArray is default, so check IsDefault before reading it.
        /// </summary>
        public ImmutableArray<string> MicrophoneNames { get; set; }

        public string WindowsUserName { get; set; }
        public bool? CanRunAsAdmin { get; set; }

        public string DefaultBrowser { get; set; }
        public string[] InstalledBrowsers { get; set; }
    }

    public class VersionPath
    {
        public string FilePath { get; set; }
        public VersionDto Version { get; set; }
    }
}
