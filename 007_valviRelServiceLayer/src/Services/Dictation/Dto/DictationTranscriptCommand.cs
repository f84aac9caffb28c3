
/*
 * Message that carries dictated text from the web side to the native side for pasting.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto;

public sealed class DictationTranscriptCommand() :
    DictationWebToNativeMessageBase(DictationMessageType.Dictaphone_Transcript)
{
    public string Transcript { get; set; } = string.Empty;
}
