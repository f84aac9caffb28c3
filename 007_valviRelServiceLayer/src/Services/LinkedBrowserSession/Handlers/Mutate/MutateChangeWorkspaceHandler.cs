/*
 * Moves the session from one workspace to another. It checks that a target workspace id was given
 * and that the user belongs to that workspace, replies at once with a Starting status, then
 * connects to the target organisation. _PerformOrgLoad runs through CreateSingleAsync and pushes
 * its replies straight onto the observer. All replies, including errors, are stamped with the
 * origin workspace id.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

public class MutateChangeWorkspaceHandler : IRequestHandler
{
    private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.MutateChangeWorkspace;

    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IPrincipalSystemSyncService _principalSystemSyncService;
    private readonly IOrganisationMembershipProvider _organisationMembershipProvider;
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
    private readonly Guid _requestId;
    private readonly int _fromWorkspaceId;
    /// <summary>
    /// The target is nullable because the request may omit it, and _PerformOrgLoad checks it first.
    /// </summary>
    private readonly int? _toWorkspaceId;

    public MutateChangeWorkspaceHandler(Guid requestId, int fromWorkspaceId, int? toWorkspaceId,
        ISchedulerProvider schedulerProvider, IPrincipalSystemSyncService principalSystemSyncService,
        IOrganisationMembershipProvider organisationMembershipProvider)
    {
        _requestId = requestId;
        _fromWorkspaceId = fromWorkspaceId;
        _toWorkspaceId = toWorkspaceId;
        _principalSystemSyncService = principalSystemSyncService;
        _organisationMembershipProvider = organisationMembershipProvider;
        _schedulerProvider = schedulerProvider;
        // The factory is keyed to fromWorkspaceId, not to the target. The destination travels only
        // inside the WorkspaceChangeResponse payload.
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, fromWorkspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        return ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool, _PerformOrgLoad);
    }

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateChangeWorkspace;

    private async Task _PerformOrgLoad(IObserver<NativeToWebMessage> obs)
    {
        // A missing target ends with an invalid-input reply before any membership lookup.
        if (!_toWorkspaceId.HasValue)
        {
            Log.Warning("Missing new workspaceId {RequestId}", _requestId);
            obs.OnNext(_nativeToWebMessageFactory.CreateInvalidInputError("Invalid workspace"));

            return;
        }

        var membership = _organisationMembershipProvider.GetOrganisationMembership(_toWorkspaceId.Value);

        // A null membership means the user does not belong to the requested workspace, so no
        // connection is attempted.
        if (membership == null)
        {
            Log.Warning("User is not a member of this workspace {workspaceId}", _toWorkspaceId);
            obs.OnNext(_nativeToWebMessageFactory.CreateInvalidInputError("User is not a member of this workspace"));

            return;
        }

        var organisation = membership.Organisation;

        // The destination id is read from the membership's organisation, not copied from the
        // request value.
        var response = new WorkspaceChangeResponse(
            fromWorkspaceId: _fromWorkspaceId,
            toWorkspaceId: organisation.Id,
            changeStatus: WorkspaceChangeStatus.Starting);
        // Success is sent before connecting starts, so it reports Starting, not completion. This
        // method sends no later message about the connection's outcome.
        obs.OnNext(_nativeToWebMessageFactory.CreateSuccessMessage(response));

        // A 20-second TimeSpan is passed along. Nothing here catches failures, so a failed connect
        // leaves the method after the Starting reply has gone out.
        await _principalSystemSyncService.ManuallyConnectToOrganisationAsync(organisation,
            TimeSpan.FromSeconds(20));
    }
}
