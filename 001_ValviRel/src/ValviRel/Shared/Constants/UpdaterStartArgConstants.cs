/*
 * Holds the updater start argument string for a forced initial run.
 */
namespace valviRel.Shared.Constants
{
    public static class UpdaterStartArgConstants
    {
        public const string ForceRunInitialArgs = "ForceRunInitial";
    }
}
