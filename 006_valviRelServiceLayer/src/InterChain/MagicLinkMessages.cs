/*
 * String constants for the magic-link start, success and error messages exchanged between
 * processes.
 */
namespace valviRel.ServiceLayer.InterChain
{
    public static class MagicLinkMessages
    {
        public const string MAGIC_LINK_START  = "AttemptingMagicLink";
        public const string MAGIC_LINK_SUCCESS = "MagicLinkSuccess";
        public const string MAGIC_LINK_ERROR = "MagicLinkError";
    }
}
