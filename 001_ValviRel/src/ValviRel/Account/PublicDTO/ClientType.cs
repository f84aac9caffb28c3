/*
 * Enumerates three client kinds, with Desktop as zero and so the default.
 */
namespace Valvirel.Account.PublicDto
{
    public enum ClientType
    {
        Desktop,
        WebBrowser,
        Mobile
    }
}
