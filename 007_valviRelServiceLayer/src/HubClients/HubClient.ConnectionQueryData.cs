/*
 * Describes the outcome of one hub start attempt and the query values sent when building a
 * connection. Initial marks a first connect with no organisation. Reconnect carries an
 * organisation id, which may itself be null.
 */
namespace valviRel.ServiceLayer.HubClients
{
    public partial class HubClient
    {
        private enum RunHubResult { None, FailedUnSynced, FailedHubStart, Success } 
        
        private class ConnectionQueryData
        {
            public static ConnectionQueryData Reconnect(int? organisationId) => 
                new ConnectionQueryData(true, organisationId);
            public static ConnectionQueryData Initial { get; } = 
                new ConnectionQueryData(false, null);
            
            private ConnectionQueryData(bool isReconnect, int? organisationId)
            {
                IsReconnect = isReconnect;
                OrganisationId = organisationId;
            }

            public bool IsReconnect { get; }
            public int? OrganisationId { get; }
        }
    }
}
