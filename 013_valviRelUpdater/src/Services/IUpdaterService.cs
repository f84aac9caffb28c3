/*
 * Contract for the updater's operations: checking, launching and closing the chain, and reading
 * install state. It runs chain, machine-updater and background installs as progress observables
 * that the install screens subscribe to. It also checks for and adds the start-on-launch registry
 * key for local or machine-wide use.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace valviRel.Updater.Services
{
    public interface IUpdaterService
    {
        bool CanStartChain();
        bool LaunchChain();

        Task CreateCloseChainProcessesTask(CancellationToken token);
        
        bool ShouldInstallMachineUpdater();
        InstallState GetInstallState();
        bool ChainRequiresForceUpgrade();
        
        /// <summary>
        /// Observable result of actions that passes results back.
        /// </summary>
        IObservable<InstallProgress> PerformChainInstall(bool forceUpgradeToLatest);
        IObservable<InstallProgress> PerformMachineUpdaterInstall();
        IObservable<BackgroundRoutineProgress> PerformBackgroundRoutine(Func<bool> fnIsCancelled, bool runChainInitial);
        
        bool StartOnLaunchRegKeyExists(string applicationFilePath, bool isLocal);
        void TryAddStartOnLaunchRegKey(string applicationFilePath, bool isLocal);
    }
}
