/*
 * Messages the native side sends back to the web Scribe, plus one dictation toggle command. Each
 * response passes the request id, status and optional message to
 * AmbientScribeNativeToWebMessageBase and fixes Type so the receiver can tell replies apart.
 * FailureMessageResponse instead takes its Type from the caller and always reports failed status.
 */
using valviRel.ServiceLayer.Services.Dictation.Dto;
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound
{
    #region SendTestModeEmailToAdmin

    public class SendTestModeEmailToAdminResponse : AmbientScribeNativeToWebMessageBase
    {
        public SendTestModeEmailToAdminResponse(string requestId, AmbientScribeStatus status, string message = null) : base(requestId, status, message)
        {
        }

        public override AmbientScribeMessageType Type => AmbientScribeMessageType.SendTestModeEmailToAdmin;
    }

    #endregion

    #region ComposePatientMessage

    public class ComposePatientMessageResponse(string requestId, AmbientScribeStatus status, string message = null)
        : AmbientScribeNativeToWebMessageBase(requestId, status, message)
    {
        public override AmbientScribeMessageType Type => AmbientScribeMessageType.ComposePatientMessage;
    }

    #endregion

    #region ComposePatientNote

    public class ComposePatientNoteResponse(string requestId, AmbientScribeStatus status, string message = null)
        : AmbientScribeNativeToWebMessageBase(requestId, status, message)
    {
        public override AmbientScribeMessageType Type => AmbientScribeMessageType.ComposePatientNote;
    }

    #endregion

    #region FailureMessage

    public class FailureMessageResponse : AmbientScribeNativeToWebMessageBase
    {
        public FailureMessageResponse(string requestId, AmbientScribeMessageType? type, string message) : base(requestId, AmbientScribeStatus.failed, message)
        {
            // A null type becomes UnknownMessageType, so the failure still carries a type.
            Type = type ?? AmbientScribeMessageType.UnknownMessageType;
        }

        public override AmbientScribeMessageType Type { get; }
    }
    #endregion

    #region GetPatientContext

    public class GetPatientContextResponse : AmbientScribeNativeToWebMessageBase
    {
        /// <summary>
        /// Unlike the other responses, message here is nullable-annotated. Patient and Emr are set
        /// alongside the base fields.
        /// </summary>
        public GetPatientContextResponse(string requestId, AmbientScribeStatus status, Patient patient, string emr, string? message = null) 
            : base(requestId, status, message)
        {
            Patient = patient;
            Emr = emr;
        }

        public Patient Patient { get; set; }
        public string Emr { get; set; }

        public override AmbientScribeMessageType Type => AmbientScribeMessageType.GetPatientContext;
    }

    /// <summary>
    /// Every field is an optional string, Age and Dob included, so no date or number parsing
    /// happens here.
    /// </summary>
    public class Patient
    {
        public string? Id { get; set; }
        public string? DisplayName { get; set; }
        public string? Title { get; set; }
        public string? Age { get; set; }
        public string? Dob { get; set; }
        public string? FirstNames { get; set; }
        public string? Surname { get; set; }
        public string? Gender { get; set; }
    }
    #endregion
    #region OverrideSystemAudioCommand

    public class OverrideSystemAudioCommand : AmbientScribeNativeToWebMessageBase
    {
        /// <summary>
        /// Sent without a request: requestId is null and status is the enum's default value,
        /// leaving the flag as the only payload.
        /// </summary>
        public OverrideSystemAudioCommand(bool systemAudioOn) : base(null, default)
        {
            Override = systemAudioOn;
        }
        public override AmbientScribeMessageType Type => AmbientScribeMessageType.ValvirelOverrideSystemAudio;
        public bool Override { get; set; }
    }

    #endregion

    #region ToggleDictaphoneRecordingCommand

    /// <summary>
    /// Derives from the dictation base rather than the Scribe one, with its type fixed to
    /// toggle_dictaphone_recording and no payload.
    /// </summary>
    public class ToggleDictaphoneRecordingCommand() : DictationNativeToWebMessageBase(DictationMessageType.toggle_dictaphone_recording);

    #endregion
}
