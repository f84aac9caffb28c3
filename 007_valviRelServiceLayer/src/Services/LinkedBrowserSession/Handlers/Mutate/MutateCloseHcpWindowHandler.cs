/*
 * Closes the HCP compose window when the web page asks. It triggers the close command service on
 * the thread-pool scheduler and replies with success.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

public class MutateCloseHcpWindowHandler : IRequestHandler
{
    private const WebToNativeMessageType _webToNativeMessageType =
        WebToNativeMessageType.MutateCloseHcpWindow;

    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IHcpComposeWindowCloseCommandService _closeCommandService;
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateCloseHcpWindowHandler(Guid requestId, int workspaceId,
        ISchedulerProvider schedulerProvider, IHcpComposeWindowCloseCommandService closeCommandService)
    {
        _schedulerProvider = schedulerProvider;
        _closeCommandService = closeCommandService;
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        // _CloseWindow is the producer of the single reply and runs on the thread pool.
        return ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _CloseWindow);
    }

    private NativeToWebMessage _CloseWindow()
    {
        // Trigger returns nothing, so there is no outcome to check and the reply is always
        // success. An exception would leave the method uncaught.
        _closeCommandService.Trigger();

        return _nativeToWebMessageFactory.CreateSuccessMessage();
    }

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateCloseHcpWindow;
}
