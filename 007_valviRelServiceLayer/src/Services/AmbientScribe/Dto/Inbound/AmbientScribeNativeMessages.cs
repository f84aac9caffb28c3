/*
 * Message types that the web Scribe sends to the native side, each a subclass of
 * AmbientScribeWebToNativeMessageBase. Several add nothing to the base and are told apart by type
 * alone, while the compose and hotkey messages carry the data to act on.
 */
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;

#region SendTestModeEmailToAdmin

public class SendTestModeEmailToAdminRequest : AmbientScribeWebToNativeMessageBase
{
}

#endregion

#region ComposePatientMessage

public class ComposePatientMessageRequest : AmbientScribeWebToNativeMessageBase
{
    /// <summary>
    /// ConsultationId may be null, while PatientId and Message are not nullable-annotated.
    /// </summary>
    public string? ConsultationId { get; set; }
    public string PatientId { get; set; }
    public string Message { get; set; }
}

#endregion

#region ComposePatientNote

public class ComposePatientNoteRequest : AmbientScribeWebToNativeMessageBase
{
    public string? ConsultationId { get; set; }
    public string PatientId { get; set; }
    public string DocumentDisplayName { get; set; }
    public string Content { get; set; }
}

#endregion

#region GetPatientContext

public class GetPatientContextRequest : AmbientScribeWebToNativeMessageBase
{
}

#endregion

#region SystemAudioStartRecordingCommand

public class SystemAudioStartRecordingCommand : AmbientScribeWebToNativeMessageBase
{
}

#endregion

#region SystemAudioStopRecordingCommand

public class SystemAudioStopRecordingCommand : AmbientScribeWebToNativeMessageBase
{
}

#endregion

#region ScribeReadyCommand

public class ScribeReadyCommand : AmbientScribeWebToNativeMessageBase
{
}

#endregion

#region HotkeyMessages

public class UpdateHotkeyMessageCommand : AmbientScribeWebToNativeMessageBase
{
    /// <summary>
    /// UpdateHotkeyMessageHandler parses both strings case-insensitively as Key names; null or
    /// blank values leave that hotkey unchanged, and unparseable ones only log a warning.
    /// </summary>
    public string RecordingHotkey { get; set; }
    public string PasteTranscriptHotkey { get; set; }
}

#endregion
