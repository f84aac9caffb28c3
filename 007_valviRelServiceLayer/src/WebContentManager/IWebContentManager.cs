/*
 * Generic poller contract: start polling, observe server data and versions, push data
 * asynchronously, and read the latest state. The out and in variance lets callers use wider or
 * narrower type arguments.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.WebContentManager
{
    public interface IWebContentManager<out TServerData, out TServerVersion, in TPushData> where TServerData : class
    {
        void StartServerPoll();

        IObservable<TServerData> ObservableServerData();
        IObservable<TServerVersion> ObservableServerVersion();
        Task<Result> PushDataToServer(TPushData pushData);
        TServerData GetLatestState();
    }
}
