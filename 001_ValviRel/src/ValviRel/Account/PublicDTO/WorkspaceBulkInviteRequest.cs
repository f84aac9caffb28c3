/*
 * Request listing the email addresses to invite to a workspace in one call.
 */
namespace Valvirel.Account.PublicDto
{
    public record WorkspaceBulkInviteRequest(string[] Emails);
}
