/*
 * Message with no payload that asks the native side to open the settings view.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto;

public sealed class GoToSettingsCommand() :
    DictationWebToNativeMessageBase(DictationMessageType.Go_To_Settings);
