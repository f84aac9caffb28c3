/*
 * Response that lists user group summaries; UserGroups defaults to an empty array rather than
 * null.
 */
using System.Collections.Generic;
using valviRel.Shared.DTO.ClinicianMessaging;

namespace Valvirel.ClinicianMessaging.PublicDto
{
    public class UserGroupResponse
    {
        public IReadOnlyCollection<UserGroupSummary> UserGroups { get; set; } = System.Array.Empty<UserGroupSummary>();
    }
}
