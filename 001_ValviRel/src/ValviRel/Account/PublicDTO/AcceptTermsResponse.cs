/*
 * Reports in a single boolean whether terms have been accepted.
 */
namespace Valvirel.Account.PublicDto
{
    public record AcceptTermsResponse(bool HasAccepted);
}
