namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

/// <summary>
/// mediates between the outbox pattern and the service which closes the current ActiveWindow
/// </summary>
public class MutateCloseWindowHandler : IRequestHandler {
    private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.MutateCloseWindow;

    private readonly ISchedulerProvider _schedulerProvider;

    private readonly IComposeWindowCloseCommandService _closeCommandService;
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateCloseWindowHandler(
        Guid requestId,
        int workspaceId,
        ISchedulerProvider schedulerProvider,
        IComposeWindowCloseCommandService closeCommandService
    ) {
        _schedulerProvider = schedulerProvider;

        _closeCommandService = closeCommandService;

        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType,
            requestId,
            workspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages() =>
        ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _CloseWindow);

    private NativeToWebMessage _CloseWindow() {
        _closeCommandService.Trigger();
        return _nativeToWebMessageFactory.CreateSuccessMessage();
    }

    public WebToNativeMessageType MessageType { get => WebToNativeMessageType.MutateCloseWindow; }
}
