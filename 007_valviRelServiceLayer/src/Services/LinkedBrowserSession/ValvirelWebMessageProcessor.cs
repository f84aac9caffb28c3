/*
 * Bridges a web page and native services: raw strings from the page enter through
 * OnReceivedMessageFromWeb, are deserialised on the thread pool, checked against the current
 * workspace and turned into request handlers whose output observables are cached by request id.
 * Replies travel back through one outbound subject, which GetObservableMessagesForWeb filters by
 * the processor's context, serialises to JSON and logs with its byte size. The selected
 * organisation gates all processing, and a switch to a different organisation resets demographics
 * sync and drops the old workspace's cached subscriptions. MessageProcessorFactory builds one
 * processor per page kind, changing only the MessageProcessorContext, or hands off to the ambient
 * scribe and dictation processors.
 */
using System;
using System.Reactive.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// One instance serves one embedded page, and its MessageProcessorContext decides which message
    /// types it accepts and which replies it lets out. Construction wires every stream, so the
    /// instance is live as soon as it exists, and Dispose is the only way to stop it.
    /// </summary>
    public class ValvirelWebMessageProcessor : IMessageProcessor
    {
        private readonly IMessageDeserialiser _messageDeserialiser;
        private readonly IMessageHandlerFactory _messageHandlerFactory;
        private readonly IPatientDemographicsSyncService _patientDemographicsSyncService;
        private readonly ISubscriptionCacheWrapper _subscriptionCacheWrapper;
        /// <summary>
        /// Consulted in three places: after a handler is created, when an outbound reply is
        /// released, and in the constructor to decide whether unread counts are watched.
        /// </summary>
        private readonly MessageProcessorContext _context;

        /// <summary>
        /// Holds the inbound pipeline subscription, combined with the unread count subscription
        /// when that is enabled, so one Dispose call ends both.
        /// </summary>
        private readonly IDisposable _diposables;

        /// <summary>
        /// Outbound channel. Cached handler streams feed it through the subscription cache wrapper,
        /// and workspace errors are pushed onto it directly, so both kinds of message reach
        /// GetObservableMessagesForWeb.
        /// </summary>
        private readonly DisposeSafeSubject<NativeToWebMessage> _nativeToWebMessageSubject =
            DisposeSafe.CreateSubject<NativeToWebMessage>();

        /// <summary>
        /// Inbound channel of raw, not yet deserialised strings, fed only by
        /// OnReceivedMessageFromWeb.
        /// </summary>
        private readonly DisposeSafeSubject<string> _webToNativeMessageSubject = DisposeSafe.CreateSubject<string>();
        public ValvirelWebMessageProcessor(
            IMessageDeserialiser messageDeserialiser,
            IMessageHandlerFactory messageHandlerFactory,
            ISubscriptionCacheFactory subscriptionCacheFactory,
            IIdentityProvider identityProvider,
            ISchedulerProvider schedulerProvider,
            ISystemCalls systemCalls,
            IPatientDemographicsSyncService patientDemographicsSyncService,
            IWorkspaceUnreadCountService workspaceUnreadCountService,
            MessageProcessorContext context)
        {
            _messageDeserialiser = messageDeserialiser;
            _messageHandlerFactory = messageHandlerFactory;
            _patientDemographicsSyncService = patientDemographicsSyncService;
            // The cache wrapper is given the outbound subject here, before any message can arrive,
            // so handler output has a place to go from the first request.
            _subscriptionCacheWrapper = subscriptionCacheFactory.Create(_nativeToWebMessageSubject);
            _context = context;


            // Scan keeps the previous organisation so a switch can be detected. When the previous
            // value had a ValviRelId and the next one differs, including a next value of null, the
            // demographics sync is reset and the subscriptions cached for the old workspace are
            // disposed. The very first emission only seeds the accumulator and clears nothing.
            var selectedOrganisation = identityProvider
                .GetObservableOrganisation(true)
                .Scan<Shared.Classes.OrganisationIdentity, Shared.Classes.OrganisationIdentity>(
                    null,
                    (agg, next) =>
                    {
                        // Example: agg has ValviRelId 5 and next has 7, so the sync service is
                        // reset and workspace 5's subscriptions are disposed. If agg has 5 and
                        // next also has 5, nothing happens, so organisation updates that keep the
                        // same id leave subscriptions in place.
                        if (agg != null && agg.ValviRelId != null && agg.ValviRelId != next?.ValviRelId)
                        {
                            _patientDemographicsSyncService.Reset();
                            _subscriptionCacheWrapper.DisposeSubscriptionsForWorkspace(agg);
                        }

                        // Returning next makes it the accumulator for the following emission and
                        // also the value that CombineLatest sees.
                        return next;
                    });

            // Each raw string from the page is stamped with its arrival time, paired with the
            // latest organisation, and handled on the thread pool. Nothing is processed until the
            // organisation stream has produced a value with a ValviRelId, because CombineLatest
            // waits for both sides and the Where drops organisations without an id.
            _diposables = _webToNativeMessageSubject
                .SafeObservable()
                .ObserveOn(schedulerProvider.ThreadPool)
                .WhereNotNull()
                .Select(x => (message: x, utcDateTime: systemCalls.DateTimeNow)) //Immediately on receiving message record the time so that if delayed by sequential successful messages we know initial receival time
                .CombineLatest(selectedOrganisation,
                    (inboundMessage, organisation) => (inboundMessage, organisation))
                .Where(x => x.organisation?.ValviRelId != null)
                .DistinctUntilChangedStruct(x => (x.inboundMessage.message, x.inboundMessage.utcDateTime)) //Required just before sequential processing to filter out duplicate messages received too close together (specifically adding a patient without dx code - react causes duplcate re-renders of native messages)
                .Subscribe(x => PerformSafe.Action(() => _ProcessMessage(x.inboundMessage.message, x.organisation.ValviRelId.Value),
                    "Failed to process message", Serilog.Events.LogEventLevel.Error));
            // The unread count stream is subscribed only for contexts that support
            // MutateForwardUnreadItems. Its diffs are only logged here, on the thread pool, and a
            // log line marks the unsubscribe when the processor is disposed.
            if (context.IsSupportedMessageType(WebToNativeMessageType.MutateForwardUnreadItems))
            {
                IDisposable unreadCountDisposable = workspaceUnreadCountService.GetUnreadCountDiffChanges().ObserveOn(schedulerProvider.ThreadPool).OnUnsubscribe(()=>
                {
                    Log.Information("Unsubscribed from unread count logging");
                }).Subscribe((diff) =>
                {
                    Log.Information("Unread count with proper disposal: {@diff}", diff);
                });
                // Folding the new subscription into _diposables means Dispose needs no separate
                // field or flag for the optional stream.
                _diposables = DisposableExtensions.Combine(this._diposables, unreadCountDisposable);
            }

        }

        /// <summary>
        /// The order matters. Disposing the pipeline first stops new calls to _ProcessMessage
        /// before the subscription cache is torn down, and the subjects go last so that anything
        /// still being torn down can push to them. An in-flight message that reaches a disposed
        /// cache is absorbed by the ObjectDisposedException catch in _ProcessMessage.
        /// </summary>
        public void Dispose()
        {
            _patientDemographicsSyncService.Reset();
            //Our streams are the source of truth for these being complete
            _diposables.Dispose();
            _subscriptionCacheWrapper.Dispose();
            _webToNativeMessageSubject.Dispose();
            _nativeToWebMessageSubject.Dispose();
        }

        /// <summary>
        /// Each replay of the outbound subject is checked against the context, so a handler that
        /// answers a request type this page does not support produces a logged error and no output.
        /// The null returned in that case is removed by WhereNotNull, so subscribers only ever get
        /// JSON strings.
        /// </summary>
        public IObservable<string> GetObservableMessagesForWeb()
        {
            return _nativeToWebMessageSubject
                .SafeObservable()
                .Select(x =>
                {
                    var messageType = x.RequestType;
                    if (!_context.IsSupportedMessageType(x.RequestType))
                    {
                        Log.Error("Attempt to send message in response to request of type {Type}, which is not supported in this context", messageType);
                        return null;
                    }
                    
                    var jsonString = _SerialiseMessageToJson(x);

                    // The byte count is computed only for logging. The same JSON string is
                    // returned unchanged whatever the count turns out to be.
                    var messageBytes = PerformSafe.PerformNoLogStruct(() => Encoding.UTF8.GetByteCount(jsonString));

                    // SubscribeCurrentPatient replies are logged at Information and every other
                    // type at Debug, as chosen by _GetLogLevel.
                    Log.Write(_GetLogLevel(messageType), "NativeToWebMessage: {WorkspaceId} {RequestId} {RequestType} {SizeBytes} {Success} {ErrorType}",
                        x.WorkspaceId, x.RequestId, x.RequestType, messageBytes, x.Success, x.Error?.Type);

                    return jsonString;
                })
                .WhereNotNull();
        }

        /// <summary>
        /// Unlike Dispose, this keeps the streams and subjects alive, so the processor goes on
        /// handling messages with a cleared sync state and subscription cache.
        /// </summary>
        public void Reset()
        {
            _patientDemographicsSyncService.Reset();
            _subscriptionCacheWrapper.Reset();
        }

        /// <summary>
        /// The message is only queued. Deserialisation and handling happen later on the thread
        /// pool, so the returned task is already complete and carries no result or error from
        /// processing.
        /// </summary>
        public Task OnReceivedMessageFromWeb(string message)
        {
            _webToNativeMessageSubject.SafeOnNext(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs once for each message that passes the pipeline, with the workspace id taken from
        /// the organisation that was current when the message was combined. Each failure path logs
        /// and returns without sending a reply, except a wrong workspace, which
        /// _IsMessageForCorrectWorkspace reports back to the page.
        /// </summary>
        private void _ProcessMessage(string message, int currentWorkspaceId)
        {
            var deserialisedMessageResult = _messageDeserialiser.Deserialise(message);
            if (!deserialisedMessageResult.Success)
            {
                Log.Error("Failed to deserialise web message: {Error}", deserialisedMessageResult.Error);
                return;
            }

            var webToNativeMessage = deserialisedMessageResult.Result;
            var requestId = webToNativeMessage.RequestId;
            // A request id is required because it is the key under which the handler's
            // subscription is cached.
            if (!requestId.HasValue)
            {
                Log.Error("Missing requestId on message {Type}", webToNativeMessage.Type);
                return;
            }
            
            Log.Information("WebToNativeMessage: requestId: {RequestId}, type {Type}", requestId, webToNativeMessage.Type);

            // The handler is built before the context check, and its MessageType, not the raw
            // webToNativeMessage.Type, is the type that every later decision uses.
            IRequestHandler requestHandler = _messageHandlerFactory.CreateHandler(currentWorkspaceId, webToNativeMessage);

            var messageType = requestHandler.MessageType;  
            
            // Note this check is duplicated inside the messageHandlerFactory, but this serves also as extra validation when handling compose messages
            if (!_context.IsSupportedMessageType(messageType))
            {
                Log.Error("Attempt to process message of type {Type}, which is not supported in this context", webToNativeMessage.Type);
                return;
            }
            
            // Session scoped types skip the workspace match and are cached with a null workspace
            // id. Because of that, DisposeSubscriptionsForWorkspace, which is given the old
            // organisation on a switch, may leave them in place.
            var sessionScopedMessage = InboundMessageConfigurations.IsSessionScopedType(messageType);
            //Non session messages do not respect the anonymous workspace ID from Mobile Hub, stripped out on Chain
            if (!sessionScopedMessage &&
                !_IsMessageForCorrectWorkspace(currentWorkspaceId, webToNativeMessage, requestId.Value, messageType)) return;

            try
            {
                var subscriptionCache = _subscriptionCacheWrapper.GetSubscriptionCache(messageType);
                // Example: in workspace 7 a non-session message with request id R is cached under
                // R, its type and workspace 7, and a session scoped one under R, its type and
                // null.
                subscriptionCache.CreateAndCacheSubscription(requestHandler.GetObservableMessages(), requestId.Value, messageType, sessionScopedMessage ? null: currentWorkspaceId);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Returns true only when the message carries a workspace id equal to the current one.
        /// Otherwise it logs, sends an InvalidInput error for the same request id back to the page,
        /// and returns false. Example: current 7 and message 9 gives a Warning and "Message for
        /// different workspace". A missing id gives an Error and "Missing workspace id".
        /// </summary>
        private bool _IsMessageForCorrectWorkspace(
            int currentWorkspaceId,
            ValvirelWebToNativeMessage webToNativeMessage,
            Guid requestId,
            WebToNativeMessageType messageType)
        {
            void SendWorkspaceErrorMessage(string errorMessage)
            {
                // The error carries the current workspace id rather than the one in the request,
                // and it still passes the context check in GetObservableMessagesForWeb like any
                // other reply.
                var message = NativeToWebMessage.CreateError(messageType, requestId, currentWorkspaceId, ErrorType.InvalidInput, errorMessage);
                _nativeToWebMessageSubject.SafeOnNext(message);
            }
            
            var requestWorkspaceId = webToNativeMessage.WorkspaceId;
            if (!requestWorkspaceId.HasValue)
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

        private static Serilog.Events.LogEventLevel _GetLogLevel(
            WebToNativeMessageType type)
        {
            if (type == WebToNativeMessageType.SubscribeCurrentPatient) return Serilog.Events.LogEventLevel.Information;
            return Serilog.Events.LogEventLevel.Debug;
        }

        private static bool _IsSignalRInvocationSubscription(WebToNativeMessageType type)
        {
            return type == WebToNativeMessageType.SubscribeSignalRInvocations;
        }

        /// <summary>
        /// SignalR invocation subscriptions are serialised with camelCase names and the
        /// JsonSignalRMessagesConverter, using options built again on every call. All other request
        /// types use the shared camelCase and string enum helper.
        /// </summary>
        private static string _SerialiseMessageToJson(NativeToWebMessage nativeToWebMessage)
        {
            if (_IsSignalRInvocationSubscription(nativeToWebMessage.RequestType))
            {
                var options = new JsonSerializerOptions()
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    Converters = { new JsonSignalRMessagesConverter() }
                };
                return nativeToWebMessage.SerializeWithOptions(options);
            }

            return nativeToWebMessage.SerializeCamelCaseAndStringEnums();
        }
    }

    /// <summary>
    /// Keeps every dependency that any processor kind needs. Each Create call returns a new
    /// processor, but all of them get the same injected service instances. So a Reset or Dispose on
    /// one ValvirelWebMessageProcessor also resets the patient demographics sync service that the
    /// others use.
    /// </summary>
    public class MessageProcessorFactory : IMessageProcessorFactory
    {
        private IMessageDeserialiser _messageDeserialiser;
        private IMessageHandlerFactory _messageHandlerFactory;
        private ISubscriptionCacheFactory _subscriptionCacheFactory;
        private IIdentityProvider _identityProvider;
        private ISchedulerProvider _schedulerProvider;
        private ISystemCalls _systemCalls;
        private IPatientDemographicsSyncService _patientDemographicsSyncService;
        private IWorkspaceUnreadCountService _workspaceUnreadCountService;
        private ISettingsService _settingsService;
        private ServiceLayer.Services.AmbientScribe.MessageHandlers.IComposePatientMessageHandler _composePatientMessageHandler;
        private ServiceLayer.Services.AmbientScribe.MessageHandlers.IComposePatientNoteMessageHandler _composePatientNoteMessageHandler;
        private ServiceLayer.Services.AmbientScribe.MessageHandlers.IGetPatientContextHandler _getPatientContextHandler;
        private ServiceLayer.Services.AmbientScribe.MessageHandlers.ISaveToRecordHandler _saveToRecordHandler;
        private ServiceLayer.Services.AmbientScribe.MessageHandlers.IUpdateHotkeyMessageHandler _updateHotkeyMessageHandler;
        private ServiceLayer.Services.Dictation.MessageHandlers.ITranscriptMessageHandler _transcriptMessageHandler;
        private ServiceLayer.Services.Dictation.MessageHandlers.IGoToSettingsMessageHandler _goToSettingsMessageHandler;
        private ServiceLayer.Services.Dictation.MessageHandlers.ICollapseWindowMessageHandler _collapseWindowMessageHandler;
        private ServiceLayer.Services.Dictation.MessageHandlers.IExpandWindowMessageHandler _expandWindowMessageHandler;
        private ServiceLayer.Services.AmbientScribe.MessageHandlers.ISendTestModeEmailToAdminMessageHandler _sendTestModeEmailToAdminMessageHandler;

        public MessageProcessorFactory(IMessageDeserialiser messageDeserialiser,
            IMessageHandlerFactory messageHandlerFactory,
            ISubscriptionCacheFactory subscriptionCacheFactory,
            IIdentityProvider identityProvider,
            ISchedulerProvider schedulerProvider,
            ISystemCalls systemCalls,
            IPatientDemographicsSyncService patientDemographicsSyncService,
            IWorkspaceUnreadCountService workspaceUnreadCountService,
            ISettingsService settingsService, 
            ServiceLayer.Services.AmbientScribe.MessageHandlers.IComposePatientMessageHandler composePatientMessageHandler,
            ServiceLayer.Services.AmbientScribe.MessageHandlers.IComposePatientNoteMessageHandler composePatientNoteMessageHandler,
            ServiceLayer.Services.AmbientScribe.MessageHandlers.IGetPatientContextHandler getPatientContextHandler,
            ServiceLayer.Services.AmbientScribe.MessageHandlers.ISaveToRecordHandler saveToRecordHandler,
            ServiceLayer.Services.AmbientScribe.MessageHandlers.IUpdateHotkeyMessageHandler updateHotkeyMessageHandler,
            ServiceLayer.Services.Dictation.MessageHandlers.ITranscriptMessageHandler transcriptMessageHandler,
            ServiceLayer.Services.Dictation.MessageHandlers.IGoToSettingsMessageHandler goToSettingsMessageHandler,
            ServiceLayer.Services.Dictation.MessageHandlers.ICollapseWindowMessageHandler collapseWindowMessageHandler,
            ServiceLayer.Services.Dictation.MessageHandlers.IExpandWindowMessageHandler expandWindowMessageHandler,
            ServiceLayer.Services.AmbientScribe.MessageHandlers.ISendTestModeEmailToAdminMessageHandler sendTestModeEmailToAdminMessageHandler)
        {
            _messageDeserialiser = messageDeserialiser;
            _messageHandlerFactory = messageHandlerFactory;
            _subscriptionCacheFactory = subscriptionCacheFactory;
            _identityProvider = identityProvider;
            _schedulerProvider = schedulerProvider;
            _systemCalls = systemCalls;
            _patientDemographicsSyncService = patientDemographicsSyncService;
            _workspaceUnreadCountService = workspaceUnreadCountService;
            _settingsService = settingsService;
            _composePatientMessageHandler = composePatientMessageHandler;
            _composePatientNoteMessageHandler = composePatientNoteMessageHandler;
            _getPatientContextHandler = getPatientContextHandler;
            _saveToRecordHandler = saveToRecordHandler;
            _updateHotkeyMessageHandler = updateHotkeyMessageHandler;
            _transcriptMessageHandler = transcriptMessageHandler;
            _goToSettingsMessageHandler = goToSettingsMessageHandler;
            _collapseWindowMessageHandler = collapseWindowMessageHandler;
            _expandWindowMessageHandler = expandWindowMessageHandler;
            _sendTestModeEmailToAdminMessageHandler = sendTestModeEmailToAdminMessageHandler;
        }


        /// <summary>
        /// The four ValvirelWebMessageProcessor creators differ only in the context passed last.
        /// That context alone sets which inbound and outbound message types the new instance
        /// accepts and whether it watches unread counts.
        /// </summary>
        public IMessageProcessor CreateForCompose()
        {
            return new ValvirelWebMessageProcessor(_messageDeserialiser, _messageHandlerFactory,
                _subscriptionCacheFactory, _identityProvider, _schedulerProvider, _systemCalls,
                _patientDemographicsSyncService, _workspaceUnreadCountService, MessageProcessorContext.CreateForCompose());
        }

        public IMessageProcessor CreateForInbox()
        {
            return new ValvirelWebMessageProcessor(_messageDeserialiser, _messageHandlerFactory,
                _subscriptionCacheFactory, _identityProvider, _schedulerProvider, _systemCalls,
                _patientDemographicsSyncService, _workspaceUnreadCountService, MessageProcessorContext.CreateForInbox());
        }

        /// <summary>
        /// Ambient scribe and dictation use their own processor types built from their specific
        /// handlers, not ValvirelWebMessageProcessor.
        /// </summary>
        public IAmbientScribeMessageProcessor CreateForAmbientScribe()
        {
            return new AmbientScribeMessageProcessor(_identityProvider, _settingsService, _composePatientMessageHandler, 
                _composePatientNoteMessageHandler, _getPatientContextHandler, _saveToRecordHandler, _updateHotkeyMessageHandler,
                _sendTestModeEmailToAdminMessageHandler);
        }

        /// <summary>
        /// Dictation gets only its four window and transcript handlers, and none of the identity,
        /// scheduling or cache services.
        /// </summary>
        public IDictationMessageProcessor CreateForDictation()
        {
            return new DictationMessageProcessor(_transcriptMessageHandler, _goToSettingsMessageHandler, _collapseWindowMessageHandler, _expandWindowMessageHandler);
        }

        public IMessageProcessor CreateForDirectory()
        {
            return new ValvirelWebMessageProcessor(_messageDeserialiser, _messageHandlerFactory,
                _subscriptionCacheFactory, _identityProvider, _schedulerProvider, _systemCalls,
                _patientDemographicsSyncService, _workspaceUnreadCountService, MessageProcessorContext.CreateForDirectory());
        }

        public IMessageProcessor CreateForHcpCompose()
        {
            return new ValvirelWebMessageProcessor(_messageDeserialiser, _messageHandlerFactory,
                _subscriptionCacheFactory, _identityProvider, _schedulerProvider, _systemCalls,
                _patientDemographicsSyncService, _workspaceUnreadCountService, MessageProcessorContext.CreateForHcpCompose());
        }
    }
}
