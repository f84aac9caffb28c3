/*
 * Holds the current hub connection and its client-generated id as one mutable pair that Update
 * replaces together. Empty returns a fresh instance on each access.
 */
using System;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class HubClient
    {
        private class HubConnectionData
        {
            public static HubConnectionData Empty => new HubConnectionData();

            private HubConnectionData()
            {
            }

            public IHubConnection Hub { get; private set; }

            public Guid? ConnectionId { get; private set; }

            public void Update(IHubConnection hub, Guid? connectionId)
            {
                Hub = hub;
                ConnectionId = connectionId;
            }
        }
    }
}
