/*
 * Holds a fixed table of known web browsers, each with a program id, executable name, registry
 * display name, video-consultation flag and menu priority, plus one shared fallback entry for
 * anything unrecognised. The table is built once, on first use, into a dictionary keyed by program
 * id, and a second dictionary keyed by registry name is built from that dictionary's values. A
 * lookup by program id first cuts the id down to its leading segment. Both lookups return the
 * fallback rather than null when nothing matches, and All lists the table in priority order with
 * the fallback last.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public class KnownBrowsers
    {
        /// <summary>
        /// A new array is built on every read: the ten table entries sorted by Priority (1 through
        /// 10), then _unknown, whose int.MaxValue priority agrees with its last place.
        /// </summary>
        public static ImmutableArray<KnownBrowsers> All =>
            _lazyMapByProgramId
                .Value
                .Values
                .OrderBySafe(x => x.Priority)
                .ConcatItems(_unknown)
                .ToImmutableArray();

        /// <summary>
        /// Uses the dictionary indexer rather than TryGet; _legacyEdgeProgramId is the program id
        /// of one table entry, so it is always a key.
        /// </summary>
        public static KnownBrowsers EdgeLegacy => _lazyMapByProgramId.Value[_legacyEdgeProgramId];

        /// <summary>
        /// Same indexer lookup as EdgeLegacy; _chromeProgramId equals the first entry's program id,
        /// so it is always a key.
        /// </summary>
        public static KnownBrowsers Chrome => _lazyMapByProgramId.Value[_chromeProgramId];

        public static KnownBrowsers GetBrowserFromProgramId(string programId)
        {
            // A null programId short-circuits to null and so yields _unknown; otherwise only the
            // shortened form from _ToShortenedProgramId is looked up, so an id whose leading
            // segment matches no table key is reported as unknown.
            var browser = programId?.Apply(_ToShortenedProgramId).Apply(x => _lazyMapByProgramId.Value.TryGet(x));
            return browser ?? _unknown;
        }

        public static KnownBrowsers GetBrowserFromRegistryName(string registryName)
        {
            // Matches the whole registry name against the RegistryName keys, with no shortening;
            // _unknown is not in the dictionary, so it is only returned through the ?? fallback.
            var browser = registryName?.Apply(x => _lazyMapByRegistryName.Value.TryGet(x));
            return browser ?? _unknown;
        }

        private static string _ToShortenedProgramId(string programId)
        {
            // The dash is tested before the dot and each cut is at the first occurrence: "A.B-C"
            // gives "A.B", "A.B.C" gives "A", and an id with neither character comes back
            // unchanged.
            if (programId.Contains("-"))
            {
                return programId.Substring(0, programId.IndexOf('-'));
            }

            if (programId.Contains("."))
            {
                return programId.Substring(0, programId.IndexOf('.'));
            }

            return programId;
        }

        /// <summary>
        /// Private, so the only instances are the ten table entries and _unknown.
        /// </summary>
        private KnownBrowsers(string programId, string executableName, string registryName, bool supportsVideo, int priority)
        {
            ProgramId = programId;
            ExecutableName = executableName;
            RegistryName = registryName;
            SupportsVideoConsultations = supportsVideo;
            Priority = priority;
        }

        private const string _legacyEdgeProgramId = "AppXq0fevzme2pys62n3e0fbqa7peapykr8v";
        private const string _chromeProgramId = "ChromeHTML";

        public string ProgramId { get; }
        public string ExecutableName { get; }
        public string RegistryName { get; }
        public bool SupportsVideoConsultations { get; }
        public int Priority { get; }

        public override string ToString() => RegistryName;

        // A bit bit okay to have this magic value hidden behind the registry name & exe name Dictionary
        private static readonly KnownBrowsers _unknown = new KnownBrowsers(
            programId: null,
            executableName: null,
            registryName: string.Empty,
            supportsVideo: false,
            priority: int.MaxValue
        );

        // Order is important. It specifies the order browsers appear in the menu options
        private static readonly Lazy<ImmutableDictionary<string, KnownBrowsers>> _lazyMapByProgramId = LazyHelper.Create(
            () =>
            {
                // Each entry increments this before using it, so the first entry gets priority 1
                // and the tenth gets 10; inserting an entry moves every later one up by one.
                var priority = 0;

                return
                    new[]
                    {
                        new KnownBrowsers(
                            programId: "ChromeHTML",
                            executableName: "chrome.exe",
                            registryName: "Google Chrome",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "MSEdgeHTM",
                            executableName: "msedge.exe",
                            registryName: "Microsoft Edge",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "OperaStable",
                            executableName: "opera.exe",
                            registryName: "Opera Stable",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "VivaldiHTM",
                            executableName: "vivaldi.exe",
                            registryName: "Vivaldi",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "BraveHTML",
                            executableName: "brave.exe",
                            registryName: "Brave",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "FirefoxURL",
                            executableName: "firefox.exe",
                            registryName: "Mozilla Firefox",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "SeaMonkeyURL",
                            executableName: "seamonkey.exe",
                            registryName: "SeaMonkey",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: _legacyEdgeProgramId,
                            executableName: "MicrosoftEdge.exe",
                            registryName: "Microsoft Edge (Legacy)",
                            supportsVideo: true,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "SafariURL",
                            executableName: "safari.exe",
                            registryName: "Safari",
                            supportsVideo: false,
                            priority: ++priority
                        ),
                        new KnownBrowsers(
                            programId: "IE",
                            executableName: "iexplore.exe",
                            registryName: "Internet Explorer",
                            supportsVideo: false,
                            priority: ++priority
                        ),
                    }
                        .ToImmutableDictionaryOnKey(x => x.ProgramId);
            }
        );

        /// <summary>
        /// Holds the same ten instances as the program-id map, and building it also builds that
        /// map; lookups here depend on each entry's registry name being distinct, as it is for the
        /// listed entries.
        /// </summary>
        private static readonly Lazy<ImmutableDictionary<string, KnownBrowsers>> _lazyMapByRegistryName =
            LazyHelper.Create(
                () => _lazyMapByProgramId.Value.Values.ToImmutableDictionaryOnKey(x => x.RegistryName)
            );
    }
}
