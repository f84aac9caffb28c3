/*
 * Logs out when the web page asks. It logs the request's reason and status code, triggers logout
 * and restart, and replies with success. If anything throws, it replies with a RequestFailed error
 * instead. Scheduling uses the ThreadPool from IDesktopSchedulerProvider.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

public class MutateLogoutRequestHandler : IRequestHandler
{
    private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.MutateLogoutRequest;
    private readonly IDesktopSchedulerProvider _schedulerProvider;
    private readonly ILogoutAndRestartProvider _logoutAndRestartProvider;
    private readonly MutateLogoutRequest _request;
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateLogoutRequestHandler(Guid requestId, int workspaceId, IDesktopSchedulerProvider schedulerProvider,
        ILogoutAndRestartProvider logoutAndRestartProvider, MutateLogoutRequest request)
    {
        _schedulerProvider = schedulerProvider;
        _logoutAndRestartProvider = logoutAndRestartProvider;
        _request = request;
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateLogoutRequest;

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        return ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _PerformLogout);
    }

    private NativeToWebMessage _PerformLogout()
    {
        try
        {
            // The null-conditional access means a null request logs empty values instead of
            // throwing. Reason and status code are only logged and change nothing else.
            Log.Information("WebView requested logout with reason: {Reason}, status code: {StatusCode}",
                _request?.Reason,
                _request?.StatusCode);

            _logoutAndRestartProvider.Trigger();

            // This line is reached only after Trigger returns without throwing.
            Log.Information("Logout completed successfully");
            return _nativeToWebMessageFactory.CreateSuccessMessage();
        }
        catch (Exception e)
        {
            // The exception is logged and turned into an error reply, so it does not leave the
            // handler.
            Log.Error(e, "Error occurred during logout");
            return _nativeToWebMessageFactory.CreateErrorMessage(ErrorType.RequestFailed,
                "Failed to perform logout");
        }
    }
}
