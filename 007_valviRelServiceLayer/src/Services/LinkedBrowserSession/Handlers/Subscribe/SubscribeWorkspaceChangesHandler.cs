/*
 * Reports workspace switches to the web side by pairing the identity provider's current
 * organisation with manual organisation changes from the principal system sync service. Scan folds
 * those pairs into a (from, to, organisation, status) state. Only states that have both ids and a
 * status become WorkspaceChangeResponse values, and consecutive responses that compare equal by
 * property are dropped. Each message is built directly with NativeToWebMessage.CreateSuccess,
 * using the target workspace id as its workspace.
 */
#nullable enable

using System;
using System.Linq;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeWorkspaceChangesHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.SubscribeWorkspaceChanges;
        private readonly Guid _requestId;
        private readonly IPrincipalSystemSyncService _principalSystemSyncService;
        private readonly IIdentityProvider _identityProvider;
        private readonly ISchedulerProvider _schedulerProvider;


        public SubscribeWorkspaceChangesHandler(
            Guid requestId,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            IPrincipalSystemSyncService principalSystemSyncService)
        {
            _requestId = requestId;
            _identityProvider = identityProvider;
            _principalSystemSyncService = principalSystemSyncService;
            _schedulerProvider = schedulerProvider;

        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            // Starting with null lets CombineLatest emit as soon as the identity organisation
            // arrives; without it nothing would flow until the first manual change.
            IObservable<ValviRelOrganisation?> manualOrgChangesObservable =
                _principalSystemSyncService
                    .GetObservableManualOrgChanges()
                    .StartWith(new ValviRelOrganisation?[] { null });

            // Repeats of the same ValviRelId are dropped before combining, so only a real
            // organisation switch or a manual change advances the Scan below.
            return _identityProvider
            .GetObservableOrganisation(true)
            .ObserveOn(_schedulerProvider.ThreadPool)
            .DistinctUntilChanged(x => x.ValviRelId)
            .CombineLatest(manualOrgChangesObservable, (organisation, manualChange) => (organisation.ValviRelId, (ValviRelOrganisation?)manualChange))
            .Where(x => x.ValviRelId != null)
            .Select(x => (ValviRelId: x.ValviRelId!.Value, x.Item2))
            .Scan(
                seed: default((int? fromWorkspaceId, int? toWorkspaceId, ValviRelOrganisation? organisation, WorkspaceChangeStatus? changeStatus)),
                (agg, next) =>
                {
                    // A newly seen manual target starts a change from the current id to its id.
                    // Trace: state (5, null, null, null) and a manual organisation with Id 7
                    // arriving give (5, 7, org7, Starting). The same manual organisation seen
                    // again (compared with !=) does not restart the change.
                    if (next.Item2 != null && agg.organisation != next.Item2)
                    {
                        return (next.ValviRelId, next.Item2.Id, next.Item2, WorkspaceChangeStatus.Starting);
                    }

                    // Continuing the trace, identity id 7 arrives with org7 still current, so the
                    // check succeeds and the original from id 5 is kept.
                    if (_HasOrgChangeCompleted(agg, (next.ValviRelId, next.Item2)))
                    {
                        // This emits Complete for 5 to 7, and the to id is the identity's actual
                        // id, which may differ from the manual target.
                        return (agg.fromWorkspaceId, next.ValviRelId, next.Item2, WorkspaceChangeStatus.Complete);
                    }

                    // With no start or completion, the state resets so that the current id becomes
                    // the next from id; a null status keeps this state out of the output.
                    return (next.ValviRelId, next.Item2?.Id, next.Item2, null);
                })
            .Where(x => x.fromWorkspaceId != null && x.toWorkspaceId != null
                                                  && x.changeStatus != null)
            .Select(x => new WorkspaceChangeResponse(x.fromWorkspaceId!.Value, x.toWorkspaceId!.Value, x.changeStatus!.Value))
            .DistinctUntilChangedByDeepPropertyWiseComparison()
            .Select(x => NativeToWebMessage.CreateSuccess(WebToNativeMessageType.SubscribeWorkspaceChanges, _requestId, x.ToWorkspaceId, null, null,
                null, null, x));
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeWorkspaceChanges;

        /// <summary>
        /// A change counts as done when the identity id reaches the manual target's id, or when it
        /// moves off the recorded from id at all.
        /// </summary>
        private static bool _HasOrgChangeCompleted((int? fromWorkspaceId, int? toWorkspaceId, ValviRelOrganisation? organisation, WorkspaceChangeStatus? changeStatus) agg, (int? ValviRelId, ValviRelOrganisation? Item2) next)
        {
            // Arrived at the manual target: identity id equals the manual organisation's Id.
            if (next.ValviRelId != null && next.ValviRelId == next.Item2?.Id)
            {
                return true;
            }

            // Left the starting workspace: for example, from 5 to 9 completes a change from 5 to 9
            // even without a manual target of 9.
            if (agg.fromWorkspaceId != null 
                && next.ValviRelId != agg.fromWorkspaceId)
            {
                return true;
            }
            return false;
        }
    }
}
