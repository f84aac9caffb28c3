/*
 * Reports load-timing analytics for the patient thread window, from construction until it is
 * unloaded. Once the control is loaded, it watches the host view model, the thread summary list
 * and the patient thread view. Four latched flags record whether the folder and thread have shown
 * anything or have fully loaded. Combined, these flags drive one window-level "viewed" event, and
 * each thread gets its own viewed event. All subscriptions are disposed on unload, and a cancelled
 * event is sent if the window-level loaded callback never ran.
 */
using System;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Serilog.Events;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadHostView : UserControl
    {
        #region Boilerplate to attach to windows lifetime

        /// <summary>
        /// Static, so every instance of the view reports through the same patient thread tracker.
        /// </summary>
        private static readonly AnalyticsPatientThreadTracker _tracker = DesktopAnalytics.Tracker.PatientThread();

        public PatientThreadHostView()
        {
            InitializeComponent();
            this.RegisterOnLoadedAnyOtherWindowFullyCoversThis<PatientThreadHostViewModel>();

            // Tracking is wired in the constructor so that handlers are attached before the Loaded
            // event they depend on.
            _TrackLoadingStateForAnalytics();
        }

        private void _TrackLoadingStateForAnalytics()
        {
            var trackedObservables = new TrackedObservables();
            var windowLifetimeDisposables = new List<IDisposable>();
            // Started at construction, so the window-level viewed timing includes the time before
            // Loaded fires.
            var initialLoadTimer = new SystemStopWatch(Stopwatch.StartNew());

            // Observables for completed events
            var haveAnyPartialFolder = LatestValueObservable.Create(false);
            // Partial flags mean something is on screen, and loaded flags mean loading finished;
            // each flag only moves from false to true, via _UpdateIfNotTrue.
            var haveAnyLoadedFolder = LatestValueObservable.Create(false);
            var haveAnyPartialThread = LatestValueObservable.Create(false);
            var haveAnyLoadedThread = LatestValueObservable.Create(false);
            // Set by the callback given to the window-level opened-event subscription; the unload
            // handler reads it to decide whether to send a cancelled event.
            var haveGeneratedLoadedEvent = false;
            windowLifetimeDisposables.AddRange(new IDisposable[]
            {
                haveAnyPartialFolder, haveAnyLoadedFolder, haveAnyPartialThread, haveAnyLoadedThread
            });

            // These two hold the subscription for the current child DataContext; they are replaced
            // on each DataContext change, so they are kept outside windowLifetimeDisposables.
            IDisposable threadListDisposable = null;
            IDisposable patientThreadDisposable = null;

            trackedObservables.RegisterOnLoaded(this, () =>
            {
                this.WithDataContextOf<PatientThreadHostViewModel>(model =>
                {
                    // Selector yields true when the selected folder is not loading; TakeUntil
                    // completes after the first true. A loaded folder also counts as partly shown,
                    // so both folder flags are set.
                    var hostModelDisposable = model.ToObservableChanges(nameof(PatientThreadHostViewModel.IsSelectedFolderLoading), y => !y.IsSelectedFolderLoading, true)
                        .TakeUntil(isLoaded => isLoaded)
                        .Subscribe(loaded =>
                        {
                            _UpdateIfNotTrue(haveAnyPartialFolder, loaded);
                            _UpdateIfNotTrue(haveAnyLoadedFolder, loaded);
                        });

                    var hostAnalyticsSubscription = model.GetObservableAnalyticsEvents()
                        .ObserveOn(DispatcherScheduler.Current)
                        .Subscribe(deferredEvent =>
                        {
                            // After the hop to the current dispatcher, each event is queued again
                            // at Loaded priority, which is below Render, so tracking runs after
                            // pending rendering work.
                            PatientThreadView.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                            {
                                PerformSafe.Action(deferredEvent.TrackEvent,"Attempt to track event");
                            }));
                        });

                    windowLifetimeDisposables.AddRange(new IDisposable[]
                    {
                        hostModelDisposable, hostAnalyticsSubscription
                    });

                    trackedObservables.RegisterOnDataContextChanged(ThreadSummaryListView, () =>
                    {
                        this.ThreadSummaryListView.WithDataContextOf<ThreadSummaryListViewModel>(summaryModel =>
                        {
                            // Drops the subscription made for the previous summary view model
                            // before subscribing to the new one.
                            threadListDisposable?.Dispose();

                            // True once any section holds at least one item; for example, sections
                            // with 0 and 3 items give true, and the subscription then ends.
                            var summaryListDisposable = summaryModel.ToObservableChanges(nameof(ThreadSummaryListViewModel.Sections),
                                    y => y.Sections.Any(s => s.Items.Any()), false)
                                .TakeUntil(anyDisplayed => anyDisplayed)
                                .Subscribe(anyDisplayed => { _UpdateIfNotTrue(haveAnyPartialFolder, anyDisplayed); });

                            threadListDisposable = summaryListDisposable;
                        });
                    });

                    trackedObservables.RegisterOnDataContextChanged(PatientThreadView,
                        () =>
                        {
                            // Disposed before the null check, so clearing the DataContext stops
                            // tracking the old thread without starting a new one.
                            patientThreadDisposable?.Dispose();

                            if (PatientThreadView.DataContext == null)
                                return;

                            this.PatientThreadView.WithDataContextOf<PatientThreadViewModel>(threadModel =>
                            {
                                // A fresh timer per thread view model, so each thread's viewed
                                // event measures from when that model was assigned.
                                var loadTimer = new SystemStopWatch(Stopwatch.StartNew());
                                var partialDisplayedObservable = threadModel.ToObservableChanges(nameof(PatientThreadViewModel.Items), x => x.Items.Length > 0, true)
                                    .TakeUntil(displayed => displayed);
                                var completeDisplayedObservable = threadModel.ToObservableChanges(nameof(PatientThreadViewModel.AreItemsLoading), x => !x.AreItemsLoading, true)
                                    .TakeUntil(loaded => loaded);

                                // Updating observables for load completed event
                                var partialThreadDisposable = partialDisplayedObservable.Subscribe(displayed =>
                                        _UpdateIfNotTrue(haveAnyPartialThread, displayed));
                                var fullThreadDisposable = completeDisplayedObservable.Subscribe(loaded =>
                                {
                                    // A thread that finished loading also counts as partly shown.
                                    _UpdateIfNotTrue(haveAnyPartialThread, loaded);
                                    _UpdateIfNotTrue(haveAnyLoadedThread, loaded);
                                });

                                // Log when thread has been viewed (either partially or completely)
                                var threadObservabilityDisposable = WindowsInitialLoadHelper.CreateOpenedEventSubscription(
                                            Dispatcher,
                                            _tracker.TrackViewedPatient(loadTimer),
                                            partialDisplayedObservable,
                                            completeDisplayedObservable,
                                            null,
                                            "patient thread");

                                // Stored as patientThreadDisposable, which the next DataContext
                                // change or the unload handler disposes.
                                patientThreadDisposable = partialThreadDisposable
                                    .Combine(fullThreadDisposable, threadObservabilityDisposable);
                            });
                        });
                });

                // Log when window has been viewed (though either partially or completely)
                var windowObservabilityDisposable = WindowsInitialLoadHelper.CreateOpenedEventSubscription(
                    Dispatcher,
                    _tracker.TrackViewed(initialLoadTimer),
                    haveAnyPartialFolder.GetObservable(true).CombineLatest(haveAnyPartialThread.GetObservable(true), (folder, thread) => folder || thread),
                    haveAnyLoadedFolder.GetObservable(true).CombineLatest(haveAnyLoadedThread.GetObservable(true), (folder, thread) => folder && thread),
                    () =>
                    {
                        haveGeneratedLoadedEvent = true;
                    },
                    "patient thread");
                // Above, the window counts as partly shown when the folder or the thread has
                // content, and as loaded only when both have loaded. For example, a loaded folder
                // with a thread still loading gives partial true and loaded false.
                windowLifetimeDisposables.Add(windowObservabilityDisposable);

            });

            // Handle if window closed before all loaded
            trackedObservables.BindDisposeOnUnloaded(this, () =>
            {
                windowLifetimeDisposables.ForEach(d => d.Dispose());
                // The current child subscriptions live outside the list, so they are disposed here
                // as well.
                threadListDisposable?.Dispose();
                patientThreadDisposable?.Dispose();

                if (haveGeneratedLoadedEvent)
                    return;

                // Reached when unload comes before the loaded callback ran; the same viewed event
                // is completed with Cancelled set to "true".
                _tracker.TrackViewed(initialLoadTimer)
                    .Completed(AnalyticsProperties.Empty.AddProperty("Cancelled","true"));
            });
        }

        /// <summary>
        /// ORs the new value into the stored one, so a flag that became true stays true even if a
        /// later emission is false.
        /// </summary>
        private static void _UpdateIfNotTrue(LatestValueObservable<bool> obs, bool value) =>
            obs.UpdateFromExisting(x => x || value);

        #endregion
    }
}
