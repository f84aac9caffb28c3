/*
 * Three URI scheme names as const strings; URI schemes are case-insensitive by standard.
 */
namespace valviRel.Shared.Constants;

public static class UriProtocolConstants
{
    public const string ChainUriProtocol = "valviRelChain";
    public const string UpdaterUriProtocol = "valviRelUpdater";
    public const string MagicLink = "protocolLauncher";
}
