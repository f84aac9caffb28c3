namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

/// <summary>
/// mediates between the outbox pattern and the service which tracks the workspace's unread item counts
/// </summary>
public class MutateForwardUnreadItemsHandler : IRequestHandler {
    private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.MutateForwardUnreadItems;

    private readonly Guid _requestId;
    private readonly int _workspaceId;

    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IWorkspaceUnreadCountProvider _workspaceUnreadCountProvider;
    private readonly ForwardUnreadItemsRequest _request;

    public MutateForwardUnreadItemsHandler(
        Guid requestId,
        int workspaceId,
        ISchedulerProvider schedulerProvider,
        IWorkspaceUnreadCountProvider workspaceUnreadCountProvider,
        ForwardUnreadItemsRequest request) {
        _requestId = requestId;
        _workspaceId = workspaceId;

        _schedulerProvider = schedulerProvider;
        _workspaceUnreadCountProvider = workspaceUnreadCountProvider;
        _request = request;
    }

    public IObservable<NativeToWebMessage> GetObservableMessages() =>
        _request == null
            ? Observable.Empty<NativeToWebMessage>()
            : ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () => {
                var counts = new WorkspaceUnreadCounts(
                    _workspaceId,
                    _request.Tickets?.ToImmutableArray(
                        t => new PatientThreadUnreadSummary.UnreadItemsInTicket(t.TicketId, t.ItemIds)) ??
                    ImmutableArray<PatientThreadUnreadSummary.UnreadItemsInTicket>.Empty,
                    _request.Tickets?.Length ?? 0,
                    _request.IsConnectedToSignalR);
                _workspaceUnreadCountProvider.UpdateCurrentWorkspaceUnreadCounts(counts);
                return NativeToWebMessage.CreateSuccess(WebToNativeMessageType.MutateForwardUnreadItems, _requestId,
                    _workspaceId);
            });

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateForwardUnreadItems;
}
