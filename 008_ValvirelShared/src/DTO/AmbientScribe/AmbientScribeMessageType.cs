/*
 * Message kinds exchanged as JSON. JsonStringEnumConverter writes member names, so renaming a
 * member changes the text a peer must match; underscored members such as Start_Recording are
 * included. UnknownMessageType is 0, the default.
 */
namespace valviRel.Shared.DTO.AmbientScribe;

using System.Text.Json.Serialization;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AmbientScribeMessageType
{
    UnknownMessageType,
    GetPatientContext,
    GetPatientContextResponse,
    SaveToRecord,
    SaveToRecordResponse,
    ComposePatientMessage,
    ComposePatientMessageResponse,
    ComposePatientNote,
    ComposePatientNoteResponse,
    Update_Hotkeys,
    Start_Recording,
    Stop_Recording,
    Ready,
    ValvirelOverrideSystemAudio,
    SendTestModeEmailToAdmin,
    SendTestModeEmailToAdminResponse
}
