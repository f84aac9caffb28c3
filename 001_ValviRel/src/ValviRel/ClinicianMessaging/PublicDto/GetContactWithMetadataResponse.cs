/*
 * Returns a contact together with its activity figures.
 */
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class GetContactWithMetadataResponse
{
    public ExternalEmailContact Contact { get; set; }
    public ContactActivity Activity { get; set; }
}

/// <summary>
/// Holds a message count plus an average response time in days, which can be null.
/// </summary>
public record ContactActivity(int MessagesFromThisWorkspaceInLast30Days, double? AverageResponseTimeInDays);
