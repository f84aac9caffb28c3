/*
 * Inbound payload that records whether acknowledging the medical record user change should log the
 * user out.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class MutateAcknowledgeMedicalRecordUserChangeRequest
{
    public bool Logout { get; set; }
}
