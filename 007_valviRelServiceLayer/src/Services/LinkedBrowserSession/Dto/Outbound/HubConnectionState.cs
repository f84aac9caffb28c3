/*
 * Outbound hub connection states, beginning with Uninitialised as the default.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum HubConnectionState
    {
        Uninitialised,
        Starting,
        Closed,
        Open
    }
}
