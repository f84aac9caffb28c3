/*
 * Common hub client contract. InitialiseHub and CreateAutoRestartRoutine return IDisposable
 * handles. PostConnectInitialise takes an async callback returning bool. Connection state can be
 * read directly or observed.
 */
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.HubClients
{
    public interface IHubClient
    {
        IDisposable InitialiseHub();
        IDisposable CreateAutoRestartRoutine(HubRestartParams restartParams);
        Task PostConnectInitialise(Func<Task<bool>> onHubOpen);
        /// <summary>
        /// The flag chooses whether a subscriber first receives the current state or only later
        /// changes.
        /// </summary>
        IObservable<Entities.HubConnectionState> GetObservableConnectionState(bool withInitialValue);
        Entities.HubConnectionState GetConnectionState();
    }
}
