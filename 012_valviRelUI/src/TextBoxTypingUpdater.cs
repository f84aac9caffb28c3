/*
 * Keeps a text box and a service-layer string in sync without overwriting the user's typing.
 * UpdateText sends each edit straight to the service layer and records it, and the constructor's
 * pipeline pairs every distinct service value with the latest typed text. A service value equal to
 * the typed text is dropped. A differing value reaches fnUpdateUi on the dispatcher only after the
 * inactive period (one second by default) passes with no new pair. The first pair, and any pair
 * produced by TakeChangeEager, skip the wait and are applied even when equal.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public class TextBoxTypingUpdater : IDisposable
    {
        public static readonly TimeSpan TsTypingThrottle = TimeSpan.FromSeconds(1);

        private readonly DisposeSafeSubject<string> _typingSubject = DisposeSafe.CreateSubject<string>();
        private readonly DisposeSafeSubject<Unit> _takeEagerSubject = DisposeSafe.CreateSubject<Unit>();
        private readonly Action<string> _fnUpdateServiceLayer;
        private readonly IDisposable _disposable;

        public TextBoxTypingUpdater(IDesktopSchedulerProvider schedulerProvider,
            IObservable<string> serviceLayerObservable, Action<string> fnUpdateServiceLayer, Action<string> fnUpdateUi,
            TimeSpan? overrideInactivePeriodBeforeUpdatingUi = null)
        {
            TimeSpan inactivePeriodBeforeUpdatingUi =
                overrideInactivePeriodBeforeUpdatingUi ?? TsTypingThrottle;
            _fnUpdateServiceLayer = fnUpdateServiceLayer;
            var obsUiSl =
                _typingSubject.SafeObservable().Select(x => (ui: x, updateEager: false))
                    .Merge(_takeEagerSubject.SafeObservable().Select(x => (ui: (string)null, updateEager: true)))
                    .StartWith((ui: null, updateEager: true));
            _disposable = serviceLayerObservable
                .DistinctUntilChangedSafe()
                .ObserveOn(schedulerProvider.ThreadPool)
                .CombineLatest(obsUiSl, (sl, typing) => (sl, eager: typing.updateEager, updateUi: typing.updateEager || sl != typing.ui))
                .Throttle(x => x.eager ? Observable.Return(0L) : Observable.Timer(inactivePeriodBeforeUpdatingUi, schedulerProvider.ThreadPool))
                .Where(data => data.updateUi)
                .Select(x => x.sl)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(fnUpdateUi);
            
        }

        public void TakeChangeEager()
        {
            _takeEagerSubject.TickUnit();
        }

        public void UpdateText(string text)
        {
            _typingSubject.SafeOnNext(text);
            _fnUpdateServiceLayer(text);
        }

        public void Dispose()
        {
            _typingSubject.Dispose();
            _takeEagerSubject.Dispose();
            _disposable?.Dispose();
        }
    }
}
