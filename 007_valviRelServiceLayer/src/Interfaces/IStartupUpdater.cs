/*
 * Declares the updater contract: locating updater files, checking for and downloading a newer
 * chain version for the About menu, signalling when a chain update is ready, and installing and
 * restarting the updater.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IStartupUpdater
    {
        ImmutableArray<string> GetUpdaterFilePaths();
        bool UpdaterCanHandleChainUpgradeItself();
        /// <summary>
        /// Returns whether the server and local SHA differ, with the server version and the release
        /// notes HTML.
        /// </summary>
        Task<(bool AreServerAndLocalShaDifferent, ChainVersionData ServerVersion, string ReleaseNotesHtml)> IsChainServerVersionNewerForAboutMenu(); 
        Task<bool> PerformChainDownloadIfNeededFromAboutMenu(ChainVersionData serverVersion);
        IObservable<Unit> GetObservableChainUpdateReady();
        Task PerformUpdaterInstall();
        bool RestartUpdaterAndForceRunChain();
    }
}
