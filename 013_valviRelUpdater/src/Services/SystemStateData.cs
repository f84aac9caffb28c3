/*
 * Holds one immutable snapshot of system state: the process ids of the system provider and the
 * chain, a lazily evaluated flag for whether an installer is running, the previous
 * provider-running flag and the installed version data. From these it derives whether an install
 * may start, the chain's status and whether state should be shown.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.Services
{
    public partial class SystemStateData
    {
        private readonly bool _previousSystemProviderRunning;
        private readonly ImmutableArray<int> _systemProviderProcessIds;
        private readonly ImmutableArray<int> _chainProcessIds;
        private readonly Lazy<bool> _lazyInstallerIsRunning;
        private readonly VersionStateData _versionData;

        private SystemStateData(
            bool previousSystemProviderRunning,
            ImmutableArray<int> systemProviderProcessIds,
            Lazy<bool> lazyInstallerIsRunning,
            ImmutableArray<int> chainProcessIds,
            VersionStateData versionData)
        {
            _previousSystemProviderRunning = previousSystemProviderRunning;
            _systemProviderProcessIds = systemProviderProcessIds;
            _chainProcessIds = chainProcessIds;
            _lazyInstallerIsRunning = lazyInstallerIsRunning;
            _versionData = versionData;
        }

        /// <summary>
        /// Shared baseline with no process ids and empty version data.
        /// </summary>
        public static SystemStateData Empty { get; } = new SystemStateData(false, ImmutableArray<int>.Empty,
            LazyHelper.CreateEager(false, true), ImmutableArray<int>.Empty, VersionStateData.Empty);

        /// <summary>
        /// An install is allowed only when the chain is not running and no installer is running.
        /// Reading this forces the lazy installer check.
        /// </summary>
        public bool CanInstall => !_chainRunning && !_lazyInstallerIsRunning.Value;
        public ImmutableArray<int> SystemProviderProcessIds => _systemProviderProcessIds;
        public ImmutableArray<int> ChainProcessIds => _chainProcessIds;
        public LinkedProcessState LinkedProcessState => _GetLinkedProcessState();
        /// <summary>
        /// A missing version record or path yields a ChainState with a null path, which reports not
        /// installed.
        /// </summary>
        public ChainState ChainState => new ChainState(_chainRunning, _versionData?.InstalledChainPath?.FilePath);
        /// <summary>
        /// State is shown only while the linked process is switched on and the chain has no
        /// installed path.
        /// </summary>
        public bool ShouldShowState => _GetLinkedProcessState() == LinkedProcessState.SwitchedOn && !ChainState.IsInstalled;
    }
}
