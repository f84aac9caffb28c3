/*
 * Enumerates three kinds of resendable message, with ConfirmationEmail as zero.
 */
namespace Valvirel.Account.PublicDto
{
    public enum ResendType
    {
        ConfirmationEmail,
        Password,
        MagicLink
    }
}
