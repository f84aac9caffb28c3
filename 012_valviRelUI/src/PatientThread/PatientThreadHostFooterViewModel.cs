/*
 * Shows the patient-thread footer state: the current user and location context, a hub connection
 * status, and a system-loading flag, all fed by observables from the patient-thread service. Each
 * context update is turned into a new ThreadContextViewModel on the dispatcher. Every connection
 * status is timestamped and added to a growing history, which decides whether a status is shown.
 * On dispose, both subscriptions stop, and a summary log is written from the last history snapshot
 * if the connection was ever not open.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Chain.GP.ChainContextView;
using valviRel.UI.Chain.Shared;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Hyperlink.Launchers;
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    public class PatientThreadHostFooterViewModel : ViewModelBase, IPatientThreadHostFooterViewModel, IDisposable
    {
        private readonly IChainWebAppService _chainWebAppService;
        private readonly Action<MachineDetails> _fnLaunchEditMachineDetails;
        private readonly IDisposable _disposable;

        private bool _showSystemLoading;
        
        public PatientThreadHostFooterViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IPatientThreadService patientThreadService,
            IChainWebAppService chainWebAppService,
            Action<MachineDetails> fnLaunchEditMachineDetails,
            bool showConnectionStatus
        )
        {
            _chainWebAppService = chainWebAppService;
            _fnLaunchEditMachineDetails = fnLaunchEditMachineDetails;
                     
            var subContext = patientThreadService.GetObservableContext()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(context => Context = _BuildContextViewModel(context));
            
            // Captured by the subscription and read in the dispose action, so the log sees the
            // last history the dispatcher applied.
            var snapLatestState = ImmutableList<(PatientThreadHubConnectionStatus, DateTime)>.Empty;
            // Scan keeps the whole timestamped history rather than only the latest status, because
            // both the visibility rule and the summary log need every transition.
            var subConnection = patientThreadService.GetObservablePatientThreadHubConnectionStatus()
                    .Scan(ImmutableList<(PatientThreadHubConnectionStatus, DateTime)>.Empty,
                        (agg, x) => agg.Add((x, DateTime.Now)))
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Subscribe(lst =>
                        {    
                            snapLatestState = lst;
                            var connectionStatus = lst.Last().Item1;
                            // A status is shown only after at least two separate Closed runs, once
                            // repeats are collapsed; e.g. Open, Closed, Closed, Open shows
                            // nothing, while Open, Closed, Open, Closed shows the latest state.
                            ConnectionStatus = showConnectionStatus && lst
                                .Select(x => x.Item1.ConnectionState)
                                .DistinctUntilChanged((a, b) => a.Equals(b))
                                .Count(x => x == HubConnectionState.Closed) >= 2
                                ? TextBrush.Create(connectionStatus.ConnectionState)
                                : TextBrush.CreateEmpty();
                            
                            ShowSystemLoading = connectionStatus.IsSystemLoading;
                        }
                    );

            // The subscriptions are disposed before logging, so the snapshot no longer changes
            // while the summary is built.
            _disposable = Disposable.Create(() =>
            {
                subContext.Dispose();
                subConnection.Dispose();
                _RaiseConnectionSummaryLog(snapLatestState, showConnectionStatus ? "PatientThread" : "SMSOnly");
            });
        }

        public void Dispose() => _disposable.Dispose();

        private ThreadContextViewModel _context = ThreadContextViewModel.Empty;
        public ThreadContextViewModel Context
        {
            get => _context;
            private set => SetProperty(ref _context, value);
        }

        private TextBrush _connectionStatus = TextBrush.CreateEmpty();
        public TextBrush ConnectionStatus
        {
            get => _connectionStatus;
            private set => SetProperty(ref _connectionStatus, value);
        }

        public bool ShowSystemLoading
        {
            get => _showSystemLoading;
            // IsSystemLoaded is derived from this field, so its change is raised here too,
            // otherwise bindings to it would go stale.
            private set => SetPropertyWithAction(ref _showSystemLoading, value, 
                _ => OnPropertyChangedExplicit(nameof(IsSystemLoaded)));
        }
        
        public bool IsSystemLoaded => !_showSystemLoading;

        private ThreadContextViewModel _BuildContextViewModel(PatientThreadContext? context)
        {
            var name = context?.CurrentUser?.Name;
            // Loading stays true while there is no context or the location has no display text.
            var loading = context?.Location?.ToDisplay() == null;
            
            void FnOpenManageUser()
            {
                _chainWebAppService.OpenManageUser();
            }
            
            // The local function captures this context, so an edit launched later uses the
            // location from this build, not a newer one.
            void FnLaunchEditMachineDetails()
            {
                _fnLaunchEditMachineDetails(new MachineDetails(context?.Location?.ComputerLocation,
                    context?.Location?.TelephoneExtension));
            }

            return new ThreadContextViewModel(
                name,
                FnOpenManageUser,
                loading,
                FnLaunchEditMachineDetails
            );
        }

        private static void _RaiseConnectionSummaryLog(
            ImmutableList<(PatientThreadHubConnectionStatus, DateTime)>? snap,
            string context
        )
        {
            // An empty history also returns here, because All is true on an empty list; this
            // guarantees snap[0] exists below.
            if (snap == null || snap.All(x => x.Item1.ConnectionState == HubConnectionState.Open))
            {
                return;
            }

            var endWindowTime = DateTime.Now;

            // Measured from the first status received, not from construction.
            var windowOpenTime = endWindowTime - snap[0].Item2;
            // End times for each state are the next state's start time, with the dispose time
            // closing the last one.
            var stateTimeSpans = snap.Skip(1)
                .Select(x => x.Item2)
                .ConcatItems(endWindowTime);
            
            var con = snap
                .Zip(stateTimeSpans, (startState, endTime) =>
                    (startState.Item1.ConnectionState, endTime - startState.Item2)
                ).ToImmutableArray();

            // Example: Open at 0 s, Closed at 30 s, Open at 40 s, disposed at 60 s gives spans of
            // 30, 10 and 20 s, a 60 s window and 50 s connected.
            var durationConnected =
                TimeSpan.FromTicks(con.Where(x => x.Item1 == HubConnectionState.Open).Sum(x => x.Item2.Ticks));
            var states = con.ToArray(x => $"{x.Item1}: {x.Item2.TotalSeconds} (s)");
            
            Serilog.Log.Information(
                $"PatientThreadHostFooter {context} Connection Drops: " +
                "Window Open for {windowOpen} seconds. " +
                "Hub Connection Open for {totalOpenTime} seconds. " +
                "States {states}",
                windowOpenTime.TotalSeconds,
                durationConnected.TotalSeconds,
                states
            );
        }
    }
}
