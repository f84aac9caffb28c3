/*
 * Runs a batch of work items through the derived _DoWork, all at once or one after another, and
 * reports whether any item succeeded.
 */
namespace valviRel.ServiceLayer.Services {
    using global::System.Collections.Immutable;
    using Domain;
    using Valvirel.Library.Extensions;
    using HubClients;
    using Interfaces;
    using Shared.DTO;

    public abstract class SyncWorkServiceBase<TSyncWork, TWork> : SyncServiceBase<TSyncWork> where TSyncWork : SyncWorkDto where TWork : class? {
        protected SyncWorkServiceBase(
            IOrganisationClient organisationClient,
            IApiClient apiClient,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings appSettings,
            IPatientSyncAuditor auditor
        ) : base(organisationClient, apiClient, clinicalSystemProvider, schedulerProvider, identityProvider, systemCalls, appSettings, auditor) {
        }

        protected abstract Task<bool> _DoWork(OrganisationData orgData, TWork work);

        /// <summary>
        /// Each item runs via TaskRunTask inside its own auditor workflow id scope. The result is
        /// true if any item returned true, so false, true, false gives true, and an empty array
        /// gives false.
        /// </summary>
        protected async Task<bool> _TryProcessWork(OrganisationData orgData, ImmutableArray<TWork> work, bool canProcessInParallel) {
            async Task<bool> RunWork(TWork w) =>
                await _systemCalls.TaskRunTask(async () => {
                    using (_auditor.WithWorkflowId()) {
                        return await _DoWork(orgData, w);
                    }
                });

            // Task.WhenAll starts every item first; if one throws, the await rethrows after all
            // have finished.
            if (canProcessInParallel)
                return (await Task.WhenAll(work.Select(RunWork))).Any(x => x);

            return (await work.ToImmutableArrayAsync(RunWork)).Any(x => x);
        }
    }
}
