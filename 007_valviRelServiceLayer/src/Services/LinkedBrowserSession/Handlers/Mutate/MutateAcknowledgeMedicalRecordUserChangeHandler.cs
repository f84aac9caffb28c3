/*
 * Handles the web page's acknowledgement that the medical record user has changed. It records that
 * the user saw the login change, triggers logout and restart only when the request asks for it,
 * and replies with a success message. The work runs through ObservableHelpers.CreateSingle on the
 * thread-pool scheduler from ISchedulerProvider.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

public class MutateAcknowledgeMedicalRecordUserChangeHandler : IRequestHandler
{
    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IPrincipalSystemSyncService _principalSystemSyncService;
    private readonly ILogoutAndRestartProvider _logoutAndRestartProvider;
    private readonly MutateAcknowledgeMedicalRecordUserChangeRequest _request;

    /// <summary>
    /// The reply factory uses this constant, while MessageType returns the same enum value written
    /// out again, so both must change together.
    /// </summary>
    private const WebToNativeMessageType _webToNativeMessageType =
        WebToNativeMessageType.MutateAcknowledgeMedicalRecordUserChange;
    
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateAcknowledgeMedicalRecordUserChangeHandler(Guid requestId, int workspaceId,
        ISchedulerProvider schedulerProvider, IPrincipalSystemSyncService principalSystemSyncService,
        ILogoutAndRestartProvider logoutAndRestartProvider,
        MutateAcknowledgeMedicalRecordUserChangeRequest request)
    {
        _schedulerProvider = schedulerProvider;
        _principalSystemSyncService = principalSystemSyncService;
        _logoutAndRestartProvider = logoutAndRestartProvider;
        _request = request;
        // The factory is built once per handler, so every reply carries this request's id and
        // workspace id.
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        // _HandleChangeLogin produces the single reply on the thread-pool scheduler.
        return ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _HandleChangeLogin);
    }

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateAcknowledgeMedicalRecordUserChange;

    private NativeToWebMessage _HandleChangeLogin()
    {
        // Mark the login as seen, so we only prompt the user once
        _principalSystemSyncService.MarkUserObservedLoginChange(context: null, _request.Logout);

        // The acknowledgement is recorded first, so it is stored before any logout is triggered.
        if (_request.Logout)
        {
            _logoutAndRestartProvider.Trigger();
        }

        // Both branches return success. There is no try/catch here, so an exception from either
        // service leaves this method instead of becoming an error reply.
        return _nativeToWebMessageFactory.CreateSuccessMessage();
    }
}
