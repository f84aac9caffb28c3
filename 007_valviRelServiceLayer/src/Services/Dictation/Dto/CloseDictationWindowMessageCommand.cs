/*
 * Message with no payload that asks the native side to close the dictation window.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto;

public sealed class CloseDictationWindowMessageCommand() :
    DictationWebToNativeMessageBase(DictationMessageType.Close_Dictaphone);
