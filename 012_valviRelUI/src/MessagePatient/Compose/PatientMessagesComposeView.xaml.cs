/*
 * Compose view that toggles scroll drop shadows and, once loaded, scrolls the pathway smoothly to
 * the bottom whenever the bound view model's scheduled-message count grows past one. The load
 * handler's subscription is tracked so it is disposed when the view unloads.
 */
using Valvirel.Chain.Native.Models;
using valviRel.UI.Controls;
using Valvirel.Library.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class PatientMessagesComposeView
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        public PatientMessagesComposeView()
        {
            InitializeComponent();
            _trackedObservables.RegisterOnLoaded(this, _OnLoad);
            _trackedObservables.BindDisposeOnUnloaded(this, null);
        }

        private void ItemScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DropShadowComposeHelper.HandleScrollChanged(e, HeaderBorderDropShadow, BaseBorderDropShadow);
        }

        private void _OnLoad()
        {
            var dispatcher = DispatcherScheduler.Current;

            this.WithDataContextOf<PatientMessagesViewModel>(model =>
            {
                // Scan pairs each count with the one before it, seeded with -1. Counts 1, 2, 2, 3
                // give (-1,1), (1,2), (2,2), (2,3), and only (1,2) and (2,3) pass the filter, so
                // removals, repeats and a single item never scroll.
                var subscription = model.ToObservableChanges(nameof(PatientMessagesViewModel.ScheduledMessages), x => x.ScheduledMessages.Length, true)
                    .Scan(new {Previous = -1, Current = -1}, (agg, x) => new {Previous = agg.Current, Current = x})
                    .Where(pair => pair.Current > 1 && pair.Current > pair.Previous)
                    .ObserveOn(dispatcher)
                    .Subscribe(pair =>
                    {
                        // Input priority is below Render, so pending layout runs first and
                        // ScrollableHeight includes the added item.
                        Dispatcher?.BeginInvoke(DispatcherPriority.Input, () =>
                        {
                            UIHelpers.AnimateScroll(this, ScrollViewerPathway, ScrollViewerPathway.ScrollableHeight, 300);
                        });
                    });

                _trackedObservables.RegisterSubscription(subscription);
            });
        }
    }
}
