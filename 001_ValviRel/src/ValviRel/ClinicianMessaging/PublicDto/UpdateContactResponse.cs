/*
 * Response that returns a single ExternalEmailContact after a contact update.
 */
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto
{
    public class UpdateContactResponse
    {
        public ExternalEmailContact Contact { get; set; }
    }
}
