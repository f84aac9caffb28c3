/*
 * Keeps a short history of connection state changes and writes one summary log entry on disposal.
 * Register timestamps each state through ISystemCalls and trims the queue to the newest 21
 * entries. Dispose drains the queue and turns consecutive entries into durations. It totals the
 * time spent Starting, Open and Closed, and logs at Warning if any kept interval was Closed,
 * otherwise at Information.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class HubClient
    {
        private class ConnectionTracker : IDisposable
        {
            private readonly ISystemCalls _systemCalls;

            private const int _logStateCountLimit = 20;
            /// <summary>
            /// One more entry than the log lists, so the 21st entry supplies the end time of the
            /// 20th listed interval.
            /// </summary>
            private const int _queueLimit = _logStateCountLimit + 1;

            private readonly System.Collections.Concurrent.ConcurrentQueue<(DateTime, HubConnectionState, string)> _queue =
                new System.Collections.Concurrent.ConcurrentQueue<(DateTime, HubConnectionState, string state)>();

            public ConnectionTracker(ISystemCalls systemCalls)
            {
                _systemCalls = systemCalls;
            }

            public void Register(HubConnectionState state, string closeContext)
            {
                // keep queue small: need queue size to identify last transition date - last item is null state if > queue size
                while (_queue.Count >= _queueLimit)
                {
                    _queue.TryDequeue(out _);
                }

                _queue.Enqueue((_systemCalls.DateTimeNow, state, closeContext));
            }

            public void Dispose()
            {
                // Draining empties the queue, so a second Dispose finds nothing and returns
                // without logging.
                var snap = _queue.DequeueAll();
                if (snap.IsEmpty)
                {
                    return;
                }

                var endDateTime = _systemCalls.DateTimeNow;
                var earliestState = snap[0];
                // Elapsed time from the oldest kept entry to now; entries already evicted by
                // Register are not covered.
                var latestThenFromLoss = endDateTime - earliestState.Item1;

                var stateEndDates = snap
                    .Skip(1)
                    .Select(x => x.Item1)
                    .ConcatItems(endDateTime);

                // Each entry lasts until the next entry's time, and the last one lasts until now.
                // For example, Starting at 0s, Open at 2s and Closed at 62s, disposed at 70s, give
                // Starting 2s, Open 60s, Closed 8s and a total of 70s.
                var intervals = snap
                    .Zip(stateEndDates, (startState, endTime) => (startState.Item2, startState.Item3, endTime - startState.Item1))
                    .ToImmutableArray();

                // Sums every kept interval of the given state, not only the most recent one.
                var lastEpoch = FuncCreator<HubConnectionState>.Build(state =>
                    TimeSpan.FromTicks(intervals.Where(x => x.Item1 == state).Sum(x => x.Item3.Ticks)));
                var fromStarting = lastEpoch(HubConnectionState.Starting);
                var toOpen = lastEpoch(HubConnectionState.Open);
                var toLoss = lastEpoch(HubConnectionState.Closed);

                var stateList = intervals
                    .Take(_logStateCountLimit)
                    .ToArray(x =>
                    {
                        var closeContext = !x.Item2.IsNullOrEmpty() ? $": {x.Item2}" : "";
                        return $"{x.Item1}: {x.Item3.TotalSeconds:F2} (s){closeContext}";
                    });

                Log.Write(
                    intervals.Any(x => x.Item1 == HubConnectionState.Closed)
                        ? Serilog.Events.LogEventLevel.Warning
                        : Serilog.Events.LogEventLevel.Information,
                    "SignalR connection summary: {totalSecs} : {startingSecs} : {openSecs} : {closedSecs} : {states}",
                    latestThenFromLoss.TotalSeconds,
                    fromStarting.TotalSeconds,
                    toOpen.TotalSeconds,
                    toLoss.TotalSeconds,
                    stateList
                );
            }
        }
    }
}
