/*
 * Returns a list of contact institutions, which is empty rather than null when none are set.
 */
using System.Collections.Generic;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class GetInstitutionsResponse
{
    public IReadOnlyList<ExternalEmailContactInstitution> Institutions { get; set; } =
        new List<ExternalEmailContactInstitution>();
}
