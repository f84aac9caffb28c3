/*
 * Bridges a web page and native code through two Rx subjects. JSON from the web is deserialised
 * and turned into a message handler, and the handler's reply stream is cached as a subscription.
 * Replies published to the outbound subject are serialised and logged for the web. Inbound
 * messages are processed on the thread pool, and only against an organisation that has a ValviRel
 * id. A change of that id disposes the old workspace's subscriptions and resets the demographics
 * sync.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession;

public class MessageProcessor : IMessageProcessor
{
    /// <summary>
    /// Outbound replies. The subscription cache is created over this subject, the workspace error
    /// path publishes to it, and GetObservableMessagesForWeb reads from it.
    /// </summary>
    private readonly DisposeSafeSubject<NativeToWebMessage> _nativeToWebMessageSubject =
        DisposeSafe.CreateSubject<NativeToWebMessage>();
    private readonly DisposeSafeSubject<string> _webToNativeMessageSubject = DisposeSafe.CreateSubject<string>();
    private readonly IMessageDeserialiser _messageDeserialiser;
    private readonly IMessageHandlerFactory _messageHandlerFactory;
    private readonly ISubscriptionCacheFactory _subscriptionCacheFactory;
    private readonly ISystemCalls _systemCalls;
    private readonly IPatientDemographicsSyncService _patientDemographicsSyncService;

    private ISubscriptionCacheWrapper _subscriptionCacheWrapper;

    private readonly IDisposable _subProcessMessage;

    public MessageProcessor(
        IMessageDeserialiser messageDeserialiser,
        IMessageHandlerFactory messageHandlerFactory,
        ISubscriptionCacheFactory subscriptionCacheFactory,
        IIdentityProvider identityProvider,
        ISchedulerProvider schedulerProvider,
        ISystemCalls systemCalls,
        IPatientDemographicsSyncService patientDemographicsSyncService
    )
    {
        _messageDeserialiser = messageDeserialiser;
        _messageHandlerFactory = messageHandlerFactory;
        _subscriptionCacheFactory = subscriptionCacheFactory;
        _systemCalls = systemCalls;
        _patientDemographicsSyncService = patientDemographicsSyncService;
        _subscriptionCacheWrapper = subscriptionCacheFactory.Create(_nativeToWebMessageSubject);

        // Scan keeps the previous organisation as its accumulator. When a known id changes, say
        // from 5 to 7 or from 5 to null, the workspace-5 subscriptions are disposed before the new
        // organisation flows on. The null seed means the first organisation triggers nothing.
        var organisationIdentityObservable = identityProvider.GetObservableOrganisation(true)
            .Scan((OrganisationIdentity)null, (agg, next) =>
            {
                if (agg?.ValviRelId != null && agg.ValviRelId != next?.ValviRelId)
                {
                    _patientDemographicsSyncService.Reset();
                    _subscriptionCacheWrapper.DisposeSubscriptionsForWorkspace(agg);
                }

                return next;
            });

        // CombineLatest re-emits the last message whenever the organisation changes. The key pairs
        // the JSON with its receive time, so DistinctUntilChangedStruct drops that repeat and an
        // old message is not replayed into a new workspace. Until an organisation with an id is
        // seen, only the latest message is held, and it is processed once such an organisation
        // arrives.
        _subProcessMessage = _webToNativeMessageSubject
            .SafeObservable()
            .ObserveOn(schedulerProvider.ThreadPool)
            .WhereNotNull()
            .Select(x => (message: x, receivedAt: _systemCalls.DateTimeNow))
            .CombineLatest(organisationIdentityObservable,
                (inboundMessage, organisation) => (inboundMessage, organisation))
            .Where(x => x.organisation?.ValviRelId != null)
            .DistinctUntilChangedStruct(x => (x.inboundMessage.message, x.inboundMessage.receivedAt))
            .Subscribe(x =>
                PerformSafe.Action(() => _ProcessMessage(x.inboundMessage.message, x.organisation.ValviRelId.Value),
                    "Failed to process message"));
    }

    /// <summary>
    /// Stops inbound processing first, so no new message reaches the cache or subjects after they
    /// are disposed.
    /// </summary>
    public void Dispose()
    {
        _patientDemographicsSyncService.Reset();
        _subProcessMessage.Dispose();
        _subscriptionCacheWrapper.Dispose();
        _webToNativeMessageSubject.Dispose();
        _nativeToWebMessageSubject.Dispose();
    }

    /// <summary>
    /// Select runs once per subscriber, so each subscriber serialises and logs every outbound
    /// message separately. The logged size is the UTF-8 byte count of the JSON that is returned.
    /// </summary>
    public IObservable<string> GetObservableMessagesForWeb() =>
        _nativeToWebMessageSubject
            .SafeObservable()
            .Select(x =>
            {
                var message = x.SerializeCamelCaseAndStringEnums();
                var bytes = PerformSafe.PerformNoLogStruct(() => System.Text.Encoding.UTF8.GetByteCount(message));

                Log.Information("NativeToWebMessage: {WorkspaceId} {RequestId} {RequestType} {SizeBytes} {Success} {ErrorType}",
                    x.WorkspaceId, x.RequestId, x.RequestType, bytes, x.Success, x.Error?.Type);

                return message;
            });
    
    public bool IsSubscriptionPresent(WebToNativeMessageType messageType) =>
        _subscriptionCacheWrapper.GetSubscriptionCache(messageType).IsSubscriptionPresent(messageType);

    public void Reset()
    {
        _patientDemographicsSyncService.Reset();
        _subscriptionCacheWrapper.Reset();
    }

    public void OnReceivedMessageFromWeb(string jsonMessage)
    {
        _webToNativeMessageSubject.SafeOnNext(jsonMessage);
    }

    /// <summary>
    /// Messages without a request id are rejected, since no reply could be addressed to them.
    /// Otherwise the handler's reply stream is cached under that request id.
    /// </summary>
    private void _ProcessMessage(string jsonMessage, int currentWorkspaceId)
    {
        var maybeWebToNativeMessage = _messageDeserialiser.Deserialise(jsonMessage);
        if (!maybeWebToNativeMessage.Success)
        {
            Log.Error("Failed to deserialise web message: {Error}", maybeWebToNativeMessage.Error);
            return;
        }

        var webToNativeMessage = maybeWebToNativeMessage.Result;
        var requestId = webToNativeMessage.RequestId;
        if (requestId == null)
        {
            Log.Error("Missing requestId on message {Type}", webToNativeMessage.Type);
            return;
        }

        Log.Information("WebToNativeMessage: requestId: {RequestId}, type {Type}", requestId, webToNativeMessage.Type);

        var messageHandler = _messageHandlerFactory.CreateHandler(currentWorkspaceId, webToNativeMessage);
        var messageType = messageHandler.MessageType;

        // Session-scoped types skip the workspace check and are cached with a null workspace id.
        // Every other type must name the current workspace, or it gets an InvalidInput error
        // reply.
        var isSessionScopedType = InboundMessageConfigurations.IsSessionScopedType(messageType);
        if (!isSessionScopedType && !_IsMessageForCorrectWorkspace(currentWorkspaceId, webToNativeMessage, requestId.Value, messageType))
        {
            return;
        }

        // An ObjectDisposedException is swallowed, so a message still being processed while the
        // processor is torn down ends quietly.
        try
        {
            var subscriptionCache = _subscriptionCacheWrapper.GetSubscriptionCache(messageType);
            subscriptionCache.CreateAndCacheSubscription(messageHandler.GetObservableMessages(), requestId.Value, messageType,
                isSessionScopedType ? null : currentWorkspaceId);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Returns false and sends an InvalidInput error, tagged with the current workspace, when the
    /// message names no workspace or a different one. For example, current 5 and message 7 gives
    /// "Message for different workspace".
    /// </summary>
    private bool _IsMessageForCorrectWorkspace(int currentWorkspaceId, WebToNativeMessage webToNativeMessage, Guid requestId, WebToNativeMessageType messageType)
    {
        void SendWorkspaceErrorMessage(string errorMessage)
        {
            var nativeToWebMessage =
                NativeToWebMessage.CreateError(messageType, requestId, currentWorkspaceId,
                    Dto.Outbound.ErrorType.InvalidInput, errorMessage);
            _nativeToWebMessageSubject.SafeOnNext(nativeToWebMessage);
        }

        var requestWorkspaceId = webToNativeMessage.WorkspaceId;
        if (requestWorkspaceId == null)
        {
            Log.Error("Missing workspace id on message {RequestId} {Type}", requestId, webToNativeMessage.Type);
            SendWorkspaceErrorMessage("Missing workspace id");
            return false;
        }

        if (requestWorkspaceId != currentWorkspaceId)
        {
            Log.Warning("Message for wrong workspace {RequestId} {Type} {requestWorkspaceId} {currentWorkspaceId}", requestId, webToNativeMessage.Type, requestWorkspaceId, currentWorkspaceId);
            SendWorkspaceErrorMessage("Message for different workspace");
            return false;
        }

        return true;
    }
}
