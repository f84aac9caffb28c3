using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.ViewModels;
using valviRel.UI.Shared;
using ToolTip = valviRel.ServiceLayer.Entities.ToolTip;

namespace valviRel.UI.ToolTips
{
    /// <summary>
    /// Test window listing every tooltip; a button per tooltip shows it.
    /// </summary>
    public class ToolTipsBrowserViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable _subscription;
        private ImmutableArray<ButtonViewModel> _toolTips = ImmutableArray<ButtonViewModel>.Empty;

        public ToolTipsBrowserViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<ImmutableArray<ToolTip>> toolTips,
            Action<ToolTip> fnShowToolTip)
        {
            _subscription = toolTips
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(all => ToolTips = all
                    .Select(t => new ButtonViewModel(new RelayCommand(() => fnShowToolTip(t)), true, t.Title))
                    .ToImmutableArray());
        }

        public ImmutableArray<ButtonViewModel> ToolTips
        {
            get => _toolTips;
            private set => SetProperty(ref _toolTips, value);
        }

        public void Dispose() => _subscription.Dispose();
    }
}
