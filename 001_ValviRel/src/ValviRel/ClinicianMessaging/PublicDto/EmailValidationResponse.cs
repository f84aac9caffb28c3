/*
 * Returns the validity status of an email address together with a contact record.
 */
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class EmailValidationResponse
{
    public EmailValidity Status { get; set; }

    public ExternalEmailContact Contact { get; set; }
}
