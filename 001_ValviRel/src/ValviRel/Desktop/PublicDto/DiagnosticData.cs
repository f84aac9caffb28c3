/*
 * Holds a snapshot of machine, operating system, user, process and network facts as a mutable
 * property bag filled in field by field. Almost every property is a reference type or a nullable
 * value, so an unset field stays null; this tells "not collected" apart from false, zero or an
 * empty list.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System;
    using System.Collections.Immutable;

    using valviRel.Shared.DTO;

    public class DiagnosticData
    {
        public const string DesktopKeyConst = "{624B5DAD-387B-451D-9B61-D148A7EB8EA5}";

        /// <summary>
        /// Each new instance starts with DesktopKeyConst; the setter allows it to be overwritten.
        /// </summary>
        public string DesktopKey { get; set; } = DesktopKeyConst;

        // Data reported by tool
        public VersionDto ChainVersion { get; set; }

        public VersionPath LocalUpdater { get; set; }

        public VersionPath MachineUpdater { get; set; }

        public string MachineIdentifier { get; set; }

        public string MachineName { get; set; }

        public DateTime? MachineStartTime { get; set; }

        public string ShortDateFormat { get; set; }

        public string OSVersion { get; set; }

        public string NetVersion { get; set; }

        public string WindowsUserName { get; set; }

        public int? AltatecProcessCount { get; set; }

        public string AltatecWindowTitles { get; set; }

        /// <summary>
        /// A nullable ImmutableArray: null means not collected, while an empty array means
        /// collected with nothing found. The other ImmutableArray&lt;string&gt;? properties below
        /// follow the same rule.
        /// </summary>
        public ImmutableArray<MedicalRecordSystemInstances>? RunningMedicalRecordSystems { get; set; }

        public string AltatecUsername { get; set; }

        public string AltatecOrganisation { get; set; }

        public ImmutableArray<string>? DesktopEnabledFeatureNames { get; set; } // ["NHSMail","Dashboard"]
        public int? AltatecCDB { get; set; }

        public string AltatecStatusHistory { get; set; } // e.g. [{"Status":"None","Time":"2021-06-30T07:30:09.995"},{"Status":"Active","Time":"2021-06-30T07:30:34.787"},{"Status":"Inactive","Time":"2021-06-30T07:30:38.709"},{"Status":"Active","Time":"2021-06-30T07:30:48.710"},{"Status":"Inactive","Time":"2021-06-30T07:31:00.070"},{"Status":"Active","Time":"2021-06-30T07:32:21.720"},{"Status":"Inactive","Time":"2021-06-30T07:33:35.060"},{"Status":"Active","Time":"2021-06-30T07:33:39.652"}]

        public string UserIdRegistry { get; set; }

        public int? OrgIdRegistry { get; set; }

        /// <summary>
        /// These bools are nullable so an unset value reads as null rather than false.
        /// </summary>
        public bool? CanBeAdmin { get; set; }

        public bool? IsRunningAsAdmin { get; set; }

        public bool? IsUacEnabled { get; set; }

        public string SecurityProtocol { get; set; }

        public FolderPaths FolderPaths { get; set; }

        public string DefaultBrowser { get; set; }  // e.g HKEY_CLASSES_ROOT\MSEdgeHTM

        public ImmutableArray<string>? SystemProviderDetails { get; set; } // ["MSXML2.DOMDocument.6.0|MSXML2.XMLHTTP.6.0|MSXML.XMLHTTP|WinHttp.WinHttpRequest.5.1"]

        public ImmutableArray<string>? ServerConnectionDetails { get; set; }

        public ImmutableArray<string>? InstalledLanguagePacks { get; set; } // ["2057","1033"]

        public MachineAndProcessResourceReport MachineProcessResourceReport { get; set; }
    }
}
