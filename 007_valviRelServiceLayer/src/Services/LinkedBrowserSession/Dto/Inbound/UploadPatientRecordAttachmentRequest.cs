/*
 * Inbound request to upload a stored document as an attachment to a patient's record. It also
 * records who the message was addressed to.
 */
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class UploadPatientRecordAttachmentRequest(
    string documentId,
    PatientExternalIdentityDto patientIdentity,
    UploadPatientRecordAttachmentRequest.MessageRecipientType recipientType)
{
    public enum MessageRecipientType
    {
        /// <summary>
        /// None is the zero value, so it is the value an unset recipient type gets.
        /// </summary>
        None,
        Patient,
        Clinician
    }

    public string DocumentId { get; } = documentId;

    public PatientExternalIdentityDto PatientIdentity { get; } = patientIdentity;

    public MessageRecipientType RecipientType { get; } = recipientType;
}
