/*
 * Sends and receives messages between processes: it watches for close requests addressed to this
 * process's updater and chain listeners, sends close requests to another process by id, and turns
 * magic-link messages into statuses. Listeners sit in Lazy fields, so none is built until a method
 * first reads its Value. Each send uses a short-lived notifier that is disposed once Close
 * returns.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.InterChain;

namespace valviRel.ServiceLayer.Services
{
    public class InterChainProcessService : IInterChainProcessService
    {
        private readonly Lazy<UpdaterListener> _valviRelUpdaterPipe;

        private readonly Lazy<ChainListener> _valviRelChainPipe;

        private readonly Lazy<PipeListener> _lzyMagicLinkListener =
            LazyHelper.Create(() => new PipeListener("MagicLinkPipe"), true);

        public InterChainProcessService(ISystemCalls systemCalls)
        {
            // The process id is read inside the factory, so it is fetched when the listener is
            // first needed, not when the service is constructed.
            _valviRelUpdaterPipe = LazyHelper.Create(() => new UpdaterListener(systemCalls.GetCurrentProcessInfo().Id), true);
            _valviRelChainPipe = LazyHelper.Create(() => new ChainListener(systemCalls.GetCurrentProcessInfo().Id), true);
        }

        /// <summary>
        /// Start is announced before login is awaited, and login's result is passed to
        /// TryNotifyFinish and returned; if login throws, TryNotifyFinish is skipped, but using
        /// still disposes the notifier.
        /// </summary>
        public async Task<bool> WithMagicLinkNotify(Func<Task<bool>> login)
        {
            using (var magicLinkNotifier = new MagicLinkNotifier())
            {
                magicLinkNotifier.TryNotifyStart();
                var result = await login();
                magicLinkNotifier.TryNotifyFinish(result);
                return result;
            }
        }

        public IObservable<Unit> ObservableUpdaterClose() =>
            _ObserveClose(_valviRelUpdaterPipe);

        public bool SendCloseUpdater(int processId, int? overrideTimeoutMs = null)
        {
            using (var pipeNotifier = new UpdaterNotifier(processId, overrideTimeoutMs))
            {
                return pipeNotifier.Close();
            }
        }

        public IObservable<Unit> ObservableChainClose() =>
            _ObserveClose(_valviRelChainPipe);

        public bool SendCloseChain(int processId, int? overrideTimeoutMs = null)
        {
            using (var pipeNotifier = new ChainNotifier(processId, overrideTimeoutMs))
            {
                return pipeNotifier.Close();
            }
        }

        /// <summary>
        /// Any message text other than the three known ones becomes Finish.
        /// </summary>
        public IObservable<MagicLinkStatus> GetObservableMagicLinkMessages() =>
            _lzyMagicLinkListener.Value.GetObservableMessages().Select(msg =>
            {
                switch (msg)
                {
                    case "AttemptingMagicLink":
                        return MagicLinkStatus.Attempting;
                    case "MagicLinkError":
                        return MagicLinkStatus.Error;
                    case "MagicLinkSuccess":
                        return MagicLinkStatus.Success;
                    default:
                        return MagicLinkStatus.Finish;
                }
            });

        public void Dispose()
        {
            LazyHelper.IfCreatedDo(_lzyMagicLinkListener, x => x.Dispose());
            LazyHelper.IfCreatedDo(_valviRelUpdaterPipe, x => x.Dispose());
            LazyHelper.IfCreatedDo(_valviRelChainPipe, x => x.Dispose());
        }

        /// <summary>
        /// Reading Value here builds the listener when the observable is requested, not when it is
        /// subscribed; only messages exactly equal to "Close" pass, each becoming a Unit.
        /// </summary>
        private static IObservable<Unit> _ObserveClose<T>(Lazy<T> lazyListener)
            where T : PipeListener
            =>
            lazyListener
                .Value
                .GetObservableMessages()
                .Where(x => x == "Close")
                .Select(x => Unit.Instance);
    }
}
