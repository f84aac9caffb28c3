/*
 * Pairs the hub connection state with a flag saying whether the system is loading; both are fixed
 * at construction.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadHubConnectionStatus
    {
        public PatientThreadHubConnectionStatus(HubConnectionState connectionState, bool isSystemLoading)
        {
            ConnectionState = connectionState;
            IsSystemLoading = isSystemLoading;
        }

        public HubConnectionState ConnectionState { get; }
        public bool IsSystemLoading { get; }
    }
}
