/*
 * Immutable snapshot of the hub connection state published to observers. It pairs the state with
 * the connection id it refers to, whether an immediate reconnect is allowed, and when the snapshot
 * was created.
 */
using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class HubClient
    {
        private class ConnectionStateId
        {
            public ConnectionStateId(
                HubConnectionState state,
                Guid? connectionId,
                bool allowImmediateReconnect,
                DateTime createdAt)
            {
                State = state;
                ConnectionId = connectionId;
                AllowImmediateReconnect = allowImmediateReconnect;
                CreatedAt = createdAt;
            }

            public HubConnectionState State { get; }

            public Guid? ConnectionId { get; }

            public bool AllowImmediateReconnect { get; }

            public DateTime CreatedAt { get; }

            /// <summary>
            /// Compares every field except CreatedAt, so a repeated state with a later timestamp
            /// counts as the same. A null argument is never the same.
            /// </summary>
            public bool IsSameState(ConnectionStateId state) => state != null &&
                                                                state.State == State &&
                                                                state.ConnectionId == ConnectionId &&
                                                                state.AllowImmediateReconnect == AllowImmediateReconnect;
        }
    }
}
