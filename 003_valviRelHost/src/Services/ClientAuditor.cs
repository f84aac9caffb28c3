/*
 * Collects client audit events from three caller interfaces, stamps them with context, identity
 * and workflow data, and posts them to the API in batches. Each Send method funnels into
 * _EnqueueAuditEvent, which puts an attempt-zero entry on a shared concurrent queue. A one-minute
 * timer, or a ping once ten entries are waiting, runs _ProcessRequests on the thread pool. That
 * run drains the queue, sends batches, splits batches rejected with 400 or 413, and requeues
 * retryable failures with a higher attempt count for a later run. _runningProcessCount and the
 * _pulse monitor let flushing and disposal wait for runs in progress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using valviRel.Desktop.Shared;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.SystemProvider;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Host.Services
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.Integrations)]
    public class ClientAuditor : IGPSoCAuditor, IPatientSyncAuditor, IPartnerApiAuditor, IClientAuditorShutdown, IDisposable
    {
        /// <summary>
        /// Serves both as the largest number of events per request and as the queue length at which
        /// a send is triggered without waiting for the timer.
        /// </summary>
        private const int _maxBatchSize = 10;
        /// <summary>
        /// Attempt counts start at 0, and a retry is queued only while the next count is below
        /// this, so an event is sent at most three times: failing at attempts 0 and 1 requeues it
        /// as 1 and 2, while failing at 2 gives 3 and it is dropped.
        /// </summary>
        private const int _totalAttemptLimit = 3;

        private readonly IApiClient _apiClient;
        private readonly IIdentityProvider _identityProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly IApplicationContextProvider _applicationContextProvider;
        private readonly IDisposable _subscription;
        /// <summary>
        /// Number of _ProcessRequests runs in progress; it is changed with Interlocked and read
        /// under _pulse so a flush can wait for it to reach zero.
        /// </summary>
        private int _runningProcessCount;

        /// <summary>
        /// Fired when the queue reaches _maxBatchSize and merged with the timer, so either one
        /// starts a processing run.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _manualSendRequestPing = DisposeSafe.CreateSubject<Unit>();
        /// <summary>
        /// Each entry pairs an event with how many times it has already been sent; new events start
        /// at 0.
        /// </summary>
        private readonly ConcurrentQueue<(int attemptCount, ClientAuditData dto)> _requestsToProcess = new ConcurrentQueue<(int attemptCount, ClientAuditData dto)>();
        private readonly object _pulse = new object();

        /// <summary>
        /// Holds the workflow id per async flow, so concurrent operations each see their own id;
        /// Guid.Empty means no workflow is active.
        /// </summary>
        private readonly AsyncLocal<Guid> _currentWorkflow = new AsyncLocal<Guid>();

        public ClientAuditor(
            ISchedulerProvider schedulerProvider,
            IApiClient apiClient,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IApplicationContextProvider applicationContextProvider)
        {
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _systemCalls = systemCalls;
            _applicationContextProvider = applicationContextProvider;

            // Either source triggers a run that allows retries; failures requeued by one run are
            // picked up by the next tick or ping.
            _subscription = Observable.Merge(
                    Observable.Interval(TimeSpan.FromMinutes(1), schedulerProvider.ThreadPool)
                        .ToObsUnit(),
                    _manualSendRequestPing
                        .SafeObservable())
                .SubscribeAsync(
                    schedulerProvider.ThreadPool,
                    _ => _ProcessRequests(allowRetry: true));
        }

        public void FlushRunningRequests()
        {
            _FlushRunningRequests();
        }

        #region IDisposable
        public void Dispose()
        {
            // The ping subject is disposed first so no further threshold pings arrive, then
            // pending events are sent without retries, and the subscription is disposed last.
            _manualSendRequestPing.Dispose();
            _FlushRunningRequests();
            _subscription.Dispose();
        }
        #endregion

        #region IClientAuditor

        public IDisposable WithWorkflowId()
        {
            // Workflows do not nest: a second call while an id is set logs an error and keeps the
            // existing id.
            if (_currentWorkflow.Value != Guid.Empty)
            {
                Log.Error("Client Audit - could not set workflow id");
            }
            else
            {
                _currentWorkflow.Value = Guid.NewGuid();
            }

            // The returned disposable ends the workflow scope; if the id is already empty it only
            // logs a warning.
            return ActionDisposable.Create(() =>
            {
                if (_currentWorkflow.Value == Guid.Empty)
                {
                    Log.Warning("Client Audit - could not clear workflow id");
                    return;
                }

                // Resetting to empty makes later events from this flow carry a null WorkflowId.
                _currentWorkflow.Value = Guid.Empty;
            });
        }

        #endregion

        #region IPatientSyncAuditor

        public void SendPatientSyncAuditEvent(
            string principalSystemName,
            string nationalCode,
            string userDisplayName,
            string userIdentifier,
            string eventType,
            bool isSuccess,
            string errorMessage)
        {
            _EnqueueAuditEvent(
                principalSystemName,
                nationalCode,
                userIdentifier,
                userDisplayName,
                eventType,
                ImmutableArray<ClientAuditData.NameValuePair>.Empty,
                isSuccess,
                errorMessage,
                default);
        }

        #endregion

        #region IGPSoCAuditor

        public void SendGpSocAuditEvent(
            string principalSystemName,
            string nationalCode,
            string userIdentifier,
            string eventType,
            ImmutableArray<ClientAuditData.NameValuePair> eventParameters,
            bool isSuccess,
            string operationDetails,
            TimeSpan elapsed)
        {
            _EnqueueAuditEvent(
                principalSystemName,
                nationalCode,
                userIdentifier,
                null,
                eventType,
                eventParameters,
                isSuccess,
                operationDetails,
                elapsed);
        }

        #endregion

        #region IPartnerApiAuditor

        public void SendPartnerApiAuditEvent(
            int? cdb,
            string userIdentifier,
            string eventType,
            ImmutableArray<ClientAuditData.NameValuePair> eventParameters,
            bool isSuccess,
            string operationDetails,
            TimeSpan elapsed)
        {
            _EnqueueAuditEvent(
                principalSystemName: "AltatecWebPartnerApi",
                nationalCode: cdb?.ToString() ?? "",
                userIdentifier,
                userDisplayName: null,
                eventType,
                eventParameters,
                isSuccess,
                operationDetails,
                elapsed);
        }

        #endregion

        private void _EnqueueAuditEvent(
            string principalSystemName,
            string nationalCode,
            string userIdentifier,
            string userDisplayName,
            string eventType,
            ImmutableArray<ClientAuditData.NameValuePair> eventParameters,
            bool isSuccess,
            string operationDetails,
            TimeSpan? elapsed)
        {
            // Context, organisation and user are read at enqueue time, so each event records what
            // was current when it was raised, not when it is sent.
            var context = _applicationContextProvider.GetContext();
            var organisation = _identityProvider.GetOrganisation();
            var user = _identityProvider.GetUser();

            var dto = new ClientAuditData
            {
                PrincipalSystem = principalSystemName,
                EventType = eventType,
                LocalTimestamp = _systemCalls.DateTimeOffsetNow,
                ClientVersion = context.ChainVersion?.ToString() ?? "",
                MachineId = context.MachineId ?? "",
                SessionId = ApplicationContext.ProcessKey.ToString(),
                WorkflowId = _currentWorkflow.Value == Guid.Empty
                    ? null
                    : _currentWorkflow.Value.ToString(),
                IdempotencyToken = Guid.NewGuid().ToString(),
                ValviRelOrgId = organisation.ValviRelId,
                ValviRelUserId = user.Id,
                OperationSuccess = isSuccess,
                OperationElapsedMs = elapsed?.TotalMilliseconds,
                OperationDetails = operationDetails,
                SessionParameters = new[]
                {
                    ClientAuditData.NameValuePair.CreateIfHasValue("NationalCode", nationalCode),
                    ClientAuditData.NameValuePair.CreateIfHasValue("UserIdentifier", userIdentifier),
                    ClientAuditData.NameValuePair.CreateIfHasValue("UserDisplayName", userDisplayName)
                }.FilterNotNullImmutableArray(),
                EventParameters = eventParameters
            };

            _requestsToProcess.Enqueue((0, dto));

            // Reaching ten queued events starts a run at once rather than waiting up to a minute
            // for the timer.
            if (_requestsToProcess.Count >= _maxBatchSize)
            {
                _manualSendRequestPing.SafeOnNext(Unit.Instance);
            }
        }

        private async Task _ProcessRequests(bool allowRetry)
        {
            if (!_requestsToProcess.IsEmpty)
            {
                // Incremented before the try so the decrement in finally always matches it.
                Interlocked.Increment(ref _runningProcessCount);
                try
                {
                    // GroupBy reads the whole drained sequence before yielding the first group, so
                    // retries enqueued inside the loop below stay in the queue for the next run.
                    var groupings = _requestsToProcess
                        .DequeueAll()
                        .GroupBy(x => x.attemptCount);

                    foreach (var grouping in groupings)
                    {
                        // Events of type WriteToRecord are split off and sent one per request,
                        // while all others share batches. For example, 23 other events and 2
                        // WriteToRecord events at attempt 0 give batches of 10, 10 and 3, followed
                        // by two single-event requests.
                        var (immediateSend, postponed) = grouping
                            .Select(x => x.dto)
                            .Partition(x => x.EventType != "WriteToRecord");

                        var batched = immediateSend.GroupIntoBatches(_maxBatchSize);
                        var singletons = postponed.Select(ImmutableArray.Create);

                        foreach (var batch in batched.Concat(singletons))
                        {
                            var batchResult = await _SendBatch(batch);
                            if (batchResult.result)
                            {
                                continue;
                            }

                            // Every failure in this group moves on to the same next attempt count,
                            // since the group shares one key.
                            var nextAttemptCount = grouping.Key + 1;

                            // if batch has more than 1 entry and fails with code 400 or 413, we should split batch into individual elements and request again
                            if (batch.Length > 1
                                && (batchResult.failCode == HttpStatusCode.BadRequest || batchResult.failCode == HttpStatusCode.RequestEntityTooLarge))
                            {
                                // Each item of the rejected batch is resent alone within the same
                                // attempt, so valid items still go through; only those that fail
                                // again are considered for retry, using their own status code.
                                var items = await batch
                                    .ToImmutableArrayAsync(
                                        async (dto) =>
                                            (dto, await _SendBatch(ImmutableArray.Create(dto))));

                                items.Where(x => !x.Item2.result)
                                    .ForEach(pair =>
                                        _TryEnqueueRetry(allowRetry, nextAttemptCount, pair.dto, pair.Item2.failCode));
                            }
                            else
                            {
                                // Any other failure passes every item of the batch to the retry
                                // check with the batch's status code.
                                batch.ForEach(dto =>
                                    _TryEnqueueRetry(allowRetry, nextAttemptCount, dto, batchResult.failCode));
                            }
                        }
                    }
                }
                finally
                {
                    lock (_pulse)
                    {
                        // Decrementing inside the lock ensures that a flusher which saw a nonzero
                        // count under the same lock is already waiting when the pulse is sent.
                        if (Interlocked.Decrement(ref _runningProcessCount) == 0)
                        {
                            Monitor.Pulse(_pulse);
                        }
                    }
                }
            }
        }

        private void _TryEnqueueRetry(bool allowRetry, int nextAttemptCount, ClientAuditData dto, HttpStatusCode? failCode)
        {
            // When allowRetry is false, as during a flush, failed events are dropped.
            if (allowRetry && nextAttemptCount < _totalAttemptLimit)
            {
                // only retry server errors or requests that got no response,
                // other failures would fail the same way again
                if (failCode == null || (int)failCode >= (int)HttpStatusCode.InternalServerError)
                {
                    _requestsToProcess.Enqueue((nextAttemptCount, dto));
                }
            }
        }

        private async Task<(
                bool result,
                HttpStatusCode? failCode
                )> _SendBatch(ImmutableArray<ClientAuditData> batch)
        {
            var result = await _apiClient.SendClientAuditLog(
                new BatchClientAuditData
                {
                    Items = batch
                });

            if (!result.Success)
            {
                // A missing Result gives a null failCode, which _TryEnqueueRetry treats as
                // retryable, like a 5xx.
                var statusCode = result.Result?.StatusCode;
                Log.Error("Client Audit - could not send audit log: {statusCode}", statusCode);
                return (result: false, failCode: statusCode);
            }

            return (result: true, failCode: null);
        }

        private void _FlushRunningRequests()
        {
            // Sending happens synchronously here: the caller's thread blocks on Wait until the
            // drained events have been sent once.
            if (_requestsToProcess.Any())
            {
                // empties all the requests yet to be batched and sends them without retrying
                _ProcessRequests(allowRetry: false).Wait();
            }

            if (_runningProcessCount > 0)
            {
                lock (_pulse)
                {
                    // Rechecked under the lock because a run may finish between the first check
                    // and acquiring it; waiting then would last the full timeout, since its pulse
                    // was already sent.
                    if (_runningProcessCount > 0)
                    {
                        // maximum amount of time shell needs to flush
                        Monitor.Wait(_pulse, TimeSpan.FromSeconds(30));
                    }
                }
            }
        }
    }
}
