/*
 * Request to invite a patient to a video consultation, adding a message body, footer, clinician
 * mobile number and client message id to the patient details.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using valviRel.Shared.DTO;

public class PatientVideoConsultRequest : PatientDetailsRequest
{
    public string MessageBody { get; set; }

    public string MessageFooter { get; set; }

    public string ClinicianMobileNumber { get; set; }

    public string ClientMessageId { get; set; }
}
