/*
 * Carries the single email address a caller asks to have validated.
 */
namespace Valvirel.ClinicianMessaging.PublicDto;

public class EmailValidationRequest
{
    public string EmailAddress { get; set; }
}
