/*
 * Immutable record whose only property is one access code string.
 */
namespace Valvirel.Account.PublicDto
{
    public record E2ETwoFactorCodeResponse(string AccessCode);
}
