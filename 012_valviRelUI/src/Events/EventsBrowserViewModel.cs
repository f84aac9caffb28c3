/*
 * Collects analytics events and Serilog log events into one list that a desktop window can filter,
 * pause and clear. The constructor registers an analytics listener and replaces the global
 * `Log.Logger` with a logger that writes to three places: the previous logger, an in-memory sink
 * and a rolling file. Both sources push event factories into one subject that is observed on the
 * dispatcher. There each model is appended to `_allEvents` and, unless paused or filtered out, to
 * `Events`. The filters, level checkboxes and the pause toggle rebuild `Events` from `_allEvents`
 * through `_SetStateFromCurrentFilters`, which also persists preferences. `Dispose` undoes the
 * registration and the logger swap.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using valviRel.Desktop.Chain.ViewModel;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using valviRel.Shared.Constants;
using System.Windows.Input;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Extensions;

namespace valviRel.UI.Events
{
    public class EventsBrowserViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Shared by the rolling-file name format and the file search in `_OpenLatestLogFile`, so a
        /// change to either constant affects both.
        /// </summary>
        private const string _logFilePrefix = "AnalyticsLogs";
        private const string _logFileExtension = "txt";

        /// <summary>
        /// One checkbox per Serilog level plus one for analytics. Setting `Enabled` goes through
        /// `SetPropertyWithAction` with the callback, while `UpdateNoAction` changes state without
        /// invoking it.
        /// </summary>
        public class LevelCheckBox : ViewModelBase
        {
            private bool _enabled;
            private readonly Action<bool> _onChange;

            public LevelCheckBox(string display, bool enabled, Action<bool> onChange)
            {
                Display = display;
                _enabled = enabled;
                _onChange = onChange;
            }

            public string Display { get; }
            public bool Enabled
            {
                get => _enabled;
                set => SetPropertyWithAction(ref _enabled, value, _onChange);
            }

            /// <summary>
            /// Writes the field directly and raises the change notification, so the UI updates
            /// while `_onChange` is skipped; this avoids re-entering `_OnLevelChange` when boxes
            /// are synced or restored.
            /// </summary>
            public void UpdateNoAction(bool isEnabled)
            {
                _enabled = isEnabled;
                OnPropertyChangedExplicit(nameof(Enabled));
            }
        }

        public ObservableCollection<EventViewModel> Events { get; } = new ObservableCollection<EventViewModel>();

        public EventsBrowserViewModel(IServiceProvider serviceProvider)
        {
            var desktopSchedulerProvider = serviceProvider.DesktopSchedulerProvider;
            var systemCalls = serviceProvider.SystemCalls;
            _localPersistence = serviceProvider.LocalPersistence;
            _settingsService = serviceProvider.SettingsService;

            _fnShouldOpenOnLaunch = (b) => _localPersistence.SetOpenEventsBrowserWindowOnToolOpen(b);
            // A missing stored value is treated as not opening on launch.
            _shouldOpenOnLaunch = _localPersistence.GetOpenEventsBrowserWindowOnToolOpen() ?? false;

            var levels = EnumExtensions.GetValues<LogEventLevel>();

            // Keys are `(level, false)` for each Serilog level and `(null, true)` for analytics.
            // By default Information and higher are checked, so Warning maps to `(Warning, false)`
            // and starts enabled, while Verbose and Debug start unchecked.
            _mapLevelChecks = levels
                .ToImmutableDictionaryOnKey(
                    l => (l.AsNullable(), false), 
                    l =>
                    {
                        var isEnabled = l >= LogEventLevel.Information;

                        return new LevelCheckBox(l.ToString(), isEnabled, x => _OnLevelChange(l, x));
                    })
                .Add((null, true), new LevelCheckBox("Analytics", true, x => _OnLevelChange(null, x)));

            Levels = _mapLevelChecks.OrderBySafe(x => x.Key).Select(x => x.Value).ToImmutableArray();

            // The subject carries factories rather than models, so each `EventViewModel` is built
            // when the subscriber invokes it on the dispatcher.
            var eventSubject = DisposeSafe.CreateSubject<Func<EventViewModel>>();

            // Only the currently visible events are removed from `_allEvents`. Events hidden by
            // filters or levels, or received while paused, stay and can reappear when the filters
            // change.
            ClearCommand = new RelayCommand(() =>
            {
                var visible = Events.ToImmutableHashSet();

                _allEvents = _allEvents.FilterToImmutableArray(x => visible.Contains(x) == false);

                Events.Clear();
            });

            OpenLogFileCommand = new RelayCommand(
                () => _OpenLatestLogFile(systemCalls));

            var listener = new EventListener(
                (eventName, properties, metrics) =>
                    _SafeOnEvent(() => EventViewModel.CreateFromAnalytics(eventName, properties, metrics, _showDetails)));

            DesktopAnalytics.Register(listener);

            // Produces `AnalyticsLogs{Date}.txt`; the rolling-file sink fills `{Date}`, keeps two
            // files and flushes every half second.
            var format = $"{_logFilePrefix}{{Date}}.{_logFileExtension}";

            var relativePath = systemCalls.GetFullPathRelativeToExecuting(format);

            // Kept so that its output continues through the new logger and so that dispose can put
            // it back.
            var existingLogger = Log.Logger;

            // The minimum is Verbose so every event reaches the model sink; the checkboxes only
            // filter what is displayed.
            var levelSwitch = new LoggingLevelSwitch(LogEventLevel.Verbose);

            var trackedLogger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .WriteTo.Sink((ILogEventSink)existingLogger, LogEventLevel.Verbose)
                .WriteTo.Sink(new ModelSink(log => _SafeOnEvent(() => EventViewModel.CreateFromLog(log, _showDetails))), LogEventLevel.Verbose)
                .WriteTo.RollingFile(
                    relativePath,
                    LogEventLevel.Verbose,
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}{NewLine}[{Level}]{NewLine}{Message}{NewLine}{Exception}",
                    retainedFileCountLimit: 2,
                    flushToDiskInterval: TimeSpan.FromSeconds(0.5))
                .CreateLogger();

            // From here every `Log` call in the process passes through this logger.
            Log.Logger = trackedLogger;

            // Marshals onto the dispatcher because `Events` is bound to the UI. Every event is
            // stored in `_allEvents`, even while paused, but it is only shown when not paused and
            // it passes the level and text filters.
            var eventAddedDisposable = eventSubject
                .SafeObservable()
                .ObserveOn(desktopSchedulerProvider.Dispatcher)
                .Subscribe(func =>
                {
                    var model = func.Invoke();

                    _allEvents = _allEvents.Add(model);

                    if (_isPaused == false && _ShouldShowEvent(model))
                    {
                        Events.Add(model);
                    }
                });

            // Setting the filter properties runs their actions, which rebuild `Events` and save
            // preferences again.
            var info = _localPersistence.GetEventsBrowserPreferences();

            if (info != null)
            {
                IncludeFilters = info.IncludeFilters;
                ExcludeFilters = info.ExcludeFilters;

                if (info.IncludedLevels != null)
                {
                    foreach (var entry in _mapLevelChecks)
                    {
                        // Levels are matched with the same `ToString` of the nullable key that
                        // `_SavePreferences` uses to write them.
                        var isEnabled = info.IncludedLevels.Contains(entry.Key.Item1.ToString());

                        entry.Value.UpdateNoAction(isEnabled);
                        // Invoked per entry so the list is re-filtered, and a Verbose or Debug
                        // entry also updates the verbose-logs feature.
                        _OnLevelChange(entry.Key.Item1, isEnabled);
                    }
                }
            }

            _dispose = Disposable.Create(() =>
            {
                DesktopAnalytics.Deregister(listener);

                // The previous logger is restored only if ours is still installed; otherwise the
                // global logger is left unchanged and an error is logged.
                if (ReferenceEquals(trackedLogger, Log.Logger))
                {
                    Log.Logger = existingLogger;
                }
                else
                {
                    // Something else replaced our logger, we don't really know what to do with this.
                    Log.Error("Events Browser: Logger has changed since view model creation. Insert mystery handling here!");
                }

                eventSubject.Dispose();
                eventAddedDisposable.Dispose();
            });

            // Logging and analytics can call in from different threads; the lock serializes
            // `OnNext` on the subject.
            void _SafeOnEvent(Func<EventViewModel> func)
            {
                lock (eventSubject)
                {
                    eventSubject.SafeOnNext(func);
                }
            }
        }

        private readonly ILocalPersistence _localPersistence;
        private readonly ImmutableDictionary<(LogEventLevel?, bool), LevelCheckBox> _mapLevelChecks;
        /// <summary>
        /// Holds every received event, including hidden ones; only `ClearCommand` removes entries.
        /// </summary>
        private ImmutableArray<EventViewModel> _allEvents = ImmutableArray<EventViewModel>.Empty;
        private string _includeFilters = "";
        /// <summary>
        /// Lower-cased, non-blank lines of `_includeFilters`, cached so filtering doesn't re-split
        /// for each event.
        /// </summary>
        private ImmutableArray<string> _splitIncludeFilters = ImmutableArray<string>.Empty;
        private string _excludeFilters = "";
        private ImmutableArray<string> _splitExcludeFilters = ImmutableArray<string>.Empty;
        private readonly ISettingsService _settingsService;
        private readonly Action<bool> _fnShouldOpenOnLaunch;
        private bool _isPaused;
        private bool _showDetails;

        public string IncludeFilters
        {
            get => _includeFilters;
            set => SetPropertyWithAction(ref _includeFilters, value, f =>
            {
                _splitIncludeFilters = _SplitFilter(f);

                _SetStateFromCurrentFilters();
            });
        }

        public string ExcludeFilters
        {
            get => _excludeFilters;
            set => SetPropertyWithAction(ref _excludeFilters, value, f =>
            {
                _splitExcludeFilters = _SplitFilter(f);

                _SetStateFromCurrentFilters();
            });
        }

        public ImmutableArray<LevelCheckBox> Levels { get; }
        public ICommand ClearCommand { get; }
        bool _shouldOpenOnLaunch;

        public bool IsPaused
        {
            get => _isPaused;
            // Resuming rebuilds `Events` from `_allEvents`, so events that arrived while paused
            // appear; pausing leaves the current list as it is.
            set => SetPropertyWithAction(
                ref _isPaused,
                value,
                isPaused =>
                {
                    if (isPaused == false)
                    {
                        _SetStateFromCurrentFilters();
                    }
                });
        }

        private readonly IDisposable _dispose;

        /// <summary>
        /// Each non-blank line becomes one lower-cased entry, so "Foo", blank, "Bar" gives `foo`
        /// and `bar`; null is treated as empty.
        /// </summary>
        private static ImmutableArray<string> _SplitFilter(string f) =>
            (f ?? string.Empty).SplitOnNewline().WhereNot(x => x.IsNullEmptyOrWhiteSpace()).ToImmutableArray(x => x.ToLower());

        public void Dispose() => _dispose.Dispose();

        private void _OnLevelChange(LogEventLevel? eventLevel, bool isEnabled)
        {
            // Verbose and Debug act as one switch: toggling either updates both boxes without
            // recursion and flips the detailed logging (EnableVerboseLogs) feature.
            if (eventLevel == LogEventLevel.Verbose || eventLevel == LogEventLevel.Debug)
            {
                _mapLevelChecks[(LogEventLevel.Verbose, false)].UpdateNoAction(isEnabled);
                _mapLevelChecks[(LogEventLevel.Debug, false)].UpdateNoAction(isEnabled);
                _settingsService.UpdateFeatureEnabled(FeatureName.EnableVerboseLogs, isEnabled);
            }

            // Enabling must pull matching events back from `_allEvents`, while disabling only
            // needs to remove entries that are now hidden from `Events`.
            if (isEnabled)
            {
                _SetStateFromCurrentFilters();
            }
            else
            {
                // The list is copied first so that `Events` isn't modified while it is being
                // enumerated.
                Events
                    .FilterToImmutableList(x => _IsLevelEnabled(x) == false)
                    .ForEach(x => Events.Remove(x));
            }

            _SavePreferences();
        }

        public bool ShowDetails
        {
            get => _showDetails;
            set => SetPropertyWithAction(ref _showDetails, value, showDetails =>
            {
                // Applied to all stored events, including hidden ones, so they match when shown
                // later; new events read `_showDetails` when they are created.
                _allEvents.ForEach(x => x.SetShowDetails(showDetails));
            });
        }

        public ICommand OpenLogFileCommand { get; }

        public bool ShouldOpenOnLaunch
        {
            get => _shouldOpenOnLaunch;
            set => SetPropertyWithAction(ref _shouldOpenOnLaunch, value, _fnShouldOpenOnLaunch);
        }

        private void _SetStateFromCurrentFilters()
        {
            var filtered = _allEvents.FilterToImmutableList(_ShouldShowEvent);
            Events.SetState(filtered);
            _SavePreferences();
        }

        private void _SavePreferences()
        {
            var curInfo = new EventsBrowserPreferences(
                IncludeFilters,
                ExcludeFilters,
                _mapLevelChecks
                    .Where(x => x.Value.Enabled)
                    .Select(x => x.Key.Item1.ToString())
                    .ToArray());

            _localPersistence.SetEventsBrowserPreferences(curInfo);
        }

        private bool _ShouldShowEvent(EventViewModel model) => _IsLevelEnabled(model) && _PassesFilters(model);

        /// <summary>
        /// The include lines combine as AND: with include "net" and "error", an event must match
        /// both. Any single matching exclude line hides the event, and an empty include list passes
        /// everything.
        /// </summary>
        private bool _PassesFilters(EventViewModel model) =>
            (_splitIncludeFilters.IsEmpty || _splitIncludeFilters.All(model.MatchesFilter))
            && _splitExcludeFilters.None(model.MatchesFilter);

        /// <summary>
        /// An event whose `LevelKey` has no checkbox is hidden.
        /// </summary>
        private bool _IsLevelEnabled(EventViewModel model) =>
            _mapLevelChecks.TryGet(model.LevelKey)?.Enabled ?? false;

        private static void _OpenLatestLogFile(ISystemCalls systemCalls)
        {
            var dir = systemCalls.ExecutingAssemblyDirectory;

            // Picks the newest matching file by last write time, treating an unknown time as
            // `DateTime.MinValue`, with ties broken by path.
            var analyticsLog = systemCalls.DirectoryGetFilesShallow(dir)
                .Where(x =>
                {
                    var name = systemCalls.FileGetNameFromPath(x);

                    return name != null 
                           && name.StartsWith(_logFilePrefix)
                           && name.EndsWith(_logFileExtension);
                })
                .OrderByDescendingSafe(x => systemCalls.GetFileLastWriteTime(x) ?? DateTime.MinValue)
                .ThenBySafe(x => x)
                .FirstOrDefault();

            // If no log file is found, the command does nothing.
            if (analyticsLog != null)
            {
                systemCalls.StartProcessSafe("Open Log File", analyticsLog, null);
            }
        }

        private class EventListener : IAnalyticsListener
        {
            private readonly Action<string,ImmutableDictionary<string,string>,ImmutableDictionary<string,double>> _onEvent;

            public EventListener(Action<string, ImmutableDictionary<string, string>, ImmutableDictionary<string, double>> onEvent)
            {
                _onEvent = onEvent;
            }

            public void TrackEvent(string eventName, AnalyticsProperties properties)
            {
                // When `properties` is null, both dictionaries passed to the callback are null.
                _onEvent(
                    eventName,
                    properties?.GetPropertiesAsStrings()?.ToImmutableDictionary(),
                    properties?.GetMetrics()?.ToImmutableDictionary());
            }
        }

        private class ModelSink : ILogEventSink
        {
            private readonly Action<LogEvent> _onLog;

            public ModelSink(Action<LogEvent> onLog)
            {
                _onLog = onLog;
            }

            /// <summary>
            /// Runs on whichever thread logged the event; the callback hands off to `_SafeOnEvent`.
            /// </summary>
            public void Emit(LogEvent logEvent)
            {
                _onLog(logEvent);
            }
        }
    }
}
