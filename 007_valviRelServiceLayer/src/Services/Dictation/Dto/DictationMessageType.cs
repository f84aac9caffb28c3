/*
 * Dictation message kinds, serialised to and from JSON as their member names by
 * JsonStringEnumConverter, so renaming a member changes the wire format.
 */
using System.Text.Json.Serialization;

namespace valviRel.ServiceLayer.Services.Dictation.Dto
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DictationMessageType
    {
        Collapse_Window,
        Expand_Window,
        Close_Dictaphone,
        Go_To_Settings,
        request_transcript,
        Dictaphone_Transcript,
        toggle_dictaphone_recording,
        Set_Dictaphone_Enabled,
        ClearDictaphone
    }
}
