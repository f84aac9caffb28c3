/*
 * Message shapes for dictation passed between native code and the web side. Native-to-web commands
 * fix their DictationMessageType in their constructors, while web-to-native messages accept any
 * type, including null, and also carry user and workspace ids.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto
{
    public class DictationNativeToWebMessageBase
    {
        public DictationNativeToWebMessageBase(DictationMessageType messageType) => Type = messageType;

        /// <summary>
        /// Nullable, though the constructor always supplies a value.
        /// </summary>
        public DictationMessageType? Type { get; }

        /// <summary>
        /// Settable after construction, unlike Type.
        /// </summary>
        public string RequestId { get; set; }
    }

    public class DictationRequestTranscriptCommand : DictationNativeToWebMessageBase
    {
        public DictationRequestTranscriptCommand() : base(DictationMessageType.request_transcript)
        {
        }
    }

    public class ClearDictaphoneRequest : DictationNativeToWebMessageBase
    {
        public ClearDictaphoneRequest() : base(DictationMessageType.ClearDictaphone)
        {
        }
    }

    public class DictationWebToNativeMessageBase
    {
        public DictationWebToNativeMessageBase(DictationMessageType? type) => Type = type;

        public DictationMessageType? Type { get; }

        public string RequestId { get; set; }

        public string UserId { get; set; }

        public string WorkspaceId { get; set; }
    }
}
