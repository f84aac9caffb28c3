/*
 * Passes the web page's ExternalEmailRequest to IOpenSolvelinWindowProvider.Update on the
 * thread-pool scheduler and replies with success. The request is forwarded without any validation
 * in this class.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

/// <summary>
/// Handles a request from the web page to open the Solvelin window with the given email request.
/// </summary>
public class MutateOpenSolvelinWindowHandler : IRequestHandler
{
    private const WebToNativeMessageType _webToNativeMessageType =
        WebToNativeMessageType.MutateOpenSolvelinWindow;

    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IOpenSolvelinWindowProvider _openSolvelinWindowProvider;
    private readonly ExternalEmailRequest _request;
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateOpenSolvelinWindowHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider,
        IOpenSolvelinWindowProvider openSolvelinWindowProvider, ExternalEmailRequest request)
    {
        _schedulerProvider = schedulerProvider;
        _openSolvelinWindowProvider = openSolvelinWindowProvider;
        _request = request;
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        return ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _PerformOpenSolvelinWindow);
    }

    /// <summary>
    /// Returning the same constant the factory uses keeps the routing type and the reply type from
    /// drifting apart.
    /// </summary>
    public WebToNativeMessageType MessageType => _webToNativeMessageType;

    private NativeToWebMessage _PerformOpenSolvelinWindow()
    {
        // The request is handed over unchanged. The reply is success whenever Update returns, and
        // an exception from Update is not caught here.
        _openSolvelinWindowProvider.Update(_request);
        return _nativeToWebMessageFactory.CreateSuccessMessage();
    }
}
