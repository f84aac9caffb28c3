/*
 * Returns the contact produced by a create-contact request.
 */
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class CreateContactResponse
{
    public ExternalEmailContact Contact { get; set; }
}
