/*
 * Nullable id with Required, so an omitted workspace id fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public class UpdateWorkspaceInviteRequest
{
    [Required]
    public int? WorkspaceId { get; set; }
}
