/*
 * Inbound payload naming a SignalR method to invoke and the single argument to pass to it.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class MutateSignalRClientInvokeRequest(string methodName, object parameter)
{
    public string MethodName { get; } = methodName;

    public object Parameter { get; } = parameter;
}
