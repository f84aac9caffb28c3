/*
 * Which kind of note owns an attachment, with None as the default.
 */
namespace valviRel.ServiceLayer.Services.WriteToRecord
{
    public enum AttachmentOwnerType
    {
        None, 
        FloreyResponse,
        TriageRequest,
        AppointmentRequest
    }
}
