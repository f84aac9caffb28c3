/*
 * Holds the base log file names for the chain and the updater.
 */
namespace valviRel.Shared.Constants
{
    public static class WixProductNames
    {
        public const string ChainLogFileName = "valviRel_Chain";
        public const string UpdaterLogFileName = "valviRel_Updater";
    }
}
