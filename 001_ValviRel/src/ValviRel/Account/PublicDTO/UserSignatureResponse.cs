/*
 * Positional record wrapping a single signature string for a response.
 */
namespace Valvirel.Account.PublicDto
{
    public record UserSignatureResponse(string Signature);
}
