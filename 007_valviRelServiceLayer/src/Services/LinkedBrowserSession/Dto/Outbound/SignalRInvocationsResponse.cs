/*
 * Outbound payload that forwards a SignalR invocation to the web side as a method name and its
 * argument.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class SignalRInvocationsResponse(string methodName, object parameter)
{
    public string MethodName { get; } = methodName;

    public object Parameter { get; } = parameter;
}
