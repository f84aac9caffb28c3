/*
 * Coordinates magic-link status notifications and close requests for the updater and chain
 * processes.
 */
using Valvirel.Library.Extensions;
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IInterChainProcessService
    {
        Task<bool> WithMagicLinkNotify(Func<Task<bool>> login);

        IObservable<MagicLinkStatus> GetObservableMagicLinkMessages();

        IObservable<Unit> ObservableUpdaterClose();

        /// <summary>
        /// overrideTimeoutMs is optional; passing null leaves the timeout to the implementation.
        /// </summary>
        bool SendCloseUpdater(int processId, int? overrideTimeoutMs = null);

        IObservable<Unit> ObservableChainClose();

        /// <summary>
        /// Follows the same optional timeout rule as SendCloseUpdater.
        /// </summary>
        bool SendCloseChain(int processId, int? overrideTimeoutMs = null);
    }

    public enum MagicLinkStatus
    {
        Finish,
        Attempting,
        Success,
        Error
    }
}
