/*
 * Outcomes a chain startup can report: none, shut down or continue.
 */
namespace valviRel.Host
{
    public enum ChainStartResult
    {
        None,
        Shutdown,
        Continue
    }
}
