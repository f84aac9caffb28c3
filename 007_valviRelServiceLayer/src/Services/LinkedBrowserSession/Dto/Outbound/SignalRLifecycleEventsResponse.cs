/*
 * Outbound payload reporting the current SignalR hub connection state.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class SignalRLifecycleEventsResponse
{
    public HubConnectionState State { get; set; }
}
