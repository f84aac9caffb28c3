/*
 * Enumerates three acceptance states, with NotAccepted as the zero default.
 */
namespace Valvirel.Account.PublicDto
{
    public enum DpaStatusDto
    {
        NotAccepted,
        Accepted,
        Rejected
    }
}
