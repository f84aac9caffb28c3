/*
 * Message with no payload, tagged with the Set_Dictaphone_Enabled dictation message type.
 */
namespace valviRel.ServiceLayer.Services.Dictation.Dto;

public sealed class SetDictaphoneEnabled() :
    DictationWebToNativeMessageBase(DictationMessageType.Set_Dictaphone_Enabled);
