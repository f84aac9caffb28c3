/*
 * Reports errors for individual fields of an external email contact. Every property is nullable,
 * so fields without an error can stay null.
 */
namespace Valvirel.ClinicianMessaging.PublicDto;

public class ExternalEmailContactFieldErrorsResponse
{
    public ContactFieldError? DisplayName { get; set; }
    public ContactFieldError? Notes { get; set; }
    public ContactFieldError? PhoneNumber { get; set; }
    public ContactFieldError? WebsiteUrl { get; set; }
    public ContactFieldError? ServiceId { get; set; }
    public ContactFieldError? InstitutionId { get; set; }
}
