/*
 * Outbound connection status, where the default value is Connected.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum ConnectionType
    {
        Connected,
        Disconnected
    }
}
