/*
 * Returns a list of contact services, which is empty rather than null when none are set.
 */
using System.Collections.Generic;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class GetServicesResponse
{
    public IReadOnlyList<ExternalEmailContactService> Services { get; set; } = new List<ExternalEmailContactService>();
}
