/*
 * Message with no payload that asks the native side to expand the dictation window.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto;

public class ExpandDictationWindowMessageCommand() :
    DictationWebToNativeMessageBase(DictationMessageType.Expand_Window);
