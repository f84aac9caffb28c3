/*
 * Keeps updater state that must persist across polling cycles: whether the chain should still be
 * started initially, per-version install and download attempt counts, and a server-version lookup.
 * Counts live in immutable VersionCount values that each increment replaces. The server-version
 * function is wrapped in a BufferedRequest built with a stopwatch and the pollWebBuffer interval.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;

namespace valviRel.Updater.Services
{
    public class PreviousActionTracker
    {
        public PreviousActionTracker(
            bool runChainInitial,
            VersionCount installAttempt,
            TimeSpan pollWebBuffer,
            Func<ChainVersionData> fnGetServerVersion)
        {
            RunChainInitial = runChainInitial;
            // A null install record starts fresh at count zero, and download attempts always start
            // fresh because no earlier record is passed in.
            InstallAttempt = installAttempt ?? new VersionCount(null, 0, null);
            _downloadAttempt = new VersionCount(null, 0, null);

            _bufferedServerVersion = BufferedRequest.Create<ChainVersionData>(
                new SystemStopWatch(new Stopwatch()),
                pollWebBuffer,
                fnGetServerVersion);
        }

        private readonly BufferedRequest<ChainVersionData> _bufferedServerVersion;
        private VersionCount _downloadAttempt;

        public bool RunChainInitial { get; private set; }
        public bool HasAutoOpenedChain { get; set; }
        public VersionCount InstallAttempt { get; private set; }

        public ChainVersionData GetVersionBuffered()
        {
            return _bufferedServerVersion.GetBuffered();
        }

        public void IncrementDownloadAttemptFor(Version version)
        {
            // Download attempts are recorded with a null machine id, so they are counted per
            // version only.
            _downloadAttempt = _downloadAttempt.WithIncrementedCount(version, null);
        }
        
        public void IncrementInstallAttemptFor(Version version, string machineId)
        {
            InstallAttempt = InstallAttempt.WithIncrementedCount(version, machineId);
        }

        public int DownloadAttemptCountFor(Version version)
        {
            return _downloadAttempt.CountFor(version, null);
        }

        public void MarkChainRunning()
        {
            // Once cleared, RunChainInitial stays false for the tracker's lifetime, because no
            // member sets it back to true.
            RunChainInitial = false;
        }
    }
}
