/*
 * Immutable record holding a single WasUpdated flag for a completion result.
 */
namespace Valvirel.Account.PublicDto
{
    public record MarkIntendedUseStatementCompleteResponse(bool WasUpdated);
}
