/*
 * Declares a disposable processor that takes message strings from the web, publishes strings for
 * the web, and can be reset.
 */
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IMessageProcessor : IDisposable
    {
        Task OnReceivedMessageFromWeb(string message);

        IObservable<string> GetObservableMessagesForWeb();
        void Reset();
    }
}
