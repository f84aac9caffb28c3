/*
 * Turns JSON strings from the web page into typed requests, runs the matching handler, and sends
 * the replies back to the page as JSON through an observable stream. OnReceivedMessageFromWeb
 * passes each string to _ValidateRequest, which returns either a typed request or a list of
 * errors. Errors become a single FailureMessageResponse. Otherwise a switch on the request's
 * runtime type calls a handler and publishes its reply on the native-to-web subject, which
 * GetObservableMessagesForWeb serialises for subscribers. A second subject carries system-audio
 * start and stop signals, gated by a feature flag read from app settings for each message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO.AmbientScribe;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class AmbientScribeMessageProcessor : IAmbientScribeMessageProcessor
    {
        private readonly IIdentityProvider _identityProvider;
        private readonly ISettingsService _settingsService;
        private readonly IComposePatientMessageHandler _composePatientMessageHandler;
        private readonly IComposePatientNoteMessageHandler _composePatientNoteMessageHandler;
        private readonly IGetPatientContextHandler _getPatientContextHandler;
        private readonly ISaveToRecordHandler _saveToRecordHandler;
        private readonly IUpdateHotkeyMessageHandler _updateHotkeyMessageHandler;
        private readonly ISendTestModeEmailToAdminMessageHandler _sendTestModeEmailToAdminMessageHandler;
        /// <summary>
        /// Every outbound reply, including failures, is published here, and
        /// GetObservableMessagesForWeb turns each one into JSON for the web side.
        /// </summary>
        private readonly DisposeSafeSubject<AmbientScribeNativeToWebMessageBase> _nativeToWebMessageSubject;
        /// <summary>
        /// Carries true for a start command and false for a stop command, only while the
        /// system-audio feature is enabled; consumers read it through
        /// GetObservableShouldRecordSystemAudio.
        /// </summary>
        private readonly DisposeSafeSubject<bool> _shouldRecordSystemAudioSubject;
        

        public AmbientScribeMessageProcessor(
            IIdentityProvider identityProvider,
            ISettingsService settingsService,
            IComposePatientMessageHandler composePatientMessageHandler,
            IComposePatientNoteMessageHandler composePatientNoteMessageHandler,
            IGetPatientContextHandler getPatientContextHandler,
            ISaveToRecordHandler saveToRecordHandler,
            IUpdateHotkeyMessageHandler updateHotkeyMessageHandler,
            ISendTestModeEmailToAdminMessageHandler sendTestModeEmailToAdminMessageHandler
        )
        {
            _identityProvider = identityProvider;
            _settingsService = settingsService;
            _composePatientMessageHandler = composePatientMessageHandler;
            _composePatientNoteMessageHandler = composePatientNoteMessageHandler;
            _getPatientContextHandler = getPatientContextHandler;
            _saveToRecordHandler = saveToRecordHandler;
            _updateHotkeyMessageHandler = updateHotkeyMessageHandler;
            _sendTestModeEmailToAdminMessageHandler = sendTestModeEmailToAdminMessageHandler;
            _nativeToWebMessageSubject = DisposeSafe.CreateSubject<AmbientScribeNativeToWebMessageBase>();
            _shouldRecordSystemAudioSubject = DisposeSafe.CreateSubject<bool>();
        }

        public IObservable<bool> GetObservableShouldRecordSystemAudio()
        {
            return _shouldRecordSystemAudioSubject.SafeObservable();
        }
        
        /// <summary>
        /// These names are matched against the raw JSON "type" property without regard to case. A
        /// matching message is never deserialised, so request stays null and _ValidateRequest
        /// returns its generic parse error.
        /// </summary>
        private static readonly string[] _messageTypesSafeToIgnore = new[]
        {
            WebToNativeMessageType.SubscribeSignalRInvocations.ToString(),
            WebToNativeMessageType.SubscribeSignalRLifecycleEvents.ToString(),
            "token",
            "version_request",
            "set_dictaphone_enabled",
        };

        public async Task OnReceivedMessageFromWeb(string message)
        {
            // The request can be non-null even when errors exist, for example when the identity
            // checks fail. That is why the failure reply below still takes the id and type from
            // the request when it is present.
            var (request, errors) = _ValidateRequest(message);
            if (errors.Any())
            {
                // All errors go into one reply, joined with "; ", for example "Request id not
                // found; User id not found"; when no request was parsed, the reply uses a null id
                // and the enum's default type.
                _nativeToWebMessageSubject.SafeOnNext(
                    new FailureMessageResponse(
                        requestId: request?.RequestId,
                        type: request?.Type ?? default(AmbientScribeMessageType),
                        message: errors.ToJoinedString("; ")
                    )
                );
                return;
            }
            
            if (request == null)
                return;

            // The flag is read again for every message, so a settings change takes effect on the
            // next message without rebuilding this processor.
            var appSettings = _settingsService.GetAppSettings();
            var featureIsEnabled = appSettings.IsFeatureEnabled(FeatureName.ValvirelScribeSystemAudio);

            switch (request)
            {
                // Start and stop commands come only from _ValidateRequest's mapping of
                // Start_Recording and Stop_Recording. When the feature is off, the method logs a
                // warning and returns without sending any reply to the web.
                case SystemAudioStartRecordingCommand:
                {
                    if (featureIsEnabled is false)
                    {
                        Log.Warning("Received SystemAudioStartRecordingCommand but system audio recording is not enabled.");
                        return;
                    }
                    _shouldRecordSystemAudioSubject.SafeOnNext(true);
                    break;
                }
                case SystemAudioStopRecordingCommand:
                {
                    if (featureIsEnabled is false)
                    {
                        Log.Warning("Received SystemAudioStopRecordingCommand but system audio recording is not enabled.");
                        return;
                    }
                    _shouldRecordSystemAudioSubject.SafeOnNext(false);
                    break;
                }
                case ScribeReadyCommand:
                {
                    Log.Logger.ForContext("OverrideSampleRatio", 1.0).Information("Received ScribeReadyCommand");
                    // Answers the ready signal by telling the web page whether system audio is
                    // enabled, using the same flag that gates the start and stop commands.
                    _nativeToWebMessageSubject.SafeOnNext(new OverrideSystemAudioCommand(featureIsEnabled));
                    break;
                }
                case SaveToRecordRequest saveToRecordRequest:
                {
                    var response = await _saveToRecordHandler.HandleMessage(saveToRecordRequest);
                    _nativeToWebMessageSubject.SafeOnNext(response);
                    break;
                }
                case GetPatientContextRequest getPatientContextRequest:
                {
                    var response = await _getPatientContextHandler.HandleMessage(getPatientContextRequest);
                    _nativeToWebMessageSubject.SafeOnNext(response);
                    break;
                }
                case ComposePatientMessageRequest composePatientMessageRequest:
                {
                    var response = await _composePatientMessageHandler.HandleMessage(composePatientMessageRequest);
                    _nativeToWebMessageSubject.SafeOnNext(response);
                    break;
                }
                case ComposePatientNoteRequest composePatientNoteRequest:
                {
                    var response = await _composePatientNoteMessageHandler.HandleMessage(composePatientNoteRequest);
                    _nativeToWebMessageSubject.SafeOnNext(response);
                    break;
                }
                // A hotkey update is awaited, but no reply is published to the web.
                case UpdateHotkeyMessageCommand updateHotkeyMessageCommand:
                {
                    await _updateHotkeyMessageHandler.HandleMessage(updateHotkeyMessageCommand);
                    break;
                }
                case SendTestModeEmailToAdminRequest sendTestModeEmailToAdminRequest:
                {
                    var response = await _sendTestModeEmailToAdminMessageHandler.HandleMessage(sendTestModeEmailToAdminRequest);
                    _nativeToWebMessageSubject.SafeOnNext(response);
                    break;
                }
                // Any request whose runtime type is not listed above gets a generic failure reply
                // that carries its own id and type.
                default:
                {
                    var response = new FailureMessageResponse(
                        requestId: request.RequestId,
                        type: request.Type,
                        message: "Failed to process request"
                    );
                    _nativeToWebMessageSubject.SafeOnNext(response);
                    break;
                }
            }
        }

        public IObservable<string> GetObservableMessagesForWeb()
        {
            // Created once for each call, so each subscriber has its own closing command.
            var overrideSystemAudio = new OverrideSystemAudioCommand(systemAudioOn: false);

            // Append emits only after the subject completes, so the web receives one closing
            // message that turns system audio off once the stream ends.
            return _nativeToWebMessageSubject
                .SafeObservable()
                .Append(overrideSystemAudio)
                .Select(message =>
                {
                    // Messages are serialised in camelCase with enums written as strings; the log
                    // line then records the id, type, status and text of the reply.
                    var json = _SerialiseMessageToJson(message);
                    Log.Information("NativeToWebMessage: {RequestId} {RequestType} {Status} {Message}",
                        message.RequestId, message.Type, message.Status, message.Message);

                    return json;
                })
                .WhereNotNull()
                .Select(x => x);
        }
        
        private static string _SerialiseMessageToJson(AmbientScribeNativeToWebMessageBase message)
        {
            return message.SerializeCamelCaseAndStringEnums();
        }
        
        /// <summary>
        /// Validation runs in this order: a quick parse to spot ignored types, then deserialisation
        /// into the base type. Five types return early, before any identity check. Every other type
        /// must pass the request id, type, workspace and user checks, and is then deserialised
        /// again into its concrete class.
        /// </summary>
        private (AmbientScribeWebToNativeMessageBase? validRequest, string[] errorMessages) _ValidateRequest(string json)
        {
            AmbientScribeWebToNativeMessageBase? request = null;
            var isIgnored = false;
            // The document is parsed only to look at "type". If this parse fails, execution still
            // falls through to DeserializeSafe, whose null result yields the parse error below.
            if (JSONHelpers.TryParseJsonDocument(json, out var doc))
            {
                var root = doc.RootElement;

                if (root.TryGetProperty("type", out var messageType) && _messageTypesSafeToIgnore.Contains(messageType.GetString(), StringComparer.InvariantCultureIgnoreCase))
                {
                    Log.Information("[Scribe][MessageProcessor] Ignoring message type: {type} in {json}", messageType.GetString(), json);
                    isIgnored = true;
                }
            }

            // Skipping deserialisation for ignored types leaves request null, which turns into an
            // error return just below.
            if (!isIgnored)
            {
                request = json.DeserializeSafe<AmbientScribeWebToNativeMessageBase>(
                    "[Scribe][MessageProcessor] Failed to parse Json", 
                    null, true, true, true);
            }

            if (request == null)
            {
                return (null, new[] { $"Failed to parse Json from request" });
            }
            
            // Start_Recording, Stop_Recording and Ready map to new command objects, and
            // Update_Hotkeys and SendTestModeEmailToAdmin are parsed straight into their classes.
            // None of these five goes through the id, workspace or user checks further down.
            if (request.Type is AmbientScribeMessageType.Start_Recording)
            {
                return (new SystemAudioStartRecordingCommand(), Array.Empty<string>());
            }
            if (request.Type is AmbientScribeMessageType.Stop_Recording)
            {
                return (new SystemAudioStopRecordingCommand(), Array.Empty<string>());
            }
            if (request.Type is AmbientScribeMessageType.Ready)
            {
                return (new ScribeReadyCommand(), Array.Empty<string>());
            }
            if (request.Type is AmbientScribeMessageType.Update_Hotkeys)
            {
                var tuple = _ParseJson<UpdateHotkeyMessageCommand>(ref json);
                return (tuple.Item1, tuple.Item2);
            }
            if (request.Type is AmbientScribeMessageType.SendTestModeEmailToAdmin)
            {
                var tuple = _ParseJson<SendTestModeEmailToAdminRequest>(ref json);
                return (tuple.Item1, tuple.Item2);
            }

            // Errors are collected rather than returned at the first one, so a single failure
            // reply lists every problem found.
            var errors = new List<string>();
            if (request.RequestId.IsNullEmptyOrWhiteSpace())
            {
                Log.Information("[Scribe][MessageProcessor] Request id not found: {json}", json);
                errors.Add("Request id not found");
            }

            if (request.Type is null)
            {
                Log.Information("[Scribe][MessageProcessor] Request type not found: {json}", json);
                errors.Add("Request type not found");
            }

            // The workspace id arrives as a string and must parse as an int. For example, "12a" is
            // reported as not found, while "12" is compared with the organisation's ValviRelId and
            // passes only if that value is 12.
            if (request.WorkspaceId is null || !int.TryParse(request.WorkspaceId, out var requestWorkspaceId))
            {
                Log.Information("[Scribe][MessageProcessor] Workspace id not found: {json}", json);
                errors.Add("Workspace id not found");
            }
            else
            {
                var expectedWorkspaceId = _identityProvider.GetOrganisation().ValviRelId;
                if (expectedWorkspaceId != requestWorkspaceId)
                {
                    Log.Information("Workspace id mismatch: {ExpectedWorkspaceId}-{RequestWorkspaceId}", expectedWorkspaceId, request.WorkspaceId);
                    errors.Add($"Workspace id mismatch, expected {expectedWorkspaceId}, got {request.WorkspaceId}");
                }
            }
            
            // The user id is compared with the current user's AnalyticsUserIdentifier using string
            // inequality, so the comparison is ordinal and case-sensitive.
            if (request.UserId is null)
            {
                Log.Information("User id not found: {json}", json);
                errors.Add("User id not found");
            }
            else
            {
                var expectedUserId = _identityProvider.GetUser().AnalyticsUserIdentifier;
                if (request.UserId != expectedUserId)
                {
                    Log.Information("User id mismatch: {ExpectedUserId}-{RequestUserId}", expectedUserId, request.UserId);
                    errors.Add($"User id mismatch, expected {expectedUserId}, got {request.UserId}");
                }
            }

            // Only a request that passes every check is deserialised again into its concrete type;
            // otherwise the base request is returned along with its errors.
            if (errors.None())
            {
                switch (request.Type)
                {
                    case AmbientScribeMessageType.GetPatientContext:
                    {
                        var tuple = _ParseJson<GetPatientContextRequest>(ref json);
                        return (tuple.Item1, tuple.Item2);
                    }
                    case AmbientScribeMessageType.SaveToRecord:
                    {
                        var tuple = _ParseJson<SaveToRecordRequest>(ref json);
                        return (tuple.Item1, tuple.Item2);
                    }
                    case AmbientScribeMessageType.ComposePatientMessage:
                    {
                        var tuple = _ParseJson<ComposePatientMessageRequest>(ref json);
                        return (tuple.Item1, tuple.Item2);
                    }
                    case AmbientScribeMessageType.ComposePatientNote:
                    {
                        var tuple = _ParseJson<ComposePatientNoteRequest>(ref json);
                        return (tuple.Item1, tuple.Item2);
                    }
                    // An unrecognised type adds an error, but the base request is still returned
                    // so that the caller's failure reply can carry its id.
                    default:
                        Log.Information("[Scribe][MessageProcessor] Unknown request type: {RequestType}", request.Type);
                        errors.Add($"Invalid request type: {request.Type}");
                        break;
                }
            }

            return (request, errors.ToArray());
        }

        public void Reset()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Deserialises the whole JSON string again as T. The string is passed by ref but never
        /// reassigned here. On failure it returns null and an error naming the class, for example
        /// "Failed to parse SaveToRecordRequest".
        /// </summary>
        private static (T? validRequest, string[] errorMessages) _ParseJson<T>(ref string json) where T : class
        {
            var typeName = typeof(T).Name;
            var result = json.DeserializeSafe<T>($"Failed to parse {typeName}", null, true, true, false);
            if (result == null)
            {
                return (null, new[] { $"Failed to parse {typeName}" });
            }

            return (result, Array.Empty<string>());
        }
    }
}
