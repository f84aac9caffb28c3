/*
 * Message with no payload that asks the native side to collapse the dictation window.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto;

public class CollapseDictationWindowMessageCommand() :
    DictationWebToNativeMessageBase(DictationMessageType.Collapse_Window);
