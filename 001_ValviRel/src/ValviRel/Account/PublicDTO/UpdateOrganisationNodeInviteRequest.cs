/*
 * Nullable id with Required, so an omitted node id fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public class UpdateOrganisationNodeInviteRequest
{
    [Required]
    public int? OrganisationNodeId { get; set; }
}
