using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using valviRel.ServiceLayer.Services.Dictation.MessageHandlers;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// Passes JSON messages from the dictation page to their handlers by their "type", and sends
    /// the hotkey actions to the page as dictation commands.
    /// </summary>
    public class DictationMessageProcessor : IDictationMessageProcessor
    {
        private readonly ITranscriptMessageHandler _transcriptMessageHandler;
        private readonly IGoToSettingsMessageHandler _goToSettingsMessageHandler;
        private readonly ICollapseWindowMessageHandler _collapseWindowMessageHandler;
        private readonly IExpandWindowMessageHandler _expandWindowMessageHandler;
        private readonly DisposeSafeSubject<DictationNativeToWebMessageBase> _nativeToWebMessageSubject =
            DisposeSafe.CreateSubject<DictationNativeToWebMessageBase>();
        private readonly DisposeSafeSubject<string> _closeWindowSubject = DisposeSafe.CreateSubject<string>();

        public DictationMessageProcessor(
            ITranscriptMessageHandler transcriptMessageHandler,
            IGoToSettingsMessageHandler goToSettingsMessageHandler,
            ICollapseWindowMessageHandler collapseWindowMessageHandler,
            IExpandWindowMessageHandler expandWindowMessageHandler)
        {
            _transcriptMessageHandler = transcriptMessageHandler;
            _goToSettingsMessageHandler = goToSettingsMessageHandler;
            _collapseWindowMessageHandler = collapseWindowMessageHandler;
            _expandWindowMessageHandler = expandWindowMessageHandler;
        }

        public async Task OnReceivedMessageFromWeb(string message)
        {
            var type = _GetMessageType(message);
            switch (type)
            {
                case DictationMessageType.Dictaphone_Transcript:
                    await _Handle(message, _transcriptMessageHandler);
                    break;
                case DictationMessageType.Go_To_Settings:
                    await _Handle(message, _goToSettingsMessageHandler);
                    break;
                case DictationMessageType.Collapse_Window:
                    await _Handle(message, _collapseWindowMessageHandler);
                    break;
                case DictationMessageType.Expand_Window:
                    await _Handle(message, _expandWindowMessageHandler);
                    break;
                case DictationMessageType.Close_Dictaphone:
                    _closeWindowSubject.SafeOnNext(message);
                    break;
                default:
                    Log.Information("[Dictation][MessageProcessor] Ignoring message type: {Type}", type);
                    break;
            }
        }

        public IObservable<string> GetObservableMessagesForWeb() =>
            _nativeToWebMessageSubject.SafeObservable()
                .Select(x =>
                {
                    Log.Information("NativeToWebMessage: {RequestId} {RequestType}", x.RequestId, x.Type);
                    return JSONHelpers.SerializeCamelCaseAndStringEnums(x);
                });

        public IObservable<string> GetObservableCloseWindow() => _closeWindowSubject.SafeObservable();

        public void OnTransferRequested() => _nativeToWebMessageSubject.SafeOnNext(new DictationRequestTranscriptCommand());

        public void OnToggleRecordingRequested() => _nativeToWebMessageSubject.SafeOnNext(new ToggleDictaphoneRecordingCommand());

        public void Reset()
        {
        }

        public void Dispose()
        {
            _nativeToWebMessageSubject.Dispose();
            _closeWindowSubject.Dispose();
        }

        /// <summary>
        /// Null when the JSON or its "type" cannot be read.
        /// </summary>
        private static DictationMessageType? _GetMessageType(string json)
        {
            if (!JSONHelpers.TryParseJsonDocument(json, out var doc) ||
                !doc.RootElement.TryGetProperty("type", out var type) ||
                type.ValueKind != System.Text.Json.JsonValueKind.String ||
                !Enum.TryParse<DictationMessageType>(type.GetString(), out var messageType) ||
                !Enum.IsDefined(typeof(DictationMessageType), messageType))
            {
                Log.Warning("[Dictation][MessageProcessor] Could not read the message type");
                return null;
            }

            return messageType;
        }

        private static Task _Handle<T>(string json, IDictationMessageHandlerBase<T> handler) where T : DictationWebToNativeMessageBase
        {
            var request = JSONHelpers.DeserializeSafe<T>(json, $"Failed to parse {typeof(T).Name}", null, true, true, true);
            return request == null ? Task.CompletedTask : handler.HandleMessage(request);
        }
    }
}
