/*
 * Outcome of starting the updater: none, shut down, or continue.
 */
namespace valviRel.Updater
{
    public enum UpdaterStartResult
    {
        None,
        Shutdown,
        Continue
    }
}
