/*
 * Turns a heartbeat stream into ticks that fire only when the hub connection did not stay Open
 * between heartbeats. Heartbeats are numbered from 0 and each connection state emission gets a
 * fresh Guid. Scan then compares both against what it recorded at the last heartbeat that produced
 * a tick.
 */
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.HubClients
{
    public static class IHubClientExtensions
    {
        public static IObservable<Unit> TickOnHeartbeatIfHubNotRemainedOpen(this IHubClient hubClient, IObservable<Unit> obsHeartbeat)
        {
            var obsHeartBeat = obsHeartbeat
                .StartWith(Unit.Instance)
                .Select((_, nx) => nx);

            var obsHubConn = hubClient.GetObservableConnectionState(true)
                .Select(state => (state, Guid.NewGuid()));

            // Seed index -1 always differs from heartbeat 0, so the first combined value passes
            // and Skip(1) drops it. If the state is Open at heartbeat 0 and nothing changes, no
            // heartbeat ticks. A Reconnecting then Open before heartbeat 2 makes heartbeat 2 tick
            // through the new Guid. A state left at Disconnected ticks on every heartbeat.
            return obsHeartBeat
                .CombineLatest(
                    obsHubConn,
                    (heartBeatId, conn) => (heartBeatId, conn))
                .Scan((-1, (HubConnectionState.Uninitialised, Guid.NewGuid()), true), (agg, change) =>
                {
                    if (agg.Item1 != change.Item1 && // `TickOnHeartbeat` has ticked
                        // (did a reconnect happen OR was the connection state not Open)
                        (agg.Item2.Item2 != change.Item2.Item2 || agg.Item2.Item1 != HubConnectionState.Open))
                    {
                        return (change.Item1, change.Item2, true);
                    }
                    else
                    {
                        // Keeping the recorded connection here means a state change between
                        // heartbeats is still caught at the next heartbeat.
                        return (change.Item1, agg.Item2, false);
                    }
                })
                .Where(x => x.Item3)
                .Skip(1)
                .Select(_ => Unit.Instance);
        }
    }
}
