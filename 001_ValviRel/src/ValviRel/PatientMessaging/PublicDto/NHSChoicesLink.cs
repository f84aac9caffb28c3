/*
 * Optional name and URL of an NHS Choices link attached to a message.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

public class NHSChoicesLink
{
    public string? Name { get; set; }
    public string? Url { get; set; }
}
