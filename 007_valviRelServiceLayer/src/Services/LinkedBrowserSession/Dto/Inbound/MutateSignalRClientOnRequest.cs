/*
 * Inbound payload naming the SignalR method to register a handler for.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class MutateSignalRClientOnRequest(string methodName)
{
    public string MethodName { get; } = methodName;
}
