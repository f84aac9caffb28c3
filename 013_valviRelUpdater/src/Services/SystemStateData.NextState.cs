using System;
using System.Collections.Immutable;

namespace valviRel.Updater.Services
{
    public partial class SystemStateData
    {
        private bool _chainRunning => !_chainProcessIds.IsDefaultOrEmpty;

        private bool _systemProviderRunning => !_systemProviderProcessIds.IsDefaultOrEmpty;

        /// <summary>
        /// The next state remembers whether a clinical system was running in this one, so the
        /// switch from one poll to the next can be told apart from a steady state.
        /// </summary>
        public SystemStateData WithNext(
            ImmutableArray<int> systemProviderProcessIds,
            Lazy<bool> lazyInstallerIsRunning,
            ImmutableArray<int> chainProcessIds,
            VersionStateData versionData)
        {
            return new SystemStateData(_systemProviderRunning, systemProviderProcessIds, lazyInstallerIsRunning, chainProcessIds, versionData);
        }

        private LinkedProcessState _GetLinkedProcessState()
        {
            if (_systemProviderRunning)
            {
                return _previousSystemProviderRunning ? LinkedProcessState.On : LinkedProcessState.SwitchedOn;
            }

            return _previousSystemProviderRunning ? LinkedProcessState.SwitchedOff : LinkedProcessState.Off;
        }
    }
}
